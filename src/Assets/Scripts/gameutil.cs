using System;
using System.Collections;
using System.Globalization;
using UnityEngine;

// Helpers that know the game: numbers, wallet, enemies of a round, artifacts, popups, UI positions.
public static class gameutil
{
	// unit level colours, from level 1 on, repeating
	private static readonly Color[] LEVEL_COLORS = new Color[] {
									NGUIText.ParseColor32("FFFFFFFF", 0),
									NGUIText.ParseColor32("8CFF69FF", 0),
									NGUIText.ParseColor32("69D2FFFF", 0),
									NGUIText.ParseColor32("6984FFFF", 0),
									NGUIText.ParseColor32("C869FFFF", 0),
									NGUIText.ParseColor32("FF69C8FF", 0),
									NGUIText.ParseColor32("FFA03CFF", 0),
									NGUIText.ParseColor32("FF4B4BFF", 0),
									NGUIText.ParseColor32("FFE14BFF", 0)};

	// damage label colours: the level colours, lighter so the numbers read on any map
	private static readonly Color[] DAMAGE_LEVEL_COLORS = new Color[] {
									NGUIText.ParseColor32("FFFFFFFF", 0),
									NGUIText.ParseColor32("C3FFB4FF", 0),
									NGUIText.ParseColor32("B4E9FFFF", 0),
									NGUIText.ParseColor32("B4C3FFFF", 0),
									NGUIText.ParseColor32("E4B4FFFF", 0),
									NGUIText.ParseColor32("FFB4E4FF", 0),
									NGUIText.ParseColor32("FFCF9EFF", 0),
									NGUIText.ParseColor32("FFA5A5FF", 0),
									NGUIText.ParseColor32("FFF0A5FF", 0)};

	private static InGameData _data { get { return GameGlobal.Instance._ingameData; } }

	// three significant digits, with StringManager's postfix for the number of digits: 0.85, 59.3, 225, 1.23K, 45.6M
	public static string GetNumberString(double value)
	{
		// NaN and infinity are printed as they are; Log10 of them would give no usable digit
		// count.
		if (double.IsNaN(value) || double.IsInfinity(value))
			return value.ToString(CultureInfo.InvariantCulture);

		string postFix = string.Empty;
		if (Math.Abs(value) >= 1000d)
		{
			// The digit count picks the postfix: 1230 gives floor(3.09) + 1 = 4. A count with no
			// table entry falls back to scientific notation.
			int digit = (int)Math.Floor(Math.Log10(Math.Abs(value))) + 1;
			StringManager.NumPostFixInfo info;
			if (StringManager.Instance._dicNumPostFix.TryGetValue(digit, out info) == false)
				return value.ToString("0.##E+0", CultureInfo.InvariantCulture);

			value /= info._divDigit;
			postFix = info._postFix;
		}

		double abs = Math.Abs(value);
		// Fewer decimals as the value grows: two below 10, one below 100, none above. This keeps
		// about three significant digits.
		string format = abs < 10d ? "0.##" : abs < 100d ? "0.#" : "0";
		return value.ToString(format, CultureInfo.InvariantCulture) + postFix;
	}

	// the family that decides a block's prefab: ENEMY_PASS, UNIT or NONE
	public static BLOCK_TYPE GetBlockTypeFamily(BLOCK_TYPE type)
	{
		switch (type)
		{
			case BLOCK_TYPE.ENEMY_PASS:
			case BLOCK_TYPE.ENEMY_PASS_START:
			case BLOCK_TYPE.ENEMY_PASS_END:
				return BLOCK_TYPE.ENEMY_PASS;
			case BLOCK_TYPE.UNIT:
			case BLOCK_TYPE.UNIT_SPAWN:
				return BLOCK_TYPE.UNIT;
		}
		return BLOCK_TYPE.NONE;
	}

	// a game world position seen by the game camera, as a world position of the UI camera
	public static Vector3 GameToUIPos(Vector3 gamePos)
	{
		Vector3 viewport = InputManager.Instance._camera.WorldToViewportPoint(gamePos);
		Vector3 uiPos = GameGlobal.Instance._uiCamera.ViewportToWorldPoint(viewport);
		uiPos.z = 0f;
		return uiPos;
	}

	private static double GetWallet(ITEM_TYPE type)
	{
		switch (type)
		{
			case ITEM_TYPE.GOLD:	return _data._gold;
			case ITEM_TYPE.GAS:		return _data._gas;
			case ITEM_TYPE.CASH:	return _data._cash;
		}
		// Other item types count as an empty wallet, so CheckWallet passes for them only when the
		// amount is 0 or less.
		return 0;
	}

	// true when the wallet holds the amount; else a toast if asked
	public static bool CheckWallet(ITEM_TYPE type, double amount, bool showToast = false)
	{
		if (GetWallet(type) >= amount)
			return true;

		if (showToast)
			PopupManager.ShowToastID("notice_not_enough_" + type.ToString().ToLowerInvariant());
		return false;
	}

	// the gold bonus of the owned INCREASE_MONSTER_DROP_GOLD artifacts for that enemy type
	private static double GetArtifactGoldRatio(ENEMY_TYPE enemyType)
	{
		// Starts at 1 and each matching artifact adds its value as a percent: levels worth 20 and
		// 30 give 1.5. Artifacts with no info or level info are skipped.
		double ratio = 1d;
		foreach (User_Artifact userArtifact in _data._lstUserArtifact)
		{
			ArtifactInfo info = DataManager.Instance.GetArtifactInfo(userArtifact.id);
			double argValue;
			if (info == null || info.type != ARTIFACT_TYPE.INCREASE_MONSTER_DROP_GOLD)
				continue;
			// The argument is stored as a double and cast through int to the enum.
			if (info.arg.TryGetValue(ARTIFACT_ARG_TYPE.ENEMY_TYPE, out argValue) == false || (ENEMY_TYPE)(int)argValue != enemyType)
				continue;

			ArtifactLevelInfo levelInfo = DataManager.Instance.GetArtifactLevelInfo(userArtifact.id, userArtifact.level);
			if (levelInfo != null)
				ratio += levelInfo.value * 0.01d;
		}
		return ratio;
	}

