/*
 * Runs one play session: it builds the scene, loads or starts a save, and then drives a round loop
 * of spawning enemies, waiting for the clear and moving the round and stage on. Initialize loads
 * saved data or calls InitNewGame, then StartGame, and Co_Start moves the state to START after a
 * one-second delay. SetState starts Co_SpawnEnemy, which queues and spawns enemies and moves to
 * WAIT_CLEAR; Update sets CLEAR once the queue and the alive set are both empty. Units, enemies
 * and projectiles are pooled in lists and reused when their state is NONE. Progress lives in the
 * shared InGameData held by GameGlobal.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;


public class GameScene : MonoBehaviour
{
    public GameObject _pivotTouch;

	private IngameMain _ingameMain;
    /// <summary>
    /// Reads through to the global in-game data on every access, so a save loaded in Initialize
    /// replaces what this property returns.
    /// </summary>
    private InGameData _data { get { return GameGlobal.Instance._ingameData; } }
	public List<Unit> _lstUnit = new List<Unit>();
	/// <summary>
	/// One pooled enemy list per enemy stage; Initialize rebuilds the keys from the enemy info
	/// table.
	/// </summary>
	public Dictionary<int, List<Enemy>> _dicEnemyList = new Dictionary<int, List<Enemy>>();
	public List<Projectile> _lstProjectile = new List<Projectile>();
	/// <summary>
	/// Enemies still waiting to spawn this round; IsClear and GetEnemyTotalHP both read it, so it
	/// must be cleared whenever a round is cut short.
	/// </summary>
	public Queue<WillSpawnEnemyInfo> _queueWillSpawnEnemyInfo = new Queue<WillSpawnEnemyInfo>();
	/// <summary>
	/// Sequence numbers of enemies spawned this round that have not died; the round clears only
	/// when this set and the spawn queue are both empty.
	/// </summary>
	public HashSet<long> _hsAliveEnemySeq = new HashSet<long>();
	public Map _map { get; private set; }

	public GameObject _pivotProjectile { get; private set; }
	public GameObject _pivotEnemy { get; private set; }
	public GameObject _pivotUnit { get; private set; }
	public GameObject _pivotGame { get { return GameGlobal.Instance._goPivotGame; } }
	public GameObject _pivotMap { get; private set; }
	public GameObject _pivotEffect { get; private set; }

	/// <summary>
	/// The pool for the current stage, found through StageHelper's enemy-stage mapping; indexing
	/// throws if that stage has no key in _dicEnemyList.
	/// </summary>
	public List<Enemy> _lstEnemy
	{
		get
		{
			int stage = StageHelper.GetEnemyStage (StageHelper._curStage);
			return _dicEnemyList [stage];
		}
	}

	public UI_Game _ui { get; private set; }

	/// <summary>
	/// The last round of a stage is the boss round, for example round 10 of 10.
	/// </summary>
	private bool _isBoss { get { return _data._curRound == _data._maxRound; } }

	/// <summary>
	/// Seconds since the round entered START; Update uses it as the boss timer.
	/// </summary>
	public float _elapsedRound;
	public STATE _state = STATE.NONE;
	/// <summary>
	/// Grows across rounds and is never reset here, so sequence numbers from an earlier round never
	/// match an enemy in the current one.
	/// </summary>
	public long _spawnedEnemySeq;
	public Unit _onDragUnit;

	public struct WillSpawnEnemyInfo
	{
		public bool isMimic;
		public bool isBoss;

		public WillSpawnEnemyInfo(bool isMimic, bool isBoss)
		{
			this.isMimic = isMimic;
			this.isBoss = isBoss;
		}
	}

	public enum STATE
	{
		NONE = 0,
		START,
		SPAWN,
		WAIT_CLEAR,
		CLEAR,
		END,
	}

	public void Initialize()
	{
		// The component is re-enabled so Update runs again on a repeated Initialize.
		this.enabled = true;
		// The scene prefab and the UI are created only on the first call; later calls reuse them
		// and only reset the cameras, audio, map hookup and game data.
		if(_ingameMain == null)
		{
			GameObject goIngameMain =  ResourceManager.Instantiate ("Prefab/IngameMain", null);
			GameGlobal.Instance._goPivotGame = goIngameMain;
			_ingameMain = goIngameMain.AddComponent<IngameMain> ();
			_ingameMain.Initialize ();

            PopupManager.Initialize();
        }

        InputManager.Instance._camera = util.GetComponent<Camera>(_ingameMain.gameObject, "MainCam");
        InputManager.Instance._camera.orthographicSize = Settings._cameraSize;
        util.GetComponent<Camera>(_ingameMain.gameObject, "EffectCam").orthographicSize = Settings._cameraSize;

        GameGlobal.Instance._gameScene = this;

        SoundManager.Instance.SetVolumeBgm(PlayerPrefs.GetFloat(PlayerPrefabsKey.VOLUME_BGM, Define.DEFAULT_BGM_VOLUME));
        SoundManager.Instance.PlayBgm("Sound/Ring02");
        SoundManager.Instance.SetVolume(PlayerPrefs.GetFloat(PlayerPrefabsKey.VOLUME_SOUND, Define.DEFAULT_SOUND_VOLUME));

        if(_ui == null)
        {
            GameObject goUI = ResourceManager.Instantiate("Prefab/UI/UI_Game", GameGlobal.Instance._pivotUIRoot);
            _ui = goUI.AddComponent<UI_Game>();
            _ui.Initialize(this);

            if(Settings._useDebug)
            {
                GameObject uiDebug = ResourceManager.Instantiate("Prefab/UI/UI_Debug", GameGlobal.Instance._pivotUIRoot);
                UI_Debug debug = uiDebug.AddComponent<UI_Debug>();
                debug.Initialize();
            }
        }

        InitMap();

        // Each enemy stage value in the info table must be unique, because Dictionary.Add throws
        // on a duplicate key.
        _dicEnemyList.Clear();
        foreach (KeyValuePair<int, EnemyInfo> item in DataManager.Instance._dicEnemyInfo)
        {
            _dicEnemyList.Add(item.Value.stage, new List<Enemy>());
        }

        // No saved JSON means a fresh game; otherwise the save is parsed and the runtime objects
        // are rebuilt from it.
        string jsonData = PlayerPrefs.GetString(PlayerPrefabsKey.INGAME_DATA, string.Empty);
        if (string.IsNullOrEmpty(jsonData))
        {
            InitNewGame();
            StartGame();
        }
        else
        {
            try
            {
                GameGlobal.Instance._ingameData = JsonUtility.FromJson<InGameData>(jsonData);
                // A save may lack skills or achievements that exist in the data tables, so the
                // missing entries are added at level 0 and saved levels are kept.
                AddPassiveSkills();
                AddAchivements();
                for (int index = 0; index < _data._lstActiveSkill.Count; index++)
                {
                    _ui.SetActiveSkill(index, _data._lstActiveSkill[index]);
                }

                // Each saved unit is placed back on its saved block index; an index past the block
                // list gives no unit, and that entry is skipped.
                foreach (var item in _data._lstUnitData)
                {
                    Unit unit = GetEmptyUnit(item._unitId, item._blockIndex);
                    if (unit != null)
                    {
                        unit.SetState(Unit.STATE.SPAWN);
                        unit.SetLevel(item._unitLevel);
                    }
                }
            }
            catch (Exception e)
            {
                WTLog.LogError(e);
                InitNewGame();
            }
            finally
            {
                // StartGame runs in finally, so it is reached whether the restore succeeded or
                // fell back to a new game.
                StartGame();
            }
        }
    }

    private void InitMap()
    {
		_pivotEnemy = util.Find (_pivotGame, "pivotEnemy");
		_pivotUnit = util.Find (_pivotGame, "pivotUnit");
        _pivotProjectile = util.Find(_pivotGame, "pivotProjectile");
        _pivotEffect = util.Find(_pivotGame, "pivotEffect");
		_pivotTouch = util.Find (_pivotGame, "pivotTouch");
		_pivotMap = util.Find (_pivotGame, "pivotMap");

		// Only the map info chosen by this id changes; the prefab path is fixed.
		int mapID = Settings._mapID;
		string path = string.Format ("Prefab/Map/Map");
		// The map is built once; later Initialize calls only refresh the pivots and the click
		// handler.
		if (_map == null) {
			GameObject goMap = ResourceManager.Instantiate (path, _pivotMap);
			_map = goMap.AddComponent<Map> ();
			_map.LoadMap (DataManager.Instance._dicMapInfo [mapID]);
		}

		// A click on the empty floor clears range displays and the selected unit's stats through
		// OnClick_Bg.
		UIEventListener.Get (util.Find (_pivotGame, "floorCollider")).onClick = OnClick_Bg;
    }

    private void StartGame()
    {
        EH.ON_GAMESCENE_START.Invoke();

        PreCreate();

        AchivementHelper.Initialize();
        StartCoroutine (Co_Start());
	}

    /// <summary>
    /// The one-second wait lets the scene settle before the first round and the unit spawner start.
    /// </summary>
    private IEnumerator Co_Start()
    {
        yield return new WaitForSeconds(1.0f);
        StageHelper.RefreshBuff();
        ClickBuffManager.Instance.Initialize();
        SetState(STATE.START);
        StartCoroutine ("Co_SpawnNewUnit");
    }

	private void PreCreate()
	{
	}

	/// <summary>
	/// F11 spawns a level-1 unit on a random free spawn block, and F10 plays 40 fire sounds at
	/// once.
	/// </summary>
	void Update()
	{
		if (Input.GetKeyDown (KeyCode.F11)) {
			Unit unit = GetEmptyUnit (1);
			if (unit != null) {
                unit.SetLevel(1);
				unit.SetState (Unit.STATE.SPAWN);
			}
		}
		if (Input.GetKeyDown (KeyCode.F10)) 
		{
			for (int i = 0; i < 40; i++) {
				SoundManager.Instance.Play(SoundManager.SOUND_TYPE.FIRE, "Sound/Ring03", 1.0f, 1.0f);
			}
		}

		// Active skills advance by RealTime.deltaTime, while the round timer below uses
		// Time.deltaTime.
		foreach (var item in _data._lstActiveSkill)
		{
			item.OnUpdate (RealTime.deltaTime);
		}

        // IsClear also requires WAIT_CLEAR, so during SPAWN this check always returns false.
        if (_state == STATE.SPAWN || _state == STATE.WAIT_CLEAR)
		{
			if (IsClear())
			{
				SetState(STATE.CLEAR);
			}
		}

        // When the boss round runs past the time limit, the game drops back one round. For
        // example, with a 30 second limit the UI shows 30 minus the elapsed time and ToPrevRound
        // fires after 30 seconds.
        if(_isBoss)
        {
            _ui.SetBossTime(Settings._bossTimeLimit - _elapsedRound);
            if(_elapsedRound > Settings._bossTimeLimit)
            {
                ToPrevRound();
            }
        }     

        _elapsedRound += Time.deltaTime;
        
    }

    /// <summary>
    /// The state changes chain: START passes straight on to SPAWN, and CLEAR decides the next round
    /// and re-enters START.
    /// </summary>
    private void SetState(STATE state)
	{
		_state = state;

		if (state == STATE.START)
        {
            _elapsedRound = 0;

            // StartCoroutine runs Co_SpawnEnemy up to its first wait before returning, so the
            // queue is filled and the first enemy spawned before the HP total below is taken.
            StartCoroutine("Co_SpawnEnemy");
			double totalHp = GetEnemyTotalHP();
            _ui.RefreshStage();
            _ui.SetEnemyHP(totalHp, totalHp);

            _ui.DirectionRound();

            SetState(STATE.SPAWN);
            // The game is saved at the start of every round.
            GameGlobal.Instance.SaveIngameData();
        }
		else if(state == STATE.CLEAR)
        {
            // After a boss clear the stage moves on. A normal clear moves the round on only while
            // a boss try is not pending; with _canTryBoss set, the same round repeats until
            // ToNextRound is called.
            if (_isBoss)
            {
                IncreaseRound();
                _ui.DirectionBossSuccess();
            }
            else if(_data._canTryBoss == false)
            {
                IncreaseRound();
            }

            SetState(STATE.START);
        }
	}

    /// <summary>
    /// The stage bonus is paid only for stages listed in the artifact stage table.
    /// </summary>
    private void IncreaseBonusGas()
    {
        if (DataManager.Instance._dicArtifactStageInfo.ContainsKey(_data._curStage) == false)
            return;

        long bonusGas = DataManager.Instance._dicArtifactStageInfo[_data._curStage].bonusGas;
        _data._gas += bonusGas;
        _ui.RefreshWallet();
        PopupManager.ShowToastWallet(ITEM_TYPE.GAS, bonusGas);
    }

    /// <summary>
    /// When the current round is the last one, the stage moves on, the round resets to 1 and the
    /// boss flag is cleared. Otherwise the round rises, and reaching the boss round sets
    /// _canTryBoss. For example, with 10 rounds, round 9 goes to 10 and sets the flag, and round 10
    /// goes to stage+1, round 1.
    /// </summary>
    private void IncreaseRound()
    {
        if (_data._curRound >= _data._maxRound)
        {
            int oldStage = _data._curStage;
            _data._curStage++;
            _data._curRound = 1;
            _data._canTryBoss = false;

            // The bonus is read after _curStage was raised, so the stage just reached selects the
            // bonus row.
            IncreaseBonusGas();

            // old stage clear
            EH.Send(EH.ON_STAGE_CLEAR, oldStage);
        }
        else
        {
            _data._curRound++;

            if(_isBoss)
            {
                _data._canTryBoss = true;
            }
        }

        StageHelper.RefreshBuff();
    }

    public void ClearProjectile()
    {
        foreach (var item in _lstProjectile)
        {
            item.SetState(Projectile.STATE.NONE);
        }
    }

	/// <summary>
	/// This cuts the current round short. The spawner is stopped and the queue and alive set are
	/// emptied before pooled enemies are returned to NONE, so the round cannot clear on stale data.
	/// </summary>
	public void ToNextRound()
	{
        StopCoroutine ("Co_SpawnEnemy");
        _queueWillSpawnEnemyInfo.Clear();
        _hsAliveEnemySeq.Clear();
        foreach (var item in _lstEnemy)
        {
            if(item._state != Enemy.STATE.NONE)
            {
                item.SetState(Enemy.STATE.NONE);
            }
        }

        IncreaseRound();
		SetState (STATE.START);
    }

    /// <summary>
    /// Used when the boss timer runs out. It does the same teardown as ToNextRound but lowers the
    /// round by one, so the boss round is left while _canTryBoss stays set.
    /// </summary>
    public void ToPrevRound()
    {
        StopCoroutine("Co_SpawnEnemy");
        _queueWillSpawnEnemyInfo.Clear();
        _hsAliveEnemySeq.Clear();
        foreach (var item in _lstEnemy)
        {
            if (item._state != Enemy.STATE.NONE)
            {
                item.SetState(Enemy.STATE.NONE);
            }
        }

        _data._curRound--;
        SetState(STATE.START);
         
        _ui.DirectionBossFail();
        EH.Send(EH.ON_BOSS_FAIL);
    }

    /// <summary>
    /// Sorts playing units by level and takes the first adjacent pair with equal levels in which at
    /// least one unit is on a spawn block. The unit on the spawn block, or rhs if both are, lands
    /// on the other unit's block. Only one pair is handled per call, and true means a landing is
    /// now in flight.
    /// </summary>
    private bool ProcessAutoDrag()
    {
        _lstUnitAutoDrag.Clear();

        foreach (var unit in _lstUnit)
        {
            if (unit._state != Unit.STATE.PLAYING) continue;
            _lstUnitAutoDrag.Add(unit);
        }

        _lstUnitAutoDrag.Sort(delegate (Unit lhs, Unit rhs) { return lhs._level.CompareTo(rhs._level); });
        for(int i = 0;i < _lstUnitAutoDrag.Count - 1;++i)
        {
            Unit lhs = _lstUnitAutoDrag[i];
            Unit rhs = _lstUnitAutoDrag[i + 1];

            if (lhs._level != rhs._level) continue;

            // Pairs where neither unit sits on a spawn block are left alone.
            if (lhs._block._blockInfo.type != BLOCK_TYPE.UNIT_SPAWN && rhs._block._blockInfo.type != BLOCK_TYPE.UNIT_SPAWN) continue;

            Unit from = null;
            Unit to = null;
            if (rhs._block._blockInfo.type == BLOCK_TYPE.UNIT_SPAWN)
            {
                from = rhs;
                to = lhs;
            }
            else
            {
                from = lhs;
                to = rhs;
            }

            from._blockTarget = to._block;
            from.SetState(Unit.STATE.LANDING);
            from.ProcessLanding();

            // Co_AutoDrag waits on this flag until OnLandingFinished sets it again.
            _isLandingFinished = false;

            return true;
        }

        return false;
    }

    private bool _isLandingFinished = false;
    public void OnLandingFinished(Unit unit)
    {
        _isLandingFinished = true;
    }

    /// <summary>
    /// The auto-drag coroutine is always stopped first, so repeated calls never run two copies.
    /// Turning it on also restarts the unit spawner, which begins again with its one-second delay.
    /// </summary>
    public void SetActiveAutoDrag(bool flag)
    {
        StopCoroutine("Co_AutoDrag");
        if (flag)
        {
            StartCoroutine("Co_AutoDrag");
            StopCoroutine("Co_SpawnNewUnit");
            StartCoroutine("Co_SpawnNewUnit");
        }
    }

    /// <summary>
    /// The flag starts true so the first pass does not wait. After a merge it polls each frame
    /// until the landing ends and then tries again at once; with nothing to merge it waits half a
    /// second. The loop stops only when auto-drag is no longer active.
    /// </summary>
    private IEnumerator Co_AutoDrag()
    {
        _isLandingFinished = true;
        while (true)
        {
            if (ProcessAutoDrag())
            {
                while(_isLandingFinished == false)
                {
                    yield return null;
                }
                continue;
            }
            else
            {
                yield return new WaitForSeconds(0.5f);
            }

            if (!IsAutoDrag()) yield break;
        }
    }

    /// <summary>
    /// Does nothing when there is no free spawn block. The spawn level's random sequence also
    /// raises the sound pitch; for example, a sequence of 2 gives 0.8 + 0.2 = 1.0.
    /// </summary>
    public void SpawnNewUnit()
    {
        Unit unit = GetEmptyUnit(1);
        if (unit != null)
        {
            unit.SetState(Unit.STATE.SPAWN);
            int spawnRandSequence = 0;
            unit.SetLevel(StageHelper.GetSpawnUnitLevel(out spawnRandSequence));

            // A unit being dragged keeps its level highlight current, since the new unit may share
            // that level.
            if (_onDragUnit != null)
            {
                _ui.SetActiveUnitHighlight(_onDragUnit._level);
            }

            SoundManager.Instance.Play(SoundManager.SOUND_TYPE.SPAWN, "Sound/376968__elmasmalo1__bubble-pop", 0.7f, 0.8f + spawnRandSequence * 0.1f);
            EH.Send(EH.ON_UNIT_SPAWN, unit);
        }
    }

    public bool _debugAutoDrag = false;
    /// <summary>
    /// Auto-drag is active under the debug flag, during any fever, or while a FUSION click buff is
    /// on.
    /// </summary>
    private bool IsAutoDrag()
    {
        if (_debugAutoDrag) return true;

        if (IsFever()) return true;

        UserClickBuffInfo userClickBuffInfo = ClickBuffManager.Instance._lstUserClickBuffInfo.Find(x => x.info.type == CLICK_BUFF_TYPE.FUSION);
        if (userClickBuffInfo == null) return false;
        return userClickBuffInfo.state == USER_CLICK_BUFF_STATE.ON_BUFF;
    }

    /// <summary>
    /// Fever comes either from a playing FEVER_TIME active skill or from a FEVER_TIME click buff
    /// that is on.
    /// </summary>
    private bool IsFever()
    {
        foreach (var userActiveSkill in _data._lstActiveSkill)
        {
            var activeSkillInfo = DataManager.Instance._dicActiveSkillInfo[userActiveSkill._id];
            if (activeSkillInfo.type != ACTIVE_SKILL_TYPE.FEVER_TIME) continue;
            if (userActiveSkill._state != ActiveSkill.STATE.PLAYING) continue;
            return true;
        }
        foreach (var item in ClickBuffManager.Instance._lstUserClickBuffInfo)
        {
            if (item.state != USER_CLICK_BUFF_STATE.ON_BUFF) continue;
            if(item.info.type != CLICK_BUFF_TYPE.FEVER_TIME) continue;

            return true;
        }

        return false;
    }

    /// <summary>
    /// Checks in the same order as IsFever: the active skill's level value wins over the click
    /// buff's value, and the normal spawn duration is the fallback.
    /// </summary>
    private float GetFeverSpawnDuration()
    {
        foreach (var userActiveSkill in _data._lstActiveSkill)
        {
            var activeSkillInfo = DataManager.Instance._dicActiveSkillInfo[userActiveSkill._id];
            if (activeSkillInfo.type != ACTIVE_SKILL_TYPE.FEVER_TIME) continue;
            if (userActiveSkill._state != ActiveSkill.STATE.PLAYING) continue;

            ActiveSkillLevelInfo activeSkillLevelInfo = DataManager.Instance.GetActiveSkillLevelInfo(userActiveSkill._id, userActiveSkill._level);
            return activeSkillLevelInfo.value;
        }

        foreach (var item in ClickBuffManager.Instance._lstUserClickBuffInfo)
        {
            if (item.state != USER_CLICK_BUFF_STATE.ON_BUFF) continue;
            if (item.info.type != CLICK_BUFF_TYPE.FEVER_TIME) continue;

            return item.info.value;
        }

        return _data._curUnitSpawnDuration;
    }

    private List<Unit> _lstUnitAutoDrag = new List<Unit>();

    /// <summary>
    /// The interval is checked again after every spawn, so a fever starting or ending takes effect
    /// from the next unit.
    /// </summary>
    private IEnumerator Co_SpawnNewUnit()
    {
        yield return new WaitForSeconds(1.0f);

        while (true)
        {
            SpawnNewUnit();

            if (IsFever())
            {
                yield return new WaitForSeconds(GetFeverSpawnDuration());
            }
            else
            {
                yield return new WaitForSeconds(_data._curUnitSpawnDuration);
            }
        }
    }

    private bool IsClear()
    {
        if (_state != STATE.WAIT_CLEAR) return false;
        if (_queueWillSpawnEnemyInfo.Count > 0) return false;
        return _hsAliveEnemySeq.Count == 0;
    }

    /// <summary>
    /// All regular enemies of a round share one mimic roll. The boss is queued after them, and
    /// enemies spawn one at a time at a fifth of the design spawn duration; for example, 2.5
    /// seconds gives 0.5 seconds apart.
    /// </summary>
    private IEnumerator Co_SpawnEnemy()
	{
        _queueWillSpawnEnemyInfo.Clear();
        _hsAliveEnemySeq.Clear();

        int spawnCount = StageHelper.GetSpawnEnemyCount();

        int requestEnemyStage = StageHelper.GetEnemyStage(_data._curStage);

        bool isMimic = StageHelper.IsMimic();

        // spawnEnemies
        for (int j = 0; j < spawnCount; j++)
        {
            _queueWillSpawnEnemyInfo.Enqueue(new WillSpawnEnemyInfo(isMimic, false));
        }

        // advent boss
        if(_isBoss)
        {
            _queueWillSpawnEnemyInfo.Enqueue(new WillSpawnEnemyInfo(false, true));
        }

        while (true)
		{
            // Dequeue throws on an empty queue, so this loop needs at least one queued entry.
            WillSpawnEnemyInfo info = _queueWillSpawnEnemyInfo.Dequeue();
            Enemy enemy = GetEmptyEnemy(requestEnemyStage, info.isMimic, info.isBoss);
            enemy.SetBoss(info.isBoss);
            enemy.SetState (Enemy.STATE.PLAYING);
            // Each enemy gets a fresh sequence number, which OnEnemyDead uses to remove it from
            // the alive set.
            ++_spawnedEnemySeq;
            enemy._seq = _spawnedEnemySeq;
            _hsAliveEnemySeq.Add(_spawnedEnemySeq);

            if (_queueWillSpawnEnemyInfo.Count > 0)
            {
                yield return new WaitForSeconds(DataManager.Instance._stageDesignInfo.spawnDuration / 5);
            }
            else
            {
                break;
            }
		}

        // Once the last enemy is out, the round waits for kills before it can clear.
        SetState(STATE.WAIT_CLEAR);
        yield break;
	}

    /// <summary>
    /// Dropping the sequence number here is what lets IsClear succeed. The gold shown is derived
    /// from the enemy and drawn from its screen position.
    /// </summary>
    public void OnEnemyDead(Enemy enemy)
    {
        if(_hsAliveEnemySeq.Contains(enemy._seq))
        {
            _hsAliveEnemySeq.Remove(enemy._seq);
        }

        EH.Send(EH.ON_ENEMY_DIE, enemy);

        if(enemy._isBoss)
        {
            EH.Send(EH.ON_BOSS_DIE, enemy);
        }

        double gold = StageHelper.GetEnemyGold(enemy);
        Vector3 goldPos = gameutil.GameToUIPos(enemy._tr.position);

        _ui.AddGold(goldPos, gold);
    }

    public void OnEnemyHit(Enemy enemy, double diffHp, Projectile projectile)
    {
        _ui.AddDamageLabel(enemy, projectile._level, projectile._damage, projectile._isCritical);

        _ui.MinusHP(diffHp);

        // While the gold shower value is positive, every hit also drops that much gold at the
        // enemy's position.
        if(StageHelper._goldShowerGold > 0)
        {
            Vector3 viewpointPos = gameutil.GameToUIPos(enemy._tr.position);
            _ui.AddGold(viewpointPos, StageHelper._goldShowerGold);
        }
    }

    /// <summary>
    /// Queued enemies count at full max HP, with bosses at boss max HP, and spawned enemies count
    /// at their current HP. Pooled NONE entries are always skipped; dead ones are skipped unless
    /// includeDead is set.
    /// </summary>
    private double GetEnemyTotalHP(bool includeDead = false)
    {
        double totalHp = 0;
        double currentMaxHp = Enemy.GetMaxHP();
        double currentMaxBossHp = Enemy.GetMaxHP(true);
        
        foreach (var spawnEnemyInfo in _queueWillSpawnEnemyInfo.ToArray())
        {
            if(spawnEnemyInfo.isBoss)
            {
                totalHp += currentMaxBossHp;
            }
            else
            {
                totalHp += currentMaxHp;
            }
        }

        foreach (var enemy in _lstEnemy)
        {
            if (!includeDead && enemy._state == Enemy.STATE.DEAD) continue;
            if (enemy._state == Enemy.STATE.NONE) continue;
            totalHp += enemy._hp;
        }

        return totalHp;
    }

    /// <summary>
    /// Starts at a random index and walks the list once with wrap-around, returning the first alive
    /// enemy, or null when none is alive.
    /// </summary>
    public Enemy GetRandomAlivedEnemy()
    {
        int start = util.Random(0, _lstEnemy.Count -1);

        for(int i = 0;i < _lstEnemy.Count;++i)
        {
            if(IsAlive(_lstEnemy[start]))
            {
                return _lstEnemy[start];
            }
            ++start;
            if(start == _lstEnemy.Count)
            {
                start = 0;
            }
        }

        return null;
    }

    /// <summary>
    /// Boss entries use the boss info for the stage, mimics use the single mimic info, and the rest
    /// use the normal stage info. A pooled NONE enemy with the same resource is reused; otherwise a
    /// new one is created and added to the current pool.
    /// </summary>
    private Enemy GetEmptyEnemy(int stage, bool isMimic, bool isBoss)
    {
        EnemyInfo info = isBoss ? DataManager.Instance._dicEnemyBossInfo[stage] : isMimic == false ? DataManager.Instance._dicEnemyInfo[stage] : DataManager.Instance._mimicInfo;

        Enemy enemy = _lstEnemy.Find (x => (x._state == Enemy.STATE.NONE && x._info.unitResource.Equals(info.unitResource)));
		if (enemy == null)
		{
            enemy = Enemy.Create(info.stage, isMimic, isBoss, _pivotEnemy);
            _lstEnemy.Add(enemy);
		}

		// Each enemy starts at the first block of the path the map hands out for -1.
		Map.Path path = _map.GetNextPath (-1);
		enemy.Initialize (info.id, _map, path);
		enemy._tr.position = path._block._tr.position;

        return enemy;
	}

	/// <summary>
	/// With the default -1, a random free spawn block is chosen; otherwise the saved index is used
	/// as given. Units are pooled by resource the same way enemies are, and null means no block was
	/// available.
	/// </summary>
	private Unit GetEmptyUnit(int id, int blockIndex = -1)
	{
		Block b = null;
		if (blockIndex == -1)
		{
			b = GetEmptySpawnBlock ();
		}
		else 
		{
			b = GetSpawnBlock (blockIndex);
		}

		if (b == null) return null;

        UnitInfo requestInfo = DataManager.Instance._dicUnitInfo[id];

		Unit unit = _lstUnit.Find (x => (x._state == Unit.STATE.NONE && x._info.unitResource.Equals(requestInfo.unitResource)));
		if (unit == null) {
            unit = Unit.Create(id, _pivotUnit);
			_lstUnit.Add (unit);
		}

        unit.Initialize (this, id, b);
		unit._tr.position = b._tr.position;

		return unit;
	}

	/// <summary>
	/// Any idle projectile is reused whatever unit made it; the unit's id is used only when a new
	/// one has to be created.
	/// </summary>
	public Projectile GetEmptyProjectile(Unit unit)
    {
        Projectile projectile = _lstProjectile.Find(x => x._state == Projectile.STATE.NONE);
        if (projectile == null)
        {
            projectile = Projectile.Create(unit._id, _pivotProjectile);
            _lstProjectile.Add(projectile);
        }

        return projectile;
	}

    /// <summary>
    /// Only the upper bound is checked; for example, with 12 blocks index 11 is returned and index
    /// 12 gives null.
    /// </summary>
    private Block GetSpawnBlock(int blockIndex)
    {
        if (blockIndex + 1 > _map._lstBlock.Count) return null;
        return _map._lstBlock[blockIndex];
    }

	/// <summary>
	/// Shuffles a copy so the map's own block order is kept, and returns a random spawn block that
	/// is idle and empty, or null.
	/// </summary>
	private Block GetEmptySpawnBlock()
	{
		List<Block> lstCopy = new List<Block> ();
		lstCopy.AddRange (_map._lstBlock);

		lstCopy.Shuffle ();
		foreach (var item in lstCopy)
		{
            if(item._blockInfo.type != BLOCK_TYPE.UNIT_SPAWN) continue;
            if (item._state != Block.STATE.NONE) continue;
			if (item._unit == null)
			{
				return item;
			}
		}

		return null;
	}

    public bool HasEmptySpawnBlock()
    {
        foreach (var item in _map._lstBlock)
        {
            if (item._blockInfo.type != BLOCK_TYPE.UNIT_SPAWN) continue;
            if (item._state != Block.STATE.NONE) continue;

            if (item._unit == null)
            {
                return true;
            }
        }

        return false;
    }

    public bool IsAlive(Enemy enemy)
    {
        if (enemy == null) return false;
        if (enemy._state == Enemy.STATE.NONE) return false;

        if (enemy._state == Enemy.STATE.DEAD) return false;

        return true;
    }

    /// <summary>
    /// Returns the first alive enemy in list order within the limit, not the nearest, using local
    /// positions.
    /// </summary>
    public Enemy FindEnemy(Transform trFrom, float distanceLimit)
	{
		foreach (var enemy in _lstEnemy)
		{
			if (IsAlive(enemy) == false) continue;

			if (distanceLimit > Vector3.Distance (trFrom.localPosition, enemy._tr.localPosition))
			{
				return enemy;
			}
		}

		return null;
	}


    public void ClearUnitRange()
    {
        foreach (var item in _lstUnit)
        {
            item._ui.ShowRange(false);
        }
    }

    void OnClick_Bg(GameObject go)
    {
        ClearUnitRange();
        _ui.ShowUnitStat(null);
    }

    #region newgame
    /// <summary>
    /// Resets the data and returns every pooled object to NONE before emptying the pools, then
    /// creates one level-0 active skill per info entry, registered with the UI in dictionary order.
    /// </summary>
    private void InitNewGame()
    {
        _data.Clear();

        foreach (var block in _map._lstBlock)
        {
            // Blocks are detached from their units first so no block keeps a unit that is about to
            // be pooled.
            block.SetUnit(null);
        }
        foreach (var enemyList in _dicEnemyList)
        {
            foreach(var enemy in enemyList.Value)
            {
                enemy.SetState(Enemy.STATE.NONE);
            }
            enemyList.Value.Clear();
        }
        foreach (var projectile in _lstProjectile)
        {
            projectile.SetState(Projectile.STATE.NONE);
        }
        _lstProjectile.Clear();
        foreach (var unit in _lstUnit)
        {
            unit.SetState(Unit.STATE.NONE);
        }
        _lstUnit.Clear();
        _lstUnitAutoDrag.Clear();

        int index = 0;
        foreach (var item in DataManager.Instance._dicActiveSkillInfo)
        {
            ActiveSkill skill = new ActiveSkill();
            User_ActiveSkill userSkill = new User_ActiveSkill();
            userSkill.id = item.Value.id;
            userSkill.level = 0;
            skill.Initialize(userSkill);
            _data._lstActiveSkill.Add(skill);

            _ui.SetActiveSkillByNewGame(index, skill);
            index++;
        }

        AddPassiveSkills();
        AddAchivements();
        _ui.RefreshGoldBucket();
    }

    /// <summary>
    /// Adds only achievements whose id is not yet present, so calling it on a loaded save keeps the
    /// existing progress.
    /// </summary>
    private void AddAchivements()
    {
        foreach (var item in DataManager.Instance._dicAchivementInfo)
        {
            if (_data._lstUserAchivement.Find(x => x.id == item.Value.id) != null) continue;

            User_Achivement userAchivement = new User_Achivement();
            userAchivement.id = item.Value.id;
            userAchivement.level = 0;
            _data._lstUserAchivement.Add(userAchivement);
        }
    }

    private void AddPassiveSkills()
    {
        foreach (var item in DataManager.Instance._dicPassiveSkillInfo)
        {
            bool isExists = _data._lstPassiveSkill.FindIndex(x => x._id == item.Value.id) != -1;
            if (isExists) continue;

            User_PassiveSkill userSkill = new User_PassiveSkill();
            userSkill.id = item.Value.id;
            userSkill.level = 0;

            PassiveSkill passiveSkill = new PassiveSkill();
            passiveSkill.Initialize(userSkill);
            _data._lstPassiveSkill.Add(passiveSkill);
        }
    }

    /// <summary>
    /// An unknown id is ignored. The match uses _info.id, while the upgrade methods match on _id.
    /// </summary>
    public void UseSkill(int id)
    {
        ActiveSkill skill = _data._lstActiveSkill.Find(x => x._info.id == id);
        if (skill == null)
        {
            return;
        }

        skill.SetState(ActiveSkill.STATE.PLAYING);
    }

    /// <summary>
    /// The checks run in order: known id, not at max level, enough gold, stage unlocked. Each
    /// failure returns before any gold is spent.
    /// </summary>
    public void UpgradePassiveSkill(int id)
    {
        PassiveSkill skill = _data._lstPassiveSkill.Find(x => x._id == id);
        if(skill == null)
        {
            return;
        }

        if(skill.IsMaxLevel())
        {
            PopupManager.ShowToastID("notice_max_level");
            return;
        }

        if (gameutil.CheckWallet(ITEM_TYPE.GOLD, skill.GetUpgradeGold(), true) == false)
            return;

        if (skill._info.activeStage > GameGlobal.Instance._ingameData._curStage)
        {
            PopupManager.ShowToastID("notice_not_enough_stage", skill._info.activeStage);
            return;
        }

        int nextLevel = skill._level + 1;
        // The price is read before SetLevel, so the charge is what GetUpgradeGold reports for the
        // current level.
        _data._gold -= skill.GetUpgradeGold();
        skill.SetLevel(nextLevel);

        _ui.RefreshMenu();
        _ui.RefreshWallet();

        // When the skill raises the spawn level, every active unit below the new value is lifted
        // to it and spawned again. For example, a value of 3 turns level-1 and level-2 units into
        // level 3 and leaves a level-4 unit alone.
        if (skill._info.type == PASSIVE_SKILL_TYPE.SPAWN_UNIT_LEVEL_MIN_INCREASE || skill._info.type == PASSIVE_SKILL_TYPE.SPAWN_UNIT_LEVEL_INCREASE)
        {
            int spawnLevel = (int)skill._value;

            foreach (Unit unit in _lstUnit)
            {
                if (unit._state == Unit.STATE.NONE)
                    continue;

                if (unit._level >= spawnLevel)
                    continue;


                // The unit's block goes back to NONE before the unit re-enters SPAWN.
                unit._block.SetState(Block.STATE.NONE);
                unit.SetLevel(spawnLevel);
                unit.SetState(Unit.STATE.SPAWN);
            }
        }   

        StageHelper.RefreshBuff();
    }

    public void UpgradeActiveSkill(int id)
    {
        ActiveSkill skill = _data._lstActiveSkill.Find(x => x._id == id);
        if (skill == null)
        {
            return;
        }

        if(skill.IsMaxLevel())
        {
            PopupManager.ShowToastID("notice_max_level");
            return;
        }

        if (gameutil.CheckWallet(ITEM_TYPE.GOLD, skill.GetUpgradeGold(), true) == false)
            return;

        if (skill._info.activeStage > GameGlobal.Instance._ingameData._curStage)
        {
            PopupManager.ShowToastID("notice_not_enough_stage", skill._info.activeStage);
            return;
        }

        int nextLevel = skill._level + 1;
        _data._gold -= skill.GetUpgradeGold();
        skill.SetLevel(nextLevel);

        _ui.RefreshMenu();
        _ui.RefreshWallet();   

        StageHelper.RefreshBuff();
    }

    /// <summary>
    /// A missing next-level row means there is nothing to upgrade. The upgrade is applied to the
    /// stored artifact found by id, and if none is stored the call returns before gas is spent.
    /// </summary>
    public void ArtifactUpgrade(User_Artifact userArtifact)
    {
        ArtifactLevelInfo levelInfo = DataManager.Instance.GetArtifactLevelInfo(userArtifact.id, userArtifact.level + 1);
        if (levelInfo == null)
        {
            // maybe never boom.
            PopupManager.ShowToastID("notice_max_level");
            return;
        }

        if (gameutil.CheckWallet(ITEM_TYPE.GAS, levelInfo.upgradeGas, true) == false)
        {
            return;
        }

        User_Artifact target = _data._lstUserArtifact.Find(x => x.id == userArtifact.id);
        if (target == null)
        {
            return;
        }

        ArtifactHelper.Upgrade(target);

        _data._gas -= levelInfo.upgradeGas;

        _ui.RefreshMenu();
        _ui.RefreshWallet();
        GameGlobal.Instance.SaveIngameData();
    }

    /// <summary>
    /// Draws one artifact the player does not own yet, weighted by gachaProb. For example, with
    /// weights 10, 30 and 60 and a roll of 35, the running sums are 10 and then 40, so the second
    /// one is picked.
    /// </summary>
    public void ArtifactGacha()
    {
        long gachaPrice = gameutil.GetArtifactGachaPrice();
        if (gameutil.CheckWallet(ITEM_TYPE.GAS, gachaPrice, true) == false)
        {
            return;
        }

        // 전체 GachaProb SUM
        int sumGachaProb = 0;
        // 소유하지 않은 유물 정보만 수집
        List<ArtifactInfo> lstArtifactInfo = new List<ArtifactInfo>();
        foreach (var item in DataManager.Instance._dicArtifactInfo)
        {
            if (_data._lstUserArtifact.FindIndex(y => y.id == item.Value.id) != -1)
                continue;

            lstArtifactInfo.Add(item.Value);
            sumGachaProb += item.Value.gachaProb;
        }

        // SUM 1 ~ GachaProb
        int gachaProb = util.Random(1, sumGachaProb);
        int checkSum = 0;
        // 해당 번호까지 SUM을 반복해서 GachaProb를 계산한 후, 유물을 획득한다.
        ArtifactInfo resultArtifactInfo = null;

        // The very first draw always gives the design's first artifact instead of a weighted pick.
        if (_data._lstUserArtifact.Count == 0)
        {
            // WelCome due to maintain First Big Artifact
            int firstArtifactID = DataManager.Instance._stageDesignInfo.firstArtifact;
            resultArtifactInfo = lstArtifactInfo.Find(x => x.id == firstArtifactID);
        }
        else
        {
            foreach (ArtifactInfo info in lstArtifactInfo)
            {
                checkSum += info.gachaProb;
                if (checkSum >= gachaProb)
                {
                    resultArtifactInfo = info;
                    break;
                }
            }
        }

        // No pick means no unowned artifact matched, and no gas is spent in that case.
        if (resultArtifactInfo == null)
        {
            WTLog.LogCritical("Artifact is null.");
            return;
        }

        // Gas is deducted after the artifact is added, and the data is saved before the UI and
        // buffs refresh.
        ArtifactHelper.Add(new User_Artifact() { id = resultArtifactInfo.id, level = 1 });

        _data._gas -= gachaPrice;
        GameGlobal.Instance.SaveIngameData();
        _ui.RefreshMenu();
        _ui.RefreshWallet();

        StageHelper.RefreshBuff();

        PopupManager.Show<Popup_ArtifactGacha>(resultArtifactInfo);
    }
    #endregion

    private double GetTotalDps()
    {
        double totalDps = 0;
        foreach (var unit in _lstUnit)
        {
            totalDps += unit.GetDps();
        }
        return totalDps;
    }

    /// <summary>
    /// Restarting by name keeps a single bucket calculation running.
    /// </summary>
    public void RefreshBucket()
    {
        StopCoroutine("Co_RefreshBucket");
        StartCoroutine("Co_RefreshBucket");
    }

    /// <summary>
    /// Offline gold is estimated from the time since the last pause. For example, with 1000 total
    /// HP and 50 DPS a round takes 20 seconds (if the minimum is below that), so 600 seconds gives
    /// 30 rounds of gold times the bucket ratio. The bucket is then capped at the gold of the
    /// allowed maximum rounds.
    /// </summary>
    private IEnumerator Co_RefreshBucket()
    {
        _ui.RefreshGoldBucket();

        long elapsedSec = TimeManager.GetCurrentUTCTime() - _data._lastPauseSec;
        // Absences shorter than the minimum time add nothing.
        if(Settings._minAutoGoldTime > elapsedSec)
        {
            yield break;
        }

        // Waits until the current stage pool has an enemy so the HP and gold values below refer to
        // a built stage.
        while(_lstEnemy.Count == 0)
        {
            yield return null;
        }
        while(_lstEnemy[0] == null)
        {
            yield return null;
        }

        double totalHp = gameutil.GetEnemyTotalHP(_data._curStage, _data._curRound);
        double totalDps = GetTotalDps();
        // With no damage there is no clear time, so the division is skipped.
        if (totalDps == 0) yield break;

        double killAllSec = Math.Max(Settings._minAutoGoldClearRoundSec, totalHp / totalDps);
        double mayClearRound = elapsedSec / killAllSec;
        double maxClearRound = Math.Min(Settings._maxAutoGoldClearRound, Settings._maxAutoGoldTime / killAllSec);

        double mayGetGold = StageHelper.GetEnemyTotalGold() * mayClearRound * Settings._goldBucketRatio;
        double maxGetGold = StageHelper.GetEnemyTotalGold() * maxClearRound;

        GameGlobal.Instance._ingameData._goldBucket += mayGetGold;
        GameGlobal.Instance._ingameData._goldBucket = Math.Min(maxGetGold , GameGlobal.Instance._ingameData._goldBucket);

        WTLog.Log(string.Format("RefreshBucket:{0}:{1}", elapsedSec, GameGlobal.Instance._ingameData._goldBucket));

        _ui.RefreshGoldBucket();
    }

    /// <summary>
    /// A full reset wipes all data and the tutorial. A partial one first grants rebirth gas for the
    /// stage reached and then sends ON_REBIRTH.
    /// </summary>
    public void Rebirth(bool resetAll)
    {
        WTLog.Log("DoRebirth()");

		if (resetAll) {
			_data.ClearAll ();
            TutorialHelper.Initialize();
        } else {
			_data._gas += DataManager.Instance.GetRebirthGas (_data._curStage);
		}
        RedBallHelper.Clear();

        gameutil.HideAllPopup();
        // All coroutines are stopped before the new game so the old spawners, auto-drag and bucket
        // loops cannot run on the reset data; StartGame starts fresh ones.
        StopAllCoroutines();

        InitNewGame();
        StartGame();

        if (!resetAll)
        {
            EH.Send(EH.ON_REBIRTH);
        }

        _ui.Reset();
    }
}
