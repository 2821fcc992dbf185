/*
 * Follows a spawned unit through its spawn animation, its shots, a kill, and the coin that pays
 * the wallet; then checks a full spawn area and the share and size of critical hits. Dispose
 * starts a new game after each test.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// Units spawn, fire projectiles, hit (critical by chance), kill, and the gold coin pays the wallet.
public class FightTests : System.IDisposable
{
	// leaves a new game behind for whatever test comes next
	public void Dispose() { G.NewGame(); }

	static int Live() { return G.Scene._lstUnit.FindAll(u => u._state != Unit.STATE.NONE).Count; }

	[Fact]
	public void Units_SpawnOnASpawnBlockFireAndAKillPaysGoldByCoin()
	{
		UnityEngine.Random.InitState(5);	// before the new game rolls round 1's monsters: no mimic
		G.NewGame();
		Assert.True(G.RunUntil(() => Live() == 1, 5f), "no unit spawned");
		Unit unit = G.Scene._lstUnit.Find(u => u._state != Unit.STATE.NONE);
		Assert.Equal(BLOCK_TYPE.UNIT_SPAWN, unit._block._blockInfo.type);
		Assert.Same(unit, unit._block._unit);
		Assert.Equal(Unit.STATE.SPAWN, unit._state);
		Assert.True(unit.transform.Find("body").GetComponent<Animation>().isPlaying);
		Assert.Equal("1", G.Find("pivotUnitInfo/UI_UnitInfo(Clone)/ani").GetComponent<UILabel>().text);
		// The SPAWN state lasts less than 0.35 seconds before the unit turns PLAYING.
		G.Run(0.35f);
		Assert.Equal(Unit.STATE.PLAYING, unit._state);

		Assert.True(G.RunUntil(() => G.Scene._lstProjectile.Exists(p => p._state != Projectile.STATE.NONE), 10f), "no shot");
		Assert.True(unit.transform.Find("body/ani/canon/pivotFire/effect").gameObject.activeSelf);
		Assert.True(unit.transform.Find("body/ani").GetComponent<Animation>().isPlaying);
		Enemy dead = null;
		// Stores the first dead enemy in dead at the moment the condition holds.
		Assert.True(G.RunUntil(() => (dead = G.Scene._lstEnemy.Find(e => e._state == Enemy.STATE.DEAD)) != null, 20f), "no kill");
		Assert.Equal(0d, dead._hp);
		UILabel dmg = G.Find("pivotDamage/UI_DamageLabel(Clone)/ani").GetComponentInChildren<UILabel>();
		Assert.Equal(gameutil.GetDamageLevelColor(1), dmg.color);
		// The kill pays nothing at once; the gold arrives with the coin, 3 for this enemy, and
		// appears on the gold, wallet and plus labels.
		Assert.Equal(0d, G.Data._gold);
		G.Run(0.5f);
		Assert.True(dead.transform.Find("ani/icon").localScale.x > 1f, "the killed enemy does not fly off");
		Assert.True(G.RunUntil(() => G.Data._gold > 0, 1f), "the coin never arrived");
		Assert.Equal(3d, G.Data._gold);
		Assert.Equal("3", G.Text("AnchorTop/gold/lbl"));
		Assert.Equal("3", G.Text("AnchorTop/wallet/gold/lbl"));
		Assert.Equal("+3", G.Text("AnchorTop/gold/plus/lblPlus"));
	}

	[Fact]
	public void Units_NoSpawnWhenSpawnBlocksAreFull_CriticalHitsByRatioAndDamageRange()
	{
		G.NewGame();
		// Eight spawn calls leave seven live units because the spawn blocks are full, and six more
		// seconds add none.
		for (int i = 0; i < 8; i++) G.Scene.SpawnNewUnit();
		Assert.Equal(7, Live());
		G.Run(6f);
		Assert.Equal(7, Live());

		UnityEngine.Random.InitState(11);
		G.Data._curStage = 30;
		G.Scene.ToNextRound();
		var seen = new HashSet<Projectile>();
		int crit = 0, normal = 0;
		double power = G.Scene._lstUnit[0]._attackPower;
		// Steps 20 seconds one frame at a time so that every projectile is inspected while live.
		for (int f = 0; f < 60 * 20; f++)
		{
			foreach (Projectile p in G.Scene._lstProjectile)
			{
				// seen drops a projectile when it returns to NONE, so a reused one is counted
				// again.
				if (p._state == Projectile.STATE.NONE) { seen.Remove(p); continue; }
				if (!seen.Add(p)) continue;
				// A critical hit deals 1.5 to 2.5 times the first unit's power (power 10 gives 15
				// to 25); a normal hit deals exactly that power.
				if (p._isCritical) { crit++; Assert.InRange(p._damage / power, 1.5, 2.5); }
				else { normal++; Assert.Equal(power, p._damage); }
			}
			EngineLoop.Step(1f / 60f);
		}
		// The critical share must fall between 4% and 20%.
		Assert.InRange(crit / (double)(crit + normal), 0.04, 0.2);
		// Inactive labels are included, so both kinds can still be found after they hide.
		UI_DamageLabel[] labels = G.Find("pivotDamage").GetComponentsInChildren<UI_DamageLabel>(true);
		Assert.Contains(labels, l => l._lblCri.gameObject.activeSelf && !l._lblNormal.gameObject.activeSelf && l._lblCri.color.Equals(gameutil.GetDamageLevelColor(1)));
		Assert.Contains(labels, l => l._lblNormal.gameObject.activeSelf && !l._lblCri.gameObject.activeSelf);
	}
}
