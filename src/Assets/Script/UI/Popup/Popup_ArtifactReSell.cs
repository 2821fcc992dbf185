/*
 * Shows an owned artifact, passed in as a User_Artifact, and lets the player return it by paying a
 * cash fee in exchange for gas. Show looks up the artifact's static and level data, fills the
 * labels and shows both prices. The return button checks the wallet and asks for confirmation with
 * Popup_YesNo. On Yes it moves the currencies, removes the artifact, saves, refreshes the UI and
 * closes.
 */
using UnityEngine;
using System.Collections.Generic;

public class Popup_ArtifactReSell : PopupBase
{
	private class Comp
	{
		public	WT_Localize		_wtlName;
		public	WT_Localize		_wtlLevel;
		public	WT_Localize		_wtlDesc1;
		public	WT_Localize		_wtlDesc2;
		public	UISprite		_spIcon;

		public	UISprite		_spPriceReSell;
		public	UILabel			_lblPrice;
		public	UISprite		_spPriceReturnGas;
		public	UILabel			_lblPriceReturnGas;
	}
	private	Comp	_c	=	new Comp();

	private		User_Artifact	_userArtifact;

	protected override string _goBtnClosePath
	{
		get { return "btn_close"; }
	}

	/// <summary>
	/// Caches the labels and sprites and wires up the return button; Show calls it after base.Show
	/// and before anything reads _c.
	/// </summary>
	private void InitComponent()
	{
		_c._wtlName			=	util.GetComponent<WT_Localize>(gameObject, "name");
		_c._wtlLevel		=	util.GetComponent<WT_Localize>(gameObject, "desc/level");
		_c._wtlDesc1		=	util.GetComponent<WT_Localize>(gameObject, "desc/desc1");
		_c._wtlDesc2		=	util.GetComponent<WT_Localize>(gameObject, "desc/desc2");
		_c._spIcon			=	util.GetComponent<UISprite>(gameObject, "icon");
		_c._spPriceReturnGas		=	util.GetComponent<UISprite>(gameObject, "bg_recell/price_artifact");
		_c._lblPriceReturnGas		=	util.GetComponent<UILabel>(gameObject, "bg_recell/price_artifact/label");
		_c._spPriceReSell	=	util.GetComponent<UISprite>(gameObject, "bg_recell/btn_recell/price");
		_c._lblPrice		=	util.GetComponent<UILabel>(gameObject, "bg_recell/btn_recell/price/label");

		UIEventListener.Get(util.Find(gameObject, "bg_recell/btn_recell")).onClick		=	OnButton_btn_return;
	}

	public override void Show(object arg = null)
	{
		base.Show(arg);

		InitComponent();

		_userArtifact		=	arg as User_Artifact;
		ArtifactInfo			artifactInfo		=	DataManager.Instance.GetArtifactInfo(_userArtifact.id);
		ArtifactLevelInfo		artifactLevelInfo	=	DataManager.Instance.GetArtifactLevelInfo(artifactInfo.id, _userArtifact.level);
		
		_c._wtlName.Set(StringManager.Instance.Get(artifactInfo.name));
		_c._wtlLevel.Set(_userArtifact.level);

		string	strActiveSkillName	=	string.Empty;
		// The active skill name is filled in only for artifacts with an ACTIVE_SKILL_ID argument;
		// otherwise desc1 receives an empty string in that slot.
		if (artifactInfo.arg.ContainsKey(ARTIFACT_ARG_TYPE.ACTIVE_SKILL_ID))
		{
			int					skillId		=	(int)artifactInfo.arg[ARTIFACT_ARG_TYPE.ACTIVE_SKILL_ID];
			ActiveSkillInfo		info		=	DataManager.Instance._dicActiveSkillInfo[skillId];
			strActiveSkillName				=	StringManager.Instance.Get(info.name);
		}
		_c._wtlDesc1.Set(StringManager.Instance.Get(artifactInfo.desc1, artifactLevelInfo.value, strActiveSkillName));
		_c._wtlDesc2.Set(StringManager.Instance.Get(artifactInfo.desc2, artifactLevelInfo.addDamage));

		// icon
		UtilForNGUI.SetSprite(_c._spIcon, artifactInfo.icon);

		// cost
		_c._spPriceReSell.spriteName	=	StringManager.Instance.GetIcon(ITEM_TYPE.CASH);
		_c._lblPrice.text				=	GetReSellCash().ToString();

		_c._spPriceReturnGas.spriteName	=	StringManager.Instance.GetIcon(ITEM_TYPE.GAS);
		_c._lblPriceReturnGas.text		=	GetReturnGas().ToString();
	}

