/*
 * Each test starts from G.NewGame and NoAds, and sets ad readiness through the SetReadyForTest
 * hooks. It then checks AdManager's reward callback, the engine log, or the popup that a button
 * click opens. Values a test changes on shared objects, such as AdManager's delays or the
 * interstitial cool time, are put back in finally blocks.
 */
using System.Collections.Generic;
using System.IO;
using GoogleMobileAds.Api;
using UnityEngine;
using UnityEngine.Advertisements;
using Xunit;

// Reward ads through AdManager and the interstitial chance on button clicks (InterstitialHelper).
public class AdTests
{
	/// <summary>
	/// Sets every ad source to not ready. It is called both before and after tests, so readiness
	/// left by one test does not reach another.
	/// </summary>
	static void NoAds()
	{
		Advertisement.SetReadyForTest(null);
		RewardBasedVideoAd.SetReadyForTest(null);
		InterstitialAd.SetReadyForTest(false);
	}

	[Fact]
	public void Ads_ShowAdTriesUnityThenAdMob_RewardReachesCallback_NoneReadyFailsQuietly()
	{
		G.NewGame();
		NoAds();
		AdManager ads = AdManager.Instance;
		DelaySecSetting delays = ads._delaySecSetting;
		// Delays of -1 keep the recent-ad holdback out of the first three calls.
		ads._delaySecSetting = new DelaySecSetting() { DELAY_SEC_UNITY_AD = -1, DELAY_SEC_GOOGLE_AD_VIDEO = -1 };
		UICamera cam = Object.FindObjectOfType<UICamera>();
		List<string> got = new List<string>();
		// The suffix records whether cam.useTouch was off at the moment the reward arrived.
		AdManager.CALLBACK_AD_REWARD cb = (r, t) => got.Add(r + ":" + t + (cam.useTouch ? "" : ":blocked"));
		try
		{
			Assert.False(ads.IsAbleShowAnyVideoAd());
			ads.ShowAd(AdManager.AD_REWARD_TYPE.CASH_5, cb);
			G.Run(1f);
			Assert.Empty(got);
			Assert.True(cam.useTouch);

			Advertisement.SetReadyForTest(ShowResult.Finished);
			RewardBasedVideoAd.SetReadyForTest(true);
			Assert.True(ads.IsAbleShowAnyVideoAd());
			ads.ShowAd(AdManager.AD_REWARD_TYPE.CASH_5, cb);
			Assert.Equal(new[] { "SUCCESS:CASH_5:blocked" }, got);
			// The Unity reward came at once and touch is back on, while the RewardBasedVideoAd is
			// still loaded and so unused.
			Assert.True(cam.useTouch && RewardBasedVideoAd.Instance.IsLoaded());

			got.Clear();
			ads.ShowAd(AdManager.AD_REWARD_TYPE.CASH_5, cb);
			G.Run(0.4f);
			Assert.Empty(got);
			G.Run(0.2f);
			// This reward arrives only between G.Run totals of 0.4 and 0.6, and touch is already
			// on by then.
			Assert.Equal(new[] { "SUCCESS:CASH_5" }, got);

			// an ad just seen holds that network back for its delay
			ads._delaySecSetting = new DelaySecSetting();
			Advertisement.SetReadyForTest(ShowResult.Finished);
			Assert.False(ads.IsAbleShowAnyVideoAd());
			got.Clear();
			ads.ShowAd(AdManager.AD_REWARD_TYPE.CASH_5, cb);
			G.Run(1f);
			Assert.Empty(got);
		}
		finally
		{
			ads._delaySecSetting = delays;
			NoAds();
			G.NewGame();
		}
	}

	[Fact]
	public void Ads_LoadingIsRetriedEveryTenSeconds_UntilLoaded()
	{
		G.NewGame();
		NoAds();
		StringWriter log = new StringWriter();
		EngineLoop.Log = log;
		try
		{
			// 10.2 passes one ten-second retry round, and with nothing ready both loads fail and
			// log.
			G.Run(10.2f);
			Assert.Contains("_rewardBasedVideoAd OnAdFailedToLoad", log.ToString());
			Assert.Contains("_interstitial OnAdFailedToLoad", log.ToString());
			InterstitialAd.SetReadyForTest(true);
			log.GetStringBuilder().Clear();
			G.Run(10.2f);
			Assert.Contains("_rewardBasedVideoAd OnAdFailedToLoad", log.ToString());
			// Once the interstitial is ready its load stops failing, while the reward video keeps
			// retrying.
			Assert.DoesNotContain("_interstitial", log.ToString());
		}
		finally
		{
			EngineLoop.Log = null;
			NoAds();
		}
	}

	/// <summary>
	/// Returns the first seed from 1 upward whose roll of 1 to 100 passes (roll &lt;= prob) exactly
	/// when pass asks. With prob 30, a roll of 30 passes and 31 fails. Both answers exist only for
	/// prob from 1 to 99.
	/// </summary>
	static int Seed(bool pass)
	{
		int prob = DataManager.Instance._stageDesignInfo.interstitialAchivementProb;
		for (int s = 1; ; s++)
		{
			Random.InitState(s);
			if ((Random.Range(1, 101) <= prob) == pass) return s;
		}
	}

	// the achievement button, with the chance roll passing or failing
	static bool Interstitial(bool pass)
	{
		// Seed leaves Random past its trial roll, so the chosen seed is set again before the click
		// rolls.
		Random.InitState(Seed(pass));
		G.Click("AnchorTop/btn_achivement");
		GameObject label = G.Find("POPUP_YesNo(Clone)/label1");
		bool shown = label != null && label.GetComponent<UILabel>().text == "Show:Interstital";
		gameutil.HideAllPopup();
		G.Run(0.1f);
		return shown;
	}

	[Fact]
	public void Interstitial_FromItsStage_PastResumeDelayAndCoolTime_ByChance()
	{
		G.NewGame();
		StageDesignInfo info = DataManager.Instance._stageDesignInfo;
		int coolTime = info.interstitialCoolTime;
		info.interstitialCoolTime = 0;	// one that another test's tap showed does not hold these back
		long now = TimeManager.GetCurrentUTCTime();
		try
		{
			// One stage below interstitialStageLimit, even a passing roll shows nothing.
			G.Data._curStage = info.interstitialStageLimit - 1;
			Assert.False(Interstitial(true));
			G.Data._curStage = info.interstitialStageLimit;
			// just back from a pause: held back for interstitialDelay
			EngineLoop.SendApplicationPause(true);
			EngineLoop.SendApplicationPause(false);
			Assert.False(Interstitial(true));
			// Moves the return from pause to 1 past interstitialDelay ago, so only the roll
			// decides the next two calls.
			GameGlobal.Instance._onApplicationPauseFalseTime = now - info.interstitialDelay - 1;
			Assert.False(Interstitial(false));
			Assert.True(Interstitial(true));
			// after one is shown: held back for interstitialCoolTime
			info.interstitialCoolTime = coolTime;
			Assert.False(Interstitial(true));
		}
		finally
		{
			info.interstitialCoolTime = coolTime;
			G.NewGame();
		}
	}
}
