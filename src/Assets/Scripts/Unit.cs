/*
 * Runs one placed unit that sits on a Block, shoots projectiles at living enemies while PLAYING
 * and can be dragged to another block. Update dispatches on _state. Dragging springs the unit
 * toward the touch point, and release picks a landing block and springs there. OnDragFinished then
 * returns the unit, moves it to an empty block or merges it into a unit of the same level. Combat
 * stats are recomputed on each read from UnitInfo data, the level and StageHelper buffs.
 */
using System.Collections;
using Random = UnityEngine.Random;
using UnityEngine;

[System.Serializable]
public class Unit : MonoBehaviour
{
    public enum STATE
    {
        NONE,
        SPAWN,
        PLAYING,
        DRAGGING,
        LANDING,
    }

    public GameObject _go;
    public Transform _tr;
    public Block _block { get; private set; }
    GameScene _gameScene;
    public int _level = 1;
    public float _projectileSpeed { get { return _info.projectileSpeed; } }
    public float _projectileAccel { get { return _info.projectileAccel; } }
    /// <summary>
    /// Seconds between shots, found as the base duration divided by the buff ratio and never below
    /// 0.2. A base of 1.0 with ratio 2 gives 0.5; with ratio 10 it would be 0.1, so 0.2 is used.
    /// </summary>
    public float _attackDuration {
        get { 
            float buffedValue = _info.attackDuration / StageHelper._attackDurationBuffRatio;
            return System.Math.Max(0.2f, buffedValue);
        }
    }
    /// <summary>
    /// Grows geometrically with level as (base + flat bonus) times _powerSeed^(level-1) times the
    /// buff ratio. Base 10, bonus 0, seed 2, level 3 and ratio 1 give 10 × 4 = 40.
    /// </summary>
    public double _attackPower
    {
        get
        {
            double basePower = _info.attackPower + StageHelper._attackPowerPlus;
            double powered =  basePower * System.Math.Pow(_powerSeed, (_level- 1));
            return powered * StageHelper._attackPowerBuffRatio;
        }
    }
    /// <summary>
    /// Chance of a critical hit, capped at 1.
    /// </summary>
    public float _criticalRatio { get { return Mathf.Min(1, _info.criticalRatio + StageHelper._criticalBuffRatio); } }
    /// <summary>
    /// Critical multiplier, drawn fresh on every read from a percent range, so 150 to 200 yields
    /// 1.5 to 2.0.
    /// </summary>
    public float _criticalDamage { get { return (Random.Range(_info.criticalDamageMin, _info.criticalDamageMax + StageHelper._criticalDamageMaxRatio) * 0.01f); } }
    public Enemy _target;
    public bool _isLock;

    public STATE _state { get; private set; }
    public int _id { get; private set; }
    public UnitInfo _info { get; private set; }

    public UI_UnitInfo _ui { get; private set; }

    /// <summary>
    /// Time counted toward the next shot; _fireDelay adds a small random gap to each shot.
    /// </summary>
    float _fireElapsed;
    float _fireDelay;
    /// <summary>
    /// Per-level power multiplier, copied from stage design data in Initialize.
    /// </summary>
    double _powerSeed;

    /// <summary>
    /// Block chosen when a drag ends; OnDragFinished compares it with _block.
    /// </summary>
    public Block _blockTarget;

    private class Comp
    {
        public Transform _pivotBody;
        public Transform _pivotFire;
        public Transform _pivotFireEffect;
        public Animation _aniSpawn;
        public Animation _aniFire;
    }
    
    private Comp _c = new Comp();

    public static Unit Create(int id, GameObject goParent)
    {
        // The resource path comes from the unit's data entry, so the id must exist in
        // _dicUnitInfo.
        var path = DataManager.Instance._dicUnitInfo[id].unitResource;
        var go = ResourceManager.Instantiate(path, goParent);
        go.transform.localScale = Vector3.one * Settings._prefabScale;

        var unit = go.AddComponent<Unit>();
        unit._tr = go.transform;
        unit._go = go;

        return unit;
    }

    void InitComponent()
    {
        _c._pivotBody = util.Find(gameObject, "body").transform;
        _c._pivotFire = util.Find(gameObject, "body/ani/canon/pivotFire").transform;
        _c._pivotFireEffect = util.Find(gameObject, "body/ani/canon/pivotFire/effect").transform;
        _c._aniSpawn = util.GetComponent<Animation>(_c._pivotBody.gameObject, null);
        _c._aniFire = util.GetComponent<Animation>(_c._pivotBody.gameObject, "ani");
    }

