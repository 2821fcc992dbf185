using System;

// Event hub: systems add handlers to these delegates and raise them with Send.
public static class EH
{
	// raised directly with Invoke by GameScene, so it never stays null
	public static Action					ON_GAMESCENE_START				= delegate {};
	/// <summary>
	/// These stay null until a handler is added. Raise them through Send, which skips null.
	/// </summary>
	public static Action<int>				ON_STAGE_CLEAR;					// the cleared stage
	public static Action					ON_BOSS_FAIL;
	public static Action					ON_REBIRTH;
	public static Action<Enemy>				ON_ENEMY_DIE;
	public static Action<Enemy>				ON_BOSS_DIE;
	public static Action<Unit>				ON_UNIT_SPAWN;
	public static Action<Unit>				ON_UNIT_FUSION;					// the merged unit
	public static Action<double>			ON_GOLD_GAIN;					// the new gold total
	public static Action<int>				ON_ARTIFACT_CHANGED;			// artifact id
	public static Action<CLICK_BUTTON_TYPE>	ON_CLICK_BUTTON;
	public static Action<ActiveSkill>		ON_ACTIVE_SKILL_STATE_CHANGED;
	public static Action<UserClickBuffInfo>	ON_CLICK_BUFF_STATE_CHANGED;
	public static Action<User_Achivement>	ON_ACHIVEMENT_VALUE_CHANGED;
	public static Action<AchivementLevelInfo>	ON_ACHIVEMENT_COMPLETED;
	public static Action<AchivementLevelInfo>	ON_ACHIVEMENT_REWARD;

	/// <summary>
	/// ev holds the field's value from the call. A handler removed during the call still runs this
	/// time.
	/// </summary>
	public static void Send(Action ev)
	{
		if (ev != null)
			ev();
	}

	public static void Send<T>(Action<T> ev, T arg)
	{
		if (ev != null)
			ev(arg);
	}
}
