/*
 * Plays the game forward through rounds and stages and checks what the HUD shows and what the data
 * holds. It covers four things: round and HP labels, the boss timer, boss failure with retry or
 * give-up, the map art switching at stage 6, and enemy HP and gold scaling with stage and round.
 * Each test starts with its own NewGame. Dispose resets the game afterwards so later tests start
 * clean. GoTo reaches later stages through ToNextRound, and StrongUnits makes kills fast enough
 * for the RunUntil time caps.
 */
using System;
using UnityEngine;
using Xunit;

// Rounds, bosses and stages (GameScene, StageHelper, Enemy, Map, UI_Game).
public class RoundStageTests : System.IDisposable
{
	// leaves a new game behind for whatever test comes next
	public void Dispose() { G.NewGame(); }

	/// <summary>
	/// Stage design table, used to work out the expected HP and gold ratios.
	/// </summary>
	static StageDesignInfo D { get { return DataManager.Instance._stageDesignInfo; } }

	/// <summary>
	/// True when the path resolves to an object, so a hidden or destroyed UI element reads false.
	/// </summary>
	static bool Active(string path) { return G.Find(path) != null; }

	// The debug panel's way to a stage: the stage number set, then ToNextRound up to the round wanted.
	static void GoTo(int stage, int round)
	{
		G.Data._curStage = stage;
		// The round is reset before the loop, so the count starts at 1; GoTo(2, 5) calls
		// ToNextRound four times, assuming each call moves up one round.
		G.Data._curRound = 1;
		while (G.Data._curRound < round) G.Scene.ToNextRound();
	}

	// Units strong enough to kill anything of the first stages in a few shots.
	static void StrongUnits(int count, int level)
	{
		for (int i = 0; i < count; i++) G.Scene.SpawnNewUnit();
		// Every placed unit is levelled, including ones that were already on the board.
		foreach (Unit u in G.Scene._lstUnit) if (u._state != Unit.STATE.NONE) u.SetLevel(level);
	}

	[Fact]
	public void Rounds_ClearedRoundsCountUpAndABossKillMovesToTheNextStage()
	{
		G.NewGame();
		Assert.Equal("1/5", G.Text("AnchorTop/round/lblRound"));
		Assert.Equal("30", G.Text("AnchorTop/hp/num"));
		// The 60 s cap turns a stalled round into a failure with a message rather than a hang.
		Assert.True(G.RunUntil(() => G.Data._curRound == 2, 60f), "round 1 not cleared");
		Assert.Equal("2/5", G.Text("AnchorTop/round/lblRound"));
		Assert.Equal("33", G.Text("AnchorTop/hp/num"));

		// Round 5 is the boss round, so the round label gives way to the give-up button and the
		// boss banner.
		GoTo(2, 5);
		Assert.True(Active("AnchorTop/btn_boss_end") && Active("pivotShortDirection/UI_BossAppear"));
		Assert.False(Active("AnchorTop/round/lblRound"));
		// One 60 fps frame lets the timer label fill in at 30.0; two seconds later it reads 28.0,
		// so it counts down.
		EngineLoop.Step(1f / 60f);
		Assert.Equal("30.0", G.Text("AnchorTop/bossTime/num"));
		G.Run(2f);
		Assert.Equal("28.0", G.Text("AnchorTop/bossTime/num"));

		StrongUnits(4, 6);
		Assert.True(G.RunUntil(() => G.Data._curStage == 3, 30f), "boss not killed");
		Assert.Equal("STAGE 3", G.Text("AnchorTop/stage/lblStage"));
		Assert.Equal("1/5", G.Text("AnchorTop/round/lblRound"));
		Assert.True(Active("pivotShortDirection/UI_BossClear"));
		Assert.False(Active("AnchorTop/btn_boss_end") || Active("AnchorTop/bossTime"));
		// Killing the boss pays 10 gas, which shows both in the wallet toast and in the wallet
		// label.
		Assert.Equal(10, G.Data._gas);
		Assert.Equal("Gasx10", G.Text("Popup_Wallet(Clone)/AnchorTop/pivot/label"));
		Assert.Equal("10", G.Text("AnchorTop/wallet/gas/lbl"));
	}

	[Fact]
	public void Boss_TimeOutDropsBackARound_BossStartRetries_BossEndGivesUp()
	{
		G.NewGame();
		// The coroutine is stopped before reaching the boss, so the round is expected to run out
		// its time rather than be won.
		G.Scene.StopCoroutine("Co_SpawnNewUnit");
		GoTo(1, 5);
		Assert.False(Active("AnchorTop/btn_boss_start"));
		// Half a second past the limit: the round drops to 4, a retry is allowed, and the start
		// button and fail banner appear.
		G.Run(Settings._bossTimeLimit + 0.5f);

		Assert.Equal(4, G.Data._curRound);
		Assert.True(G.Data._canTryBoss);
		Assert.True(Active("AnchorTop/btn_boss_start") && Active("pivotShortDirection/UI_BossFail"));
		Assert.False(Active("AnchorTop/btn_boss_end") || Active("AnchorTop/bossTime") || Active("AnchorTop/round/lblRound"));

		// Start returns to round 5, and the timer counts again from the full time: 10 s later it
		// reads 20.0.
		G.Click("AnchorTop/btn_boss_start");
		Assert.Equal(5, G.Data._curRound);
		Assert.True(Active("AnchorTop/btn_boss_end") && !Active("AnchorTop/btn_boss_start"));
		G.Run(10f);
		Assert.Equal(5, G.Data._curRound);
		Assert.Equal("20.0", G.Text("AnchorTop/bossTime/num"));

		// Giving up drops straight back to round 4 without waiting for the timeout.
		G.Click("AnchorTop/btn_boss_end");
		Assert.Equal(4, G.Data._curRound);
		Assert.True(Active("AnchorTop/btn_boss_start") && !Active("AnchorTop/btn_boss_end"));

		// a cleared round 4 is played again while the boss waits for the button
		StrongUnits(4, 6);
		// The target is the current spawn count plus one round's worth of enemies. Reaching it
		// while the round stays at 4 shows the boss is not entered on its own.
		long seq = G.Scene._spawnedEnemySeq + StageHelper.GetSpawnEnemyCount();
		Assert.True(G.RunUntil(() => G.Scene._spawnedEnemySeq >= seq, 30f), "round 4 not cleared");
		Assert.Equal(4, G.Data._curRound);
		Assert.True(Active("AnchorTop/btn_boss_start"));
	}

