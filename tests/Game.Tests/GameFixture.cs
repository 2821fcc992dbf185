using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// One booted game for the whole test process (the game keeps static state); each test moves it on
// with the game's own calls and runs frames unpaced.
public static class G
{
	/// <summary>
	/// Boot runs once per process; later calls return at once.
	/// </summary>
	static bool s_Booted;

	public static GameScene Scene { get { return GameGlobal.Instance._gameScene; } }
	public static InGameData Data { get { return GameGlobal.Instance._ingameData; } }

	public static readonly string[] TutorialKeys = { PlayerPrefabsKey.TUTORIAL_MENU_DESC, PlayerPrefabsKey.TUTORIAL_AREA_DESC, PlayerPrefabsKey.TUTORIAL_SPAWN_AREA_FULL, PlayerPrefabsKey.TUTORIAL_BOSS_FAIL };

	// Boots through MainScene as the host does; the tutorials are marked seen unless a test wants them.
	public static void Boot()
	{
		if (s_Booted) return;
		s_Booted = true;
		// A fresh prefs file each run, so no save from an earlier run is read at boot.
		string prefs = Path.Combine(Path.GetTempPath(), "dragdefense-tests-" + Guid.NewGuid().ToString("N") + ".json");
		Environment.SetEnvironmentVariable("PLAYERPREFS_PATH", prefs);
		EngineLoop.Log = null;
		// The tutorials are marked seen before MainScene starts, so none opens during boot.
		foreach (string key in TutorialKeys)
			PlayerPrefs.SetInt(key, 1);
		new GameObject("MainScene").AddComponent<MainScene>();
		Run(3f);
		Assert.NotNull(Scene);
	}

	// A new game, as the debug panel's full reset gives it.
	public static void NewGame()
	{
		Boot();
		Time.timeScale = 1f;
		Scene.Rebirth(true);
		// The loop goes over a copy, so it holds even if SetState changes the list.
		foreach (UserClickBuffInfo b in ClickBuffManager.Instance._lstUserClickBuffInfo.ToArray()) b.SetState(USER_CLICK_BUFF_STATE.NONE);
		// These are set again after the reset, so no tutorial opens in the next test.
		foreach (string key in TutorialKeys)
			PlayerPrefs.SetInt(key, 1);
		Run(1.5f);
	}

	// the debug panel's next-round call until that stage
	public static void Stage(int n) { while (Data._curStage < n) Scene.ToNextRound(); Run(0.1f); }

	// a tap; from interstitialStageLimit a button tap may open the editor's interstitial YesNo: close it
	public static void Tap(string path)
	{
		Click(path);
		GameObject yn = Find("POPUP_YesNo(Clone)/label1");
		if (yn != null && yn.GetComponent<UILabel>().text == "Show:Interstital") Click("POPUP_YesNo(Clone)/btn_cancel");
	}

	public static string Toast() { return Text("POPUP_Toast(Clone)/label"); }

	public static void Run(float seconds)
	{
		// Frames are fixed at 1/60 s, so 1.5 s is 90 steps and 0.35 s is 21.
		for (int i = (int)Math.Round(seconds * 60); i > 0; i--) EngineLoop.Step(1f / 60f);
	}

	public static bool RunUntil(Func<bool> done, float maxSeconds)
	{
		for (int i = (int)Math.Round(maxSeconds * 60); i > 0; i--)
		{
			// The condition is checked before each frame and once more after the last one. A
			// condition met on the final frame still counts.
			if (done()) return true;
			EngineLoop.Step(1f / 60f);
		}
		return done();
	}

	// The first active object whose path ends with the given one.
	public static GameObject Find(string pathEnd)
	{
		foreach (GameObject root in EngineLoop.Roots)
		{
			foreach (Transform t in root.GetComponentsInChildren<Transform>())
			{
				string path = EngineLoop.PathOf(t.gameObject);
				// Matching after a "/" keeps "btn_close" from matching a name that merely ends in
				// it.
				if (t.gameObject.activeInHierarchy && (path == pathEnd || path.EndsWith("/" + pathEnd))) return t.gameObject;
			}
		}
		return null;
	}

	public static string Text(string pathEnd)
	{
		GameObject go = Find(pathEnd);
		Assert.True(go != null, "no active " + pathEnd);
		return go.GetComponent<UILabel>().text;
	}

	// What NGUI's UICamera does for a tapped widget.
	public static void Click(string pathEnd)
	{
		GameObject go = Find(pathEnd);
		Assert.True(go != null, "no active " + pathEnd);
		// A widget with no OnClick receiver is passed over without an error. One frame then lets
		// the click take effect.
		go.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
		EngineLoop.Step(1f / 60f);
	}
}
