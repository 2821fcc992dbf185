/*
 * Taps through the game menu's tabs and rows to check locks, red balls, active and passive skill
 * use and upgrades, and shop purchases. G.Tap closes the interstitial YesNo a button may open, and
 * Dispose starts a new game after each test so buffs and stage do not carry over.
 */
using System;
using UnityEngine;
using Xunit;

// The game menu, active skills, passive skills and the shop, through the menu's rows.
public class MenuSkillShopTests : IDisposable
{
	// each test leaves a new game behind it, as it found one (its fusion buff and stage do not leak)
	public void Dispose() { G.NewGame(); }

	static StringManager S { get { return StringManager.Instance; } }

	static ActiveSkill Active(int id) { return G.Data._lstActiveSkill.Find(x => x._id == id); }
	static PassiveSkill Passive(int id) { return G.Data._lstPassiveSkill.Find(x => x._id == id); }

	/// <summary>
	/// Returns the first buff bar under AnchorTop/adjustedBuff that matches f, or null.
	/// </summary>
	static UI_AdjustedBuff Bar(Func<UI_AdjustedBuff, bool> f)
	{
		foreach (UI_AdjustedBuff b in G.Find("AnchorTop/adjustedBuff").GetComponentsInChildren<UI_AdjustedBuff>()) if (f(b)) return b;
		return null;
	}

	[Fact]
	public void Menu_TabsListsLocksRedBallsAndClose()
	{
		G.NewGame();
		// On a new game the artifact tab is locked until stage 3, while the active tab is open.
		Assert.Equal(S.Get("unlock_stage", 3), G.Text("tab/btn_artifact/disable/label"));
		Assert.Null(G.Find("tab/btn_active/disable"));
		G.Tap("tab/btn_active");
		Assert.Equal(S.Get("active_skill"), G.Text("List/pivot/TitleLabel"));
		// The active list has rows 0 to 5 and no row 6.
		Assert.NotNull(G.Find("ITEM_GameMenu_5/skill_active"));
		Assert.Null(G.Find("ITEM_GameMenu_6"));
		// An open list locks input, and closing it unlocks input.
		Assert.True(InputManager.Instance._lock);
		G.Tap("List/pivot/closePanel/btn_close");
		Assert.Null(G.Find("menu/List"));
		Assert.False(InputManager.Instance._lock);
		G.Tap("tab/btn_shop");
		Assert.Equal(S.Get("shop"), G.Text("List/pivot/TitleLabel"));
		Assert.NotNull(G.Find("ITEM_GameMenu_2/shop"));
		// Tapping the locked artifact tab still opens a list of just two rows, rebirth and
		// artifact gacha.
		G.Tap("tab/btn_artifact");
		Assert.NotNull(G.Find("ITEM_GameMenu_0/rebirth"));
		Assert.NotNull(G.Find("ITEM_GameMenu_1/artifact_gacha"));
		Assert.Null(G.Find("ITEM_GameMenu_2"));
		G.Tap("List/pivot/closePanel/btn_close");

		// clearing stage 1 unlocks skills of stage 2: red balls; opening the tab turns its ball off
		Assert.Null(G.Find("tab/btn_active/new"));
		// G.Stage advances rounds until stage 2, which lights the active and passive red balls;
		// opening the active tab clears its ball.
		G.Stage(2);
		Assert.NotNull(G.Find("tab/btn_active/new"));
		Assert.NotNull(G.Find("tab/btn_passive/new"));
		Assert.Null(G.Find("tab/btn_artifact/new"));
		G.Tap("tab/btn_active");
		Assert.Null(G.Find("tab/btn_active/new"));
		Assert.False(RedBallHelper.GetActiveRedBall(RedBallHelper.TYPE.ACTIVE_SKILL));
		G.Tap("List/pivot/closePanel/btn_close");
		// Stage 3 unlocks the artifact tab and lights its ball.
		G.Stage(3);
		Assert.Null(G.Find("tab/btn_artifact/disable"));
		Assert.NotNull(G.Find("tab/btn_artifact/new"));
	}

