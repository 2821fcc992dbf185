/*
 * Drives click buffs through their states, either set by hand or offered by the spawner, and taps
 * them through their widgets to check effects, timeouts, ad gating and the store-review prompt.
 * All helpers work on the one list ClickBuffManager holds: Offer adds a buff and sets it to SPAWN,
 * Tap sends OnClick to its icon and steps a frame, and ClearBuffs sets every buff to NONE and
 * waits for the list to empty. Each test restores any data table values or ad delays it changed in
 * its finally block, then Done leaves a fresh game with no buffs and no ads.
 */
using System;
using System.Collections.Generic;
using GoogleMobileAds.Api;
using UnityEngine;
using UnityEngine.Advertisements;
using Xunit;

// Click buffs (ClickBuffManager, UserClickBuffInfo, UI_ClickBuff, UI_AdjustedBuff).
public class ClickBuffTests
{
	/// <summary>
	/// Returns the manager's own list, not a copy, so adding to it or removing from it changes what
	/// the manager holds.
	/// </summary>
	static List<UserClickBuffInfo> Buffs { get { return ClickBuffManager.Instance._lstUserClickBuffInfo; } }
	/// <summary>
	/// Each Offer takes the next number from here, so every buff made in this process gets a
	/// distinct seq.
	/// </summary>
	static long s_Seq = 1000000;

	static void ClearBuffs()
	{
		// ToArray copies the list, so the loop is unaffected if a state change removes entries
		// while it runs.
		foreach (UserClickBuffInfo b in Buffs.ToArray()) b.SetState(USER_CLICK_BUFF_STATE.NONE);
		// Removal may take frames, so this waits up to one second; the result is not asserted.
		G.RunUntil(() => Buffs.Count == 0, 1f);
		// Closes any popup a tap opened, such as the YesNo that an ad buff shows.
		gameutil.HideAllPopup();
		G.Run(0.1f);
	}

	// leaves a new game behind, as a test that comes next may expect
	static void Done()
	{
		ClearBuffs();
		NoAds();
		G.NewGame();
	}

	static void NoAds()
	{
		// Passing null to both stubs leaves neither ad network with a ready ad, so ad buffs are
		// neither offered nor granted.
		Advertisement.SetReadyForTest(null);
		RewardBasedVideoAd.SetReadyForTest(null);
	}

	// a buff put on a buff block the way ClickBuffManager.SpawnClickBuff does, waiting for its tap
	static UserClickBuffInfo Offer(CLICK_BUFF_TYPE type)
	{
		UserClickBuffInfo b = new UserClickBuffInfo();
		// The info is the first data row of that type, and seq is unique; after SPAWN the buff
		// must reach WAIT_CLICK within one second, or Offer fails the test.
		b.info = DataManager.Instance._lstClickBuffInfo.Find(x => x.type == type);
		b.seq = ++s_Seq;
		Buffs.Add(b);
		b.SetState(USER_CLICK_BUFF_STATE.SPAWN);
		Assert.True(G.RunUntil(() => b.state == USER_CLICK_BUFF_STATE.WAIT_CLICK, 1f));
		return b;
	}

	static UI_ClickBuff UiOf(UserClickBuffInfo b)
	{
		// Returns null once the buff's widget has been destroyed, which is how the tests check
		// that a buff has gone.
		return Array.Find(G.Scene._ui.GetComponentsInChildren<UI_ClickBuff>(), x => x._userInfo == b);
	}

	static void Tap(UserClickBuffInfo b)
	{
		// Sends OnClick to the icon under ani/ico, as a tap would, then steps one frame so the
		// resulting state change lands; this throws if the buff has no widget.
		UiOf(b).transform.Find("ani/ico").gameObject.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
		G.Run(1f / 60f);
	}

	static bool HasBar(UserClickBuffInfo b)
	{
		// True while a UI_AdjustedBuff progress bar is bound to this buff.
		return Array.Exists(G.Scene._ui.GetComponentsInChildren<UI_AdjustedBuff>(), x => x._userClickBuffInfo == b);
	}