	private static bool IsBossRound(int round)
	{
		// Only the round exactly equal to bossStageDuration counts as a boss round.
		return round == DataManager.Instance._stageDesignInfo.bossStageDuration;
	}

	// the gold of all enemies of that round (its boss too on the boss round)
	public static double GetEnemyTotalGold(int stage, int round)
	{
		StageDesignInfo design = DataManager.Instance._stageDesignInfo;
		int enemyStage = StageHelper.GetEnemyStage(stage);
		// The growth compounds per stage and per round: stage 1, round 1 gives 1; 1.1 per stage at
		// stage 3 gives 1.21.
		double ratio = Math.Pow(design.goldIncreaseRatioPerStage, stage - 1) * Math.Pow(design.goldIncreaseRatioPerRound, round - 1);

		// Enemy data is looked up by the enemy stage from StageHelper, not by the stage itself.
		double gold = DataManager.Instance.GetStageSpawnCount(stage) * DataManager.Instance._dicEnemyInfo[enemyStage].baseGold * ratio * GetArtifactGoldRatio(ENEMY_TYPE.NORMAL);
		if (IsBossRound(round))
			gold += DataManager.Instance._dicEnemyBossInfo[enemyStage].baseGold * ratio * GetArtifactGoldRatio(ENEMY_TYPE.BOSS);
		return gold;
	}

	// the HP of all enemies of that round (its boss too on the boss round)
	public static double GetEnemyTotalHP(int stage, int round)
	{
		double hp = DataManager.Instance.GetStageSpawnCount(stage) * StageHelper.GetEnemyHp(stage, round, false);
		if (IsBossRound(round))
			hp += StageHelper.GetEnemyHp(stage, round, true);
		return hp;
	}

	// the gas of the next gacha: the row for the owned count (else the last row below it)
	public static long GetArtifactGachaPrice()
	{
		// The rows are expected to be ascending by count. The first row is always taken, then the
		// last row with count ≤ owned: counts 0, 5, 10 with 7 owned give row 5. An empty list
		// costs 0.
		int owned = _data._lstUserArtifact.Count;
		ArtifactGachaInfo found = null;
		foreach (ArtifactGachaInfo info in DataManager.Instance._lstArtifactGachaInfo)
		{
			if (found != null && info.count > owned)
				break;
			found = info;
		}
		return found == null ? 0 : found.buyGas;
	}

	public static bool HasAllArtifact()
	{
		foreach (int id in DataManager.Instance._dicArtifactInfo.Keys)
		{
			// This is also true when no artifacts are defined.
			if (_data._lstUserArtifact.FindIndex(x => x.id == id) == -1)
				return false;
		}
		return true;
	}

	// closes every popup under the UI's popup pivot, and the game menu
	public static void HideAllPopup()
	{
		UI_Game ui = GameGlobal.Instance._gameScene._ui;
		foreach (PopupBase popup in ui._pivotPopup.GetComponentsInChildren<PopupBase>(true))
		{
			// out of the pivot at once, so PopupManager.Show cannot pick it up before it is gone
			popup.transform.parent = null;
			GameObject.Destroy(popup.gameObject);
		}
		// The input lock is released whether or not a popup set it.
		InputManager.Instance._lock = false;
		ui.HideGameMenu();
	}

	public static Color GetLevelColor(int level)
	{
		// Level 1 maps to index 0, level 10 wraps back to 0, and level 0 or below also gives 0.
		return LEVEL_COLORS[Math.Max(0, level - 1) % LEVEL_COLORS.Length];
	}

	public static Color GetDamageLevelColor(int level)
	{
		return DAMAGE_LEVEL_COLORS[Math.Max(0, level - 1) % DAMAGE_LEVEL_COLORS.Length];
	}

	// time spent away (in an ad) does not count against the playing active skills
	public static void AddTicksActiveSkill(long ticks)
	{
		foreach (ActiveSkill skill in _data._lstActiveSkill)
		{
			if (skill._state == ActiveSkill.STATE.PLAYING)
				skill._lastSkillUseTicks += ticks;
		}
	}

	public static void ShowToastGetItem(ITEM_TYPE type, double count)
	{
		PopupManager.ShowToast(StringManager.Instance.GetItemCount(type, count));
	}

	// coroutine: plays the clip, waits for its end, then calls back
	public static IEnumerator PlayAni(Animation ani, string clipName, Action cbFinish)
	{
		ani.Play(clipName);
		// If the clip does not start, isPlaying is already false and the callback runs at once.
		while (ani.isPlaying)
			yield return null;

		if (cbFinish != null)
			cbFinish();
	}

	// a full-screen collider behind the popup, so taps do not reach what lies under it
	public static GameObject AddLockBack(GameObject goPopup)
	{
		GameObject go = new GameObject("lock_back");
		go.transform.parent = goPopup.transform;
		go.transform.localPosition = new Vector3(0f, 0f, 1f);
		go.transform.localScale = Vector3.one;

		BoxCollider col = go.AddComponent<BoxCollider>();
		col.size = new Vector3(Screen.width, Screen.height, 1f);
		UIEventListener.Get(go);
		return go;
	}
}
