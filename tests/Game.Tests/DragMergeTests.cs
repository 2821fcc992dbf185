/*
 * Drags units between map blocks by driving the mouse through EngineLoop, as InputManager reads
 * it, and checks merges, moves, returns and auto-drag. Blocks are addressed by their index in the
 * map's list, and their positions are projected to the screen through InputManager's camera. Tests
 * that need a fixed set of units stop the Co_SpawnNewUnit coroutine first.
 */
using UnityEngine;
using Xunit;

// Drag and merge through InputManager (the mouse as the host sets it), and auto-drag under a fusion buff or fever time.
public class DragMergeTests : System.IDisposable
{
	// leaves a new game behind for whatever test comes next
	public void Dispose() { G.NewGame(); }

	static Block B(int index) { return G.Scene._map._lstBlock[index]; }

	/// <summary>
	/// Projects a block's world position to screen pixels, the space that SetMouse takes.
	/// </summary>
	static Vector3 Screen(Block b) { return InputManager.Instance._camera.WorldToScreenPoint(b._tr.position); }

	// what the host's `drag X1 Y1 X2 Y2` does: press, move over 10 frames, release
	static void Drag(Vector3 from, Vector3 to)
	{
		// Presses at the start, makes ten interpolated moves (going from x 100 to 200 moves 10
		// pixels a frame), then releases at the end, one frame per step.
		EngineLoop.SetMouse(from.x, from.y, true);
		EngineLoop.Step(1f / 60f);
		for (int i = 1; i <= 10; i++)
		{
			EngineLoop.SetMouse(from.x + (to.x - from.x) * i / 10f, from.y + (to.y - from.y) * i / 10f, true);
			EngineLoop.Step(1f / 60f);
		}
		EngineLoop.SetMouse(to.x, to.y, false);
		EngineLoop.Step(1f / 60f);
	}

	/// <summary>
	/// A settled unit is PLAYING, linked both ways with the block, and standing exactly at the
	/// block's position.
	/// </summary>
	static void AssertOn(Unit u, int block)
	{
		Assert.Equal(Unit.STATE.PLAYING, u._state);
		Assert.Same(B(block), u._block);
		Assert.Same(u, B(block)._unit);
		Assert.Equal(B(block)._tr.position, u._tr.position);
	}

	[Fact]
	public void Drag_SameLevelMerges_FreeBlockMoves_OtherLevelOrGroundReturns()
	{
		G.NewGame();
		// Seven spawns fill the spawn blocks; the test then reads units from blocks 56 to 60.
		for (int i = 0; i < 7; i++) G.Scene.SpawnNewUnit();
		G.Run(0.5f);
		Unit a = B(56)._unit, b = B(57)._unit, c = B(58)._unit, d = B(59)._unit, e = B(60)._unit;

		// Dropped on an equal level, a merges into b: b becomes level 2, its label shows 2, the
		// unit-level achievement records 2, and block 56 no longer holds a.
		Drag(Screen(B(56)), Screen(B(57)));
		Assert.True(G.RunUntil(() => a._state == Unit.STATE.NONE, 2f), "no merge");
		Assert.Equal(2, b._level);
		Assert.Equal("2", b._ui.GetComponentInChildren<UILabel>().text);
		Assert.NotSame(a, B(56)._unit);
		Assert.Equal(2d, AchivementHelper.GetUserAchivementInfo(ACHIVEMENT_TYPE.UNIT_LEVEL).value);
		G.Run(0.5f);
		AssertOn(b, 57);

		// c (level 1) dropped on b (level 2) is still moving just after release, then settles back
		// on 58 within 1.5 seconds.
		Drag(Screen(B(58)), Screen(B(57)));
		Assert.NotEqual(B(58)._tr.position, c._tr.position);
		G.Run(1.5f);
		AssertOn(c, 58);
		AssertOn(b, 57);
		Assert.Equal(1, c._level);
		Assert.Equal(2, b._level);

		// Dropped on free block 37, d moves there and leaves 59.
		Drag(Screen(B(59)), Screen(B(37)));
		G.Run(1.5f);
		AssertOn(d, 37);
		Assert.NotSame(d, B(59)._unit);

		// Dropped on block 35, e goes back to block 60.
		Drag(Screen(B(60)), Screen(B(35)));
		Assert.NotEqual(B(60)._tr.position, e._tr.position);
		G.Run(1.5f);
		AssertOn(e, 60);
	}

	[Fact]
	public void AutoDrag_FusionBuffMergesASpawnBlockUnitOntoItsEqual()
	{
		G.NewGame();
		G.Scene.StopCoroutine("Co_SpawnNewUnit");
		for (int i = 0; i < 3; i++) G.Scene.SpawnNewUnit();
		G.Run(0.5f);
		Unit[] u = G.Scene._lstUnit.FindAll(x => x._state != Unit.STATE.NONE).ToArray();
		// Two units are moved off the spawn blocks to 37 and 38, leaving one level-1 unit on a
		// spawn block.
		Drag(Screen(u[0]._block), Screen(B(37)));
		G.Run(1f);
		Drag(Screen(u[1]._block), Screen(B(38)));
		G.Run(1f);
		AssertOn(u[0], 37);
		AssertOn(u[1], 38);
		Assert.Equal(Unit.STATE.PLAYING, u[2]._state);

		// A fusion buff of 6 auto-drags the spawn-block unit onto one of its equals, so the two
		// remaining levels sum to 3.
		ClickBuffManager.Instance.AddFusionBuff(6);
		Assert.True(G.RunUntil(() => u[2]._state == Unit.STATE.NONE, 2f), "the spawn-block unit was not merged");
		G.Run(0.5f);
		AssertOn(u[0], 37);
		AssertOn(u[1], 38);
		Assert.Equal(3, u[0]._level + u[1]._level);
	}

	[Fact]
	public void AutoDrag_FeverTimeMergesByItself()
	{
		G.NewGame();
		G.Scene.StopCoroutine("Co_SpawnNewUnit");
		// Skill 6 starts fever time, and within 3.6 seconds units merge by themselves into at
		// least one level 2.
		G.Scene.UseSkill(6);
		G.Run(3.6f);
		Assert.Contains(G.Scene._lstUnit, u => u._state != Unit.STATE.NONE && u._level == 2);
	}

	[Fact]
	public void Drag_IgnoredWhileAPopupIsOpen()
	{
		G.NewGame();
		G.Scene.StopCoroutine("Co_SpawnNewUnit");
		G.Scene.SpawnNewUnit();
		G.Scene.SpawnNewUnit();
		G.Run(0.5f);
		Unit[] u = G.Scene._lstUnit.FindAll(x => x._state != Unit.STATE.NONE).ToArray();
		// While the setting popup is open, the drag does nothing; once it is closed, the same drag
		// merges.
		G.Click("AnchorTop/btn_setting");
		Drag(Screen(u[0]._block), Screen(u[1]._block));
		G.Run(1f);
		Assert.Equal(Unit.STATE.PLAYING, u[0]._state);
		Assert.Equal(1, u[1]._level);
		G.Click("POPUP_Setting(Clone)/pivot/btn_close");
		G.Run(1f);
		Drag(Screen(u[0]._block), Screen(u[1]._block));
		Assert.True(G.RunUntil(() => u[0]._state == Unit.STATE.NONE, 2f), "no merge after the popup closed");
		Assert.Equal(2, u[1]._level);
	}
}
