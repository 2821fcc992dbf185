/*
 * Tracks the player's owned artifacts and turns them into per-skill cooldown and duration bonuses.
 * Each change to the list or to an artifact's level rebuilds two lookup tables from scratch, and
 * most changes then refresh stage buffs. ActiveSkill reads the tables by skill id, getting 0 when
 * no artifact targets that skill.
 */
using System.Collections.Generic;
using UnityEngine;
 
public static class ArtifactHelper
{
    static List<User_Artifact> _lstUserArtifact { get { return GameGlobal.Instance._ingameData._lstUserArtifact; } }

    /// <summary>
    /// Order matters: the artifact is added before the event is sent, so handlers that count the
    /// list see it.
    /// </summary>
    public static void Add(User_Artifact userArtifact)
    {
        _lstUserArtifact.Add(userArtifact);
        EH.Send(EH.ON_ARTIFACT_CHANGED, userArtifact.id);
        Refresh();
		StageHelper.RefreshBuff();
    }

    public static void Upgrade(User_Artifact userArtifact)
    {
		userArtifact.level++;
	    Refresh();
	    StageHelper.RefreshBuff();
    }

    public static void Remove(User_Artifact userArtifact)
    {
        // Only the first artifact with a matching id is removed; a missing id changes nothing and
        // sends no event.
        int index = _lstUserArtifact.FindIndex(x => x.id == userArtifact.id);
        if (index == -1)
            return;
        _lstUserArtifact.RemoveAt(index);
        EH.Send(EH.ON_ARTIFACT_CHANGED, userArtifact.id);
        Refresh();
	    StageHelper.RefreshBuff();
    }

    /// <summary>
    /// Rebuilds the bonus tables to empty but sends no artifact event and does not refresh stage
    /// buffs.
    /// </summary>
    public static void Clear()
    {
        _lstUserArtifact.Clear();
        Refresh();
    }

    /// <summary>
    /// Sums the extra damage of each owned artifact at its current level; an empty list gives 0.
    /// </summary>
    public static double GetAddDamageByArtifact()
    {
        double ret = 0;
        foreach (var item in _lstUserArtifact)
        {
            var levelInfo = DataManager.Instance.GetArtifactLevelInfo(item.id, item.level);
            ret += levelInfo.addDamage;
        }
        return ret;
    }

    /// <summary>
    /// Adds up every owned artifact's level, so two artifacts at levels 3 and 4 give 7.
    /// </summary>
    public static int GetTotalUpgradeCount()
    {
        int ret = 0;
        foreach (var item in _lstUserArtifact)
        {
            ret += item.level;
        }
        return ret;
    }

    static Dictionary<int, float> _dicCooldownDecreaseValue = new Dictionary<int, float>();
    static Dictionary<int, float> _dicDurationIncreaseValue = new Dictionary<int, float>();

    /// <summary>
    /// TryGetValue leaves 0 for a skill with no entry, so callers get no reduction instead of an
    /// exception.
    /// </summary>
    public static float GetActiveSkillCooldownDecreasedValue(int activeSkillId)
    {
	    float ret = 0;
        _dicCooldownDecreaseValue.TryGetValue(activeSkillId, out ret);
        return ret;
    }

    public static float GetActiveSkillDurationIncreasedValue(int activeSkillId)
    {
		float ret = 0;
	    _dicDurationIncreaseValue.TryGetValue(activeSkillId, out ret);
	    return ret;
    }

    /// <summary>
    /// Both tables are cleared first so that removed or replaced artifacts leave no stale bonus.
    /// Only cooldown and duration artifacts contribute; their target skill id comes from the
    /// artifact's argument table. If two artifacts target the same skill, the one later in the list
    /// overwrites the earlier value.
    /// </summary>
    private static void Refresh()
    {
        _dicCooldownDecreaseValue.Clear();
        _dicDurationIncreaseValue.Clear();

        foreach (var userArtifact in _lstUserArtifact)
        {
            ArtifactInfo info = DataManager.Instance.GetArtifactInfo(userArtifact.id);
            if (info.type == ARTIFACT_TYPE.DECRESE_ACTIVESKILL_COOLDOWN)
            {
                int skillId = (int)info.arg[ARTIFACT_ARG_TYPE.ACTIVE_SKILL_ID];
                SetActiveSkillDecreasedCoolDownValue(skillId, userArtifact.level);
            }
            else if (info.type == ARTIFACT_TYPE.INCREASE_ACTIVESKILL_DURATION)
            {
                int skillId = (int)info.arg[ARTIFACT_ARG_TYPE.ACTIVE_SKILL_ID];
                SetActiveSkillIncreasedDurationValue(skillId, userArtifact.level);
            }
        }
    }

    /// <summary>
    /// Finds the config by type and target skill rather than by the owned artifact's id, then
    /// stores that config's value for the given level; either lookup failing logs an error and
    /// leaves the skill without a bonus.
    /// </summary>
    private static void SetActiveSkillDecreasedCoolDownValue(int activeSkillID, int level)
    {
	    var artifactInfo = DataManager.Instance.GetArtifactInfo(ARTIFACT_TYPE.DECRESE_ACTIVESKILL_COOLDOWN, ARTIFACT_ARG_TYPE.ACTIVE_SKILL_ID, activeSkillID);
		if( artifactInfo == null )
		{
			WTLog.LogError("GetActiveSkillDecreasedCoolDownValue failed1:"+activeSkillID);
			return;
		}

	    var levelInfo = DataManager.Instance.GetArtifactLevelInfo(artifactInfo.id, level);
		if( levelInfo == null )
		{
		    WTLog.LogError("GetActiveSkillDecreasedCoolDownValue failed2:"+activeSkillID);
		    return;
	    }
		_dicCooldownDecreaseValue[activeSkillID] = levelInfo.value;
    }

    /// <summary>
    /// Same lookup as the cooldown case, writing into the duration table.
    /// </summary>
    private static void SetActiveSkillIncreasedDurationValue(int activeSkillID, int level)
    {
	    var artifactInfo = DataManager.Instance.GetArtifactInfo(ARTIFACT_TYPE.INCREASE_ACTIVESKILL_DURATION, ARTIFACT_ARG_TYPE.ACTIVE_SKILL_ID, activeSkillID);
	    if( artifactInfo == null )
	    {
		    WTLog.LogError("SetActiveSkillIncreasedDurationValue failed1:"+activeSkillID);
		    return;
	    }

	    var levelInfo = DataManager.Instance.GetArtifactLevelInfo(artifactInfo.id, level);
	    if( levelInfo == null )
	    {
		    WTLog.LogError("SetActiveSkillIncreasedDurationValue failed2:"+activeSkillID);
		    return;
	    }
	    _dicDurationIncreaseValue[activeSkillID] = levelInfo.value;
    }
}
