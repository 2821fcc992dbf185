/*
 * Wraps a saved User_PassiveSkill record and reads its static data from DataManager tables keyed
 * by skill id and level. Initialize must supply the record before any property is read. SetLevel
 * writes straight into the wrapped record, and the upgrade cost is the gold of the next level.
 */
using UnityEngine;

[System.Serializable]
public class PassiveSkill
{
	[SerializeField] private User_PassiveSkill	_userInfo;

	public PassiveSkillInfo		_info
	{
		get {return DataManager.Instance._dicPassiveSkillInfo[_userInfo.id];}
	}
	public int	_id
	{
		get {return _userInfo.id;}
	}
	public int _level
	{
		get {return _userInfo.level;}
	}
	public double _value
	{
		get {return DataManager.Instance._dicPassiveSkillLevelInfo[_id][_level].value;}
	}
	public double _value2
	{
		get {return DataManager.Instance._dicPassiveSkillLevelInfo[_id][_level].value2;}
	}

	public void Initialize(User_PassiveSkill userPassiveSkill)
	{
		_userInfo	=	userPassiveSkill;
	}

	public static double GetUpgradeGold(int id, int level)
	{
		// A level with no table entry gives a cost of 0, for example one past the table's last
		// level.
		if (DataManager.Instance._dicPassiveSkillLevelInfo[id].ContainsKey(level) == false)
			return 0;
		
		return DataManager.Instance._dicPassiveSkillLevelInfo[id][level].gold;
	}

	public double GetUpgradeGold()
	{
		return GetUpgradeGold(_id, _level + 1);
	}

	public void SetLevel(int level)
	{
		// Once the current level reaches _info._maxLevel, further SetLevel calls are ignored.
		if (IsMaxLevel())
			return;

		_userInfo.level	=	level;
	}

	public bool IsMaxLevel()
	{
		return _level >= _info._maxLevel;
	}
}