	/// <summary>
	/// The refund is the upgrade gas of every level from 1 through the current level, plus a gacha
	/// price. That price comes from the entry whose count equals the owned artifact count minus
	/// one. For example, level 3 with upgrade gas of 10, 20 and 30 and a gacha entry of 50 gives
	/// 110. If no entry matches, an error is logged and only the upgrade gas counts.
	/// </summary>
	private int GetReturnGas()
	{
		ArtifactInfo			artifactInfo		=	DataManager.Instance.GetArtifactInfo(_userArtifact.id);
		int		sumGas		=	0;
		for (int ix = 1; ix <= _userArtifact.level; ++ix)
		{
			ArtifactLevelInfo		levelInfo		=	DataManager.Instance.GetArtifactLevelInfo(artifactInfo.id, ix);
			sumGas	+=	levelInfo.upgradeGas;
		}

		int	prevArtifactCount	=	GameGlobal.Instance._ingameData._lstUserArtifact.Count - 1;
		ArtifactGachaInfo		gachaInfo			=	DataManager.Instance._lstArtifactGachaInfo.Find(x=>x.count == prevArtifactCount);
		if (gachaInfo == null)
			WTLog.LogError("GetReturnGas failed:" + prevArtifactCount);
		else
			sumGas	+=	gachaInfo.buyGas;

		return sumGas;
	}

	/// <summary>
	/// The fee comes from the sell table entry whose count equals the total upgrade count reported
	/// by ArtifactHelper.
	/// </summary>
	private int GetReSellCash()
	{
		int	upgradeCount	=	ArtifactHelper.GetTotalUpgradeCount();
		ArtifactSellInfo	info		=	DataManager.Instance._lstArtifactSellInfo.Find(x=>x.count == upgradeCount);
		return info.resetCash;
	}

	private void OnButton_btn_return(GameObject go)
	{
		Popup_YesNo.ARG	arg		=	new Popup_YesNo.ARG();

		// If CheckWallet returns false, the confirmation popup is never shown.
		if (gameutil.CheckWallet(ITEM_TYPE.CASH, GetReSellCash()) == false)
			return;

		arg._cbYes	=	()=>
		{
			// GetReturnGas reads the owned artifact count, so the refund is computed before the
			// artifact is removed.
			int	reGas			=	GetReturnGas();

			GameGlobal.Instance._ingameData._cash	-=	GetReSellCash();
			GameGlobal.Instance._ingameData._gas	+=	reGas;

			ArtifactHelper.Remove(_userArtifact);

			// The data is saved first, then the menu and wallet are refreshed to show the new
			// balances.
			GameGlobal.Instance.SaveIngameData();
			GameGlobal.Instance._gameScene._ui.RefreshMenu();
			GameGlobal.Instance._gameScene._ui.RefreshWallet();

			gameutil.ShowToastGetItem(ITEM_TYPE.GAS, reGas);

			// Closes this popup once the return is done; null is passed because no button object
			// is involved.
			OnClick_btn_close(null);
		};
		arg._msg	=	StringManager.Instance.Get("msg_return_artifact_confirm");
		PopupManager.Show<Popup_YesNo>(arg);
	}
}
