/*
 * Spawns, times and removes temporary click buffs during a game session. Initialize sets the cap
 * from the map's buff-spawn blocks and starts Co_WaitAndSpawn, which waits a random interval and
 * calls SpawnClickBuff; that call picks a weighted random buff through GetRandomClickBuffInfo.
 * Update advances every entry's elapsed time and drops entries whose buff or click window has run
 * out. HasBuffType checks both playing active skills and existing entries, so the same effect is
 * not offered twice. All of these share _lstUserClickBuffInfo and the _seq counter.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ClickBuffManager : MonoBehaviour
{
	static ClickBuffManager _instance = null;
	/// <summary>
	/// On first access this creates a new GameObject and adds the component to it. Every later
	/// access returns that same instance.
	/// </summary>
	public static ClickBuffManager Instance
	{
		get {
			if (_instance == null) {
				GameObject containerObject = new GameObject("ClickBuffManagerContainer");
				_instance = containerObject.AddComponent<ClickBuffManager> ();
			}
			return _instance;
		}
	}

	/// <summary>
	/// Holds the live buff entries. Each entry carries its data row, a unique seq, its elapsed
	/// seconds and its state.
	/// </summary>
	public List<UserClickBuffInfo> _lstUserClickBuffInfo = new List<UserClickBuffInfo>();

	/// <summary>
	/// Caps how many entries SpawnClickBuff may create. It is 0 until Initialize runs, so no random
	/// spawn succeeds before then.
	/// </summary>
	int _maxBuff = 0;
	/// <summary>
	/// This is incremented before each assignment, so the first seq is 1. Update relies on that and
	/// treats 0 as "nothing to remove".
	/// </summary>
	long _seq = 0;

	public void Initialize()
	{
		_maxBuff = 0;
		foreach (Block block in GameGlobal.Instance._gameScene._map._lstBlock) {
			if (block._blockInfo.type != BLOCK_TYPE.BUFF_SPAWN)
				continue;

			_maxBuff++;
		}
		 
        // The coroutine is stopped by name before it is restarted, so calling Initialize again
        // resets the spawn timer without running two spawn loops.
        StopCoroutine("Co_WaitAndSpawn");
        StartCoroutine("Co_WaitAndSpawn");
    }

	IEnumerator Co_WaitAndSpawn()
	{
        // The data row is read once, when the loop starts.
        ClickBuffDataInfo info = DataManager.Instance._clickBuffDataInfo;

		while(true) {
            // Below the stage limit the loop only re-checks once per frame and never spawns.
            if (info.stageLimit > GameGlobal.Instance._ingameData._curStage) {
                yield return null;
                continue;
            }

            // util.Random gives a random whole number of seconds between the configured minimum
            // and maximum respawn times.
            int waitSec = util.Random(info.respawnTimeMinLimit, info.respawnTimeMaxLimit);
			yield return new WaitForSeconds(waitSec);

            SpawnClickBuff();
        }
	}

    void Update()
    {
        // Only one seq is kept, so at most one entry is removed per frame. Entries found earlier
        // in the loop are already set to NONE, and the NONE branch removes them on later frames.
        long willRemoveSeq = 0;

        foreach (UserClickBuffInfo userClickBuffInfo in _lstUserClickBuffInfo) { 
			
			// 상태 갱신;
			userClickBuffInfo.elapsed += Time.deltaTime;

			// 기간이 끝났으면 종료처리
            if (userClickBuffInfo.state == USER_CLICK_BUFF_STATE.ON_BUFF)
            {
                // An active buff ends once its elapsed time reaches its own data row's duration.
                if (userClickBuffInfo.elapsed >= userClickBuffInfo.info.duration ) {
					userClickBuffInfo.SetState(USER_CLICK_BUFF_STATE.NONE);

					willRemoveSeq = userClickBuffInfo.seq;
					continue;
				}
			}
            else if (userClickBuffInfo.state == USER_CLICK_BUFF_STATE.WAIT_CLICK)
            {
                // A spawned buff still waiting for a click uses the shared remainTime instead. An
                // entry in the SPAWN state just accumulates time here.
                if (userClickBuffInfo.elapsed >= DataManager.Instance._clickBuffDataInfo.remainTime)
                {
                    userClickBuffInfo.SetState(USER_CLICK_BUFF_STATE.NONE);

                    willRemoveSeq = userClickBuffInfo.seq;
                    continue;
                }
            }
            else if (userClickBuffInfo.state == USER_CLICK_BUFF_STATE.NONE)
            {
                willRemoveSeq = userClickBuffInfo.seq;
                continue;
            }
        }


		// Removal happens after the foreach, because removing from a List during enumeration
		// throws InvalidOperationException.
		if (willRemoveSeq != 0) {
			int findIndex = _lstUserClickBuffInfo.FindIndex (x => x.seq == willRemoveSeq);
			if( findIndex != -1 )
				_lstUserClickBuffInfo.RemoveAt (findIndex);
		}

	}

	void SpawnClickBuff()
	{
		// With four buff-spawn blocks, a fifth concurrent entry is refused.
		if (_lstUserClickBuffInfo.Count >= _maxBuff)
			return;

		// 랜덤으로 스폰 시킨다
		ClickBuffInfo clickBuffInfo = GetRandomClickBuffInfo ();
		if (clickBuffInfo == null)
			return;

		UserClickBuffInfo userClickBuffInfo = new UserClickBuffInfo ();
		// The counter is bumped first so the new entry never gets seq 0.
		_seq++;
		userClickBuffInfo.info = clickBuffInfo;
		userClickBuffInfo.seq = _seq;
        userClickBuffInfo.elapsed = 0.0f;
        _lstUserClickBuffInfo.Add(userClickBuffInfo);

		// The state is set after the entry is already in the list.
		userClickBuffInfo.SetState (USER_CLICK_BUFF_STATE.SPAWN);
	}
		
	/// <summary>
	/// Adds a fusion buff by data id, skipping it if any fusion entry already exists in any state.
	/// It ignores _maxBuff and starts directly as ON_BUFF, so it expires after its row's duration.
	/// </summary>
	public void AddFusionBuff( int id)
	{
		// 기존에 합체가 있으면 스킵
		int findIndex = _lstUserClickBuffInfo.FindIndex (x => x.info.type == CLICK_BUFF_TYPE.FUSION);
		if (findIndex != -1)
			return;

		UserClickBuffInfo userClickBuffInfo = new UserClickBuffInfo ();
		_seq++;
		// List.Find returns null when no row has this id.
		userClickBuffInfo.info = DataManager.Instance._lstClickBuffInfo.Find(x => x.id == id);
		userClickBuffInfo.seq = _seq;
        userClickBuffInfo.elapsed = 0.0f;

		_lstUserClickBuffInfo.Add(userClickBuffInfo);

		userClickBuffInfo.SetState (USER_CLICK_BUFF_STATE.ON_BUFF);
	}

    /// <summary>
    /// Weighted random pick. With probs 10, 30 and 60 (total 100), a roll of 35 passes sums 10 and
    /// then 40, and 40 ≥ 35 selects the second row.
    /// </summary>
    ClickBuffInfo GetRandomClickBuffInfo()
    {
        int totalProb = 0;
        foreach (ClickBuffInfo clickBuffInfo in DataManager.Instance._lstClickBuffInfo)
        {
            totalProb += clickBuffInfo.prob;
        }

        // This is queried once per call, not once per try.
        bool isAbleOnVideo = AdManager.Instance.IsAbleShowAnyVideoAd ();

        const int MAX_TRY_CNT = 100;
        // Rejected picks are re-rolled up to 100 times before giving up.
        for (int getCnt = 0; getCnt < MAX_TRY_CNT; getCnt++)
        {
            ClickBuffInfo sel = null;

            // The roll is taken from 1 to totalProb, and the first row whose running sum reaches
            // it is chosen.
            int prob = util.Random(1, totalProb);

            int sumProb = 0;
            foreach (ClickBuffInfo clickBuffInfo in DataManager.Instance._lstClickBuffInfo)
            {
                sumProb += clickBuffInfo.prob;
                if (sumProb >= prob)
                {
                    sel = clickBuffInfo;
                    break;
                }

            }

			// Rows marked isShowAd are skipped while no video ad can be shown.
			if (sel.isShowAd && isAbleOnVideo == false)
				continue;
			
			// A type that is already running is skipped, so only a fresh effect is returned.
			if (HasBuffType(sel.type) == false) {
				return sel;
			}
        }

		// Null means every try was rejected, and SpawnClickBuff then spawns nothing.
		return null;
    }

    /// <summary>
    /// For each of the five stat types, this returns true when a PLAYING active skill of the
    /// matching type exists, or when any entry of that type is in the list. The list check counts
    /// any state, including SPAWN, WAIT_CLICK and not-yet-removed NONE entries.
    /// </summary>
    public bool HasBuffType( CLICK_BUFF_TYPE type )
    {
        switch (type) {
        case (CLICK_BUFF_TYPE.ATTACK_POWER_INCREASE):
            {
                foreach (ActiveSkill activeSkill in GameGlobal.Instance._ingameData._lstActiveSkill)
                {
                    if (activeSkill._state != ActiveSkill.STATE.PLAYING)
                        continue;

                    if (activeSkill._info.type != ACTIVE_SKILL_TYPE.ATTACK_POWER_INCREASE)
                        continue;

                    return true;
                }

                foreach (UserClickBuffInfo userClickBuffInfo in _lstUserClickBuffInfo)
                {
                    if (userClickBuffInfo.info.type != CLICK_BUFF_TYPE.ATTACK_POWER_INCREASE)
                        continue;

                    return true;
                }
            }
            break;

        case (CLICK_BUFF_TYPE.ATTACK_SPEED_INCRESE):
            {
                foreach (ActiveSkill activeSkill in GameGlobal.Instance._ingameData._lstActiveSkill)
                {
                    if (activeSkill._state != ActiveSkill.STATE.PLAYING)
                        continue;

                    if (activeSkill._info.type != ACTIVE_SKILL_TYPE.ATTACK_SPEED_INCRESE)
                        continue;

                    return true;
                }

                foreach (UserClickBuffInfo userClickBuffInfo in _lstUserClickBuffInfo)
                {
                    if (userClickBuffInfo.info.type != CLICK_BUFF_TYPE.ATTACK_SPEED_INCRESE)
                        continue;

                    return true;
                }
            }
            break;

        case (CLICK_BUFF_TYPE.CRITICAL_RATIO_INCREASE):
            {
                foreach (ActiveSkill activeSkill in GameGlobal.Instance._ingameData._lstActiveSkill)
                {
                    if (activeSkill._state != ActiveSkill.STATE.PLAYING)
                        continue;

                    if (activeSkill._info.type != ACTIVE_SKILL_TYPE.CRITICAL_RATIO_INCREASE)
                        continue;

                    return true;
                }

                foreach (UserClickBuffInfo userClickBuffInfo in _lstUserClickBuffInfo)
                {
                    if (userClickBuffInfo.info.type != CLICK_BUFF_TYPE.CRITICAL_RATIO_INCREASE)
                        continue;

                    return true;
                }
            }
            break;

        case (CLICK_BUFF_TYPE.CRITICAL_DAMAGE_INCREASE):
            {
                foreach (ActiveSkill activeSkill in GameGlobal.Instance._ingameData._lstActiveSkill)
                {
                    if (activeSkill._state != ActiveSkill.STATE.PLAYING)
                        continue;

                    if (activeSkill._info.type != ACTIVE_SKILL_TYPE.CRITICAL_DAMAGE_INCREASE)
                        continue;

                    return true;
                }

                foreach (UserClickBuffInfo userClickBuffInfo in _lstUserClickBuffInfo)
                {
                    if (userClickBuffInfo.info.type != CLICK_BUFF_TYPE.CRITICAL_DAMAGE_INCREASE)
                        continue;

                    return true;
                }

            }
            break;

		case (CLICK_BUFF_TYPE.FEVER_TIME):
			{
				foreach (ActiveSkill activeSkill in GameGlobal.Instance._ingameData._lstActiveSkill)
				{
					if (activeSkill._state != ActiveSkill.STATE.PLAYING)
						continue;

					if (activeSkill._info.type != ACTIVE_SKILL_TYPE.FEVER_TIME)
						continue;

					return true;
				}

				foreach (UserClickBuffInfo userClickBuffInfo in _lstUserClickBuffInfo)
				{
					if (userClickBuffInfo.info.type != CLICK_BUFF_TYPE.FEVER_TIME)
						continue;

					return true;
				}

			}
			break;
		// Fusion has no matching active skill, so only the list is checked.
		case (CLICK_BUFF_TYPE.FUSION):
			{
				foreach (UserClickBuffInfo userClickBuffInfo in _lstUserClickBuffInfo)
				{
					if (userClickBuffInfo.info.type != CLICK_BUFF_TYPE.FUSION)
						continue;

					return true;
				}

			}
			break;
        }


        // Any other type always reports false.
        return false;
    }
}
