using System.Linq;
using UnityEngine;
using Xunit;

// Save and continue, offline gold.
public class SaveTests
{
	// A restart through the game's own load path: the board cleared as the full reset does it (its start stopped),
	// the save put back in PlayerPrefs, then GameScene.Initialize reads it as at boot.
	static void Restart(string json)
	{
		// The order matters: clear the board, stop the start that Rebirth began, then hide the
		// tutorials and put the save back before Initialize reads it.
		G.Scene.Rebirth(true);
		G.Scene.StopAllCoroutines();
		foreach (string key in G.TutorialKeys)
			PlayerPrefs.SetInt(key, 1);
		PlayerPrefs.SetString(PlayerPrefabsKey.INGAME_DATA, json);
		G.Scene.Initialize();
	}

	static string Saved() { return PlayerPrefs.GetString(PlayerPrefabsKey.INGAME_DATA); }

	static string State(InGameData d)
	{
		return string.Join(";", d._curStage, d._curRound, d._canTryBoss, d._gold, d._gas, d._cash,
			string.Join(",", d._lstActiveSkill.Select(s => s._id + ":" + s._level + ":" + s._state)),
			string.Join(",", d._lstPassiveSkill.Select(s => s._id + ":" + s._level)),
			string.Join(",", d._lstUserArtifact.Select(a => a.id + ":" + a.level)),
			string.Join(",", d._lstUserAchivement.Select(a => a.id + ":" + a.level + ":" + a.value)),
			string.Join(",", G.Scene._lstUnit.Where(u => u._state != Unit.STATE.NONE).Select(u => u._block._index + ":" + u._level).OrderBy(x => x)));
	}

	static void SpawnUnit()
	{
		EngineLoop.PressKey(KeyCode.F11);
		// One frame lets the game read the key.
		EngineLoop.Step(1f / 60f);
	}

	[Fact]
	public void Save_PauseSavesAndARestartContinues()
	{
		G.NewGame();
		InGameData d = G.Data;
		d._gold += 1000; d._gas += 100; d._cash += 50;
		G.Click("tab/btn_active");
		G.Click("ITEM_GameMenu_0/skill_active/btn_upgrade");
		G.Click("ITEM_GameMenu_0/skill_active/btn_upgrade");
		G.Click("tab/btn_passive");
		G.Click("ITEM_GameMenu_0/skill_passive/btn_upgrade");
		G.Click("List/pivot/closePanel/btn_close");
		G.Scene.ArtifactGacha();
		// Nine rounds from stage 1 round 1 reach stage 2 round 5, which the pattern below checks.
		for (int i = 0; i < 9; i++) G.Scene.ToNextRound();
		G.Click("skill1/UI_CoolTime(Clone)/icon_bg");
		SpawnUnit();
		SpawnUnit();
		// Auto-drag merges the two spawned units into a level-2 one. It is switched off before the
		// save so nothing moves.
		G.Scene._debugAutoDrag = true;
		G.Scene.SetActiveAutoDrag(true);
		Assert.True(G.RunUntil(() => G.Scene._lstUnit.Any(u => u._state != Unit.STATE.NONE && u._level == 2), 3f));
		G.Scene._debugAutoDrag = false;
		G.Scene.SetActiveAutoDrag(false);

		// Pausing writes the save, and the state is read while paused.
		EngineLoop.SendApplicationPause(true);
		string before = State(d);
		// The pattern requires stage 2 round 5 with the boss allowed, skill 1 at level 2 still
		// PLAYING, passive 1 at level 1, an artifact at level 1 and a level-2 unit.
		Assert.Matches(@"^2;5;True;.*;1:2:PLAYING,.*;1:1,.*;\d+:1;.*\d+:2", before);
		EngineLoop.SendApplicationPause(false);

		Restart(Saved());
		Assert.Equal(before, State(G.Data));
		G.Run(1.2f);
		Assert.Equal("STAGE 2", G.Text("AnchorTop/stage/lblStage"));
		Assert.NotNull(G.Find("AnchorTop/btn_boss_end"));
		Assert.Equal(G.Data._cash.ToString(), G.Text("AnchorTop/wallet/cash/lbl"));
		// A non-empty timer shows the PLAYING skill came back with the save.
		Assert.NotEqual("", G.Text("skill1/UI_CoolTime(Clone)/lblTime"));
	}