	[Fact]
	public void Map_ResourceSetChangesWhenStageSixStarts()
	{
		G.NewGame();
		// The same renderer is checked again later, so the sprite must change on the existing map
		// object.
		SpriteRenderer bg = G.Find("Map(Clone)/bg").GetComponent<SpriteRenderer>();
		Assert.Equal("bg_1", bg.sprite.name);
		GoTo(5, 5);
		StrongUnits(4, 8);
		Assert.True(G.RunUntil(() => G.Data._curStage == 6, 30f), "boss not killed");
		Assert.Equal("bg_2", bg.sprite.name);
		foreach (Block b in G.Scene._map._lstBlock)
		{
			// Spawn and unit blocks must show their set-2 tile and hide the set-1 one.
			if (b._blockInfo.type == BLOCK_TYPE.UNIT_SPAWN) Assert.True(b.transform.Find("spawn/tile_spawn_2").gameObject.activeSelf && !b.transform.Find("spawn/tile_spawn_1").gameObject.activeSelf);
			if (b._blockInfo.type == BLOCK_TYPE.UNIT) Assert.True(b.transform.Find("normal/tile_unit_2").gameObject.activeSelf && !b.transform.Find("normal/tile_unit_1").gameObject.activeSelf);
		}
		// A new game restores bg_1 on the same renderer.
		G.NewGame();
		Assert.Equal("bg_1", bg.sprite.name);
	}

	[Fact]
	public void Enemies_HpAndGoldGrowByStageDesignRatios_MimicRoundByChance()
	{
		G.NewGame();
		GoTo(3, 1);
		int seed = 0;
		// Seeds are tried until the first Range(1, 101) draw, which is 1 to 100, is above
		// mimicProb. The seed is then set again so the round started next is expected to roll no
		// mimic.
		while (true) { UnityEngine.Random.InitState(seed); if (UnityEngine.Random.Range(1, 101) > D.mimicProb) break; seed++; }
		UnityEngine.Random.InitState(seed);
		G.Scene.ToNextRound();
		// Stage 3 round 2 is two stage steps and one round step from the start, so the expected
		// value is 10 HP × perStage² × perRound, and likewise with base gold 3.
		double hpRatio = Math.Pow(D.addEnemyHPRatioPerStage, 2) * D.addEnemyHPRatioPerRound;
		double goldRatio = Math.Pow(D.goldIncreaseRatioPerStage, 2) * D.goldIncreaseRatioPerRound;
		Enemy e = G.Scene._lstEnemy.Find(x => x._state == Enemy.STATE.PLAYING);
		Assert.False(e._isMimic);
		Assert.Equal(10 * hpRatio, e._maxHp, 6);
		Assert.Equal(3 * goldRatio, StageHelper.GetEnemyGold(e), 6);
		// The HP label shows the whole round's total: spawn count × per-enemy HP.
		Assert.Equal(gameutil.GetNumberString(StageHelper.GetSpawnEnemyCount() * 10 * hpRatio), G.Text("AnchorTop/hp/num"));

		seed = 0;
		// The opposite search: a draw of mimicProb or less is expected to make round 3 a mimic
		// round.
		while (true) { UnityEngine.Random.InitState(seed); if (UnityEngine.Random.Range(1, 101) <= D.mimicProb) break; seed++; }
		UnityEngine.Random.InitState(seed);
		G.Scene.ToNextRound();
		hpRatio *= D.addEnemyHPRatioPerRound;
		goldRatio *= D.goldIncreaseRatioPerRound;
		e = G.Scene._lstEnemy.Find(x => x._state == Enemy.STATE.PLAYING && x._isMimic);
		Assert.NotNull(e);
		Assert.Equal("Mimic(Clone)", e.name);
		Assert.Equal(10 * hpRatio, e._maxHp, 6);
		// A mimic keeps the base of 10 HP but pays a base of 20 gold, with the one further round
		// factor applied.
		Assert.Equal(20 * goldRatio, StageHelper.GetEnemyGold(e), 6);

		GoTo(3, 5);
		Enemy boss = null;
		Assert.True(G.RunUntil(() => (boss = G.Scene._lstEnemy.Find(x => x._state == Enemy.STATE.PLAYING && x._isBoss)) != null, 10f));
		// The round-5 boss carries four round steps and bases of 100 HP and 30 gold.
		Assert.Equal(100 * Math.Pow(D.addEnemyHPRatioPerStage, 2) * Math.Pow(D.addEnemyHPRatioPerRound, 4), boss._maxHp, 6);
		Assert.Equal(30 * Math.Pow(D.goldIncreaseRatioPerStage, 2) * Math.Pow(D.goldIncreaseRatioPerRound, 4), StageHelper.GetEnemyGold(boss), 6);
	}
}
