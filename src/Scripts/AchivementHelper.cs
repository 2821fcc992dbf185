/*
 * Keeps per-player achievement progress in the shared in-game data up to date by listening to game
 * events, and decides when rewards can be claimed. Initialize looks up and caches the player's
 * entry for each of the eight tracked types, then subscribes the event handlers once; the handlers
 * write through those cached references. Count-style types add one per event, while gold, stage,
 * artifact and unit-level types keep the highest value seen. Initialize must run after the
 * player's entries are loaded, because a type with no entry caches null.
 */
using System;
using UnityEngine;
 
public static class AchivementHelper
{
	private static InGameData _data {get{return GameGlobal.Instance._ingameData;}}

	public static void Clear()
	{
		// The cached fields set by Initialize can still point at these objects after the list is
		// emptied, so they are zeroed first; they read 0 until Initialize fetches fresh entries.
		foreach( var userAchivementInfo in _data._lstUserAchivement )
		{
			userAchivementInfo.level = 0;
			userAchivementInfo.value = 0;
		}
		_data._lstUserAchivement.Clear();
	}

	private static bool _initialized = false;
	public static void Initialize()
	{
		_killMonster = GetUserAchivementInfo(ACHIVEMENT_TYPE.MONSTER_KILL);
		_gainGold = GetUserAchivementInfo(ACHIVEMENT_TYPE.GAIN_GOLD);
		_stageClear = GetUserAchivementInfo(ACHIVEMENT_TYPE.STAGE_CLEAR);
		_gainArtifact = GetUserAchivementInfo(ACHIVEMENT_TYPE.GAIN_ARTIFACT);
		_bossKill = GetUserAchivementInfo(ACHIVEMENT_TYPE.BOSS_KILL);
		_rebirthCount = GetUserAchivementInfo(ACHIVEMENT_TYPE.REBIRTH_COUNT);
		_unitSpawn = GetUserAchivementInfo(ACHIVEMENT_TYPE.UNIT_SPAWN);
		_unitLevel = GetUserAchivementInfo(ACHIVEMENT_TYPE.UNIT_LEVEL);
			
		// Handlers are added only on the first call; later calls just refresh the cached entries,
		// which the existing handlers pick up because they read the static fields.
		if (!_initialized)
		{
			RegisterEvent();
			_initialized = true;
		}
	}

	/// <summary>
	/// Returns the first matching config in dictionary enumeration order, or null when no config
	/// has this type.
	/// </summary>
	private static AchivementInfo GetAchivementInfo(ACHIVEMENT_TYPE type)
	{
		foreach( var item in DataManager.Instance._dicAchivementInfo )
		{
			var info = item.Value;
			if( info.type == type)
			{
				return info;
			}
		}
		return null;
	}

	/// <summary>
	/// Returns null either when no config exists for the type (logged) or when the player has no
	/// entry with that config's id (not logged).
	/// </summary>
	public static User_Achivement GetUserAchivementInfo(ACHIVEMENT_TYPE type)
	{
		var achivementInfo = GetAchivementInfo(type);
		if (achivementInfo == null)
		{
			WTLog.LogError("GetUserAchivementInfo failed: type:"+type);
			return null;
		}
		return _data._lstUserAchivement.Find(x=>x.id == achivementInfo.id);
	}

    static User_Achivement _killMonster = null;
    static User_Achivement _gainGold;
    static User_Achivement _stageClear;
    static User_Achivement _gainArtifact;
    static User_Achivement _bossKill;
    static User_Achivement _rebirthCount;
    static User_Achivement _unitSpawn;
    static User_Achivement _unitLevel;

	private static void RegisterEvent()
	{
		EH.ON_ENEMY_DIE += (x) =>
		{
			_killMonster.value++;
		};
		EH.ON_BOSS_DIE += (x) =>
		{
			_bossKill.value++;
		};
		// Records the highest gold balance seen, not the total earned: with 500 gold, spending to
		// 200 and then gaining to 300 leaves the value at 500.
		EH.ON_GOLD_GAIN += (x)=>
		{
			if (_gainGold.value < _data._gold)
			{
				_gainGold.value = _data._gold;
			}
		};
		EH.ON_STAGE_CLEAR += (x)=>
		{
			if (_stageClear.value < _data._curStage)
			{
				_stageClear.value = _data._curStage;
			}
		};
		// Tracks the largest number of artifacts owned at once; removals never lower it.
		EH.ON_ARTIFACT_CHANGED += (x)=>
		{
			if (_gainArtifact.value < _data._lstUserArtifact.Count)
			{
				_gainArtifact.value = _data._lstUserArtifact.Count;
			}
		};
		EH.ON_REBIRTH += ()=>
		{
			_rebirthCount.value++;
		};
		EH.ON_UNIT_SPAWN += (x)=>
		{
			_unitSpawn.value++;
		};
		EH.ON_UNIT_FUSION += (x)=>
		{
			if (_unitLevel.value < x._level)
			{
				_unitLevel.value = x._level;
			}
		};
	}
	
	public static ACHIVEMENT_TYPE GetAchivementType(int id)
	{
		return DataManager.Instance._dicAchivementInfo[id].type;
	}

	/// <summary>
	/// Raises the stored level by one and pays the cash of the level row given by the caller, then
	/// announces the reward and opens its popup.
	/// </summary>
	public static void GetReward(int id, int level)
	{
		var info = DataManager.Instance._dicAchivementInfo[id];
		var userAchivementInfo = GetUserAchivementInfo(info.type);
		userAchivementInfo.level++;
		var levelInfo = DataManager.Instance.GetAchivementLevelInfo(id, level);
		GameGlobal.Instance._ingameData._cash += levelInfo.rewardCash;
		EH.Send(EH.ON_ACHIVEMENT_REWARD, levelInfo);
		PopupManager.Show<Popup_AchivementReward>(levelInfo);
	}

	/// <summary>
	/// True as soon as any one entry is claimable; false for an empty list.
	/// </summary>
	public static bool CanGetReward()
	{
		foreach( var userAchivementInfo in GameGlobal.Instance._ingameData._lstUserAchivement )
		{
			if( CanGetReward(userAchivementInfo) )
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// An entry is claimable when its progress reaches the target of the next level. Example: max
	/// level 5, level 2 checks the row for level 3; value 40 against a target of 30 returns true.
	/// At level 5 or above it returns false before any lookup.
	/// </summary>
	public static bool CanGetReward(User_Achivement userInfo)
	{
		if( userInfo == null)
		{
			return false;
		}
		AchivementInfo info = DataManager.Instance._dicAchivementInfo[userInfo.id];
		bool isMaxLevel = userInfo.level >= info._maxLevel;
		if( isMaxLevel)
		{
			return false;
		}

		// The early return above keeps level below the max, so this always yields level + 1.
		int i = Mathf.Min(info._maxLevel, userInfo.level+1);
		var levelInfo = DataManager.Instance.GetAchivementLevelInfo(userInfo.id, i);
		return userInfo.value >= levelInfo.value;
	}
}
