// Issue 10: daily rewards, the daily store, the music mini-game, the effort chest, the special event
// and the Easter hunt, through their own entry points. A day passes by backdating the saved dates.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class RewardTests
{
	/// <summary>
	/// A panel counts as shown only when its game object is active and its animator's last clip is
	/// not "Off". Being active alone is not enough.
	/// </summary>
	static bool Shown(PanelID id) { return PanelManager.Inst.Panels.Any(p => p.id == id && p.gameObject.activeSelf && p.anim.LastPlayed != "Off"); }
	/// <summary>
	/// The button is found by its full hierarchy path. GameObject.Find returns null for a missing
	/// or inactive object, and GetComponent on that null then throws.
	/// </summary>
	static string Anim(string path) { return GameObject.Find(path).GetComponent<RewardButton>().anim.LastPlayed; }

	// A returning player: the daily popup waits for the first story level.
	static string Returning(string ota = null)
	{
		// The first boot creates the save. The story level is then set to 1, and the second boot
		// into the same directory starts as a returning player at that level.
		string dir = TestGame.NewDir();
		TestGame.Boot(dir, ota);
		SaveData.StoryLevel = 1;
		TestGame.Boot(dir, ota);
		return dir;
	}

	static string EventOta(string dir)
	{
		// The copy leaves the original OTA folder untouched, and overwriting event.txt with
		// event_active.txt makes a boot with this folder read an active event.
		string ota = TestGame.CopyOta(dir);
		File.Copy(Path.Combine(ota, "event_active.txt"), Path.Combine(ota, "event.txt"), true);
		return ota;
	}

	[Fact]
	public void DailyRewardIsClaimedOnceADay()
	{
		string dir = Returning();
		Assert.True(DailyRewards.PopupActive);
		Assert.True(Shown(PanelID.DailyReward));
		TestGame.Run("call UI/Panel_DailyReward/Day1.ClaimItem", "wait 2");
		// Coins equal the first reward's quantity exactly, which holds because a new save starts
		// with no coins.
		Assert.Equal(DailyRewards.RewardsLookup[0].quantity, SaveData.Coins);
		Assert.Equal(1, DailyRewards.S_NextRewardToClaim);
		Assert.Equal(DateTime.Today, DailyRewards.S_LastClaim);
		Assert.False(Shown(PanelID.DailyReward));

		DailyRewards.S_LastClaim = DateTime.Today.AddDays(-1);
		TestGame.Boot(dir);
		TestGame.Run("wait 1");
		// Yesterday in another month starts the streak again.
		int day = DateTime.Today.AddDays(-1).Month == DateTime.Today.Month ? 1 : 0;
		// Day slots are named from 1, so next index 1 is the Day2 button. After a change of month
		// the streak restarts and Day1 is active again.
		Assert.Equal("ACTIVE", Anim("UI/Panel_DailyReward/Day" + (day + 1)));
		TestGame.Run("call UI/Panel_DailyReward/Day1.ClaimItem", "wait 2");
		// The claim moves the index to day + 1: 2 within the same month, 1 after a month change.
		Assert.Equal(day + 1, DailyRewards.S_NextRewardToClaim);
	}

	[Fact]
	public void DailyStreakRules()
	{
		string dir = Returning();
		TestGame.Run("call UI/Panel_DailyReward/Day1.ClaimItem", "wait 2");
		// Same day: no popup, and tomorrow's reward is not shown as claimed.
		TestGame.Boot(dir);
		// With no popup on a same-day boot, the panel is opened by hand so its slots can be read.
		TestGame.Run("call PanelManager.Transition DailyReward On", "wait 1");
		Assert.False(DailyRewards.PopupActive);
		Assert.Equal("CLAIMED", Anim("UI/Panel_DailyReward/Day1"));
		Assert.Equal("INACTIVE", Anim("UI/Panel_DailyReward/Day2"));

		// A new month, or more than a month gone in the same month, restarts the streak.
		foreach (DateTime last in new[] { DateTime.Today.AddDays(-DateTime.Today.Day), DateTime.Today.AddYears(-1) })
		{
			// The index is set to 3 before each boot, so a reading of 0 afterwards can only come
			// from the boot.
			DailyRewards.S_NextRewardToClaim = 3;
			DailyRewards.S_LastClaim = last;
			TestGame.Boot(dir);
			Assert.Equal(0, DailyRewards.S_NextRewardToClaim);
			Assert.True(DailyRewards.PopupActive);
		}

		// A claim date in the future is refused with its popup; day one can be claimed now.
		DailyRewards.S_NextRewardToClaim = 3;
		DailyRewards.S_LastClaim = DateTime.Today.AddDays(1);
		TestGame.Boot(dir);
		// One frame lets the error popup set its header before it is read.
		TestGame.Run("frames 1");
		Assert.Equal("Error", PopupGeneric.instance.header.text);
		Assert.Equal(0, DailyRewards.S_NextRewardToClaim);
		// The future date is replaced by yesterday, so today counts as the next day of the
		// restarted streak.
		Assert.Equal(DateTime.Today.AddDays(-1), DailyRewards.S_LastClaim);
		Assert.True(DailyRewards.PopupActive);
	}

	/// <summary>
	/// The six slot items are read straight from the PlayerPrefs keys DailyStoreCurrentItem0 to
	/// DailyStoreCurrentItem5, so the checks see what is saved, not only what is on screen.
	/// </summary>
	static string[] Slots() { return Enumerable.Range(0, 6).Select(i => PlayerPrefs.GetString("DailyStoreCurrentItem" + i)).ToArray(); }
	static DailyStoreButton Slot(int i) { return DailyStore.Inst.buttons[i]; }

	[Fact]
	public void DailyStoreDrawsBuysUnlocksAndKeepsItsSlots()
	{
		string dir = TestGame.NewDir();
		TestGame.Boot(dir);
		SaveData.Gems = 100;
		SaveData.Coins = 3000;
		TestGame.Run("call PanelManager.Transition Store On", "wait 1");
		Assert.All(Slots(), s => Assert.NotEmpty(s));
		// Slot 5, the sixth slot, starts locked.
		Assert.Equal(DailyStoreButton.State.Locked, Slot(5).S_CurrentState);

		// PopupYes confirms each paid step. The forced refresh and the unlock are both charged in
		// gems, so 100 gems fall by RefreshCost plus UnlockCost.
		TestGame.Run("call DailyStore.Refresh true", "call UI.PopupYes", "call UI/Panel_Store/DailyStore/Slot5.Unlock", "call UI.PopupYes");
		Assert.Equal(100 - DailyStore.RefreshCost - DailyStore.UnlockCost, SaveData.Gems);
		Assert.Equal(DailyStoreButton.State.Unlocked, Slot(5).S_CurrentState);

		// FindIndex searches slots 0 to 3 only (start 0, count 4). It returns -1 when none of them
		// holds paper, and Slot(-1) then throws.
		int i = Array.FindIndex(DailyStore.Inst.buttons, 0, 4, b => b.CurrentItem.type == RewardType.Paper);
		int paper = SaveData.Paper, cost = Slot(i).CurrentItem.cost;
		TestGame.Run("call UI/Panel_Store/DailyStore/Slot" + i + ".Purchase", "call UI.PopupYes");
		Assert.Equal(3000 - cost, SaveData.Coins);
		// The quantity is read from the slot after the purchase, so the bought slot is expected to
		// keep its item.
		Assert.Equal(paper + Slot(i).CurrentItem.quantity, SaveData.Paper);

		string[] slots = Slots();
		TestGame.Boot(dir);
		TestGame.Run("call PanelManager.Transition Store On", "wait 1");
		// A reboot within the refresh hours restores the same saved slots, and the bought slot
		// replays "Purchased".
		Assert.Equal(slots, Slots());
		Assert.Equal("Purchased", Slot(i).anim.LastPlayed);
		Assert.Equal(DailyStoreButton.State.Unlocked, Slot(5).S_CurrentState);

		// Once the hours run out the slots are drawn again; the last draw is kept when it is valid
		// (before, it was always swapped for the fallback row).
		SaveData.LastDailyStoreRefresh = DateTime.Now.AddHours(-DailyStore.HoursTilRefresh - 1);
		TestGame.Boot(dir);
		// The setting is made after the boot, so the redraw gets a single random attempt.
		Simulator.Inst.maxRandomAttempts = 1;
		TestGame.Run("call PanelManager.Transition Store On", "wait 1");
		Assert.True(SaveData.LastDailyStoreRefresh > DateTime.Now.AddMinutes(-1));
		Assert.Equal(DailyStoreButton.State.Unlocked, Slot(i).S_CurrentState);
		Assert.True(Slots().Distinct().Count() > 1);
	}

	// Plays one music game from the host: the part nearest its end is touched once hit(part) says so.
	static void PlayMusic(Func<GachaGameUiPart, bool> hit)
	{
		TestGame.Run("call Store.BuyGatchaGame", "wait 1");
		while (GachaGame.Inst.Active)
		{
			// FirstOrDefault yields null when no part is active. Unity's object-to-bool test in
			// the next line treats null as false, so a frame passes instead of a touch.
			GachaGameUiPart part = UnityEngine.Object.FindObjectsOfType<GachaGameUiPart>().Where(p => p.Active).OrderBy(p => p.TimeLeft).FirstOrDefault();
			TestGame.Run(part && hit(part) ? "touch part" : "frames 1");
		}
		TestGame.Run("wait 8");
	}

	[Fact]
	public void MusicGameIsBoughtWithNotesAndPaysForItsStars()
	{
		TestGame.Boot(TestGame.NewDir());
		SaveData.Notes = 15;
		// Touching with less than half the perfect threshold left is the timing this fact expects
		// to score 100%. One game costs 10 notes, so 15 notes leave 5.
		PlayMusic(p => p.TimeLeft < GachaGame.Inst.thresholdForPerfect / 2);
		Assert.Equal(5, SaveData.Notes);
		Assert.Equal("100%", TextField.GetValue(TextField.DataField.GachaPercentage));
		Assert.All(GachaGame.Inst.starAnims, a => Assert.Equal("Complete", a.LastPlayed));
		Assert.True(Shown(PanelID.MusicResults));
		Assert.InRange(SaveData.Gems, 5, 10);
		TestGame.Run("call GachaGame.Close");
		Assert.True(Map.Inst.anim.gameObject.activeSelf);
		Assert.False(GachaGame.Inst.gatchaObj.activeSelf);

		// A game of fewer stages than there are is measured against the stages it played.
		GachaGame.Inst.stagesPerGame = 1;
		// Ten notes pay for exactly one more game.
		SaveData.Notes = 10;
		PlayMusic(p => p.TimeLeft < GachaGame.Inst.thresholdForPerfect / 2);
		Assert.Equal("100%", TextField.GetValue(TextField.DataField.GachaPercentage));
	}

	[Fact]
	public void MusicGameScoresEarlyHitsGoodAndEndsWithoutStars()
	{
		TestGame.Boot(TestGame.NewDir());
		SaveData.Notes = 20;
		int paper = SaveData.Paper;
		// Touching any active part with more than half a second left counts as early. Those hits
		// are expected to total 50%.
		PlayMusic(p => p.TimeLeft > 0.5f);
		Assert.Equal("50%", TextField.GetValue(TextField.DataField.GachaPercentage));
		// One star pays coins, credited as coins.
		Assert.InRange(SaveData.Coins, 20, 40);
		Assert.Equal(paper, SaveData.Paper);
		TestGame.Run("call GachaGame.Close");

		// The second game, paid from the 10 notes left over, gets no touch at all. It must end at
		// 0%, pay 0 and log no exception.
		string log = TestGame.Run("call Store.BuyGatchaGame", "wait 20");
		Assert.DoesNotContain("Exception", log);
		Assert.Equal("0%", TextField.GetValue(TextField.DataField.GachaPercentage));
		Assert.Equal("0", TextField.GetValue(TextField.DataField.GachaReward));
	}

	[Fact]
	public void EffortChestFillsWithWonLevelsAndGrantsItsRewards()
	{
		string dir = TestGame.NewDir();
		TestGame.Boot(dir);
		Assert.Equal("Locked", EffortChest.Inst.anim.LastPlayed);
		// While the chest is locked, pressing it only opens the "Locked!" popup, and one frame
		// lets its header be set.
		TestGame.Run("call EffortChest.ButtonPressed", "frames 1");
		Assert.Equal("Locked!", PopupGeneric.instance.header.text);

		SaveData.StoryLevel = 10;
		// One round of Node00 is started, won through EndRound(true) and left for the map. That
		// single win raises the chest's progress to 1.
		TestGame.Run("call Map.SelectChapter 0", "call Node00.Selected", "call Game.StartRoundWithTransition", "wait 3", "call Game.EndRound true", "call Game.ReturnToMap", "wait 5");
		Assert.Equal(1, EffortChest.Inst.S_Progress);
		Assert.Equal("Ready", EffortChest.Inst.anim.LastPlayed);
		// One pip lights per won level, so progress 1 lights only the first of the three.
		Assert.Equal(new[] { true, false, false }, EffortChest.Inst.progressPips.Select(p => p.activeSelf));

		// The assert straight after this line shows that the assignment itself switches the
		// chest's animation to "Open".
		EffortChest.Inst.S_Progress = 3;
		Assert.Equal("Open", EffortChest.Inst.anim.LastPlayed);
		int coins = SaveData.Coins, gems = SaveData.Gems;
		TestGame.Run("call EffortChest.ButtonPressed");
		// The rewards are copied right after the press and before the 12-second wait, so the sums
		// compare against this opening's draw.
		Reward[] rewards = EffortChest.CurrentRewards.ToArray();
		Assert.NotEmpty(rewards);
		Assert.True(Shown(PanelID.LevelComplete));
		Assert.Equal("REWARD!", TextField.GetValue(TextField.DataField.VictoryText));
		TestGame.Run("wait 12");
		// Only Coins and Gems entries are summed, so other reward types in the list go unchecked.
		Assert.Equal(coins + rewards.Where(r => r.type == RewardType.Coins).Sum(r => r.amount), SaveData.Coins);
		Assert.Equal(gems + rewards.Where(r => r.type == RewardType.Gems).Sum(r => r.amount), SaveData.Gems);
		Assert.Equal(0, EffortChest.Inst.S_Progress);
		Assert.Equal("Ready", EffortChest.Inst.anim.LastPlayed);
		// The VictoryText returns to "VICTORY!" once the chest rewards are granted, so the next
		// level-complete screen is not left saying "REWARD!".
		Assert.Equal("VICTORY!", TextField.GetValue(TextField.DataField.VictoryText));
		Assert.False(Shown(PanelID.LevelComplete));
	}

	[Fact]
	public void SpecialEventIsReadFromTheEventFileAndItsPopupShowsOnce()
	{
		string dir = TestGame.NewDir(), ota = EventOta(dir);
		TestGame.Boot(dir, ota);
		TestGame.Run("wait 1");
		// These values come from the event file copied in by EventOta.
		Assert.Equal("EST", SpecialEvent.EventCode);
		Assert.Equal("A20M", SpecialEvent.CharacterCode);
		Assert.Equal("EasterShader", SpecialEvent.EventShader.name);
		Assert.NotNull(SpecialEvent.ShaderColor);
		Assert.True(SpecialEvent.SpriteLookup.ContainsKey(ImageField.DataField.SPECIAL_Gachabox_common));
		Assert.True(SpecialEvent.BoxLookup.ContainsKey(Rarity.Common));
		Assert.Equal("Easter Hunt", TextField.GetValue(TextField.DataField.SPECIAL_PopupTitle));
		Assert.Contains("A20M", CharacterManager.AllyLookup.Keys);
		Assert.True(Shown(PanelID.SpecialEvent));

		// A second boot with the same event folder does not show the popup again, because the
		// first showing is remembered across boots.
		TestGame.Boot(dir, ota);
		TestGame.Run("wait 1");
		Assert.False(Shown(PanelID.SpecialEvent));

		// Booting without the event folder turns the event off and removes its ally A20M from
		// AllyLookup.
		TestGame.Boot(dir);
		Assert.False(SpecialEvent.EventActive);
		Assert.DoesNotContain("A20M", CharacterManager.AllyLookup.Keys);
	}

	[Fact]
	public void EasterEggsAreCollectedAwardedAndSpentOnPrizes()
	{
		string dir = TestGame.NewDir();
		TestGame.Boot(dir, EventOta(dir));
		SaveData.StoryLevel = 3;
		TestGame.Run("call Map.SelectChapter 0", "call Node00.Selected", "call Game.StartRoundWithTransition", "wait 3");
		Tile[][] tiles = Board.Inst.Tiles;
		// The event places an egg at row 2, column 2 of the board on Node00.
		Assert.Equal(BlockType.Egg, tiles[2][2].CurrentBlock.type);
		// A sun above row 2's "sun, moon, egg" lets one swap match the egg.
		tiles[1][1].CurrentBlock.element = Element.Sun;
		// Both the board tile and the Simulator's copy get the sun, so the two agree before the
		// swap.
		Simulator.Inst.SetBlock(1, 1, Element.Sun);
		// The touch swaps row 1, column 1 with row 2, column 1.
		TestGame.Run("touch 1 1 2 1", "wait 2");
		// The egg is worth 10 in the round's count, and SaveData.Eggs receives it only when the
		// round ends.
		Assert.Equal(10, EasterHunt.CurrentRoundCollectedValue);
		TestGame.Run("call Game.EndRound true");
		Assert.Equal(10, SaveData.Eggs);
		// The collected egg is recorded under a key that ends in its row and column, 2 and 2.
		Assert.Equal(1, PlayerPrefs.GetInt("EggCollected_0_2_2"));

		int coins = SaveData.Coins;
		TestGame.Run("call PanelManager.Transition SpecialEventHunt On", "wait 1", "call UI/Panel_SpecialEventHunt/EasterHunt/Egg0.ClaimItem", "wait 2");
		// The first prize pays 200 coins and closes the hunt panel.
		Assert.Equal(coins + 200, SaveData.Coins);
		Assert.Equal(1, EasterHunt.S_NextEasterRewardToClaim);
		Assert.False(Shown(PanelID.SpecialEventHunt));
		// The next prize needs 25 eggs.
		TestGame.Run("call PanelManager.Transition SpecialEventHunt On", "wait 1", "call UI/Panel_SpecialEventHunt/EasterHunt/Egg1.ClaimItem");
		// With only 10 eggs saved, the second claim is refused and the index stays at 1.
		Assert.Equal(1, EasterHunt.S_NextEasterRewardToClaim);
	}
}