    public void Initialize(GameScene gameScene, int id, Block block)
    {
        InitComponent();

        // The overlay is created only once, so a unit initialized again keeps the same
        // UI_UnitInfo.
        if (_ui == null)
        {
            _ui = UI_UnitInfo.Create(gameScene._ui._pivotUnitInfo);
            _ui.Initialize();
        }
        _powerSeed = DataManager.Instance._stageDesignInfo.addUnitAttackPowerPerLevel;
        _id = id;
        _gameScene = gameScene;
        _block = block;
        // A random start between -1 and 1 seconds staggers the first shot, so units placed
        // together do not fire in step.
        _fireElapsed = Random.Range(-1f, 1f);

        _info = DataManager.Instance._dicUnitInfo[_id];
        // The block and overlay are linked only after _info is set.
        block.SetUnit(this);
        _ui.SetUnit(this);

        UIEventListener.Get(util.Find(gameObject, "collider")).onClick = OnClick_collider;
        UIEventListener.Get(util.Find(gameObject, "collider")).onDoubleClick = OnDoubleClick_collider;
        UIEventListener.Get(util.Find(gameObject, "collider")).onDragStart = OnDragStart_collider;
        UIEventListener.Get(util.Find(gameObject, "collider")).onDragEnd = OnDragEnd_collider;
        UIEventListener.Get(util.Find(gameObject, "collider")).onDrag = OnDrag_collider;
    }

    public void SetLevel(int level)
    {
        _level = level;
        _ui.Refresh();
    }

    public void SetState(STATE state)
    {
        _state = state;

        // NONE detaches the unit from its block and hides both overlay and unit. Deactivating the
        // GameObject also stops a running spawn coroutine.
        if (state == STATE.NONE)
        {
            _block = null;
            _ui.SetUnit(null);
            _go.SetActive(false);
        }
        else if (state == STATE.SPAWN)
        {
            _go.SetActive(true);
            StartCoroutine(Co_Spawn());
        }
        else if (state == STATE.PLAYING)
        {

        }
    }

    IEnumerator Co_Spawn()
    {
        _c._aniSpawn.Play("Pop1");
        yield return new WaitForSeconds(_c._aniSpawn["Pop1"].length);
        // Advances only if nothing changed the state during the animation, so a drag or removal
        // that starts mid-spawn is kept.
        if (_state == STATE.SPAWN)
            SetState( STATE.PLAYING );
    }

    void Update()
    {
        switch(_state)
        {
            case STATE.PLAYING:
                Play();
                break;
            case STATE.DRAGGING:
                Drag();
                _ui.Refresh();
                break;
            case STATE.LANDING:
                _ui.Refresh();
                break;
        }
    }

    /// <summary>
    /// Moves the scene's touch pivot to the touch point and springs the unit toward it. onFinished
    /// is cleared so that reaching the pivot during a drag runs no landing logic.
    /// </summary>
    void Drag()
    {
        Vector3 mouse = InputManager.Instance._posScreenTouchLast;
        Vector3 worldPos = InputManager.Instance._camera.ScreenToWorldPoint(mouse);
        worldPos.z = 0;
        _gameScene._pivotTouch.transform.position = worldPos;
        var sp = util.GetOrAddComponent<WT_SpringPosition>(gameObject);
        sp.target = _gameScene._pivotTouch.transform.localPosition;
        sp._minSqrMagnitude = 0f;
        sp.enabled = true;
        sp.onFinished = null;
    }

    /// <summary>
    /// Runs when the landing spring finishes. A drop on its own block resumes play, and an empty
    /// target takes the unit. An occupied target, which OnDragEnd_collider limits to the same
    /// level, gains one level, replays its spawn and raises ON_UNIT_FUSION, while this unit goes to
    /// NONE; a level 2 dropped on a level 2 leaves one level 3.
    /// </summary>
    void OnDragFinished()
    {
        if (_state == STATE.LANDING)
        {
            if (_block._index == _blockTarget._index)
            {
                _blockTarget.SetState(Block.STATE.NONE);
                SetState(STATE.PLAYING);
            }
            else
            {
                // The old block is emptied before either the move or the merge.
                _block.SetUnit(null);
                _block.SetState(Block.STATE.NONE);
                _block = null;

                if (_blockTarget._unit == null)
                {
                    _blockTarget.SetUnit(this);
                    _blockTarget.SetState(Block.STATE.NONE);
                    _block = _blockTarget;
                    SetState(STATE.PLAYING);
                }
                else
                {
                    _blockTarget.SetState(Block.STATE.NONE);
                    _blockTarget._unit.SetLevel(_blockTarget._unit._level + 1);
                    _blockTarget._unit.SetState(STATE.SPAWN);
                    EH.Send( EH.ON_UNIT_FUSION, _blockTarget._unit );
                    SetState(STATE.NONE);
                }
            }
        }
        // The scene is told in every case, including when the state was no longer LANDING.
        _gameScene.OnLandingFinished(this);
        _ui.Refresh();
    }

