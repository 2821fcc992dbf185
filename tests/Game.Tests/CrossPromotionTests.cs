/*
 * Fetches the promotion list from a local stub folder mapped through WWW_URL_MAP, then checks the
 * pick, the popup, and that a failed fetch leaves no promotion. Fetch resets the fetcher and the
 * global pick before each request, and the finally blocks clear the variable so later fetches are
 * not mapped.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

// The promotion list (stubs/promo/ through WWW_URL_MAP), one picked, the popup.
public class CrossPromotionTests
{
	static string PromoFolder()
	{
		// Walks up from the test binaries' folder until one holds
		// stubs/promo/cross_promotion_link.json, and throws once the root has been passed.
		for (DirectoryInfo dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
		{
			string path = Path.Combine(dir.FullName, "stubs", "promo");
			if (File.Exists(Path.Combine(path, "cross_promotion_link.json"))) return path;
		}
		throw new DirectoryNotFoundException("stubs/promo");
	}

	// the fetch MainScene starts at boot, with its callback's pick, under a WWW_URL_MAP; true when the callback came
	static bool Fetch(string urlMap)
	{
		// Set before Initialize and the request, so this fetch uses the mapping.
		Environment.SetEnvironmentVariable("WWW_URL_MAP", urlMap);
		bool called = false;
		WT_CrossPromotion promo = WT_CrossPromotion.Instance;
		// Stops any fetch still running from an earlier call before starting a new one.
		promo.StopAllCoroutines();
		GameGlobal.Instance._crossPromotionInfo = null;
		promo.Initialize();
		promo.SendGetCrossPromotionInfo(() =>
		{
			called = true;
			GameGlobal.Instance._crossPromotionInfo = promo.GetRandomPromotionInfo();
		});
		// Returns false if the callback has not come within one second, as happens with a failed
		// fetch.
		G.RunUntil(() => called, 1f);
		return called;
	}

	[Fact]
	public void CrossPromotion_ListFetchedOwnGameLeftOutPopupShowsThePick()
	{
		G.NewGame();
		try
		{
			Assert.True(Fetch("https://promo.example/=file://" + PromoFolder() + "/"));	// the README's setting
			var items = WT_CrossPromotion.Instance._promotionData.items;
			Assert.Equal(2, items.Count);
			Assert.DoesNotContain(items, x => x.id == Application.identifier);
			PromotionInfo pick = GameGlobal.Instance._crossPromotionInfo;
			Assert.Contains(pick, items);

			PopupManager.Show<Popup_CrossPromotion>();
			Assert.Equal(pick.name, G.Text("POPUP_CrossPromotion(Clone)/desc/lblGameName"));
			DownloadTexture image = G.Find("POPUP_CrossPromotion(Clone)/desc/txtrImage").GetComponent<DownloadTexture>();
			Assert.Equal(pick.imgUrl, image.url);

			// OpenURL calls go to the engine log, so the OK button's link is read from a captured
			// log, which is detached straight after the click.
			StringWriter log = new StringWriter();
			EngineLoop.Log = log;
			G.Click("POPUP_CrossPromotion(Clone)/btn_ok");
			EngineLoop.Log = null;
			Assert.Contains("OpenURL: " + pick.downloadUrl, log.ToString());
			G.Click("POPUP_CrossPromotion(Clone)/btn_cancel");
			G.Run(0.1f);
			Assert.Null(G.Find("POPUP_CrossPromotion(Clone)"));
		}
		finally
		{
			EngineLoop.Log = null;
			Environment.SetEnvironmentVariable("WWW_URL_MAP", null);
		}
	}

	[Fact]
	public void CrossPromotion_FailedFetchLeavesNoPromotionAndTheGamePlaysOn()
	{
		G.NewGame();
		try { Assert.False(Fetch("https://promo.example/=file:///nonexistent-promo-folder/")); }
		finally { Environment.SetEnvironmentVariable("WWW_URL_MAP", null); }
		// A failed fetch leaves an empty item list and no pick, and rounds still advance.
		Assert.Empty(WT_CrossPromotion.Instance._promotionData.items);
		Assert.Null(GameGlobal.Instance._crossPromotionInfo);
		int round = G.Data._curRound;
		Assert.True(G.RunUntil(() => G.Data._curRound > round, 60f));
	}
}
