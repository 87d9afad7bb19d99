// Issue 11: the world map and its chapters, the story before a level, the tutorial, friends on the map.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityStandIn;
using Xunit;

/// <summary>
/// The tests set progress by writing PlayerPrefs keys directly, open the map or a story through
/// script calls, and read node state, panels and TextField values; each one boots its own fresh
/// directory first.
/// </summary>
public class MapStoryTests
{
	/// <summary>
	/// Read fresh on each call, so after OpenScroll or a chapter change it returns the nodes of the
	/// map instance shown at that moment.
	/// </summary>
	static MapNode[] Nodes() { return Map.Inst.MapInstance.GetComponent<MapArt>().nodes; }

	static MapNode.State StateOf(MapNode node)
	{
		// Reads the private state field of MapNode through reflection; if that field is renamed,
		// GetField returns null and the call throws a NullReferenceException.
		return (MapNode.State)typeof(MapNode).GetField("state", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(node);
	}

	static void Progress(int storyLevel, params int[] stars)
	{
		// With StoryLevel and PrevStoryLevel equal no node counts as newly unlocked; the first
		// test lowers PrevStoryLevel afterwards to start the unlock sequence.
		PlayerPrefs.SetInt("StoryLevel", storyLevel);
		PlayerPrefs.SetInt("PrevStoryLevel", storyLevel);
		// Stars are given in level order: stars[i] is saved under LevelStars_i.
		for (int i = 0; i < stars.Length; i++) PlayerPrefs.SetInt("LevelStars_" + i, stars[i]);
	}

	static void Tap(int times)
	{
		// Each tap moves the story on by one line and waits a second for it to show.
		for (int i = 0; i < times; i++) TestGame.Run("call Story.Continue", "wait 1");
	}

	[Fact]
	public void NodesShowSavedProgressAndTheNewNodeUnlocksOnce()
	{
		TestGame.Boot(TestGame.NewDir());
		// Story level 3 with stars 3, 2 and 1 marks levels 0 to 2 Complete, makes node 3 Available
		// and leaves node 4 Unavailable; the total shown is 3 + 2 + 1 = 6.
		Progress(3, 3, 2, 1);
		PlayerPrefs.SetInt("PrevStoryLevel", 2);
		TestGame.Run("call Map.SelectChapter 0", "frames 10");
		MapNode[] nodes = Nodes();
		Assert.Equal(new[] { "Complete", "Complete", "Complete", "Available", "Unavailable" }, nodes.Take(5).Select(n => StateOf(n).ToString()));
		// Node 1 has two of its three stars, so the first two stars show their filled child and
		// the third does not.
		Assert.Equal(new[] { true, true, false }, nodes[1].starAnims.Select(s => s.transform.GetChild(1).gameObject.activeSelf));
		Assert.False(nodes[4].starAnims[0].gameObject.activeSelf);
		// The off suffix marks the icons of unavailable nodes, here nodes 4 and 9, while nodes 0
		// and 2 keep their plain icons.
		Assert.Equal(new[] { "node_score_moves", "node_combat", "node_score_moves_off", "node_boss_off" }, new[] { 0, 2, 4, 9 }.Select(i => nodes[i].iconImage.sprite.name));
		Assert.Equal(Map.Inst.levelTypeColours[(int)LevelSegment.Type.Combat], nodes[2].nodeImage.color);
		Assert.Equal(Map.Inst.levelNodeColorDisabled, nodes[4].nodeImage.color);
		Assert.Equal("6", TextField.GetValue(TextField.DataField.TotalStars));
		Assert.Equal("The Green Valley", TextField.GetValue(TextField.DataField.ChapterName));

		// The unlock sequence ends by opening the new node's pre-play screen, once.
		TestGame.Run("wait 3");
		Assert.Equal("On", nodes[3].anim.LastPlayed);
		Assert.Same(nodes[3], Game.CurrentMapNode);
		Assert.Equal("1", TextField.GetValue(TextField.DataField.EnergyForLevel));
		// PrevStoryLevel is raised to 3 once the unlock sequence has played, so the next map visit
		// does not play it again.
		Assert.Equal(3, SaveData.PrevStoryLevel);
		TestGame.Run("call Map.OpenScroll", "frames 10");
		Assert.Equal(MapNode.State.Complete, StateOf(Nodes()[3]));
	}

	static void Back() { TestGame.Run("back", "wait 1"); }

	[Fact]
	public void BackClosesTheLevelSelectThenTheChapterThenAsksToQuitAndYesEndsTheRunWithTheSavedValuesKept()
	{
		string dir = TestGame.NewDir();
		TestGame.Boot(dir);
		TestGame.Run("call Map.SelectChapter 0", "wait 2", "call Node00.Selected", "wait 1");
		// The first back closes the pre-play screen, the second closes the map, and only the third
		// asks whether to quit.
		Back();
		Assert.False(Map.Inst.PreGameOn || Levels.LevelSelected);
		Assert.True(Map.Inst.MapOn);
		Back();
		Assert.False(Map.Inst.MapOn);
		Assert.False(PanelManager.Inst.GetPanel(PanelID.PopupYesNo).gameObject.activeSelf);
		Back();
		Assert.Equal("Do you wish to quit the game?", TextField.GetValue(TextField.DataField.PopupYesNoText));
		// The coins are changed just before the quit, and the value is read again after a new boot
		// on the same directory.
		SaveData.Coins = 1234;
		TestGame.Run("call UI.PopupYes", "frames 1");
		Assert.True(Engine.QuitRequested);
		TestGame.Boot(dir);
		Assert.Equal(1234, SaveData.Coins);
	}

	[Fact]
	public void StoryPlaysItsLinesThenStartsTheRound()
	{
		TestGame.Boot(TestGame.NewDir());
		TestGame.Run("call Map.SelectChapter 0", "wait 2", "call Node00.Selected", "wait 1");
		Tap(1);
		// The first tap shows the first line, spoken on the right by the beetle character; the map
		// is hidden behind the story backdrop.
		Assert.Equal("The valley needs you, Jalrovex.", Story.Inst.rightSpeechText.text);
		Assert.Equal("StoryChar_Beetle(Clone)", Story.Inst.rightCharT.GetChild(0).name);
		Assert.NotNull(Story.BackdropInstance);
		Assert.False(Map.Inst.MapInstance.gameObject.activeInHierarchy);
		Assert.False(Game.GameStarted);
		Tap(1);
		Assert.Equal("Then I will go.", Story.Inst.leftSpeechText.text);
		Assert.False(Game.GameStarted);
		Tap(1);
		// The round starts on the third tap, once the two lines have been spoken, and its start
		// takes one paper.
		Assert.True(Game.GameStarted);
		Assert.Equal(4, SaveData.Paper);
		Assert.False(Story.StoryActive);
	}

	[Fact]
	public void BeatenLevelSkipsItsStoryAndCombatWithoutAlliesAsksForThem()
	{
		TestGame.Boot(TestGame.NewDir());
		// Level 10 with one star on levels 0 to 2: node 9 is a combat level, and no allies have
		// been selected for it.
		Progress(10, 1, 1, 1);
		TestGame.Run("call Map.SelectChapter 0", "wait 2", "call Node09.Selected", "wait 1");
		Tap(1);
		// The story is skipped and the ally-selection tutorial opens with its pointer, not the
		// round.
		Assert.True(GameObject.Find("NUF/Menu_SelectAllies").activeSelf);
		Assert.NotNull(NUF.Inst.pointerInst);
		Assert.False(Story.StoryActive);

		TestGame.Run("call Map.Back", "call Node00.Selected", "wait 1");
		// Node00 is already beaten, so a single tap starts the round without showing any story
		// character.
		Tap(1);
		TestGame.Run("wait 2");
		Assert.True(Game.GameStarted);
		Assert.Equal(0, Story.Inst.rightCharT.childCount + Story.Inst.leftCharT.childCount);
	}

	[Fact]
	public void OrigamiLevelIsPaidInCoinsBeforeItsStory()
	{
		TestGame.Boot(TestGame.NewDir());
		Progress(3);
		// With the booted coins the level is not paid for, and the coin store opens.
		TestGame.Run("call Map.SelectChapter 0", "wait 2", "call Node03.Selected", "call Story.OrigamiBegin", "wait 1");
		Assert.False(Game.LevelPaidFor);
		Assert.True(PanelManager.Inst.GetPanel(PanelID.StoreCoins).gameObject.activeSelf);

		SaveData.Coins = 80;
		TestGame.Run("call Story.OrigamiBegin", "wait 1");
		// With 80 coins the level is paid and 30 are left, a cost of 50; paper stays at 5.
		Assert.Equal(30, SaveData.Coins);
		TestGame.Run("wait 3");
		Assert.True(Game.GameStarted);
		Assert.Equal(5, SaveData.Paper);
	}

	// With its darken mask, and with none: a panel without one waits for the match just the same.
	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void TutorialWaitsForTheMatchThenShowsItsNextPanel(bool mask)
	{
		TestGame.Boot(TestGame.NewDir());
		// Clearing the first panel's darken mask checks that the tutorial still waits for the
		// player's match without it.
		if (!mask) NUF.Inst.tutorialSets[0].panels[0].darkenMask = null;
		TestGame.Run("call Map.SelectChapter 0", "wait 2", "call Node00.Selected", "wait 1");
		Tap(4);
		TestGame.Run("wait 2");
		Assert.Equal("Swap two blocks to line up three of a kind.", TextField.GetValue(TextField.DataField.NufCustomText));
		TestGame.Run("call NUF.ContinueTutorial", "wait 1");
		Assert.Equal(1, NUF.TutorialProgress);
		// The mask shows only when the panel has one, which is what the theory parameter stands
		// for.
		Assert.Equal(mask, NUF.Inst.CurrentDarkenMask && NUF.Inst.CurrentDarkenMask.activeSelf);

		PossibleMatch m = Simulator.Inst.possibleMatches[0];
		TestGame.Run("touch " + m.fromTile.r + " " + m.fromTile.c + " " + m.toTile.r + " " + m.toTile.c, "wait 4");
		Assert.False(NUF.Inst.CurrentDarkenMask && NUF.Inst.CurrentDarkenMask.activeSelf);
		Assert.Equal("Reach the target score before your moves run out.", TextField.GetValue(TextField.DataField.NufCustomText));
		// The tutorial is saved as shown only after its last panel has been continued, not when
		// the match is made.
		Assert.False(SaveData.HasTutorialShown(0));
		TestGame.Run("call NUF.ContinueTutorial", "wait 1");
		Assert.True(SaveData.HasTutorialShown(0));
		Assert.True(NUF.Inst.TutorialFinished);
	}

	[Fact]
	public void NextChapterDownloadsOnTheReturnAndOpensOnceItsStarsAreReached()
	{
		string dir = TestGame.NewDir();
		string ota = TestGame.CopyOta(dir);
		TestGame.Boot(dir, ota);
		Progress(9, 3, 3);
		// Two levels with three stars each at story level 9; IncrementStory at node 9 starts the
		// download of the next chapter.
		TestGame.Run("call Map.SelectChapter 0", "wait 4", "call Node09.Selected");
		SaveData.Inst.IncrementStory();
		Assert.True(SaveData.DownloadingNextChapter);

		// The server lacks the chapter: the download fails and is tried again on the next return.
		Directory.Move(Path.Combine(ota, "Android", "characters_ch2"), Path.Combine(dir, "ch2"));
		// The chapter's bundle folder is moved out of the OTA directory, so the download fails,
		// the failure popup shows and the flag stays set for a retry.
		TestGame.Run("call Game.ReturnToMap", "wait 8");
		Assert.Equal("Download Failed!", PopupGeneric.instance.header.text);
		Assert.True(SaveData.DownloadingNextChapter);

		Directory.Move(Path.Combine(dir, "ch2"), Path.Combine(ota, "Android", "characters_ch2"));
		// With the folder back in place, the next return to the map completes the download and
		// clears the flag, while the map stays on chapter 0.
		TestGame.Run("call Game.ReturnToMap", "wait 8");
		Assert.False(SaveData.DownloadingNextChapter);
		Assert.True(RemoteOTA.CharacterBundles[0] && RemoteOTA.EnvironmentBundles[0]);
		Assert.Equal("10", TextField.GetValue(TextField.DataField.StarsRequired));
		Assert.Equal(0, Game.Inst.currentChapter);

		PlayerPrefs.SetInt("LevelStars_3", 1);
		TestGame.Run("call RemoteOTA.GetChapterAssetBundles 1", "wait 1");
		// Loading chapter 1's bundles switches to it, saves it as PrevChapter and makes its first
		// node Available.
		Assert.Equal(1, Game.Inst.currentChapter);
		Assert.Equal(1, SaveData.PrevChapter);
		Assert.Equal("The Frozen Pass", TextField.GetValue(TextField.DataField.ChapterName));
		Assert.Equal(MapNode.State.Available, StateOf(Nodes()[0]));
	}

	[Fact]
	public void LoginPopupBothWaysAndFriendsOnTheMap()
	{
		// The Facebook user and the posted scores are shared between tests, so they are cleared
		// before boot and cleared again in the finally block.
		FacebookWrapper.SetUser(null, null);
		FacebookWrapper.postedScores.Clear();
		TestGame.Boot(TestGame.NewDir());
		try
		{
			// Nobody is signed in: the map shows no friends and nothing fails.
			TestGame.Run("call Map.SelectChapter 0", "wait 1");
			Assert.Empty(Nodes().SelectMany(n => n.transform.Find("Friends").GetComponentsInChildren<MeshRenderer>()));

			var me = new FacebookWrapper.FacebookUser { displayName = "Me", profilePicture = new Sprite("me") };
			FacebookWrapper.SetUser(me, new List<FacebookWrapper.FacebookUser> {
				new FacebookWrapper.FacebookUser { displayName = "Ann", score = 1 },
				new FacebookWrapper.FacebookUser { displayName = "Bo", score = 3 } });
			FacebookJalrovex.instance.LoggingInFromPrompt = true;
			int gems = SaveData.Gems;
			TestGame.Run("call FacebookJalrovex.OnLogInButtonPressed", "frames 2");
			Assert.Equal("Connection Complete!", PopupGeneric.instance.body.text);
			// A login started from the prompt shows the success popup and gives 10 gems.
			Assert.Equal(gems + 10, SaveData.Gems);
			// The player's own picture goes on the map once it has loaded.
			me.profilePicture = null;
			// Without the player's picture the map builds without an exception and leaves the
			// player's slot empty; setting the picture fills it on the next frame.
			Assert.DoesNotContain("Exception", TestGame.Run("call Map.SelectChapter 0", "wait 1"));
			Assert.Equal(0, Nodes()[0].transform.Find("Friends/FRIEND_A").childCount);
			me.profilePicture = new Sprite("me");
			TestGame.Run("frames 1");
			// A friend goes on the node whose index equals their score: Ann with 1 on node 1 and
			// Bo with 3 on node 3, and the player, with no score set, on node 0.
			Assert.Equal("Ann", Nodes()[1].transform.Find("Friends/FRIEND_A").GetChild(0).name);
			Assert.Equal("Bo", Nodes()[3].transform.Find("Friends/FRIEND_A").GetChild(0).name);
			Assert.Equal("Me", Nodes()[0].transform.Find("Friends/FRIEND_A").GetChild(0).name);
			SaveData.StoryLevel = 1;
			// Raising StoryLevel to 1 while logged in posts 1 as a score.
			Assert.Equal(new[] { 1 }, FacebookWrapper.postedScores);

			// Refused: the failure popup, and no more scores are posted.
			TestGame.Run("call FacebookJalrovex.OnLogOutButtonPressed", "call FacebookJalrovex.OnLogInButtonPressed", "frames 2");
			// After the refused login, the change to StoryLevel 2 is not posted, so the list still
			// holds only 1.
			Assert.Equal("Connection Failed.", PopupGeneric.instance.body.text);
			Assert.False(FacebookJalrovex.isLoggedIn);
			SaveData.StoryLevel = 2;
			Assert.Equal(new[] { 1 }, FacebookWrapper.postedScores);

			// A later login that grants the permissions posts scores again.
			FacebookWrapper.SetUser(me, null);
			TestGame.Run("call FacebookJalrovex.OnLogInButtonPressed", "frames 2");
			SaveData.StoryLevel = 3;
			// After a successful login, StoryLevel 3 is posted, following the earlier 1.
			Assert.Equal(new[] { 1, 3 }, FacebookWrapper.postedScores);
		}
		finally
		{
			FacebookWrapper.SetUser(null, null);
			FacebookWrapper.currentUser = null;
		}
	}

	[Fact]
	public void DuplicateCaptureShowsTheXpUpTutorialOnceAndTheLevelUpOnePaysTheFirstLevel()
	{
		TestGame.Boot(TestGame.NewDir());
		// The three tutorial panels are children of the NUF object, found by name.
		GameObject xp = NUF.Inst.transform.Find("Menu_XpUp").gameObject, up = NUF.Inst.transform.Find("Menu_LevelUp").gameObject, done = NUF.Inst.transform.Find("Menu_LevelUpDone").gameObject;
		Gatcha.Inst.Capture("A01F");
		Assert.True(xp.activeSelf);
		NUF.Inst.ContinueTutorial(xp);
		TestGame.Run("wait 3");
		Assert.True(up.activeSelf);
		// After the first duplicate of A01F, continuing the XP tutorial opens the level-up one,
		// which brings coins to 100; that is the first level's cost in the box tests.
		Assert.Equal(100, SaveData.Coins);
		NUF.Inst.ContinueTutorial(up);

		// The second duplicate shows neither tutorial again.
		Gatcha.Inst.Capture("A01F");
		TestGame.Run("wait 3");
		Assert.False(xp.activeSelf || up.activeSelf);
		// A second duplicate opens neither panel and adds no coins.
		Assert.Equal(100, SaveData.Coins);

		SaveData.SetCaptured("A02W");
		SaveData.SetCaptured("A04W");
		SaveData.StoryLevel = 10;
		// Level 10 and two more captured allies open character select; levelling A01F spends the
		// gift and opens the level-up-done panel.
		TestGame.Run("call CharacterManager.set_ShowSpecificAllyCode A01F", "call CharacterManager.OpenCharSelect 0", "frames 1", "call CharacterManager.LevelCharacter", "wait 5");
		Assert.Equal(1, SaveData.GetAllyLevel("A01F"));
		Assert.True(done.activeSelf);
		NUF.Inst.ContinueTutorial(done);
		Assert.False(done.activeSelf);
	}
}
