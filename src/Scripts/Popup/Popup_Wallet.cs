/*
 * Brief notice showing an item's icon and its formatted count. Show takes an ARG struct, fills the
 * label and sprite, and then restarts a coroutine. The coroutine plays "Pop1", waits two seconds,
 * plays "Close1" and closes the popup once that animation ends. Because ARG is a struct and is
 * unboxed, a null or differently typed argument throws.
 */
using UnityEngine;
using System.Collections;

public class Popup_Wallet : PopupBase
{
	public struct ARG
	{
		public ITEM_TYPE itemType;
		public double itemCount;
	}

	protected override string _goBtnClosePath { get { return string.Empty; } }
	public override bool _addLock { get { return false; } }

	public override void Show (object oArg = null)
	{
		base.Show (oArg);
		ARG arg = (ARG)oArg;

		UILabel label = util.GetComponent<UILabel>(gameObject, "AnchorTop/pivot/label");
		label.text = StringManager.Instance.GetItemCount (arg.itemType, arg.itemCount);
		UISprite sprIcon = util.GetComponent<UISprite> (gameObject, "AnchorTop/pivot/icon");
		UtilForNGUI.SetSprite (sprIcon, StringManager.Instance.GetIcon (arg.itemType), string.Empty);

		StopCoroutine ("Co_WaitAndClose");
		gameObject.SetActive (false);
		gameObject.SetActive (true);
		// Stopping and restarting makes a new Show replay the pop animation and reset the
		// two-second wait.
		StartCoroutine ("Co_WaitAndClose");
	}

	IEnumerator Co_WaitAndClose()
	{
		Animation ani = util.GetComponent<Animation> (gameObject, "AnchorTop/pivot");
		ani.Play ("Pop1");
		yield return new WaitForSeconds (2f);
		ani.Play ("Close1");
		// The close call waits until Close1 finishes, so the popup is not hidden mid-animation.
		while (ani.isPlaying) {
			yield return null;	
		}
		OnClick_btn_close (null);
	}
}
