/*
 * Each test calls G.Tap and G.Click with object paths and checks the results in G.Data and G.Text.
 * Artifacts come from the gacha button, from G.Scene.ArtifactGacha, or from Add. Achievement
 * counts are read back through AchivementHelper.GetUserAchivementInfo after events such as kills,
 * gold changes, spawns, stage clears and changes in owned artifacts.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// Artifacts, rebirth and achievements, through the artifact tab, their popups and the game's events.
public class ArtifactRebirthAchievementTests : IDisposable
{
	// each test leaves a new game behind it, as it found one (its fusion buff and stage do not leak)
	public void Dispose() { G.NewGame(); }

	static StringManager S { get { return StringManager.Instance; } }

	static List<User_Artifact> Owned { get { return G.Data._lstUserArtifact; } }
	static User_Achivement Ach(ACHIVEMENT_TYPE t) { return AchivementHelper.GetUserAchivementInfo(t); }
	/// <summary>
	/// Grants artifacts without the gacha or its gas: each id goes to ArtifactHelper.Add at level
	/// 1.
	/// </summary>
	static void Add(params int[] ids) { foreach (int id in ids) ArtifactHelper.Add(new User_Artifact() { id = id, level = 1 }); }

	[Fact]
	public void Artifact_GachaGivesFirstArtifact_UpgradeForGas_ResellForCash()
	{
		G.NewGame();
		G.Stage(3);
		Assert.Equal(10, G.Data._gas);	// stage 3's bonus
		G.Tap("tab/btn_artifact");
		// The draw costs 10 gas, exactly stage 3's bonus, so the draw leaves 0.
		Assert.Equal("10", G.Text("ITEM_GameMenu_1/artifact_gacha/btn_upgrade/price/label"));
		G.Click("ITEM_GameMenu_1/artifact_gacha/btn_upgrade");
		Assert.Equal(S.Get("artifact_gacha_confirm"), G.Text("POPUP_YesNo(Clone)/label1"));
		G.Click("POPUP_YesNo(Clone)/btn_ok");
		Assert.Equal(DataManager.Instance._stageDesignInfo.firstArtifact, Assert.Single(Owned).id);
		Assert.Equal(0, G.Data._gas);
		Assert.Equal(S.Get("af_name_1"), G.Text("POPUP_ArtifactGacha(Clone)/desc/name"));
		G.Click("POPUP_ArtifactGacha(Clone)/btn_ok");
		Assert.Equal(S.Get("artifact_title", "5"), G.Text("List/pivot/TitleLabel"));

		G.Data._gas = 100;
		G.Tap("ITEM_GameMenu_2/artifact/btn_upgrade");
		Assert.Equal(2, Owned[0].level);
		// Level 1 to 2 costs 5 gas and the next price shows 10. The price doubles per level, 5,
		// 10, 20, 40, as the next test sums.
		Assert.Equal(95, G.Data._gas);
		Assert.Equal(S.Get("level_format", 2), G.Text("ITEM_GameMenu_2/artifact/name/level"));
		Assert.Equal("10", G.Text("ITEM_GameMenu_2/artifact/btn_upgrade/price/label"));

		G.Click("ITEM_GameMenu_2");
		Assert.Equal("15", G.Text("bg_recell/btn_recell/price/label"));	// the sell row of 2 upgrades
		Assert.Equal("15", G.Text("bg_recell/price_artifact/label"));	// 5 upgrade gas + 10 of the draw
		G.Data._cash = 100;
		G.Click("bg_recell/btn_recell");
		G.Click("POPUP_YesNo(Clone)/btn_ok");
		Assert.Empty(Owned);
		// The resale takes 15 cash (100 to 85) and gives back 15 gas (95 to 110).
		Assert.Equal(85, G.Data._cash);
		Assert.Equal(110, G.Data._gas);
		Assert.Null(G.Find("ITEM_GameMenu_2"));
		Assert.Null(G.Find("Popup_ArtifactReSell(Clone)"));
	}

	[Fact]
	public void Artifact_Mistakes_NoGas_AllOwned_ResellNoCash_MaxLevel_DrawsAmongNotOwned()
	{
		G.NewGame();
		G.Stage(3);
		G.Data._gas = 0;
		G.Tap("tab/btn_artifact");
		G.Click("ITEM_GameMenu_1/artifact_gacha/btn_upgrade");
		Assert.Equal(S.Get("notice_not_enough_gas"), G.Toast());
		Assert.Null(G.Find("POPUP_YesNo(Clone)"));

		G.Data._gas = 100000;
		// A fixed seed makes the nine draws repeatable. Nine distinct ids show that a draw never
		// picks an owned artifact.
		UnityEngine.Random.InitState(7);
		for (int i = 0; i < 9; i++) G.Scene.ArtifactGacha();
		Assert.Equal(9, new HashSet<int>(Owned.ConvertAll(x => x.id)).Count);
		G.Click("POPUP_ArtifactGacha(Clone)/btn_ok");
		long gas = G.Data._gas;
		G.Click("ITEM_GameMenu_1/artifact_gacha/btn_upgrade");
		// With all nine owned, the tenth draw is refused with a toast and no gas is taken.
		Assert.Equal(S.Get("notice_max_artifact"), G.Toast());
		Assert.Equal(gas, G.Data._gas);

		G.Data._cash = 0;
		G.Click("ITEM_GameMenu_2");
		G.Click("bg_recell/btn_recell");
		// With 0 cash the sale asks nothing and keeps all nine artifacts.
		Assert.Null(G.Find("POPUP_YesNo(Clone)"));
		Assert.Equal(9, Owned.Count);
		G.Click("Popup_ArtifactReSell(Clone)/btn_close");

		// Five taps from level 1 give four upgrades, reaching level 5 for 5+10+20+40 gas; the
		// fifth tap only gives the max-level toast.
		for (int i = 0; i < 5; i++) G.Tap("ITEM_GameMenu_2/artifact/btn_upgrade");
		Assert.Equal(S.Get("notice_max_level"), G.Toast());
		Assert.Equal(5, Owned[0].level);
		Assert.Equal(gas - 5 - 10 - 20 - 40, G.Data._gas);
		Assert.Equal(S.Get("max_level"), G.Text("ITEM_GameMenu_2/artifact/btn_upgrade/price/label"));
	}

	[Fact]
	public void Artifact_EffectsOnGoldCritMimicDamageAndSkillTimes()
	{
		G.NewGame();
		double normal = StageHelper._normalGoldBuffRatio, boss = StageHelper._bossGoldBuffRatio, mimic = StageHelper._mimicGoldBuffRatio;
		ActiveSkill s = G.Data._lstActiveSkill.Find(x => x._id == 1);
		float cooldown = s._cooldown, duration = s._duration;
		Add(1, 2, 3, 4, 5, 6, 7);
		// Owning artifacts 1 to 7 gives: normal gold ×1.1, boss ×1.2, mimic ×1.5, crit cap 20,
		// extra mimic chance 1, and attack ratio 1.35. Active skill 1 also gets 2 less cooldown
		// and 1 more duration. The doubles are compared to 6 decimal places.
		Assert.Equal(normal * 1.1, StageHelper._normalGoldBuffRatio, 6);
		Assert.Equal(boss * 1.2, StageHelper._bossGoldBuffRatio, 6);
		Assert.Equal(mimic * 1.5, StageHelper._mimicGoldBuffRatio, 6);
		Assert.Equal(20f, StageHelper._criticalDamageMaxRatio);
		Assert.Equal(1, StageHelper._additionalMimicProb);
		Assert.Equal(1.35, StageHelper._attackPowerBuffRatio, 6);
		Assert.Equal(cooldown - 2, s._cooldown);
		Assert.Equal(duration + 1, s._duration);
	}

	[Fact]
	public void Rebirth_LockedBeforeItsStage_ThenGivesGasAndStartsOverKeepingArtifacts()
	{
		G.NewGame();
		G.Tap("tab/btn_artifact");
		// Before stage 5 the rebirth row is covered by a lock label naming that stage.
		Assert.Equal(S.Get("unlock_stage", 5), G.Text("ITEM_GameMenu_0/disable/label"));
		G.Tap("List/pivot/closePanel/btn_close");
		G.Stage(5);
		Assert.Equal(18, G.Data._gas);	// bonus gas of stages 3, 4, 5
		G.Data._gold = 1000;
		G.Scene.UpgradePassiveSkill(1);
		G.Scene.UpgradeActiveSkill(1);
		G.Scene.ArtifactGacha();
		G.Click("POPUP_ArtifactGacha(Clone)/btn_ok");
		// This cash must survive the rebirth, as checked below.
		G.Data._cash = 7;
		G.Tap("tab/btn_artifact");
		Assert.Null(G.Find("ITEM_GameMenu_0/disable"));
		G.Click("ITEM_GameMenu_0/rebirth/btn_upgrade");
		Assert.Equal(S.Get("rebirth_gas", 25), G.Text("POPUP_Rebirth(Clone)/desc/label1"));
		G.Click("POPUP_Rebirth(Clone)/btn_ok");
		Assert.Equal(1, G.Data._curStage);
		Assert.Equal(1, G.Data._curRound);
		Assert.Equal(0, G.Data._gold);
		Assert.True(G.Data._lstPassiveSkill.TrueForAll(x => x._level == 0));
		Assert.True(G.Data._lstActiveSkill.TrueForAll(x => x._level == 0));
		Assert.True(G.Scene._lstUnit.TrueForAll(x => x._state == Unit.STATE.NONE));
		Assert.Single(Owned);
		// 18 bonus gas minus 10 for the draw leaves 8, and the rebirth adds the 25 the popup
		// offered.
		Assert.Equal(8 + 25, G.Data._gas);
		Assert.Equal(7, G.Data._cash);
		Assert.Equal(1, Ach(ACHIVEMENT_TYPE.REBIRTH_COUNT).value);
		Assert.Null(G.Find("tab/btn_artifact/disable"));	// a reborn player's menu is open
		Assert.Null(G.Find("POPUP_Rebirth(Clone)"));
		G.Run(1.2f);
		// The stage label reads stage 1 again once 1.2 of G.Run has passed.
		Assert.Equal("STAGE 1", G.Text("AnchorTop/stage/lblStage"));
	}

	[Fact]
	public void Achievement_KillsAlarmButtonRewardAndCompletedRow()
	{
		G.NewGame();
		User_Achivement kills = Ach(ACHIVEMENT_TYPE.MONSTER_KILL);
		// Kills come with no input. Reaching 10 raises the first kill level's alarm, and the
		// achievement button then starts its animation.
		Assert.True(G.RunUntil(() => kills.value >= 10, 90f));
		Assert.Equal(S.GetAchivementDesc(1, 1), G.Text("Popup_AchivementAlram(Clone)/AnchorTop/pivot/Sprite/Sprite/label"));
		Animation ani = G.Find("AnchorTop/btn_achivement").GetComponent<Animation>();
		Assert.True(G.RunUntil(() => ani.isPlaying, 2.5f));

		G.Tap("AnchorTop/btn_achivement");
		Assert.NotNull(G.Find("ITEM_Achivement_7"));
		// Alpha 1 marks a claimable reward, and 0.5 marks one that cannot be claimed yet.
		Assert.Equal(1f, G.Find("ITEM_Achivement_0/btn_reward").GetComponent<UISprite>().alpha);
		Assert.Equal(0.5f, G.Find("ITEM_Achivement_5/btn_reward").GetComponent<UISprite>().alpha);
		long cash = G.Data._cash;
		G.Tap("ITEM_Achivement_5/btn_reward");	// rebirths: 0 of 1
		Assert.Equal(cash, G.Data._cash);
		Assert.Null(G.Find("POPUP_AchivementReward(Clone)"));
		G.Tap("ITEM_Achivement_0/btn_reward");
		// Claiming kill level 1 pays 5 cash, sets the level to 1 and moves the row to its next
		// goal of 50.
		Assert.Equal(cash + 5, G.Data._cash);
		Assert.Equal("5", G.Text("POPUP_AchivementReward(Clone)/icon/label"));
		Assert.Equal(1, kills.level);
		Assert.Equal(S.Get("ach_desc_1", "50"), G.Text("ITEM_Achivement_0/name"));
		G.Click("POPUP_AchivementReward(Clone)/btn_ok");

		// Nine owned artifacts reach all five levels of row 4. Claiming each pays 5, 10, 20, 30
		// and 50 cash, and then label_complete replaces the button.
		Add(1, 2, 3, 4, 5, 6, 7, 8, 9);
		for (int i = 0; i < 5; i++)
		{
			G.Tap("ITEM_Achivement_4/btn_reward");
			G.Click("POPUP_AchivementReward(Clone)/btn_ok");
		}
		Assert.NotNull(G.Find("ITEM_Achivement_4/label_complete"));
		Assert.Null(G.Find("ITEM_Achivement_4/btn_reward"));
		Assert.Equal(cash + 5 + 5 + 10 + 20 + 30 + 50, G.Data._cash);
	}

	[Fact]
	public void Achievement_GameEventsCountUp_AlarmsQueue()
	{
		G.NewGame();
		Add(1, 2, 3);	// owned 1 and 3: two levels reached in a row
		string alarm = "Popup_AchivementAlram(Clone)/AnchorTop/pivot/Sprite/Sprite/label";
		Assert.Equal(S.GetAchivementDesc(5, 1), G.Text(alarm));
		G.Run(2.1f);
		// The second alarm shows only after 2.1 has run, and after another 2.1 the queue is empty.
		Assert.Equal(S.GetAchivementDesc(5, 2), G.Text(alarm));
		G.Run(2.1f);
		Assert.Null(G.Find("Popup_AchivementAlram(Clone)"));
		ArtifactHelper.Remove(Owned[0]);
		Assert.Equal(3, Ach(ACHIVEMENT_TYPE.GAIN_ARTIFACT).value);	// the most owned

		G.Data._gold = 1500;	// past levels 1 (100) and 2 (1000) at once: an alarm for each
		Assert.Equal(S.GetAchivementDesc(3, 1), G.Text(alarm));
		G.Data._gold = 50;
		Assert.Equal(1500, Ach(ACHIVEMENT_TYPE.GAIN_GOLD).value);	// the most held
		G.Run(2.1f);
		Assert.Equal(S.GetAchivementDesc(3, 2), G.Text(alarm));
		double spawns = Ach(ACHIVEMENT_TYPE.UNIT_SPAWN).value;
		G.Scene.SpawnNewUnit();
		Assert.Equal(spawns + 1, Ach(ACHIVEMENT_TYPE.UNIT_SPAWN).value);
		G.Stage(2);
		// One spawn adds one to UNIT_SPAWN, and G.Stage(2) brings the stage-clear count to 2.
		Assert.Equal(2, Ach(ACHIVEMENT_TYPE.STAGE_CLEAR).value);
	}
}
