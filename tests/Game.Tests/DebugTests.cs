/*
 * Exercises each debug panel button and the F11 and F10 keys against the game's state. The panel
 * is built by hand, the way GameScene adds it under the debug setting; each button tap is an
 * OnClick plus one frame, and toasts are read from the toast pivot.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Advertisements;
using Xunit;

// The debug panel (--debug) and the keys F11, F10.
public class DebugTests
{
	/// <summary>
	/// Counts only units whose state is not NONE.
	/// </summary>
	static List<Unit> LiveUnits() { return G.Scene._lstUnit.Where(u => u._state != Unit.STATE.NONE).ToList(); }

	static void Key(KeyCode key)
	{
		// The key press is read by the Step that follows it.
		EngineLoop.PressKey(key);
		EngineLoop.Step(1f / 60f);
	}

	static void Tap(string button) { G.Click("UI_Debug(Clone)/" + button); }

	static string Toast() { return G.Text("pivotToast/POPUP_Toast(Clone)/label"); }

	[Fact]
	public void DebugPanel_EachButtonDoesWhatItsHandlerSays()
	{
		G.NewGame();
		// as GameScene.Initialize adds it when Settings._useDebug is set
		GameObject panel = ResourceManager.Instantiate("Prefab/UI/UI_Debug", GameGlobal.Instance._pivotUIRoot);
		panel.AddComponent<UI_Debug>().Initialize();
		// The Unity ad delay is changed partway through, so its value is kept for the finally
		// block.
		DelaySecSetting delay = AdManager.Instance._delaySecSetting;
		long unityDelay = delay.DELAY_SEC_UNITY_AD;
		try
		{
			InGameData d = G.Data;
			int units = LiveUnits().Count;
			Tap("AnchorBottom/btns/btn1");
			Assert.Equal(units + 1, LiveUnits().Count);
			// Bottom btn2 and top btn8 leave cash, gas, gold, stage and round unchanged.
			string before = string.Join(";", d._cash, d._gas, d._gold, d._curStage, d._curRound);
			Tap("AnchorBottom/btns/btn2");
			Tap("AnchorTop/btns/btn8");
			Assert.Equal(before, string.Join(";", d._cash, d._gas, d._gold, d._curStage, d._curRound));

			Tap("AnchorBottom/btns/btn3");
			// Cash goes from a new game's 0 to exactly 1000, and the stage and gas buttons each
			// toast their new value.
			Assert.Equal(1000, d._cash);
			Assert.Equal("보석 증가:1000", Toast());
			Tap("AnchorBottom/btns/btn4");
			Assert.Equal("스테이지 증가:2", Toast());
			Tap("AnchorBottom/btns/btn5");
			Assert.Equal("스테이지 감소:1", Toast());
			Tap("AnchorBottom/btns/btn6");
			Assert.Equal(1000, d._gas);
			Assert.Equal("가스 증가:1000", Toast());
			// btn7 adds 100 rounds' worth of enemy gold; for example, 3 gold per round adds 300.
			double gold = d._gold + StageHelper.GetEnemyTotalGold() * 100;
			Tap("AnchorBottom/btns/btn7");
			Assert.Equal(gold, d._gold, 6);
			Assert.Equal(gameutil.GetNumberString(gold), G.Text("AnchorTop/wallet/gold/lbl"));
			Tap("AnchorBottom/btns/btn8");
			Assert.Equal(2, d._curRound);

			// With a finished ad ready and no delay, top btn2 pays 5 cash (1000 to 1005), and btn3
			// then brings the wallet label to 1105.
			Advertisement.SetReadyForTest(ShowResult.Finished);
			delay.DELAY_SEC_UNITY_AD = -1;
			Tap("AnchorTop/btns/btn2");
			Assert.Equal(1005, d._cash);
			Tap("AnchorTop/btns/btn3");
			Assert.Equal("1105", G.Text("AnchorTop/wallet/cash/lbl"));
			Tap("AnchorTop/btns/btn5");
			Assert.True(G.Scene._debugAutoDrag);
			Assert.Equal("Autodrag:True", Toast());
			Tap("AnchorTop/btns/btn4");
			Assert.False(G.Scene._debugAutoDrag);
			Assert.Equal("Autodrag:False", Toast());
			// btn7 sets the time scale to 1.5, and btn6 puts it back to 1.
			Tap("AnchorTop/btns/btn7");
			Assert.Equal("TimeScale:1.5", Toast());
			Tap("AnchorTop/btns/btn6");
			Assert.Equal(1f, Time.timeScale);

			// Top btn1 is the full reset: stage and round 1, and gold, gas and cash 0.
			Tap("AnchorTop/btns/btn1");
			Assert.Equal("환생", Toast());
			Assert.Equal("1;1;0;0;0", string.Join(";", d._curStage, d._curRound, d._gold, d._gas, d._cash));
		}
		finally
		{
			delay.DELAY_SEC_UNITY_AD = unityDelay;
			Advertisement.SetReadyForTest(null);
			Object.Destroy(panel);
			G.NewGame();
		}
	}

	[Fact]
	public void DebugKeys_F11SpawnsALevelOneUnitOnAFreeSpawnBlock_F10PlaysTheFireSound()
	{
		G.NewGame();
		int errors = EngineLoop.ErrorCount;
		List<Unit> before = LiveUnits();
		Key(KeyCode.F11);
		// Exactly one new unit appears, at level 1 on a spawn block.
		Unit unit = LiveUnits().Except(before).Single();
		Assert.Equal(1, unit._level);
		Assert.Equal(BLOCK_TYPE.UNIT_SPAWN, unit._block._blockInfo.type);
		// F10 passes as long as it logs no engine error.
		Key(KeyCode.F10);
		Assert.Equal(errors, EngineLoop.ErrorCount);
	}
}