	[Fact]
	public void ClickBuff_AppearsFromStageLimit_TapRunsItForItsDuration()
	{
		G.NewGame();
		ClearBuffs();
		NoAds();
		// The error count is saved here so the end can assert that the whole run logged no engine
		// errors.
		int errors = EngineLoop.ErrorCount;
		try
		{
			UnityEngine.Random.InitState(11);
			// At a new game's stage, 21 seconds pass without a single offer.
			G.Run(21f);
			Assert.Empty(Buffs);
			// Reaching stageLimit lets the spawner offer buffs; the wait for one is bounded at 21
			// seconds.
			G.Data._curStage = DataManager.Instance._clickBuffDataInfo.stageLimit;
			Assert.True(G.RunUntil(() => Buffs.Exists(x => x.state == USER_CLICK_BUFF_STATE.WAIT_CLICK), 21f), "no buff offered");
			UserClickBuffInfo b = Buffs.Find(x => x.state == USER_CLICK_BUFF_STATE.WAIT_CLICK);
			Assert.True(UiOf(b).gameObject.activeInHierarchy);

			Tap(b);
			Assert.Equal(USER_CLICK_BUFF_STATE.ON_BUFF, b.state);
			Assert.NotNull(G.Find("UI_ClickBuff(Clone)/PI_COOLTIME/UI_CoolTime(Clone)/lblTime"));
			Assert.True(HasBar(b));
			// One second short of its duration the buff is still running, and it must end within
			// the next 1.5 seconds.
			G.Run(b.info.duration - 1f);
			Assert.Equal(USER_CLICK_BUFF_STATE.ON_BUFF, b.state);
			Assert.True(G.RunUntil(() => !Buffs.Contains(b), 1.5f), "buff did not end");
			Assert.False(HasBar(b));
			Assert.Null(UiOf(b));
			Assert.Equal(errors, EngineLoop.ErrorCount);
		}
		finally { Done(); }
	}

	[Fact]
	public void ClickBuff_EachTypeTakesItsEffect_UntappedOneVanishes()
	{
		G.NewGame();
		ClearBuffs();
		try
		{
			double power = StageHelper._attackPowerBuffRatio;
			float speed = StageHelper._attackDurationBuffRatio, crit = StageHelper._criticalBuffRatio;
			UserClickBuffInfo p = Offer(CLICK_BUFF_TYPE.ATTACK_POWER_INCREASE), s = Offer(CLICK_BUFF_TYPE.ATTACK_SPEED_INCRESE), c = Offer(CLICK_BUFF_TYPE.CRITICAL_RATIO_INCREASE);
			Tap(p); Tap(s); Tap(c);
			// Power and speed ratios are multiplied and the critical ratio is added; for example,
			// a value of 20 turns a power ratio of 1.0 into 1.2 and adds 0.2 to the critical
			// ratio.
			Assert.Equal(power * (1 + 0.01 * p.info.value), StageHelper._attackPowerBuffRatio, 6);
			Assert.Equal(speed * (1 + 0.01f * s.info.value), StageHelper._attackDurationBuffRatio, 4);
			Assert.Equal(crit + 0.01f * c.info.value, StageHelper._criticalBuffRatio, 4);
			ClearBuffs();
			// Clearing the buffs puts the power ratio back to its baseline.
			Assert.Equal(power, StageHelper._attackPowerBuffRatio, 6);

			// untapped: gone after remainTime
			UserClickBuffInfo u1 = Offer(CLICK_BUFF_TYPE.ATTACK_POWER_INCREASE);
			// Just before remainTime the untapped widget is still showing; by remainTime minus 0.4
			// seconds the buff and its widget are gone and attack power is unchanged.
			G.Run(DataManager.Instance._clickBuffDataInfo.remainTime - 0.6f);
			Assert.True(UiOf(u1).gameObject.activeInHierarchy);
			G.Run(0.2f);
			Assert.DoesNotContain(u1, Buffs);
			Assert.Null(UiOf(u1));
			Assert.Equal(power, StageHelper._attackPowerBuffRatio, 6);
		}
		finally { Done(); }
	}

