/*
 * Wraps a player's active skill and runs its timing cycle: WAIT until something sets PLAYING, then
 * COOLTIME once the duration has passed, then back to WAIT once the cooldown has passed. Duration
 * and cooldown are the configured base values adjusted by artifact bonuses looked up per skill id.
 * Each state change refreshes stage buffs and broadcasts the skill.
 */
using System;
using UnityEngine;
[Serializable]
public class ActiveSkill
{
	public enum STATE
	{
		NONE,
		WAIT,
		PLAYING,
		COOLTIME
	}
	[SerializeField]
	private STATE state__;
	
	[SerializeField]
	private User_ActiveSkill _userInfo;
	public STATE _state {get{return state__;}}
	public int _id { get { return _userInfo.id; }}
	public int _level {get{return _userInfo.level;}}
	public ActiveSkillInfo _info { get { return DataManager.Instance._dicActiveSkillInfo[_userInfo.id]; } }
	public float _value { get { return DataManager.Instance.GetActiveSkillLevelInfo(_id, _level).value; } }
	public float _duration {get{return _info.baseDuration + ArtifactHelper.GetActiveSkillDurationIncreasedValue(_id);}}
	public float _cooldown { get { return _info.baseCooldown - ArtifactHelper.GetActiveSkillCooldownDecreasedValue(_id); } }
	public long _lastSkillUseTicks;
	public long _skillUseTime;

	/// <summary>
	/// Seconds since the last switch to PLAYING, from 100-nanosecond UTC ticks.
	/// </summary>
	public float _elapsed
	{
		get
		{
			TimeSpan t = TimeSpan.FromTicks( DateTime.UtcNow.Ticks - _lastSkillUseTicks);
			return (float)t.TotalSeconds;
		}
	}


	public double GetUpgradeGold()
	{
		return GetUpgradeGold(_id, _level+1);
	}

	public static double GetUpgradeGold(int id, int level)
	{
		var levelInfo = DataManager.Instance.GetActiveSkillLevelInfo(id, level);
		if( levelInfo == null)
		{
			return 0.0;
		}
		return levelInfo.gold;
	}

	public bool IsActive()
	{
		return GameGlobal.Instance._ingameData._curStage >= _info.activeStage;
	}

	public void Initialize(User_ActiveSkill userActiveSkill)
	{
		_userInfo = userActiveSkill;
	}

	/// <summary>
	/// NONE and WAIT do nothing here. Cooldown is measured from activation, not from the end of
	/// play: with duration 10 and cooldown 30 the skill plays for 10 s and returns to WAIT at 30 s.
	/// </summary>
	public void OnUpdate(float delta)
	{
		if( _state == STATE.WAIT )
			return;
		if (_state == STATE.PLAYING)
		{
			if (_elapsed >= _duration)
			{
				SetState(STATE.COOLTIME);
			}
			return;
		}
		if (_state == ActiveSkill.STATE.COOLTIME)
		{
			if( _elapsed >= _cooldown)
			{
				SetState(STATE.WAIT);
			}
			return;
		}
	}

	public void SetState(STATE state)
	{
		this.state__ = state;
		if (state == STATE.PLAYING)
		{
			_lastSkillUseTicks = DateTime.UtcNow.Ticks;
		}
		// Checks the state just stored, so auto-drag is switched on only when fever time starts
		// playing.
		if (_info.type == ACTIVE_SKILL_TYPE.FEVER_TIME &&
		    _state == ActiveSkill.STATE.PLAYING	)
		{
			GameGlobal.Instance._gameScene.SetActiveAutoDrag(true);
		}
		StageHelper.RefreshBuff();
		EH.Send(EH.ON_ACTIVE_SKILL_STATE_CHANGED, this);
	}

	public void SetLevel(int level)
	{
		// Once the level equals the configured max, any new level is ignored.
		if( IsMaxLevel() )
		{
			return;
		}
		_userInfo.level = level;
	}

	public bool IsMaxLevel()
	{
		return DataManager.Instance.GetActiveSkillMaxLevel(_id) == _level;
	}
}