	[Fact]
	public void ActiveSkill_TapPlaysCoolsDownReadyAgain_UpgradeForGold()
	{
		G.NewGame();
		ActiveSkill s = Active(1);
		Assert.Equal(ActiveSkill.STATE.WAIT, s._state);
		// Tapping skill 1 raises the attack power ratio to 1.5, shown as +50% on its bar.
		G.Tap("skills/skill1/UI_CoolTime(Clone)/icon_bg");
		Assert.Equal(ActiveSkill.STATE.PLAYING, s._state);
		Assert.Equal(1.5, StageHelper._attackPowerBuffRatio, 6);
		UI_AdjustedBuff bar = Bar(b => b._activeSkill == s);
		Assert.NotNull(bar);
		Assert.Equal(S.Get("as_desc_1") + " " + S.Get("inc_percent", 50f), bar.transform.Find("progress/label").GetComponent<UILabel>().text);
		Assert.NotEqual("", G.Text("skills/skill1/UI_CoolTime(Clone)/lblTime"));

		// Moving the last-use time back by the duration ends the skill within a few frames: ratio
		// back to 1, bar gone, icon gray.
		s._lastSkillUseTicks -= TimeSpan.FromSeconds(s._duration).Ticks;	// its duration has passed
		G.Run(0.1f);
		Assert.Equal(ActiveSkill.STATE.COOLTIME, s._state);
		Assert.Equal(1.0, StageHelper._attackPowerBuffRatio, 6);
		Assert.Null(Bar(b => b._activeSkill == s));
		Assert.Equal(Color.gray, G.Find("skills/skill1/UI_CoolTime(Clone)/icon").GetComponent<UISprite>().color);
		G.Tap("skills/skill1/UI_CoolTime(Clone)/icon_bg");	// no replay while cooling down
		Assert.Equal(ActiveSkill.STATE.COOLTIME, s._state);
		// Moving it back by the cooldown as well returns the skill to WAIT with an empty timer.
		s._lastSkillUseTicks -= TimeSpan.FromSeconds(s._cooldown).Ticks;
		G.Run(0.1f);
		Assert.Equal(ActiveSkill.STATE.WAIT, s._state);
		Assert.Equal("", G.Text("skills/skill1/UI_CoolTime(Clone)/lblTime"));

		// The upgrade from level 0 to 1 costs 20 gold (100 to 80); the row then shows 75% and a
		// next price of 60.
		G.Data._gold = 100;
		G.Tap("tab/btn_active");
		G.Tap("ITEM_GameMenu_0/skill_active/btn_upgrade");
		Assert.Equal(1, s._level);
		Assert.Equal(80, G.Data._gold, 6);
		Assert.Equal(S.Get("level_format", 1), G.Text("ITEM_GameMenu_0/skill_active/level"));
		Assert.Equal(S.Get("inc_percent", "75"), G.Text("ITEM_GameMenu_0/skill_active/level/curVal"));
		Assert.Equal("60", G.Text("ITEM_GameMenu_0/skill_active/btn_upgrade/price/label"));
	}

	[Fact]
	public void ActiveSkill_EachTypeBuffsStageHelperWhilePlaying()
	{
		G.NewGame();
		G.Stage(4);
		Assert.Null(G.Find("skills/skill6/UI_CoolTime(Clone)/disable"));
		// By stage 4 skills 2, 3, 5 and 6 can be tapped: attack speed ratio 1.3, critical ratio
		// 0.2, a gold shower of 5% of a round's enemy gold, and fever.
		foreach (int i in new[] { 2, 3, 5, 6 }) G.Tap("skills/skill" + i + "/UI_CoolTime(Clone)/icon_bg");
		Assert.Equal(1.3f, StageHelper._attackDurationBuffRatio, 4);
		Assert.Equal(0.2f, StageHelper._criticalBuffRatio, 4);
		Assert.Equal(StageHelper.GetEnemyTotalGold() * 0.05, StageHelper._goldShowerGold, 6);
		int spawns = 0;
		Action<Unit> count = u => spawns++;
		EH.ON_UNIT_SPAWN += count;
		G.Run(3.05f);	// fever: a spawn each second instead of each 5 s
		EH.ON_UNIT_SPAWN -= count;
		Assert.True(spawns >= 3, "fever spawns " + spawns);
	}

