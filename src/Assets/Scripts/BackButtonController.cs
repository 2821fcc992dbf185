using System;
using System.Collections.Generic;
using UnityEngine;

// The back key (Escape): closes the newest popup or menu whose close button still stands; Add also binds the button's tap.
public static class BackButtonController
{
	private class Entry
	{
		public GameObject			_goButton;
		public Action<GameObject>	_cb;
	}

	private static List<Entry>	_lstEntry	= new List<Entry>();

	public static void Add(GameObject goButton, Action<GameObject> cb)
	{
		if (goButton == null || cb == null)
			return;

		// shown again: it moves to the top
		_lstEntry.RemoveAll(x => x._goButton == goButton);
		_lstEntry.Add(new Entry() { _goButton = goButton, _cb = cb });
		// the close button itself closes too
		UIEventListener.Get(goButton).onClick = x => cb(x);
	}

	public static void OnClick_btn_back()
	{
		for (int ix = _lstEntry.Count - 1; ix >= 0; --ix)
		{
			Entry entry = _lstEntry[ix];
			_lstEntry.RemoveAt(ix);

			// destroyed or hidden: that popup or menu is closed already
			if (entry._goButton == null || entry._goButton.activeInHierarchy == false)
				continue;

			entry._cb(entry._goButton);
			return;
		}
	}
}