	[Fact]
	public void ClickBuff_AdBuffAsksFirst_YesWithAdGrants_NoOrNoAdGivesNothing()
	{
		G.NewGame();
		ClearBuffs();
		NoAds();
		AdManager ads = AdManager.Instance;
		DelaySecSetting delays = ads._delaySecSetting;
		// Delays of -1 stop a recently shown ad from blocking the next one, so only the stub's
		// readiness decides.
		ads._delaySecSetting = new DelaySecSetting() { DELAY_SEC_UNITY_AD = -1, DELAY_SEC_GOOGLE_AD_VIDEO = -1 };
		InGameData d = G.Data;
		try
		{
			long cash = d._cash;
			UserClickBuffInfo c = Offer(CLICK_BUFF_TYPE.CASH);
			Tap(c);
			// An ad buff's tap does not grant anything yet; it opens a YesNo showing the buff's
			// addDesc formatted with its value.
			Assert.Equal(StringManager.Instance.Get(c.info.addDesc, c.info.value), G.Text("POPUP_YesNo(Clone)/label1"));
			// Yes with no ad ready: nothing, the buff still waits
			G.Click("POPUP_YesNo(Clone)/btn_ok");
			Assert.Equal(cash, d._cash);
			Assert.Equal(USER_CLICK_BUFF_STATE.WAIT_CLICK, c.state);
			// No: the buff is dropped
			Tap(c);
			G.Click("POPUP_YesNo(Clone)/btn_cancel");
			G.Run(0.1f);
			Assert.DoesNotContain(c, Buffs);
			Assert.Null(UiOf(c));
			// a skipped ad grants nothing
			Advertisement.SetReadyForTest(ShowResult.Skipped);
			c = Offer(CLICK_BUFF_TYPE.CASH);
			Tap(c);
			G.Click("POPUP_YesNo(Clone)/btn_ok");
			Assert.Equal(USER_CLICK_BUFF_STATE.WAIT_CLICK, c.state);
			ClearBuffs();

			// Unity Ads finished: cash and its wallet toast, no buff bar for cash
			Advertisement.SetReadyForTest(ShowResult.Finished);
			c = Offer(CLICK_BUFF_TYPE.CASH);
			Tap(c);
			G.Click("POPUP_YesNo(Clone)/btn_ok");
			// A cash buff adds its value as cash (a value of 5 adds 5) and shows the wallet toast,
			// but no buff bar.
			Assert.Equal(cash + (long)c.info.value, d._cash);
			Assert.Equal(USER_CLICK_BUFF_STATE.ON_BUFF, c.state);
			Assert.Equal(StringManager.Instance.GetItemCount(ITEM_TYPE.CASH, c.info.value), G.Text("Popup_Wallet(Clone)/AnchorTop/pivot/label"));
			Assert.False(HasBar(c));

			// AdMob rewarded (0.5 s later): a round's gold showers in
			RewardBasedVideoAd.SetReadyForTest(true);
			UserClickBuffInfo g = Offer(CLICK_BUFF_TYPE.GOLD);
			// The gold buff is worth one round's enemy gold times its value; for example, 30 gold
			// at a value of 2 gives 60.
			double gold = d._gold, worth = StageHelper.GetEnemyTotalGold() * g.info.value;
			Tap(g);
			Assert.Contains(gameutil.GetNumberString(worth), G.Text("POPUP_YesNo(Clone)/label1"));
			G.Click("POPUP_YesNo(Clone)/btn_ok");
			Assert.Equal(USER_CLICK_BUFF_STATE.WAIT_CLICK, g.state);
			G.Run(0.6f);
			Assert.Equal(USER_CLICK_BUFF_STATE.ON_BUFF, g.state);
			Assert.True(HasBar(g));
			// The shower pays out over up to 5 seconds, and the 0.001 tolerance absorbs
			// floating-point sums.
			Assert.True(G.RunUntil(() => d._gold >= gold + worth - 0.001, 5f), "no gold shower");
		}
		finally
		{
			ads._delaySecSetting = delays;
			Done();
		}
	}