	[Fact]
	public void Save_WrittenAtRoundStartPurchasesAndPause()
	{
		G.NewGame();
		G.Scene.ToNextRound();
		Assert.Contains("\"_curRound\":2", Saved());
		G.Data._gas += 100;
		G.Scene.ArtifactGacha();
		Assert.Contains("\"_lstUserArtifact\":[{\"id\"", Saved());
		G.Data._cash += 10;
		G.Click("tab/btn_shop");
		G.Click("ITEM_GameMenu_0/shop/btn_buy");
		// The 10 cash gold pack leaves 0, and the purchase itself writes the save.
		Assert.Contains("\"_cash\":0", Saved());
		G.Data._gas = 77;
		G.Data._lastPauseSec -= 100;	// an earlier pause's time
		EngineLoop.SendApplicationPause(true);
		Assert.Contains("\"_lastPauseSec\":" + G.Data._lastPauseSec + ",", Saved());	// this pause's
		EngineLoop.SendApplicationPause(false);
		Assert.Contains("\"_gas\":77", Saved());
	}

	[Fact]
	public void Save_CorruptSaveStartsANewGameThatPlaysOn()
	{
		// one that cannot be parsed, one that parses but names no known skill
		foreach (string json in new[] { "{\"_curStage\":7,\"_lstActiveSkill\":[{\"state__\":oops", "{\"_curStage\":7,\"_curRound\":3,\"gold_\":5.0,\"_lstActiveSkill\":[{\"_userInfo\":{\"id\":99}}]}" })
		{
			G.NewGame();
			// Round 2 of the running game differs from what a fresh game gives, so the fallback is
			// visible.
			G.Scene.ToNextRound();
			int errors = EngineLoop.ErrorCount;
			Restart(json);
			// Each bad save logs exactly one error and falls back to stage 1, round 1, 0 gold and
			// the six active skills.
			Assert.Equal(errors + 1, EngineLoop.ErrorCount);
			Assert.Equal("1;1;0;6", string.Join(";", G.Data._curStage, G.Data._curRound, G.Data._gold, G.Data._lstActiveSkill.Count));
		}
		Assert.True(G.RunUntil(() => G.Data._curRound == 2, 60f), "the new game does not play on");
		// The new game writes its own save over the bad one.
		Assert.Contains("\"_curStage\":1", Saved());
	}

	// a game with a unit and a round of enemies, paused now; the time away is set on the game's own clock field
	static void PauseFor(long seconds)
	{
		G.NewGame();
		SpawnUnit();
		Assert.True(G.RunUntil(() => G.Scene._lstEnemy.Count > 0, 3f));
		EngineLoop.SendApplicationPause(true);
		// The pause stamps _lastPauseSec with the current time, within 1 s.
		Assert.InRange(TimeManager.GetCurrentUTCTime() - G.Data._lastPauseSec, 0, 1);
		G.Data._lastPauseSec -= seconds;
	}

	[Fact]
	public void OfflineGold_ResumeFillsTheBucketAndTappingItShowersTheGold()
	{
		PauseFor(3600);
		EngineLoop.SendApplicationPause(false);
		double bucket = G.Data._goldBucket;
		Assert.True(bucket > 0);
		Assert.NotNull(G.Find("AnchorTop/goldBucket"));
		double gold = G.Data._gold;
		G.Click("goldBucket/ico");
		Assert.Equal(0, G.Data._goldBucket);
		Assert.Null(G.Find("AnchorTop/goldBucket"));
		// The bucket's gold reaches the wallet over later frames, so the test waits; 1e-6 absorbs
		// rounding in the sum.
		Assert.True(G.RunUntil(() => G.Data._gold >= gold + bucket - 1e-6, 10f), "the bucket's gold did not reach the wallet");
	}

	[Fact]
	public void OfflineGold_ScaledByTimeAwayCappedAndNothingTooSoon()
	{
		// Two seconds short of the minimum time away gives no bucket.
		PauseFor(Settings._minAutoGoldTime - 2);
		EngineLoop.SendApplicationPause(false);
		Assert.Equal(0, G.Data._goldBucket);
		Assert.Null(G.Find("AnchorTop/goldBucket"));

		// stage 1 round 1: 3 enemies (StageSpawnInfo) x baseGold 3 (EnemyInfo) = 9 gold; their 3 x baseHp 10 = 30 HP fall
		// to a level-1 unit (attackPower 10 each 1.0 s, UnitInfo) in under _minAutoGoldClearRoundSec, so a round counts 20 s.
		// 1 h: 3600 / 20 = 180 rounds x _goldBucketRatio 0.5 x 9 = 810;
		// 10 days: capped at min(_maxAutoGoldClearRound 500, _maxAutoGoldTime 8 h / 20 s = 1440) = 500 rounds x 9 = 4500
		long[] away = { 3600, 10 * TimeManager.DAY_SEC };
		double[] bucket = { 810, 4500 };
		for (int i = 0; i < away.Length; i++)
		{
			PauseFor(away[i]);
			EngineLoop.SendApplicationPause(false);
			Assert.Equal(bucket[i], G.Data._goldBucket, 6);
		}
	}
}