	[Fact]
	public void ActiveSkill_Locked_AndUpgradeMistakes_GoldStageMaxLevel()
	{
		G.NewGame();
		// Skill 3 is locked at stage 1, so its tap leaves it in NONE.
		Assert.NotNull(G.Find("skills/skill3/UI_CoolTime(Clone)/disable"));
		G.Tap("skills/skill3/UI_CoolTime(Clone)/icon_bg");
		Assert.Equal(ActiveSkill.STATE.NONE, Active(3)._state);
		G.Tap("tab/btn_active");
		Assert.Equal(S.Get("unlock_stage", 2), G.Text("ITEM_GameMenu_2/disable/label"));
		// Each refused upgrade toasts its reason and leaves the skill's level unchanged.
		G.Data._gold = 0;
		G.Tap("ITEM_GameMenu_0/skill_active/btn_upgrade");
		Assert.Equal(S.Get("notice_not_enough_gold"), G.Toast());
		Assert.Equal(0, Active(1)._level);
		G.Data._gold = 10000;
		G.Tap("ITEM_GameMenu_2/skill_active/btn_upgrade");
		Assert.Equal(S.Get("notice_not_enough_stage", 2), G.Toast());
		Assert.Equal(0, Active(3)._level);
		// Four upgrades cost 20, 60, 150 and 400 and reach the maximum level of 4; a fifth tap
		// only toasts and costs nothing.
		for (int i = 0; i < 4; i++) G.Tap("ITEM_GameMenu_0/skill_active/btn_upgrade");
		Assert.Equal(4, Active(1)._level);
		Assert.Equal(S.Get("max_level"), G.Text("ITEM_GameMenu_0/skill_active/btn_upgrade/price/label"));
		Assert.Null(G.Find("ITEM_GameMenu_0/skill_active/level/incVal"));
		double gold = G.Data._gold;
		G.Tap("ITEM_GameMenu_0/skill_active/btn_upgrade");
		Assert.Equal(S.Get("notice_max_level"), G.Toast());
		Assert.Equal(4, Active(1)._level);
		Assert.Equal(gold, G.Data._gold);
		Assert.Equal(10000 - 20 - 60 - 150 - 400, gold, 6);
	}

	[Fact]
	public void PassiveSkill_UpgradesRaiseStatsAndSpawnLevelRelevelsUnits()
	{
		G.NewGame();
		G.Data._gold = 10000;
		G.Tap("tab/btn_passive");
		// One upgrade each of passive rows 0 to 2 gives attack power ratio 1.1, +2 attack power
		// and speed ratio 1.05, for 30 gold in all.
		foreach (int i in new[] { 0, 1, 2 }) G.Tap("ITEM_GameMenu_" + i + "/skill_passive/btn_upgrade");
		Assert.Equal(1.1, StageHelper._attackPowerBuffRatio, 6);
		Assert.Equal(2, StageHelper._attackPowerPlus, 6);
		Assert.Equal(1.05f, StageHelper._attackDurationBuffRatio, 4);
		Assert.Equal(9970, G.Data._gold, 6);
		Assert.Equal(S.Get("level_format", 1), G.Text("ITEM_GameMenu_0/skill_passive/level"));
		G.Tap("List/pivot/closePanel/btn_close");

		G.Stage(3);
		Assert.True(G.RunUntil(() => G.Scene._lstUnit.FindAll(u => u._state != Unit.STATE.NONE).Count >= 2, 12f));
		G.Tap("tab/btn_passive");
		// Row 4 raises every live unit's level: its first upgrade lifts all of them to at least 2,
		// and two more lift them to 4, its maximum.
		G.Tap("ITEM_GameMenu_4/skill_passive/btn_upgrade");	// every unit at least level 2
		Assert.True(G.Scene._lstUnit.TrueForAll(u => u._state == Unit.STATE.NONE || u._level >= 2));
		// Two upgrades of row 3 make new units spawn at level 2.
		G.Tap("ITEM_GameMenu_3/skill_passive/btn_upgrade");
		G.Tap("ITEM_GameMenu_3/skill_passive/btn_upgrade");	// spawn level 2
		int grade;
		Assert.Equal(2, StageHelper.GetSpawnUnitLevel(out grade));
		for (int i = 0; i < 2; i++) G.Tap("ITEM_GameMenu_4/skill_passive/btn_upgrade");
		Assert.True(G.Scene._lstUnit.TrueForAll(u => u._state == Unit.STATE.NONE || u._level >= 4));
		Assert.Equal(S.Get("max_level"), G.Text("ITEM_GameMenu_4/skill_passive/btn_upgrade/price/label"));
	}

