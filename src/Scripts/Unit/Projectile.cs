/*
 * Pooled projectile. Create loads the unit's prefab once, and Initialize reuses it by copying the
 * unit's stats and rolling a critical. In SPAWN it waits for the spawn animation, then in MOVE it
 * homes on its target with acceleration. Hitting or losing the target sets NONE, which disables
 * Update and deactivates the object until the next Initialize.
 */
using UnityEngine;


public class Projectile : MonoBehaviour
{
	public enum STATE
	{
		NONE,
		SPAWN,
		MOVE
	};
	public STATE _state { get; private set; }
	public enum TYPE
	{
		NORMAL,
		BOUNCE,
	};
	public TYPE _type { get; private set; }

	private GameScene _gameScene;
	public Enemy _target;
	private float _speed;
	private float _accel;
	public double _damage;
	public bool _isCritical;
	public int _level;
	public Transform _tr;
	public GameObject _go;
	public SpriteRenderer _sr;
	private Animation _aniSpawn;

	public static Projectile Create( int unitID, GameObject goParent)
	{
		string resPath = DataManager.Instance._dicUnitInfo[unitID].projectileResource;
        GameObject goLocal = ResourceManager.Instantiate(resPath, goParent);
        goLocal.transform.localScale = Vector3.one * Settings._prefabScale;
		Projectile bullet = goLocal.AddComponent<Projectile>();
		bullet._go = goLocal;
		bullet._tr = goLocal.transform;
		bullet._sr = util.GetComponent<SpriteRenderer> (goLocal, "ico");
		
		return bullet;
	}

	public void Initialize( Unit unit, GameScene gameScene, Enemy target)
	{
		gameObject.SetActive (true);
		// The null path makes this read the Animation on the projectile's own object, which the
		// SPAWN state polls.
		_aniSpawn = util.GetComponent<Animation> (gameObject, null);
		_gameScene = gameScene;
		_target = target;
		_level = unit._level;
		_speed = unit._projectileSpeed;
		_accel = unit._projectileAccel;
		_damage = unit._attackPower;
		_sr.color = gameutil.GetLevelColor (unit._level);

		// 크리티컬 계산
		if (unit._criticalRatio >= Random.Range (0f, 1f)) {
			_damage *= unit._criticalDamage;
			_isCritical = true;
		} else {
			_isCritical = false;
		}
	}

	public void SetState( STATE state)
	{
		_state = state;
		// Update runs only in SPAWN or MOVE. NONE also deactivates the whole object.
		enabled = _state != STATE.NONE;
		if (state == STATE.NONE)
			gameObject.SetActive (false);
	}

	protected virtual void Update()
	{
		switch (_state) {
		case STATE.MOVE:
			PlayMove ();
			break;
		case STATE.SPAWN:
			if (_aniSpawn.isPlaying == false)
				SetState (STATE.MOVE);
			break;
		}
	}

	void PlayMove()
	{
		// 공격 대상이 없으면 자동 소멸
		if (_target._state == Enemy.STATE.NONE) {
			SetState (STATE.NONE);
			return;
		}

		float distance = Vector3.Distance (_target._tr.localPosition, _tr.localPosition);
		// Speed grows by accel × deltaTime each frame before the step. When the step reaches or
		// passes the remaining distance, the hit happens instead of the move, so the projectile
		// never overshoots.
		_speed += Time.deltaTime * _accel;
		float distance2 = Time.deltaTime * _speed;
		Vector3 posMove = Vector3.MoveTowards(_tr.localPosition, _target._tr.localPosition, distance2);
		if (distance2 >= distance) {
			OnHit ();
			return;
		}
		_tr.localPosition = posMove;
	}

	void OnHit()
	{
		if (_target != null) {
			_target.OnHit( this);
			// 타겟 팅검
			if (_type == TYPE.BOUNCE) {
				Enemy next = _gameScene.FindEnemy (_target._tr, 400f);
				if (next != null) {
				}
			}
		}
		// Setting NONE also returns the object to its inactive, reusable state.
		SetState (STATE.NONE);
		// Parks the inactive projectile far away from the play area.
		_tr.localPosition = new Vector3 (10000f, 10000f, 0f);
	}
}