	[Fact]
	public void ClickBuff_NoAdBuffWithoutAd_NoSecondOfARunningType_NoMoreThanBlocks()
	{
		G.NewGame();
		ClearBuffs();
		NoAds();
		ClickBuffDataInfo data = DataManager.Instance._clickBuffDataInfo;
		int min = data.respawnTimeMinLimit, max = data.respawnTimeMaxLimit;
		DelaySecSetting delays = AdManager.Instance._delaySecSetting;
		List<string> faults = new List<string>();
		int offered = 0;
		// Checks each buff as it reaches SPAWN: an ad buff only when some video ad can be shown,
		// no more than three buffs at once, and no second non-ad buff of a type already in the
		// list.
		Action<UserClickBuffInfo> onChange = b =>
		{
			if (b.state != USER_CLICK_BUFF_STATE.SPAWN) return;
			offered++;
			if (b.info.isShowAd && !AdManager.Instance.IsAbleShowAnyVideoAd()) faults.Add("ad buff without ad");
			if (Buffs.Count > 3) faults.Add("more than the buff blocks");
			if (!b.info.isShowAd && Buffs.Exists(x => x != b && x.info.type == b.info.type)) faults.Add("second " + b.info.type);
		};
		EH.ON_CLICK_BUFF_STATE_CHANGED += onChange;
		try
		{
			UnityEngine.Random.InitState(21);
			// Respawn limits of 1 to 2 force frequent offers; the finally block restores the
			// table's values.
			data.respawnTimeMinLimit = 1;
			data.respawnTimeMaxLimit = 2;
			G.Data._curStage = data.stageLimit;
			// Runs 120 half-second steps (60 seconds in all) and taps the waiting buffs every
			// third step, which is every 1.5 seconds.
			for (int i = 0; i < 120; i++)
			{
				G.Run(0.5f);
				if (i % 3 == 0) Buffs.FindAll(x => x.state == USER_CLICK_BUFF_STATE.WAIT_CLICK).ForEach(Tap);
			}
			Assert.Empty(faults);
			Assert.True(offered >= 6, "few offers: " + offered);
			// with an ad ready (and none just shown), ad buffs come too
			Advertisement.SetReadyForTest(ShowResult.Finished);
			// With Unity Ads ready and no delay, AdManager can show an ad, so the spawner may now
			// offer ad buffs.
			AdManager.Instance._delaySecSetting = new DelaySecSetting() { DELAY_SEC_UNITY_AD = -1 };
			Assert.True(G.RunUntil(() => Buffs.Exists(x => x.info.isShowAd), 120f), "no ad buff with an ad ready");
		}
		finally
		{
			EH.ON_CLICK_BUFF_STATE_CHANGED -= onChange;
			data.respawnTimeMinLimit = min;
			data.respawnTimeMaxLimit = max;
			AdManager.Instance._delaySecSetting = delays;
			Done();
		}
	}

	[Fact]
	public void ClickBuff_StoreReviewFromStage25_NoDropsIt_YesPaysOnceAndNeverAsksAgain()
	{
		G.NewGame();
		ClearBuffs();
		// Deleting the key means the review prompt has never been answered.
		PlayerPrefs.DeleteKey(PlayerPrefabsKey.STORE_SCORE);
		InGameData d = G.Data;
		try
		{
			UnityEngine.Random.InitState(5);
			// below stage 25 a tap always grants
			d._curStage = 24;
			for (int i = 0; i < 10; i++)
			{
				UserClickBuffInfo b = Offer(CLICK_BUFF_TYPE.ATTACK_POWER_INCREASE);
				Tap(b);
				Assert.Equal(USER_CLICK_BUFF_STATE.ON_BUFF, b.state);
				ClearBuffs();
			}
			// From stage 25 a tap may open the store_score YesNo instead; the loop allows up to 60
			// tries to see it twice.
			d._curStage = 25;
			long cash = d._cash;
			int asked = 0, taps = 0;
			while (asked < 2 && taps++ < 60)
			{
				UserClickBuffInfo b = Offer(CLICK_BUFF_TYPE.ATTACK_POWER_INCREASE);
				Tap(b);
				if (G.Find("POPUP_YesNo(Clone)/label1") != null)
				{
					Assert.Equal(StringManager.Instance.Get("store_score"), G.Text("POPUP_YesNo(Clone)/label1"));
					// The first prompt is declined and the second is accepted.
					G.Click(++asked == 1 ? "POPUP_YesNo(Clone)/btn_cancel" : "POPUP_YesNo(Clone)/btn_ok");
					G.Run(0.1f);
					Assert.DoesNotContain(b, Buffs);
					// Declining pays nothing and leaves the pref at 0; accepting pays 500 cash and
					// sets it to 1; in both cases the tapped buff is dropped.
					Assert.Equal(asked == 1 ? cash : cash + 500, d._cash);
					Assert.Equal(asked == 1 ? 0 : 1, PlayerPrefs.GetInt(PlayerPrefabsKey.STORE_SCORE, 0));
				}
				ClearBuffs();
			}
			Assert.Equal(2, asked);
			// With seed 5, the two prompts take between 4 and 30 tries.
			Assert.InRange(taps, 4, 30);
			// Once the prompt has been answered yes, 15 more taps each grant the buff without
			// asking.
			for (int i = 0; i < 15; i++)
			{
				UserClickBuffInfo b = Offer(CLICK_BUFF_TYPE.ATTACK_POWER_INCREASE);
				Tap(b);
				Assert.Equal(USER_CLICK_BUFF_STATE.ON_BUFF, b.state);
				ClearBuffs();
			}
		}
		finally
		{
			PlayerPrefs.DeleteKey(PlayerPrefabsKey.STORE_SCORE);
			Done();
		}
	}
}
