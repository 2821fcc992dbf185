/*
 * Boots the shared game, starts a new game, and checks the stage label, six active skills, and
 * that round one clears with gold earned.
 */
using Xunit;

public class BootTests
{
	[Fact]
	public void Boot_NewGameStartsAndClearsRoundOne()
	{
		G.Boot();
		Assert.NotNull(GameGlobal.Instance._pivotUIRoot);
		G.NewGame();
		Assert.Equal("STAGE 1", G.Text("AnchorTop/stage/lblStage"));
		Assert.Equal(6, G.Data._lstActiveSkill.Count);
		Assert.True(G.RunUntil(() => G.Data._curRound == 2, 60f), "round 1 not cleared");
		Assert.True(G.Data._gold > 0);
	}
}
