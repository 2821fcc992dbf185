/*
 * Plain data record for one active skill, with public fields and no logic.
 */
using System;

/// <summary>
/// The Serializable attribute comes from the System namespace imported above.
/// </summary>
[Serializable]
public class ActiveSkillInfo
{
	public int id;
	public ACTIVE_SKILL_TYPE type;
	public string strType;
	public int activeStage;
	public float baseCooldown;
	public int baseDuration;
	public string name;
	public string desc;
	public string desc_increase;
	public string icon;
	public int _maxLevel;
}
