/*
 * Confirmation popup. Show stores the ARG and wires btn_ok. OK closes through the base close and
 * then runs _cbYes. btn_cancel, which the base close path binds, goes through the override below
 * and runs _cbNo. Either callback may be null.
 */
using UnityEngine;
using System;

public class Popup_YesNo : PopupBase
{
	protected override string _goBtnClosePath { get { return "btn_cancel"; } }

	public class ARG
	{
		public string _msg;
		public System.Action _cbYes;
		public System.Action _cbNo;
	}

	ARG _arg;
	public override void Show (object oArg = null)
	{
		base.Show (oArg);

		_arg = oArg as ARG;
		UIEventListener.Get (util.Find (gameObject, "btn_ok")).onClick = OnClick_btn_ok;
		util.GetComponent<UILabel> (gameObject, "label1").text = _arg._msg;
	}

	void OnClick_btn_ok(GameObject go)
	{
		// Calling base directly skips the override below, so pressing OK never triggers _cbNo.
		base.OnClick_btn_close (null);
		if (_arg._cbYes != null)
			_arg._cbYes ();
	}

	protected override void OnClick_btn_close (UnityEngine.GameObject go)
	{
		base.OnClick_btn_close (go);
		if (_arg._cbNo != null)
			_arg._cbNo ();
	}
}
