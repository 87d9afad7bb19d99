// Issue 5: the exploration, target-block and crowd modes: each won and lost through the map, the
// story and the board, and the rule each rests on (obstacle passed, target counted, element
// required).
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Each fact calls Play, which boots into a new directory, so no save state carries over from one
/// fact to the next. The counts, elements and clocks asserted here are those of story levels 5 to 8
/// as the boot loads them.
/// </summary>
public class ModeTests
{
	// Opens a first-chapter node at its own story level and taps through its story into the round.
	static T Play<T>(int level) where T : LevelSegment
	{
		TestGame.Boot(TestGame.NewDir());
		// Both the current and previous story level are set to the node's level. A win then shows
		// as StoryLevel moving one past it (5 becomes 6), and a loss shows as StoryLevel staying
		// where it was.
		SaveData.StoryLevel = SaveData.PrevStoryLevel = level;
		// Node names are "Node0" followed by the level, so level 5 opens Node05.
		TestGame.PlayThroughStory("Node0" + level);
		Level data = Levels.Inst.CurrentLevel;
		// The edited level is written back under its own code in LevelLookup before the round gets
		// its two seconds to start, so the round reads cascadeChance as zero.
		data.cascadeChance = 0;
		Levels.LevelLookup[data.code] = data;
		TestGame.Run("wait 2");
		// The cast throws if the level loaded a segment of another type, which fails the fact at
		// once.
		return (T)Levels.Inst.CurrentSegment;
	}

	// Swaps for a run of the element (any run when there is none) and waits for the board.
	static string Match(Element e)
	{
		// && binds tighter than ||, so a move qualifies when either side lines up at least two
		// positions with e among that side's suits. When no move qualifies, the first listed move
		// is used.
		PossibleMatch m = Simulator.Inst.possibleMatches.FirstOrDefault(p => p.fromTileMatchPositions.Count >= 2 && p.FromTileSuits.Contains(e) || p.toTileMatchPositions.Count >= 2 && p.ToTileSuits.Contains(e))
			?? Simulator.Inst.possibleMatches[0];
		// Each end of the swap is sent as its row and then its column.
		string printed = TestGame.Run("touch " + m.fromTile.r + " " + m.fromTile.c + " " + m.toTile.r + " " + m.toTile.c, "wait 2.5");
		// Up to ten extra half-second waits (five seconds) run while selection stays locked and
		// the round is not over. This keeps the next swap from landing on a board that is still
		// settling.
		for (int i = 0; i < 10 && Game.SelectionLocked && !Game.Inst.EndOfRound; i++) printed += TestGame.Run("wait 0.5");
		return printed;
	}

	[Fact]
	public void ExplorationIsWonPastTheLastObstacle_TimeCarriesOnAndTrapsComeWithTheObstacle()
	{
		var seg = Play<ExplorationSegment>(5);
		Assert.True(seg.ReadyForMatch);
		Assert.Equal(Element.Fire, seg.CurrentObstacle.element);
		Assert.Equal("3", TextField.GetValue(TextField.DataField.MatchesForAction));
		Assert.Empty(Traps.Inst.Chains);
		// The bound of ten matches keeps a stuck board from looping forever. If the obstacle is
		// never passed, the assert that follows fails instead.
		for (int i = 0; i < 10 && seg.CurrentObstacleNum == 0; i++) Match(Element.Fire);
		Assert.Equal(1, seg.CurrentObstacleNum);
		float left = seg.TimeLeftAtNextObstacle;
		Assert.InRange(left, 1f, 29f);
		TestGame.Run("wait 3");
		Assert.True(seg.ReadyForMatch);
		Assert.Equal(Element.Water, seg.CurrentObstacle.element);
		Assert.Single(Traps.Inst.Chains);
		// After the three-second wait, the clock may sit up to one second below the carried value,
		// which shows the time carried on rather than restarting.
		Assert.InRange(Board.Inst.TimeLeft, left - 1f, left);
		for (int i = 0; i < 10 && seg.CurrentObstacle != null; i++) Match(Element.Water);
		TestGame.Run("wait 20");
		Assert.Equal("Win", TestGame.Screen(PanelID.LevelComplete));
		Assert.Equal(6, SaveData.StoryLevel);
	}

	[Fact]
	public void ExplorationObstacleIsPassedByAFullAbilityBar_TheFogAndSistersCatchThePlayerWhenTimeRunsOut()
	{
		var seg = Play<ExplorationSegment>(5);
		// Pressing the bar before it is full leaves the obstacle count at zero.
		TestGame.Run("call UI.explorationAbilityBar.Pressed", "wait 2");
		Assert.Equal(0, seg.CurrentObstacleNum);
		TestGame.Run("call UI.explorationAbilityBar.Fill", "call UI.explorationAbilityBar.Pressed", "wait 2");
		Assert.Equal(1, seg.CurrentObstacleNum);
		Assert.Equal(0f, UI.Inst.explorationAbilityBar.NormalisedValue);
		TestGame.Run("wait 3");
		Assert.True(seg.ReadyForMatch);
		float fog = seg.FogT.localPosition.x;
		TestGame.Run("wait 10");
		Assert.True(seg.FogT.localPosition.x > fog);
		TestGame.Run("wait 20");
		Assert.Equal("Lose", TestGame.Screen(PanelID.LevelComplete));
		Assert.Equal("Fail", Player.Character.characterAnim.LastPlayed);
		// At the loss the fog's local x has reached characterPosX, and WashiT sits at the
		// character's world x, both to two decimal places.
		Assert.Equal(UI.Inst.characterPosX, seg.FogT.localPosition.x, 2);
		Assert.Equal(Player.Character.T.position.x, seg.WashiT.position.x, 2);
		Assert.Equal(5, SaveData.StoryLevel);
	}

