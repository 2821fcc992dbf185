/*
 * Keeps one on/off red-dot flag per TYPE in PlayerPrefs, under keys built by
 * PlayerPrefabsKey.REDBALL. Initialize subscribes once to stage clear. It raises a flag when the
 * current stage equals an unlock stage in the skill or artifact data. Clear resets every flag.
 */
using UnityEngine;

public static class RedBallHelper
{
	static bool _initialized = false;

	// 여기 추가되면 PlayerPrefabsKey 에 추가필요
	public enum TYPE
	{
		ACTIVE_SKILL,
		PASSIVE_SKILL,
		ARTIFACT
	}

	public static void Initialize()
	{
		// The guard ensures the lambda below is added to ON_STAGE_CLEAR only once, however often
		// Initialize runs.
		if (_initialized)
			return;
		_initialized = true;

		// The handler compares against _curStage from the in-game data, not the stage argument it
		// receives.
		EH.ON_STAGE_CLEAR += (int stage) => {
			// 액티브 스킬 체크
			foreach(var kvp in DataManager.Instance._dicActiveSkillInfo)
			{
				if( kvp.Value.activeStage == GameGlobal.Instance._ingameData._curStage)
				{
					SetActiveRedBall( TYPE.ACTIVE_SKILL, true);
					break;
				}
			}
			// 패시브 스킬 체크
			foreach(var kvp in DataManager.Instance._dicPassiveSkillInfo)
			{
				if( kvp.Value.activeStage == GameGlobal.Instance._ingameData._curStage)
				{
					SetActiveRedBall( TYPE.PASSIVE_SKILL, true);
					break;
				}
			}
			// 아티펙트
			var dic = DataManager.Instance._dicArtifactStageInfo;
			var iter = dic.GetEnumerator();
			iter.MoveNext();
			// Only the first entry the enumerator yields from the artifact stage dictionary is
			// compared with the current stage.
			if( iter.Current.Value.stage == GameGlobal.Instance._ingameData._curStage)
			{
				SetActiveRedBall( TYPE.ARTIFACT, true);
			}
		};
	}

	public static void Clear()
	{
		// Enum.GetValues covers every TYPE member, so flags added to the enum are also cleared.
		foreach( var e in System.Enum.GetValues( typeof( TYPE)))
		{
			SetActiveRedBall( (TYPE)e, false);
		}
	}

	public static void SetActiveRedBall(TYPE type, bool flag)
	{
		string key = PlayerPrefabsKey.REDBALL( type);
		int value = flag ? 1: 0;
		PlayerPrefs.SetInt( key, value);
	}

	public static bool GetActiveRedBall( TYPE type)
	{
		string key = PlayerPrefabsKey.REDBALL( type);
		// A missing key reads as 0, so a flag that was never set counts as false.
		return PlayerPrefs.GetInt(key) == 0 ? false: true;
	}
}
