// Issue 4: a level from the map to its end through Game and the level modes: win and loss in each
// mode, the continue, pause and restart, the return to the map; the star and story rules.
using System.IO;
using UnityEngine;
using UnityStandIn;
using Xunit;

/// <summary>
/// Each test starts from TestGame.Boot on a directory from TestGame.NewDir, drives the game with
/// script commands passed to TestGame.Run (touch, wait, frames, back, call), then checks SaveData,
/// TextField values and the panel shown by TestGame.Screen.
/// </summary>
public class LevelTests
{
	/// <summary>
	/// Goes through the story before the node, then waits two seconds so that the round is running;
	/// callers assert on the started round right away.
	/// </summary>
	static void Play(string node)
	{
		TestGame.PlayThroughStory(node);
		TestGame.Run("wait 2");
	}

	static void Swap()
	{
		// Uses whichever swap the simulator lists first, so it fails on a board with no listed
		// match; the touch command takes the from tile's row and column, then the to tile's.
		PossibleMatch m = Simulator.Inst.possibleMatches[0];
		TestGame.Run("touch " + m.fromTile.r + " " + m.fromTile.c + " " + m.toTile.r + " " + m.toTile.c);
	}

	// The last move of a moves level: the turn counter is put at the limit, then a swap closes it.
	static void LastMove(float wait)
	{
		// The cast throws unless the current segment is a TurnAttackSegment, so this helper only
		// suits moves levels; for Node00 the limit is 15, the value LimitLeft shows at the start.
		Game.Turn = ((TurnAttackSegment)Levels.Inst.CurrentSegment).MatchLimit;
		Swap();
		TestGame.Run("wait " + wait);
	}

	static void Back()
	{
		// One frame after the back command lets the pause state change before the caller asserts
		// on it.
		TestGame.Run("back", "frames 1");
	}

	[Fact]
	public void MovesLevelWonWithThreeStarsShowsThemOnTheMapAfterTheReturn()
	{
		TestGame.Boot(TestGame.NewDir());
		Play("Node00");
		Assert.True(Game.GameStarted);
		// Starting the level took one paper; the restart test below shows a second start taking
		// another (4 to 3).
		Assert.Equal(4, SaveData.Paper);
		Assert.Equal("15", TextField.GetValue(TextField.DataField.LimitLeft));
		Assert.Equal("900", TextField.GetValue(TextField.DataField.TargetMaxScore));
		// 1000 is above the 900 shown as the target maximum, so the level closes with three stars.
		Game.SetScore(1000);
		LastMove(15);
		Assert.True(Board.Inst.BonusesSpawned);
		Assert.Equal("Win", TestGame.Screen(PanelID.LevelComplete));
		Assert.Equal(3, SaveData.GetLevelStars(0));
		Assert.True(SaveData.GetHiScore(0) >= 1000);
		Assert.Equal(1, SaveData.StoryLevel);
		Assert.True(SaveData.Coins >= Game.prevReward.amount && Game.prevReward.amount > 0);

		TestGame.Run("call Game.ReturnToMap", "wait 8");
		Assert.True(RemoteOTA.InitComplete);
		Assert.True(Map.Inst.MapOn);
		Assert.False(Game.GameStarted);
		Assert.True(GameObject.Find("Node00/Star3/Full").activeSelf);
		Assert.Equal("3", TextField.GetValue(TextField.DataField.TotalStars));
	}

	[Fact]
	public void MovesLevelLostThenContinuedWithGems()
	{
		TestGame.Boot(TestGame.NewDir());
		Play("Node00");
		// No score is set, so the move limit is reached below every star threshold and the level
		// is lost; StoryLevel stays 0.
		LastMove(6);
		Assert.Equal("Lose", TestGame.Screen(PanelID.LevelComplete));
		Assert.True(Game.Inst.EndOfRound);
		Assert.Equal(0, SaveData.GetLevelStars(0));
		Assert.Equal(0, SaveData.StoryLevel);

		// With the booted gem count the continue is refused and the loss screen stays; with 20
		// gems it goes through and leaves 8, so it costs 12.
		TestGame.Run("call Store.BuyBuffedRetry", "wait 1");
		Assert.Equal("Lose", TestGame.Screen(PanelID.LevelComplete));
		SaveData.Gems = 20;
		TestGame.Run("call Store.BuyBuffedRetry", "wait 1");
		Assert.Equal(8, SaveData.Gems);
		Assert.NotEqual("Lose", TestGame.Screen(PanelID.LevelComplete));
		Assert.False(Game.Inst.EndOfRound || Game.EorScreenOn || Game.SelectionLocked);
		// The continue grants five more turns, and one swap brings them to four.
		Assert.Equal(5, Board.Inst.TurnsLeft);
		Swap();
		TestGame.Run("wait 3");
		Assert.Equal(4, Board.Inst.TurnsLeft);
	}

