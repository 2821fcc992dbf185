/*
 * Resets the tutorial PlayerPrefs flags, has TutorialHelper listen again, and plays until each
 * tutorial's trigger. The triggers are the first spawn, three kills, a full spawn area, and the
 * first boss timeout. Each tutorial must freeze time, ignore taps in its first second, close after
 * its last step, set its flag to 1, and not appear again. Done marks all tutorials as seen and
 * restores time for later tests.
 */
using UnityEngine;
using Xunit;

// Tutorials (TutorialHelper, UI_TutorialTouch).
public class TutorialTests
{
	// the flags a new player has, and the game's own events listened to again
	static void Unseen(params string[] keep)
	{
		foreach (string key in G.TutorialKeys)
			PlayerPrefs.SetInt(key, System.Array.IndexOf(keep, key) >= 0 ? 1 : 0);
		TutorialHelper.Initialize();
	}

	static void Done()
	{
		foreach (string key in G.TutorialKeys) PlayerPrefs.SetInt(key, 1);
		Time.timeScale = 1f;
		G.NewGame();
	}

	static bool Shown(string name) { return G.Find(name + "(Clone)") != null; }

	// waits out the first second, then taps each step; the last closes it and time runs again
	static void TapThrough(string name, int steps)
	{
		float frozen = Time.time;
		G.Run(1.05f);
		// An unchanged Time.time after 1.05 s confirms time stayed frozen.
		Assert.Equal(frozen, Time.time);
		for (int i = 1; i <= steps; i++)
		{
			Assert.NotNull(G.Find(name + "(Clone)/step" + i));
			// Each tap moves to the next step, and the tap on the last step closes the tutorial.
			G.Click(name + "(Clone)/collider");
		}
		G.Run(0.1f);
		Assert.False(Shown(name));
		Assert.Equal(1f, Time.timeScale);
	}

	[Fact]
	public void Tutorials_MenuAtFirstSpawn_AreaAfterThreeKills_FreezeTime_FirstSecondTapIgnored_ShowOnce()
	{
		G.NewGame();
		Unseen();
		try
		{
			G.Click("AnchorTop/btn_setting");
			Assert.True(G.RunUntil(() => Shown("TUTORIAL_MENU_DESC"), 6f), "no menu tutorial");
			Assert.Null(G.Find("POPUP_Setting(Clone)"));
			Assert.Equal(0f, Time.timeScale);
			// tapped in its first second: nothing
			G.Click("TUTORIAL_MENU_DESC(Clone)/collider");
			Assert.NotNull(G.Find("TUTORIAL_MENU_DESC(Clone)/step1"));
			TapThrough("TUTORIAL_MENU_DESC", 2);
			Assert.Equal(1, PlayerPrefs.GetInt(PlayerPrefabsKey.TUTORIAL_MENU_DESC));

			Assert.True(G.RunUntil(() => Shown("TUTORIAL_AREA_DESC"), 30f), "no area tutorial");
			Assert.True(AchivementHelper.GetUserAchivementInfo(ACHIVEMENT_TYPE.MONSTER_KILL).value >= 3);
			TapThrough("TUTORIAL_AREA_DESC", 2);
			Assert.Equal(1, PlayerPrefs.GetInt(PlayerPrefabsKey.TUTORIAL_AREA_DESC));
			G.Run(8f);
			Assert.False(Shown("TUTORIAL_MENU_DESC") || Shown("TUTORIAL_AREA_DESC"));
		}
		finally { Done(); }
	}

	[Fact]
	public void Tutorials_SpawnAreaFullWhenNoBlockIsFree_BossFailAtFirstTimeOut_ShowOnce()
	{
		G.NewGame();
		Unseen(PlayerPrefabsKey.TUTORIAL_MENU_DESC, PlayerPrefabsKey.TUTORIAL_AREA_DESC);
		try
		{
			Assert.True(G.RunUntil(() => Shown("TUTORIAL_SPAWN_AREA_FULL"), 50f), "no spawn-full tutorial");
			// The spawn-full tutorial appears only once no spawn block is free.
			Assert.False(G.Scene.HasEmptySpawnBlock());
			TapThrough("TUTORIAL_SPAWN_AREA_FULL", 1);

			for (int i = 0; i < 2; i++)
			{
				// On the first pass the boss round arrives by itself; on the second, the game
				// waits at round 4 for the start button.
				Assert.True(G.RunUntil(() => G.Data._curRound == G.Data._maxRound || G.Find("AnchorTop/btn_boss_start") != null, 60f), "no boss round");
				if (G.Data._curRound != G.Data._maxRound) G.Click("AnchorTop/btn_boss_start");
				// Setting the elapsed time past the limit forces the timeout within one frame.
				G.Scene._elapsedRound = Settings._bossTimeLimit + 1f;
				G.Run(1f / 60f);
				Assert.Equal(G.Data._maxRound - 1, G.Data._curRound);
				// Only the first timeout shows the tutorial.
				Assert.Equal(i == 0, Shown("TUTORIAL_BOSS_FAIL"));
				if (i == 0) TapThrough("TUTORIAL_BOSS_FAIL", 1);
			}
			Assert.Equal(1, PlayerPrefs.GetInt(PlayerPrefabsKey.TUTORIAL_BOSS_FAIL));
		}
		finally { Done(); }
	}
}
