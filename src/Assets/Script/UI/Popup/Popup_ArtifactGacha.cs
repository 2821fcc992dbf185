/*
 * Shows a newly drawn artifact, passed in as an ArtifactInfo. It displays the artifact's icon, its
 * localized name, and the description for level 1 read from the level table.
 */
using UnityEngine;

public class Popup_ArtifactGacha : PopupBase
{
	protected override string _goBtnClosePath
	{
		get { return "btn_ok"; }
	}

	public override void Show(object arg = null)
	{
		base.Show(arg);

		ArtifactInfo		artifactInfo		=	arg as ArtifactInfo;
		// The description always uses level 1 of this artifact.
		ArtifactLevelInfo	artifactLevelInfo	=	DataManager.Instance.GetArtifactLevelInfo(artifactInfo.id, 1);

		UISprite	spIcon	=	util.GetComponent<UISprite>(gameObject, "icon");
		UtilForNGUI.SetSprite(spIcon, artifactInfo.icon);

		UILabel		lblName		=	util.GetComponent<UILabel>(gameObject, "desc/name");
		lblName.text		=	StringManager.Instance.Get(artifactInfo.name);

		UILabel		lblDesc		=	util.GetComponent<UILabel>(gameObject, "desc/desc2");
		lblDesc.text		=	StringManager.Instance.GetArtifactDesc(artifactInfo.id, artifactLevelInfo.level);
	}
}
