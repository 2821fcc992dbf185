/*
 * Decides, on each button click broadcast through EH.ON_CLICK_BUTTON, whether to show an
 * interstitial ad. Initialize must run once to subscribe. The handler then applies a stage gate,
 * two time gates and a per-button probability roll. It records _lastShowTime only when an ad is
 * actually shown, or when the editor placeholder popup appears, and later clicks use that time for
 * the cooldown.
 */
using UnityEngine;

public static class InterstitialHelper
{
	/// <summary>
	/// Time of the last shown ad, from TimeManager.GetCurrentUTCTime; it stays zero until the first
	/// show.
	/// </summary>
	private static long	_lastShowTime;

	public static void Initialize()
	{
		RegisterEvent();
	}

	private static void RegisterEvent()
	{
		EH.ON_CLICK_BUTTON += ON_CLICK_BUTTON;
	}

	private static void ON_CLICK_BUTTON(CLICK_BUTTON_TYPE type)
	{
		StageDesignInfo		stageDesignInfo	=	DataManager.Instance._stageDesignInfo;

		// 전면광고가 나갈 수 있는 스테이지 리미트
		long	curTime	=	TimeManager.GetCurrentUTCTime();
		// No ads before the configured stage limit.
		if (StageHelper._curStage < stageDesignInfo.interstitialStageLimit)
			return;

		// 전면광고 쿨타임
		if (curTime < GameGlobal.Instance._onApplicationPauseFalseTime + stageDesignInfo.interstitialDelay)
			return;

		if (curTime < _lastShowTime + stageDesignInfo.interstitialCoolTime)
			return;

		// Check Probality
		int	prob	=	0;
		// Button types not listed here keep prob at 0.
		switch (type)
		{
			case CLICK_BUTTON_TYPE.ACHIVEMENT:
				prob	=	stageDesignInfo.interstitialAchivementProb;
				break;
			case CLICK_BUTTON_TYPE.ACHIVEMENT_REWARD:
				prob	=	stageDesignInfo.interstitialAchivementRewardProb;
				break;
			case CLICK_BUTTON_TYPE.SKILL:
				prob	=	stageDesignInfo.interstitialSkillProb;
				break;
			case CLICK_BUTTON_TYPE.SKILL_UPGRADE:
				prob	=	stageDesignInfo.interstitialSkillUpgradeProb;
				break;
		}

		// The click continues only when the roll is at most prob, so a larger prob lets more
		// clicks through.
		if (prob < util.Random(1, 100))
			return;

		if (Application.isEditor)
		{
			PopupManager.Show<Popup_YesNo>(new Popup_YesNo.ARG(){_msg = "Show:Interstital"});
			_lastShowTime	=	TimeManager.GetCurrentUTCTime();
		}
		else
		{
			// The cooldown restarts only when ShowInterstial reports success, so after a failed
			// show the next click can try again.
			if (AdManager.Instance.ShowInterstial())
				_lastShowTime	=	TimeManager.GetCurrentUTCTime();
		}
	}
}