    void Play()
    {
        // A unit that is off its block snaps back onto it and skips firing this frame.
        if (_tr.position != _block._tr.position)
        {
            _tr.position = _block._tr.position;
            _ui.Refresh();
            return;
        }

        _target = GetProperTarget();

        if (_target == null)
            return;

        // A shot fires once the elapsed time passes the attack duration plus the 0 to 0.1 second
        // random delay. The timer advances only while a target exists.
        if (_fireElapsed > (_attackDuration + _fireDelay) )
        {
            _fireElapsed = 0f;
            _fireDelay = Random.Range(0f, 0.1f);
            Fire();
        }
            
        _fireElapsed += Time.deltaTime;
    }

    /// <summary>
    /// Expected damage per second, found as the non-critical share plus the critical share, divided
    /// by attack duration. Power 40, crit ratio 0.25, multiplier 2 and duration 0.5 give (30 + 20)
    /// / 0.5 = 100. The multiplier is random on each read, so results vary between calls.
    /// </summary>
    public double GetDps()
    {
        double normalDamage = _attackPower * (1 - _criticalRatio);
        double criticalDamage = _attackPower * _criticalDamage * _criticalRatio;
        double dps =  (normalDamage + criticalDamage) / _attackDuration;

        return dps;
    }

    void Fire()
    {
        _fireElapsed = 0;
        Projectile projectile = _gameScene.GetEmptyProjectile(this);
        projectile._tr.position = _c._pivotFire.position;
        projectile.Initialize(this, _gameScene, _target);
        projectile.SetState(Projectile.STATE.SPAWN);
        _c._aniFire.Play();
        // Turning the effect off and then on restarts it even while it is still playing.
        _c._pivotFireEffect.gameObject.SetActive(false);
        _c._pivotFireEffect.gameObject.SetActive(true);
    }

    Enemy GetProperTarget()
    {
        // Keeps the current target while the scene reports it alive, else asks for a random living
        // enemy; Play skips firing when the result is null.
        if (_gameScene.IsAlive(_target))
            return _target;

        return _gameScene.GetRandomAlivedEnemy();
    }

    void OnDragStart_collider(GameObject go)
    {
        if (_isLock)
            return;

        _gameScene._onDragUnit = this;
        SetState(STATE.DRAGGING);
        // Highlights units of this unit's level, and the -1 sent on drag end clears it.
        _gameScene._ui.SetActiveUnitHighlight(_level);
    }

    void OnDragEnd_collider(GameObject go)
    {
        if (_isLock)
            return;

        _gameScene._onDragUnit = null;
        SetState(STATE.LANDING);

        _gameScene._ui.SetActiveUnitHighlight(-1);

        Vector3 mouse = InputManager.Instance._posScreenTouchLast;
        Vector3 worldPos = InputManager.Instance._camera.ScreenToWorldPoint(mouse);
        worldPos.z = 0;
        _blockTarget = _gameScene._map.GetNearestBlock(worldPos);

        // With no block under the drop point, or a block holding a unit of another level, the unit
        // goes back to its own block.
        if (_blockTarget == null)
        {
            _blockTarget = _block;
        }
        else if( _blockTarget._unit != null && _blockTarget._unit._level != _level)
        {
            _blockTarget = _block;
        }

        ProcessLanding();
    }

    /// <summary>
    /// Marks the target block as LANDING and springs the unit to it, and OnDragFinished runs when
    /// the spring finishes. _blockTarget must be set first.
    /// </summary>
    public void ProcessLanding()
    {
        _blockTarget.SetState(Block.STATE.LANDING);
        var sp = util.GetOrAddComponent<WT_SpringPosition>(gameObject);
        sp.target = _blockTarget._tr.position;
        sp._minSqrMagnitude = 100f;
        sp.enabled = true;
        sp.onFinished = OnDragFinished;
    }

    void OnDrag_collider(GameObject go, Vector2 delta)
    {
    }

    void OnClick_collider(GameObject go)
    {
    }

    void OnDoubleClick_collider(GameObject go)
    {
    }
}
