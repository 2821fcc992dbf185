/*
 * Holds shared game references and the saved in-game data, and writes that data to PlayerPrefs
 * when the app pauses. Instance creates a container object holding this component the first time
 * it is read. On pause, the data is refreshed from the scene's placed units and written as JSON.
 * On resume, the scene's bucket is refreshed.
 */
using System;
using UnityEngine;

public class GameGlobal : MonoBehaviour
{
	private static GameGlobal  _instance = null;
	public GameObject		_pivotUIRoot;
	public GameObject		_goPivotGame;
	public GameScene		_gameScene;
	public Camera			_uiCamera;
	public PromotionInfo	_crossPromotionInfo;
	public long				_onApplicationPauseTrueTime;
	public long				_onApplicationPauseFalseTime;

	public InGameData		_ingameData = new InGameData();
	
	public static GameGlobal Instance
	{
		get
		{
			if (_instance == null)
			{
				GameObject go = new GameObject("GameGlobalContainer");
				_instance = go.AddComponent<GameGlobal>();
			}
			
			return _instance;
		}
	}

	void SaveTicks()
	{
		// Only moves _lastPauseSec forward, so a clock that reads earlier than the stored value
		// leaves it unchanged.
		if(TimeManager.GetCurrentUTCTime() > _ingameData._lastPauseSec)
		{
			_ingameData._lastPauseSec = TimeManager.GetCurrentUTCTime();
			WTLog.Log("SaveTicks():" + _ingameData._lastPauseSec);
		}
	}

	void OnApplicationPause(bool pause)
	{
		if(pause)
		{
			_onApplicationPauseTrueTime = TimeManager.GetCurrentUTCTime();
			SaveTicks();
			SaveIngameData();
		}
		else
		{
			_onApplicationPauseFalseTime = TimeManager.GetCurrentUTCTime();
			_gameScene.RefreshBucket();
		}
	}

	public void SaveIngameData()
	{
		try
		{
			// The list is rebuilt on every save, so units removed since the last save drop out;
			// units with no block are skipped.
			Instance._ingameData._lstUnitData.Clear();
			foreach (Unit unit in Instance._gameScene._lstUnit)
			{
				if (unit._block == null)
					continue;

				InGameData.UnitData unitData = new InGameData.UnitData();
				unitData._blockIndex = unit._block._index;
				unitData._unitId = unit._id;
				unitData._unitLevel = unit._level;
				Instance._ingameData._lstUnitData.Add(unitData);
			}

			string json = JsonUtility.ToJson(Instance._ingameData);
			PlayerPrefs.SetString(PlayerPrefabsKey.INGAME_DATA, json);
		}
		catch(Exception ex)
		{
			WTLog.LogError(ex);
		}
	}
}
