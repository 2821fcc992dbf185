/*
 * Checks the toast popup and related behaviour. The toast locks input while shown, and a second
 * toast reuses the same object and restarts its timer. A purchase shows a wallet toast with the
 * item's count and icon. Escape closes open popups one at a time, newest first, and does nothing
 * when none is open. The error count must not change across the test.
 */
using UnityEngine;
using Xunit;

// Toasts, wallet toasts and the back button (PopupManager, Popup_Toast, Popup_Wallet, BackButtonController).
public class ToastTests
{
	static void Escape()
	{
		// The run after the key press lets the closing popup finish before the next check.
		EngineLoop.PressKey(KeyCode.Escape);
		G.Run(0.1f);
	}

	[Fact]
	public void Toasts_ShowReplaceAndCloseThemselves_WalletToast_EscapeClosesNewestFirst()
	{
		G.NewGame();
		int errors = EngineLoop.ErrorCount;
		try
		{
			G.Click("menu/tab/btn_shop");
			G.Click("grid/ITEM_GameMenu_0/shop/btn_buy");
			Assert.Equal(StringManager.Instance.Get("notice_not_enough_cash"), G.Text("POPUP_Toast(Clone)/label"));
			Assert.True(InputManager.Instance._lock);
			G.Run(1f);
			GameObject toast = G.Find("POPUP_Toast(Clone)");
			// A second toast at 1 s reuses the same object. It is still there 1.8 s later, 2.8 s
			// after the first, and gone by 2.1 s, so replacing it restarts its lifetime.
			PopupManager.ShowToastID("ad_empty");
			Assert.Same(toast, G.Find("POPUP_Toast(Clone)"));
			Assert.Equal(StringManager.Instance.Get("ad_empty"), G.Text("POPUP_Toast(Clone)/label"));
			G.Run(1.8f);
			Assert.NotNull(G.Find("POPUP_Toast(Clone)"));
			G.Run(0.3f);
			Assert.Null(G.Find("POPUP_Toast(Clone)"));
			Assert.False(InputManager.Instance._lock);

			// 10 cash pays for the first shop item; the label must show the gold just gained.
			G.Data._cash = 10;
			double gold = G.Data._gold;
			G.Click("grid/ITEM_GameMenu_0/shop/btn_buy");
			Assert.Equal(StringManager.Instance.GetItemCount(ITEM_TYPE.GOLD, G.Data._gold - gold), G.Text("Popup_Wallet(Clone)/AnchorTop/pivot/label"));
			Assert.Equal(StringManager.Instance.GetIcon(ITEM_TYPE.GOLD), G.Find("Popup_Wallet(Clone)/AnchorTop/pivot/icon").GetComponent<UISprite>().spriteName);
			// The wallet toast lasts more than 2.2 s and less than 2.7 s.
			G.Run(2.2f);
			Assert.NotNull(G.Find("Popup_Wallet(Clone)"));
			G.Run(0.5f);
			Assert.Null(G.Find("Popup_Wallet(Clone)"));

			// the menu list, settings over it, a YesNo over that: one Escape each, newest first
			G.Click("AnchorTop/btn_setting");
			int no = 0;
			// no counts calls to the No callback, so Escape on a YesNo must answer No exactly
			// once.
			PopupManager.Show<Popup_YesNo>(new Popup_YesNo.ARG() { _msg = "?", _cbNo = () => no++ });
			Escape();
			Assert.Equal(1, no);
			Assert.Null(G.Find("POPUP_YesNo(Clone)"));
			Assert.NotNull(G.Find("POPUP_Setting(Clone)"));
			Escape();
			Assert.Null(G.Find("POPUP_Setting(Clone)"));
			Assert.NotNull(G.Find("menu/List"));
			Escape();
			Assert.Null(G.Find("menu/List"));
			Assert.False(InputManager.Instance._lock);
			// nothing open: nothing happens
			Escape();
			Assert.Null(G.Find("menu/List"));
			Assert.Equal(1, no);
			Assert.Equal(errors, EngineLoop.ErrorCount);
		}
		finally { G.NewGame(); }
	}
}
