/*
 * An enemy unit that walks a map path from block to block, takes projectile damage, and plays a
 * spinning, growing death flight before being parked. Create instantiates the prefab and adds the
 * component. Initialize binds child parts once and resets per-use state, then SetBoss fills speed
 * and HP, and SetState chooses what Update does each frame. A killing hit starts CoOnDead, which
 * switches to DEAD, randomises the death motion and after two seconds returns to NONE.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class Enemy : MonoBehaviour
{
    public long _seq;

    public GameObject _go;
    public Transform _tr;
    public Transform _trHp;

    public int _id { get; private set; }

    /// <summary>
    /// This is recomputed on every access from the current stage, not from the stage given to
    /// Create. Boss takes priority over mimic, and mimic takes priority over normal.
    /// </summary>
    public EnemyInfo _info
    {
        get
        {
            int stage = StageHelper.GetEnemyStage(StageHelper._curStage);
            return _isBoss ? DataManager.Instance._dicEnemyBossInfo[stage] : _isMimic ? DataManager.Instance._mimicInfo : DataManager.Instance._dicEnemyInfo[stage];
        }
    }

    public Map _map { get; private set; }
    public Map.Path _path { get; private set; }

    public float _speed;

    public double _hp;
    public double _maxHp;

    public STATE _state { get; private set; }

    public BLOCK_PASS_DIR _dir { get; private set; }

    public bool _isBoss;
    public bool _isMimic;

    UI_HpBar _uiHpBar;

    GameObject _goIcon;
    SpriteRenderer _srIcon;
    Animation _ani;

    Color _originColor;
    bool _bindComponent;

    /// <summary>
    /// The prefab is chosen in the same boss, mimic, normal order as _info, but it uses the stage
    /// argument.
    /// </summary>
    public static Enemy Create( int stage, bool isMimic, bool isBoss, GameObject goParent )
    {
		string resource = isBoss ? DataManager.Instance._dicEnemyBossInfo [stage].unitResource : isMimic ? DataManager.Instance._mimicInfo.unitResource : DataManager.Instance._dicEnemyInfo[stage].unitResource;

        GameObject go = ResourceManager.Instantiate(resource, goParent);

		go.transform.localScale = Vector3.one * Settings._prefabScale;
        Enemy enemy = go.AddComponent<Enemy>();
        enemy._go = go;
        enemy._tr = go.transform;
		enemy._isBoss = isBoss;
		enemy._isMimic = isMimic;

        return enemy;
    }

	public static double GetMaxHP(bool isBoss = false)
	{
		return StageHelper.GetEnemyHp(StageHelper._curStage, StageHelper._curRound, isBoss);
	}

	public void Initialize( int id, Map map, Map.Path path )
    {
        // Child lookups run only on the first Initialize of this instance, so later reuses skip
        // them.
        if( _bindComponent == false )
        {
            _goIcon = util.Find(base.gameObject, "ani/icon");
            _srIcon = util.GetComponent<SpriteRenderer>(_goIcon);

            _trHp = util.Find(base.gameObject, "pivotHP").transform;
            _ani = util.GetComponent<Animation>(base.gameObject, "ani");

            _bindComponent = true;
        }

        // This cancels rotation, flash or death coroutines left over from the previous use.
        StopAllCoroutines();

        _id = id;
        _map = map;
        _path = path;
		_uiHpBar = null;


		// Every enemy starts facing DOWN (180 degrees), which is also the base for the first
		// Co_Rotate.
		_dir = BLOCK_PASS_DIR.DOWN;
        _tr.localEulerAngles = GetAngles(_dir);

        if (_info.type == ENEMY_TYPE.MIMIC)
        {
            _srIcon.color = Color.white;
        }
        else
        {
            _srIcon.color = StageHelper.GetEnemyColor();
        }
			
		// The tint is captured after it is applied, so Co_DirectionHit fades back to this colour.
		_originColor = _srIcon.color;
        _dirDead = Vector3.zero;
	}

    /// <summary>
    /// Call this after Initialize, because it uses _goIcon, which Initialize binds. It also refills
    /// HP to full.
    /// </summary>
    public void SetBoss(bool flag)
    {
        _isBoss = flag;
        _speed = _info.speed;

        _hp = GetMaxHP( _isBoss);
        _maxHp = _hp;

        _goIcon.transform.localScale = new Vector3(_info.scale, _info.scale, _info.scale);
    }

    public void SetState(STATE state)
    {
        // The component is enabled for any state other than NONE. With NONE, Update stops running.
        if (_state != state)
        {
            enabled = state != STATE.NONE;
        }

        _state = state;


        // Death motion moves, spins and scales the icon, so NONE restores its local transform
        // before the unit is parked.
        if (STATE.NONE == _state)
        {
            StopAllCoroutines();
            _goIcon.transform.localPosition = Vector3.zero;
            _goIcon.transform.localEulerAngles = Vector3.zero;
            _goIcon.transform.localScale = Vector3.one;
            util.MoveToAndromeda(_tr);
        }

        // Only PLAYING runs the idle animation. FREEZE stops the animation, and Update does
        // nothing for FREEZE, so the unit holds still.
        if (_state == STATE.PLAYING)
        {
            _ani.Play("EnemyIdle");
        }
        else
        {
            _ani.Stop();
        }
    }

    void Update()
    {
        switch (_state)
        {
            case STATE.PLAYING:
                PlayMove();
                break;

            case STATE.DEAD:
                PlayDeadMove();
                break;
        }
    }


    /// <summary>
    /// Directions step 45 degrees counterclockwise from UP. Any unlisted value gives zero.
    /// </summary>
    Vector3 GetAngles( BLOCK_PASS_DIR dir )
    {
        switch (dir)
        {
            case BLOCK_PASS_DIR.UP: return new Vector3(0f, 0f, 0f);
            case BLOCK_PASS_DIR.LEFT_UP: return new Vector3(0f, 0f, 45f);
            case BLOCK_PASS_DIR.LEFT: return new Vector3(0f, 0f, 90f);
            case BLOCK_PASS_DIR.LEFT_DOWN: return new Vector3(0f, 0f, 135f);
            case BLOCK_PASS_DIR.DOWN: return new Vector3(0f, 0f, 180f);
            case BLOCK_PASS_DIR.RIGHT_DOWN: return new Vector3(0f, 0f, 225f);
            case BLOCK_PASS_DIR.RIGHT: return new Vector3(0f, 0f, 270f);
            case BLOCK_PASS_DIR.RIGHT_UP: return new Vector3(0f, 0f, 315f);
        }

        return Vector3.zero;
    }

    IEnumerator _coRotate;
    /// <summary>
    /// This is also the length of one flash in Co_DirectionHit.
    /// </summary>
    const float _rotTime = 0.15f;
    float _rotElapsed = 0f;

    IEnumerator Co_Rotate( BLOCK_PASS_DIR from, BLOCK_PASS_DIR to )
    {
        Vector3 fromVec = GetAngles(from);
        Vector3 toVec = GetAngles(to);

        // This takes the short way round. From RIGHT_UP (315) to UP (0) the gap is 315, so from
        // becomes -45 and the turn is 45 degrees. The reverse turn makes to -45 instead.
        if( Mathf.Abs(toVec.z - fromVec.z) > 180f  )
        {
            if( fromVec.z > 180f )
            {
                fromVec.z = fromVec.z - 360f;
            }
            else if( toVec.z > 180f )
            {
                toVec.z = toVec.z - 360f;
            }
        }

        _rotElapsed = 0f;
        while (_rotElapsed < _rotTime)
        {
            _rotElapsed += Time.deltaTime;
            // Vector3.Lerp clamps t to 1, so the last frame lands exactly on the target angle.
            _tr.localEulerAngles = Vector3.Lerp(fromVec, toVec, _rotElapsed / _rotTime );
            yield return null;
        }
    }

    void PlayMove( float moveAmount = -1f )
    {
        // A null next path means the end of the path has been reached. The enemy then stays where
        // it is.
        Map.Path nextPath = _map.GetNextPath(_path._index);

        // 종점에 도착 했음
        if (nextPath == null)    
            return;

        // A rotation starts only when the segment direction changes, and it replaces any turn
        // still in progress.
        if (_dir != _path._dir)
        {
            if ( _coRotate != null)
                StopCoroutine(_coRotate);

            _coRotate = Co_Rotate(_dir, _path._dir);
            StartCoroutine(_coRotate);
        }

        _dir = _path._dir;

        float distance = Vector3.Distance(nextPath._block._tr.position, _tr.position);

        // -1 means "compute from this frame". Recursive calls pass the leftover distance instead.
        if (moveAmount == -1f)
        {
            moveAmount = Time.deltaTime * _speed;

			// 시작은  빠르게
			if (GameGlobal.Instance._gameScene._state == GameScene.STATE.SPAWN) {
				moveAmount *= 5f;
			}
        }

        // Overshoot carries over. With a move of 5 and a distance of 3, the enemy snaps to the
        // block, advances the path and recurses with 2. An exactly equal move lands through
        // MoveTowards, and the path advances on the next frame.
        if (moveAmount > distance)
        {
            _tr.position = nextPath._block._tr.position;
            _path = nextPath;

            PlayMove(moveAmount - distance);
            return;
        }
       

        Vector3 newPos = Vector3.MoveTowards(_tr.position, nextPath._block._tr.position, moveAmount);
        _tr.position = newPos;
    }

    /// <summary>
    /// Reports damage, refreshes the HP bar, and either starts the death sequence or flashes.
    /// </summary>
    public void OnHit( Projectile projectile )
    {
        double beforeHp = _hp;
        _hp -= projectile._damage;
        _hp = Math.Max(0d, _hp);

        // This is the damage actually removed. With hp 30 and damage 50, hp becomes 0 and
        // takeDamage is 30. Later hits on a dead enemy report 0.
        double takeDamage = beforeHp - _hp;

        GameGlobal.Instance._gameScene.OnEnemyHit(this, takeDamage, projectile);


		// The bar is fetched once per life, since Initialize clears it.
		if ( _uiHpBar == null)
			_uiHpBar = GameGlobal.Instance._gameScene._ui.GetEmptyUI_HPBar ();

        _uiHpBar.Initialize(this);

		// StartCoroutine runs CoOnDead up to its first yield at once, so the state is already DEAD
		// afterwards. This block therefore runs only once.
		if (_hp == 0d && _state != STATE.DEAD) {
            // The direction points from the projectile to the enemy, so the icon flies away from
            // the hit.
            _dirDead = _tr.localPosition - projectile._go.transform.localPosition;
            _dirDead = _dirDead.normalized;

            StopCoroutine("Co_DirectionHit");
            StartCoroutine("Co_DirectionHit");

            StartCoroutine ("CoOnDead", projectile._isCritical);

			GameGlobal.Instance._gameScene.OnEnemyDead(this);
		}

		if (_hp > 0d && _state != STATE.DEAD) {
            StopCoroutine("Co_DirectionHit");
            StartCoroutine("Co_DirectionHit");
        }
		

    }
    public enum STATE
    {
        NONE                = 0,
        PLAYING             = 1,
        FREEZE              = 2,
        DEAD                = 3,
    }

    /// <summary>
    /// This is cached and reused by every flash loop.
    /// </summary>
    WaitForSeconds deadLoop = new WaitForSeconds(0.1f);
    IEnumerator Co_DirectionHit()
    {
        // Each RGB channel is inverted (1 minus the value). Alpha uses the Color default of 1.
        Color invert = new Color(-1f * _originColor.r + 1f, -1f * _originColor.g + 1f, -1f * _originColor.b + 1);

        while ( true )
        {
            float elapsed = 0f;
            while (elapsed < _rotTime)
            {
                _srIcon.color = Color.Lerp(invert, _originColor, elapsed / _rotTime);
                elapsed += Time.deltaTime;
                yield return null;
            }

            yield return deadLoop;

            // A living enemy flashes once and exits. A dead one keeps flashing until
            // SetState(NONE) stops all coroutines.
            if (_state != STATE.DEAD)
                break;
        }

        _srIcon.color = _originColor;
    }

    IEnumerator CoOnDead(bool isCritical)
    {
        SetState(STATE.DEAD);

        if (_coRotate != null)
            StopCoroutine(_coRotate);
        // The root's facing is moved onto the icon and the root is zeroed, so the look is
        // unchanged while the icon spins on its own.
        _goIcon.transform.localEulerAngles = _tr.localEulerAngles;
        _tr.localEulerAngles = Vector3.zero;

		// The icon keeps its x and y but is set to local z -10.
		_goIcon.transform.localPosition = new Vector3 (_goIcon.transform.localPosition.x, _goIcon.transform.localPosition.y, - 10.0f );


        // Each death re-rolls its motion. The field defaults below only matter before the first
        // death.
        _DEAD_MOVE_SPEED_ACCEL = UnityEngine.Random.Range(_DEAD_MOVE_SPEED_ACCEL_MIN, _DEAD_MOVE_SPEED_ACCEL_MAX);
        _DEAD_MOVE_SPEED = UnityEngine.Random.Range(_DEAD_MOVE_SPEED_MIN, _DEAD_MOVE_SPEED_MAX);
        _DEAD_ROTATE_SPEED = UnityEngine.Random.Range(_DEAD_ROTATE_SPEED_MIN, _DEAD_ROTATE_SPEED_MAX);
        _DEAD_SIZE_UP_VALUE = UnityEngine.Random.Range(_DEAD_SIZE_UP_VALUE_MIN, _DEAD_SIZE_UP_VALUE_MAX);
        _DEAD_SIZE_UP_ACCEL = UnityEngine.Random.Range(_DEAD_SIZE_UP_ACCEL_MIN, _DEAD_SIZE_UP_ACCEL_MAX);

        // A critical kill spins and grows five times faster.
        if (isCritical)
        {
            _DEAD_ROTATE_SPEED *= 5f;
            _DEAD_SIZE_UP_VALUE *= 5f;
            _DEAD_SIZE_UP_ACCEL *= 5f;
        }

        // Range(0, 2) returns 0 or 1, which gives a 50% chance of spinning the other way.
        int sign = UnityEngine.Random.Range(0, 2);
        if( sign > 0 )
        {
            _DEAD_ROTATE_SPEED *= -1f;
        }

        // The unit is parked after two seconds, unless PlayDeadMove's scale check does it first.
        yield return new WaitForSeconds(2f);

        SetState(STATE.NONE);
    }

    const float _DEAD_MOVE_SPEED_ACCEL_MIN = 0f;
    const float _DEAD_MOVE_SPEED_ACCEL_MAX = 25f;
    float _DEAD_MOVE_SPEED_ACCEL = 25f;


    const float _DEAD_MOVE_SPEED_MIN = 100f;
    const float _DEAD_MOVE_SPEED_MAX = 200f;
    float _DEAD_MOVE_SPEED = 100f;

    const float _DEAD_ROTATE_SPEED_MIN = 100f;
    const float _DEAD_ROTATE_SPEED_MAX = 200f;
    float _DEAD_ROTATE_SPEED = 100f;

    const float _DEAD_SIZE_UP_VALUE_MIN = 0.1f;
    const float _DEAD_SIZE_UP_VALUE_MAX = 0.2f;
    float _DEAD_SIZE_UP_VALUE = 0.25f; 

    const float _DEAD_SIZE_UP_ACCEL_MIN = 0.01f;
    const float _DEAD_SIZE_UP_ACCEL_MAX = 0.05f;
    float _DEAD_SIZE_UP_ACCEL = 0.1f;

    Vector3 _dirDead = Vector3.zero;

    void PlayDeadMove()
    {
        float deltaTime = Time.deltaTime;

        // Acceleration is added once per frame, not scaled by time. Speed 100 with accel 20 gives
        // 120 units per second on the first frame.
        _DEAD_MOVE_SPEED += _DEAD_MOVE_SPEED_ACCEL;

        float moveAmount = _DEAD_MOVE_SPEED * deltaTime;

        _goIcon.transform.localPosition = new Vector3(_goIcon.transform.localPosition.x + _dirDead.x * moveAmount,
                                                        _goIcon.transform.localPosition.y + _dirDead.y * moveAmount,
                                                        _goIcon.transform.localPosition.z);


        float rotAmount = _DEAD_ROTATE_SPEED * deltaTime;
        _goIcon.transform.localEulerAngles = new Vector3(0f, 0f, _goIcon.transform.localEulerAngles.z + rotAmount);


        // Growth accelerates the same way, and only x and y scale.
        _DEAD_SIZE_UP_VALUE += _DEAD_SIZE_UP_ACCEL;
        float scaleAmount = _DEAD_SIZE_UP_VALUE * deltaTime;
        _goIcon.transform.localScale = new Vector3(_goIcon.transform.localScale.x + scaleAmount,
                                                    _goIcon.transform.localScale.y + scaleAmount,
                                                    _goIcon.transform.localScale.z);

        // Once the icon passes 30 times its scale, the death ends early.
        if( _goIcon.transform.localScale.x > 30f)
        {
            SetState(STATE.NONE);
        }
    }
}
