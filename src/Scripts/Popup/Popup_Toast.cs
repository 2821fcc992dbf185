/*
 * Toast that shows the string passed to Show and closes itself after two seconds. A repeated Show
 * stops the running timer, toggles the object off and on, and starts a new two-second countdown
 * for the new message.
 */
using UnityEngine;
using System.Collections;

public class Popup_Toast : PopupBase
{
	protected override string _goBtnClosePath { get { return string.Empty; } }

	public override void Show (object arg = null)
	{
		base.Show (arg);
		UILabel lbl = util.GetComponent<UILabel> (gameObject, "label");
		// arg is hard-cast to string, so a non-string argument throws here.
		lbl.text = (string)arg;

		StopCoroutine ("Co_WaitAndClose");
		gameObject.SetActive (false);
		gameObject.SetActive (true);
		StartCoroutine ("Co_WaitAndClose");
	}

	IEnumerator Co_WaitAndClose()
	{
		yield return new WaitForSeconds (2f);
		OnClick_btn_close (null);
	}
}