	[Fact]
	public void PassiveSkill_UpgradeMistakes_GoldStageMaxLevel()
	{
		G.NewGame();
		G.Data._gold = 0;
		G.Tap("tab/btn_passive");
		G.Tap("ITEM_GameMenu_0/skill_passive/btn_upgrade");
		Assert.Equal(S.Get("notice_not_enough_gold"), G.Toast());
		G.Data._gold = 10000;
		G.Tap("ITEM_GameMenu_3/skill_passive/btn_upgrade");
		Assert.Equal(S.Get("notice_not_enough_stage", 2), G.Toast());
		Assert.Equal(0, Passive(4)._level);
		// Of six taps on row 0, five upgrade it at costs of 10, 30, 80, 200 and 500, and the sixth
		// gets the max-level toast.
		for (int i = 0; i < 6; i++) G.Tap("ITEM_GameMenu_0/skill_passive/btn_upgrade");
		Assert.Equal(S.Get("notice_max_level"), G.Toast());
		Assert.Equal(5, Passive(1)._level);
		Assert.Equal(10000 - 10 - 30 - 80 - 200 - 500, G.Data._gold, 6);
	}

	[Fact]
	public void Shop_GoldPackAndFusionForCash()
	{
		G.NewGame();
		G.Data._cash = 100;
		G.Tap("tab/btn_shop");
		// The gold pack is worth ten times GetEnemyTotalGold(1, 1) and costs 10 cash.
		double gold = G.Data._gold, pack = gameutil.GetEnemyTotalGold(1, 1) * 10;
		Assert.Equal(S.Get("shop_gold_desc", gameutil.GetNumberString(pack)), G.Text("ITEM_GameMenu_0/shop/desc"));
		G.Tap("ITEM_GameMenu_0/shop/btn_buy");
		Assert.Equal(gold + pack, G.Data._gold, 6);
		Assert.Equal(90, G.Data._cash);
		Assert.NotNull(G.Find("Popup_Wallet(Clone)"));
		// Fusion costs 20 cash and starts a fusion buff with its bar.
		G.Tap("ITEM_GameMenu_1/shop/btn_buy");
		Assert.Equal(70, G.Data._cash);
		Assert.Equal(S.Get("msg_fusion"), G.Toast());
		UserClickBuffInfo fusion = ClickBuffManager.Instance._lstUserClickBuffInfo.Find(x => x.info.type == CLICK_BUFF_TYPE.FUSION);
		Assert.Equal(USER_CLICK_BUFF_STATE.ON_BUFF, fusion.state);
		Assert.NotNull(Bar(b => b._userClickBuffInfo == fusion));
	}

	[Fact]
	public void Shop_Mistakes_NoCash_SecondFusion_AdLockedEmptyThenReady()
	{
		G.NewGame();
		G.Data._cash = 0;
		G.Tap("tab/btn_shop");
		G.Tap("ITEM_GameMenu_0/shop/btn_buy");
		Assert.Equal(S.Get("notice_not_enough_cash"), G.Toast());
		Assert.Equal(0, G.Data._cash);
		// Row 2, the ad-paid fusion, is locked until stage 2.
		Assert.NotNull(G.Find("ITEM_GameMenu_2/disable"));
		G.Tap("List/pivot/closePanel/btn_close");
		G.Stage(2);
		G.Tap("tab/btn_shop");
		Assert.Null(G.Find("ITEM_GameMenu_2/disable"));
		// With no ad ready, the buy toasts ad_empty and starts no fusion.
		G.Tap("ITEM_GameMenu_2/shop/btn_buy");
		Assert.Equal(S.Get("ad_empty"), G.Toast());
		Assert.False(ClickBuffManager.Instance.HasBuffType(CLICK_BUFF_TYPE.FUSION));

		DelaySecSetting keep = AdManager.Instance._delaySecSetting;
		try
		{
			AdManager.Instance._delaySecSetting = new DelaySecSetting() { DELAY_SEC_UNITY_AD = -1 };	// ads shown by other tests do not count
			UnityEngine.Advertisements.Advertisement.SetReadyForTest(UnityEngine.Advertisements.ShowResult.Finished);
			G.Tap("ITEM_GameMenu_2/shop/btn_buy");
		}
		finally { AdManager.Instance._delaySecSetting = keep; UnityEngine.Advertisements.Advertisement.SetReadyForTest(null); }
		Assert.True(ClickBuffManager.Instance.HasBuffType(CLICK_BUFF_TYPE.FUSION));
		// The ad-paid fusion costs no cash, and a cash fusion while one is running is refused
		// without a charge.
		Assert.Equal(0, G.Data._cash);
		G.Data._cash = 100;
		G.Tap("ITEM_GameMenu_1/shop/btn_buy");
		Assert.Equal(S.Get("msg_already_fusion"), G.Toast());
		Assert.Equal(100, G.Data._cash);
		Assert.Single(ClickBuffManager.Instance._lstUserClickBuffInfo.FindAll(x => x.info.type == CLICK_BUFF_TYPE.FUSION));
	}
}
