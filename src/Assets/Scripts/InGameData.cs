/*
 * Serializable state of a run: stage and round progress, gold, gas and cash, and lists of skills,
 * units, artifacts and achievements. Gold is kept in the serialized field gold_ and written
 * through _gold, which raises ON_GOLD_GAIN on every assignment. Clear resets run progress but
 * keeps gas, cash, artifacts and achievements. ClearAll zeroes gas and cash, clears the artifact
 * and achievement helpers, and deletes all PlayerPrefs.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class InGameData
{
	[System.Serializable]
	public struct UnitData
	{
		public int _blockIndex;
		public int _unitId;
		public int _unitLevel;
	}

	public int 			_curStage 				= 1;
	public int 			_curRound 				= 1;
	public int 			_maxRound				= 5;
	public bool			_canTryBoss				= false;

	/// <summary>
	/// Private but serialized so it is saved; code changes it through _gold so the event fires.
	/// </summary>
	[SerializeField]
	double 				gold_ 					= 0;

	public long 		_gas					= 0;
	public long 		_cash					= 0;

	public float 		_curUnitSpawnDuration 	= 5;
	
	public List<ActiveSkill>  	_lstActiveSkill 	= new List<ActiveSkill>();	
	public List<PassiveSkill>  	_lstPassiveSkill 	= new List<PassiveSkill>();
	public List<UnitData> 		_lstUnitData 		= new List<UnitData>();
	public List<User_Artifact>	_lstUserArtifact	= new List<User_Artifact>();
	public List<User_Achivement> _lstUserAchivement	= new List<User_Achivement>();
	public double 				_gold
	{
		get
		{
			return gold_;
		}
		set
		{
			// The event carries the new total, not the amount gained: going from 100 to 150 sends
			// 150.
			gold_ = value;
			EH.Send( EH.ON_GOLD_GAIN, value );
		}
	}
	// 일시적으로 앱을 나갈 때 시각을 기록하며, 최종 종료시 시각을 기록해요.
	public long			_lastPauseSec		= 0;
	// 확률적 보상 저장
	public double 				_goldBucket		= 0;

	/// <summary>
	/// _maxRound stays at 5 when design info has not been loaded yet.
	/// </summary>
	public InGameData()
	{
		if( DataManager.Instance._stageDesignInfo != null )
		{
			_maxRound = DataManager.Instance._stageDesignInfo.bossStageDuration;
		}
	}

	public void Clear()
	{
		_curStage 				= 1;
		_curRound 				= 1;
		_maxRound				= DataManager.Instance._stageDesignInfo.bossStageDuration;
		_canTryBoss 			= false;
		_gold 					= 0;
		_curUnitSpawnDuration 	= 5f;
		_lastPauseSec 			= TimeManager.GetCurrentUTCTime();
		_goldBucket 			= 0;
		_lstActiveSkill.Clear();
		_lstPassiveSkill.Clear();
		_lstUnitData.Clear();
	}

	public void ClearAll()
	{
		this._gas 		= 0;
		this._cash 		= 0;
		ArtifactHelper.Clear();
		AchivementHelper.Clear();
		
		PlayerPrefs.DeleteAll();
	}
}