	[Fact]
	public void TargetBlocksByMovesAreCountedUntilEveryGoalIsReached()
	{
		var seg = Play<TargetBlockMovesSegment>(6);
		Assert.Equal("8", TextField.GetValue(TextField.DataField.MatchesRequiredA));
		Assert.Equal("3", TextField.GetValue(TextField.DataField.MatchesRequiredB));
		Assert.Equal(3, Traps.Inst.IceBlocks.Count);
		// BonusesSpawned is read as the sign that every goal is met. The loop allows up to twenty
		// fire matches to get there.
		for (int i = 0; i < 20 && !Board.Inst.BonusesSpawned; i++)
		{
			Match(Element.Fire);
			// Each ice cover broken counts once.
			Assert.Equal(Traps.Inst.IceBlocks.Count, seg.blocksToMatch[1].Left);
			// Goal 0 is checked against the MatchesRequiredA text after every match, so the screen
			// and the goal never drift apart.
			Assert.Equal(seg.blocksToMatch[0].Left.ToString(), TextField.GetValue(TextField.DataField.MatchesRequiredA));
		}
		Assert.True(seg.IsWon);
		TestGame.Run("wait 20");
		Assert.Equal("Win", TestGame.Screen(PanelID.LevelComplete));
		Assert.Equal(7, SaveData.StoryLevel);
	}

	[Fact]
	public void TargetBlocksByMovesAreLostWhenTheMovesRunOut()
	{
		var seg = Play<TargetBlockMovesSegment>(6);
		// Setting Turn to MatchLimit uses up every move, so the single swap after it ends the
		// round.
		Game.Turn = seg.MatchLimit;
		Match(Element.Fire);
		TestGame.Run("wait 5");
		Assert.False(seg.IsWon);
		Assert.Equal("Lose", TestGame.Screen(PanelID.LevelComplete));
		Assert.Equal("Fail", Player.Character.characterAnim.LastPlayed);
	}

	[Fact]
	public void TargetBlocksByTimeAreWonBeforeTheClockEnds()
	{
		var seg = Play<TargetBlockTimeSegment>(7);
		Assert.Equal("0:57", TextField.GetValue(TextField.DataField.LimitLeft));
		// Sun is matched while goal 0 still has some left, then Moon for the rest.
		for (int i = 0; i < 20 && !Board.Inst.BonusesSpawned; i++) Match(seg.blocksToMatch[0].Left > 0 ? Element.Sun : Element.Moon);
		Assert.Equal("0", TextField.GetValue(TextField.DataField.MatchesRequiredB));
		Assert.True(Board.Inst.TimeLeft > 0);
		TestGame.Run("wait 20");
		Assert.Equal("Win", TestGame.Screen(PanelID.LevelComplete));
	}

	[Fact]
	public void CrowdIsServedOneMemberAtATimeInItsElementAndWon()
	{
		var seg = Play<CrowdSegment>(8);
		Assert.Equal(Element.Fire, seg.CurrentElementRequired);
		Assert.Equal("3", TextField.GetValue(TextField.DataField.MatchesForAction));
		Assert.Equal("icon_fire", ImageField.GetValue(ImageField.DataField.MatchRequiredA).name);
		// A match of another element feeds nobody.
		Match(Element.Moon);
		Assert.Equal(0, seg.CurrentMember);
		Assert.Equal("3", TextField.GetValue(TextField.DataField.MatchesForAction));
		// Once the first member is served, the second member wants water and UsedMatches starts
		// again from zero.
		for (int i = 0; i < 10 && seg.CurrentMember == 0; i++) Match(Element.Fire);
		Assert.Equal(Element.Water, seg.CurrentElementRequired);
		Assert.Equal(0, seg.UsedMatches);
		Assert.Equal("icon_water", ImageField.GetValue(ImageField.DataField.MatchRequiredA).name);
		string printed = "";
		// The printed output of every match and wait is gathered so that an exception logged in
		// the bonus phase fails the fact.
		for (int i = 0; i < 10 && !Board.Inst.BonusesSpawned; i++) printed += Match(Element.Water);
		// Past the last member the bonus blocks still match with no element required.
		printed += TestGame.Run("wait 20");
		Assert.Equal(Element.Empty, seg.CurrentElementRequired);
		Assert.DoesNotContain("Exception", printed);
		Assert.Equal("Win", TestGame.Screen(PanelID.LevelComplete));
		Assert.Equal(9, SaveData.StoryLevel);
	}

	[Fact]
	public void CrowdIsLostWhenTheTimeRunsOut()
	{
		var seg = Play<CrowdSegment>(8);
		// The clock starts between 55 and 60 seconds, so the 62-second wait outlasts it with no
		// match made.
		Assert.InRange(Board.Inst.TimeLeft, 55f, 60f);
		TestGame.Run("wait 62");
		Assert.Equal(0, seg.CurrentMember);
		Assert.Equal("Lose", TestGame.Screen(PanelID.LevelComplete));
		Assert.Equal(8, SaveData.StoryLevel);
	}
}
