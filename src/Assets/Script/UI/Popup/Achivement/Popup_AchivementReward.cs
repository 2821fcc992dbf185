/*
 * Shows the cash reward of an achievement level, passed in as an AchivementLevelInfo; btn_ok
 * closes it.
 */
using UnityEngine;

public class Popup_AchivementReward : PopupBase
{
	protected override string _goBtnClosePath
	{
		get { return "btn_ok"; }
	}

	public override void Show(object oArg = null)
	{
		base.Show(oArg);

		AchivementLevelInfo	levelInfo	=	oArg as AchivementLevelInfo;

		UIEventListener.Get(util.Find(gameObject, "btn_ok")).onClick	=	OnClick_btn_close;
		util.GetComponent<UILabel>(gameObject, "icon/label").text		=	levelInfo.rewardCash.ToString();
	}
}