	[Fact]
	public void TimeLevelRunsOutAndIsLost_PauseHoldsTheClock()
	{
		TestGame.Boot(TestGame.NewDir());
		// Node01 is the time level, reached once StoryLevel is 1; PrevStoryLevel is set equal to
		// it as well.
		SaveData.StoryLevel = SaveData.PrevStoryLevel = 1;
		Play("Node01");
		Assert.Equal("1200", TextField.GetValue(TextField.DataField.TargetMaxScore));
		float left = Board.Inst.TimeLeft;
		Assert.InRange(left, 50f, 60f);
		Back();
		Assert.True(Game.Paused);
		Assert.Equal("On", TestGame.Screen(PanelID.Pause));
		TestGame.Run("wait 5");
		// Five seconds in pause cost at most a tenth of a second of the clock.
		Assert.True(Board.Inst.TimeLeft >= left - 0.1f);
		Back();
		Assert.False(Game.Paused);

		// Sixty-two seconds outlast the clock of at most 60, so time runs out and the level is
		// lost with StoryLevel unchanged.
		TestGame.Run("wait 62");
		Assert.Equal(0f, Board.Inst.TimeLeft);
		Assert.Equal("Lose", TestGame.Screen(PanelID.LevelComplete));
		Assert.Equal(1, SaveData.StoryLevel);
		SaveData.Helmets = 1;
		// The helmet continue uses one helmet and gives the clock back about 13 to 15 seconds.
		TestGame.Run("call Store.HelmetBuffedRetry", "wait 1");
		Assert.Equal(0, SaveData.Helmets);
		Assert.InRange(Board.Inst.TimeLeft, 13f, 15f);
	}

	[Fact]
	public void OrigamiLevelFoldedToTheEndIsWonAndCapturesItsAlly()
	{
		TestGame.Boot(TestGame.NewDir());
		SaveData.StoryLevel = SaveData.PrevStoryLevel = 3;
		SaveData.Coins = 100;
		NUF.Inst.debugSkipNuf = true;
		TestGame.Run("call Map.SelectChapter 0", "wait 2", "call Node03.Selected", "wait 1", "call Story.OrigamiBegin", "wait 3");
		Assert.True(Game.GameStarted);
		// The origami level costs 50 coins (100 to 50) while paper still reads 5, where starting
		// Node00 leaves 4.
		Assert.Equal(50, SaveData.Coins);
		Assert.Equal(5, SaveData.Paper);
		// Three origami blocks against a quota of two: the third, matched during the fold, is
		// not carried into the next fold.
		TestGame.Run("touch 0 2 0 3", "wait 3");
		// After the first fold one fold is left and the action counter starts again from 0/3.
		Assert.Equal("1", TextField.GetValue(TextField.DataField.FoldsLeft));
		Assert.Equal("0/3", TextField.GetValue(TextField.DataField.MatchesForAction));
		TestGame.Run("touch 6 2 6 3", "wait 3");
		Assert.True(((OrigamiSegment)Levels.Inst.CurrentSegment).IsWon);
		TestGame.Run("wait 15");
		Assert.Equal("Win", TestGame.Screen(PanelID.LevelComplete));
		Assert.True(SaveData.IsCaptured("A12S"));
		// Winning captures the level's ally A12S and moves StoryLevel from 3 to 4.
		Assert.Equal(4, SaveData.StoryLevel);
	}

	[Fact]
	public void ReplayKeepsTheBestStarsAndScoreAndLeavesTheStory()
	{
		TestGame.Boot(TestGame.NewDir());
		SaveData.StoryLevel = SaveData.PrevStoryLevel = 1;
		PlayerPrefs.SetInt("LevelStars_0", 3);
		SaveData.SetHiScore(0, 5000);
		Play("Node00");
		// 299 gives no star and 400 gives one, so Node00's one-star threshold lies between them.
		Game.SetScore(299);
		Assert.Equal(0, Game.CurrentStars);
		Game.SetScore(400);
		Assert.Equal(1, Game.CurrentStars);
		LastMove(15);
		Assert.Equal("Win", TestGame.Screen(PanelID.LevelComplete));
		// The earlier three stars and 5000 points are kept over this one-star run, and StoryLevel
		// stays 1 because level 0 was already beaten.
		Assert.Equal(3, SaveData.GetLevelStars(0));
		Assert.Equal(5000, SaveData.GetHiScore(0));
		Assert.Equal(1, SaveData.StoryLevel);
	}

	[Fact]
	public void RestartPlaysTheRoundAgainForItsEnergy()
	{
		TestGame.Boot(TestGame.NewDir());
		Play("Node00");
		Game.SetScore(100);
		Game.Turn = 5;
		// The restart sets score back to 0 and turns back to 15, and takes another paper (4 to 3).
		TestGame.Run("call Game.RestartRoundWithTransition", "wait 3");
		Assert.True(Game.GameStarted);
		Assert.Equal(0, Game.Score);
		Assert.Equal(15, Board.Inst.TurnsLeft);
		Assert.Equal(3, SaveData.Paper);
		Assert.False(Game.SelectionLocked);
	}

	[Fact]
	public void AShortLastLevelRowEndsTheLevelList()
	{
		string dir = TestGame.NewDir();
		string ota = TestGame.CopyOta(dir);
		// The appended row names level L014; the lookup still holds 13 levels afterwards, so the
		// row is not taken in.
		File.AppendAllText(Path.Combine(ota, "Android", "design", "LevelDefinitions v2.csv"), ",,,L014,Unfinished,Seg_Moves,,,,1,-,LBS_Empty,0.2,5,N,300,600,900,,,\n");
		TestGame.Boot(dir, ota);
		Assert.True(RemoteOTA.InitComplete);
		Assert.Equal(13, Levels.LevelLookup.Count);
	}
}
