// Issue 9: origami boxes and the allies: earn and open boxes, capture and evolve allies, pick a team.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class BoxTests
{
	static BoxButton Common { get { return Gatcha.Inst.boxButtons[0]; } }

	// The tier (rarity + 1) of each ally captured since the mark, in capture order.
	static List<int> Captures(int mark)
	{
		return Upsight.customEvents.Skip(mark).Where(e => e.name == "econ.origami.earned").Select(e => (int)e.properties["tier"]).ToList();
	}

	static List<string> Sources(int mark)
	{
		return Upsight.customEvents.Skip(mark).Where(e => e.name == "econ.origami.earned").Select(e => (string)e.properties["source_name"]).ToList();
	}

	[Fact]
	public void BoxGoesFromAddToOpenAndItsTimerSurvivesARestart()
	{
		string dir = TestGame.NewDir();
		TestGame.Boot(dir);
		TestGame.Run("call Gatcha.AddChest Common", "call Gatcha.AddChest Common", "frames 1");
		Assert.Equal(2, Gatcha.Inst.GetNumChests(Rarity.Common));
		Assert.Equal("2", TextField.GetValue(TextField.DataField.NumCommonChests));
		// Locked below the origami story level.
		Assert.Equal(BoxButtonState.Locked, Common.State);
		SaveData.StoryLevel = 5;
		TestGame.Run("frames 1");
		Assert.Equal(BoxButtonState.Ready, Common.State);

		TestGame.Run("call Map/Boxes/Common.Pressed", "frames 1");
		Assert.Equal(BoxButtonState.Timer, Common.State);
		// One hour (BoxRewardDefinitions) at ten minutes a gem.
		Assert.Equal(6, Common.cost);
		TestGame.Boot(dir);
		TestGame.Run("frames 1");
		Assert.Equal(BoxButtonState.Timer, Common.State);
		Assert.Equal(2, Gatcha.Inst.GetNumChests(Rarity.Common));

		// Gems end the timer; too few leave it running.
		SaveData.Gems = 0;
		TestGame.Run("call Map/Boxes/Common.Pressed", "frames 1");
		Assert.Equal(BoxButtonState.Timer, Common.State);
		SaveData.Gems = 10;
		TestGame.Run("call Map/Boxes/Common.Pressed", "frames 1");
		Assert.Equal(4, SaveData.Gems);
		Assert.Equal(BoxButtonState.Open, Common.State);

		int mark = Upsight.customEvents.Count;
		TestGame.Run("call Map/Boxes/Common.Pressed", "frames 1");
		Assert.True(Gatcha.Inst.isCapturing);
		Assert.Equal("On", TestGame.Screen(PanelID.PopupOpenGachabox));
		TestGame.Run("wait 10");
		Assert.False(Gatcha.Inst.isCapturing);
		Assert.Equal("On", TestGame.Screen(PanelID.CaptureResults));
		Assert.Equal(3, Captures(mark).Count);
		Assert.Equal(1, Gatcha.Inst.GetNumChests(Rarity.Common));
		// The next box waits for its own tap.
		Assert.Equal(BoxButtonState.Ready, Common.State);
	}

	[Fact]
	public void BoxBoughtInTheStoreOrTheDailyStoreOpensAtOnceWithItsSource()
	{
		TestGame.Boot(TestGame.NewDir());
		SaveData.Coins = 250;
		int mark = Upsight.customEvents.Count;
		TestGame.Run("call PanelManager.Transition Store On", "frames 2", "call UI/Panel_Store/Item_origami_simple.PurchaseItem", "wait 10");
		Assert.Equal("On", TestGame.Screen(PanelID.CaptureResults));
		Assert.Equal(new[] { "StoreCoins", "StoreCoins", "StoreCoins" }, Sources(mark));
		Assert.Equal(0, Gatcha.Inst.GetNumChests(Rarity.Common));

		// The daily reward's box is granted as the daily store's.
		DailyRewards.S_NextRewardToClaim = 4;
		mark = Upsight.customEvents.Count;
		TestGame.Run("call DailyRewards.ClaimReward", "wait 10");
		Assert.Equal(new[] { "DailyStore", "DailyStore", "DailyStore" }, Sources(mark));
		Assert.Equal(0, Gatcha.Inst.GetNumChests(Rarity.Common));
	}

	[Fact]
	public void OpeningCapturesNewAlliesAndCountsDuplicates()
	{
		TestGame.Boot(TestGame.NewDir());
		// At story level 1 no rare ally can be unlocked yet: the rare draw falls back to common,
		// where only the starting ally A01F is available.
		SaveData.StoryLevel = 1;
		int mark = Upsight.customEvents.Count;
		TestGame.Run("call Gatcha.AddChest Legendary", "call Gatcha.Capture Legendary", "wait 10");
		Assert.Equal(0, Gatcha.Inst.GetNumChests(Rarity.Legendary));
		Assert.Equal(new[] { 1, 1, 3, 4 }, Captures(mark));
		Assert.True(SaveData.IsCaptured("A08F"));
		Assert.True(SaveData.IsCaptured("A10W"));
		Assert.Equal(0, SaveData.GetAllyLevelProgress("A08F"));
		// A01F needs one duplicate for its next level: the second waits until it has evolved.
		Assert.Equal(1, SaveData.GetAllyLevelProgress("A01F"));
		Assert.Equal(1, SaveData.GetPendingCharacterDuplicates("A01F"));
		Assert.Equal("Wave Dragon", TextField.GetValue(TextField.DataField.CapturedAlly_Name));
		Assert.Equal("Legendary", TextField.GetValue(TextField.DataField.CapturedAlly_Rarity));

		// An ally from the daily store counts as a duplicate too.
		Gatcha.Inst.Capture("A08F");
		TestGame.Run("wait 3");
		Assert.Equal(1, SaveData.GetAllyLevelProgress("A08F"));
		Assert.Equal("1/2", TextField.GetValue(TextField.DataField.CapturedAlly_LevelProgress));
	}

	[Fact]
	public void RewardSetsAreDrawnByFrequencyWithTheirRarityCounts()
	{
		string dir = TestGame.NewDir();
		string ota = TestGame.CopyOta(dir);
		// A set of frequency 0 is never drawn, whether it comes first or last.
		File.WriteAllText(Path.Combine(ota, "Android", "design", "BoxRewardDefinitions.csv"),
			"BoxType,UnlockTime,-,Frequency,Common,Rare,Epic,Legendary\n0,60,,0,0,0,0,1\n0,60,,1,1,1,0,0\n1,120,,1,0,0,2,0\n1,120,,0,0,0,0,1\n");
		TestGame.Boot(dir, ota);
		SaveData.StoryLevel = 5;
		int mark = Upsight.customEvents.Count;
		for (int i = 0; i < 4; i++)
		{
			Gatcha.Inst.Capture(Rarity.Common);
			Gatcha.Inst.Capture(Rarity.Rare);
		}
		Assert.Equal(Enumerable.Repeat(new[] { 1, 2, 3, 3 }, 4).SelectMany(t => t), Captures(mark));
		Assert.True(SaveData.IsCaptured("A04W"));

		// Each box type has its own unlock time: two minutes is one gem.
		TestGame.Run("call Gatcha.AddChest Rare", "frames 1", "call Map/Boxes/Rare.Pressed", "frames 1");
		Assert.Equal(BoxButtonState.Timer, Gatcha.Inst.boxButtons[1].State);
		Assert.Equal(1, Gatcha.Inst.boxButtons[1].cost);
		Assert.InRange(Gatcha.Inst.SecondsLeft(Rarity.Rare), 100, 120);
	}

	[Fact]
	public void AllyIsPutInATeamSlot()
	{
		TestGame.Boot(TestGame.NewDir());
		SaveData.SetCaptured("A02W");
		SaveData.SetCaptured("A04W");
		// Character select waits for story level 10.
		TestGame.Run("call CharacterManager.OpenCharSelect 0", "frames 1");
		Assert.NotEqual("On", TestGame.Screen(PanelID.Allies));
		SaveData.StoryLevel = 10;
		TestGame.Run("call CharacterManager.OpenCharSelect 0", "frames 1");
		Assert.Equal("On", TestGame.Screen(PanelID.Allies));
		// Captured allies first, the highest tier of them selected.
		var list = CharacterManager.Inst.buttonHolder.Cast<Transform>().Select(t => t.GetComponent<UIAllyButton>().AllyVariant.code).ToList();
		Assert.Equal(new[] { "A01F", "A02W", "A04W" }, list.Take(3).OrderBy(c => c));
		Assert.Equal(CharacterManager.Inst.NumAllies, UI.Inst.allyScrollSnap.numElements);
		Assert.Equal("A04W", CharacterManager.Inst.SelectedAlly.code);
		Assert.Equal("4", TextField.GetValue(TextField.DataField.SelectedAlly_Attack));

		TestGame.Run("call CharacterManager.EquipAlly", "frames 1");
		Assert.Equal("A04W", SaveData.GetSelectedAllyCode(0));
		Assert.Equal("A04W", UiHookup<AllyIconField.DataField, UIAllyButton, CharacterVariant>.GetValue(AllyIconField.DataField.Ally1).code);
		Assert.Equal("On", TestGame.Screen(PanelID.LevelSelect));

		// The same ally cannot fill a second slot.
		TestGame.Run("call CharacterManager.OpenCharSelect 1", "frames 1", "call CharacterManager.EquipAlly");
		Assert.Equal("", SaveData.GetSelectedAllyCode(1));
		TestGame.Run("call CharacterManager.set_ShowSpecificAllyCode A02W", "call CharacterManager.OpenCharSelect 1", "call CharacterManager.EquipAlly");
		Assert.Equal("A02W", SaveData.GetSelectedAllyCode(1));
		TestGame.Run("call CharacterManager.SwapAllies 0");
		Assert.Equal("A02W", SaveData.GetSelectedAllyCode(0));
		Assert.Equal("A04W", SaveData.GetSelectedAllyCode(1));
	}

	[Fact]
	public void AllyEvolvesWithCoinsAndAppliesItsPendingDuplicates()
	{
		TestGame.Boot(TestGame.NewDir());
		SaveData.SetCaptured("A02W");
		SaveData.SetCaptured("A04W");
		SaveData.StoryLevel = 10;
		// The level-up tutorial's gift of coins would pay the first level.
		SaveData.MenuTutorialShown("LevelUpTut");
		for (int i = 0; i < 3; i++) Gatcha.Inst.Capture("A01F");
		TestGame.Run("wait 8", "call CharacterManager.set_ShowSpecificAllyCode A01F", "call CharacterManager.OpenCharSelect 0", "frames 1");
		Assert.Equal(EnableStateSwitch.State.Enabled, UiHookup<EnableStateSwitch.DataField, GameObject, EnableStateSwitch.State>.GetValue(EnableStateSwitch.DataField.AllyEvolvable));

		Assert.Equal("100", TextField.GetValue(TextField.DataField.SelectedAlly_EvoCost));
		TestGame.Run("call CharacterManager.LevelCharacter", "wait 2");
		Assert.Equal(0, SaveData.GetAllyLevel("A01F"));
		Assert.Equal("On", TestGame.Screen(PanelID.StoreCoins));

		SaveData.Coins = 150;
		TestGame.Run("call CharacterManager.LevelCharacter", "wait 2");
		Assert.False(CharacterManager.Inst.isEvolving);
		Assert.Equal(1, SaveData.GetAllyLevel("A01F"));
		Assert.Equal(50, SaveData.Coins);
		// Both waiting duplicates count toward level 3, which needs two.
		Assert.Equal(2, SaveData.GetAllyLevelProgress("A01F"));
		Assert.Equal(0, SaveData.GetPendingCharacterDuplicates("A01F"));
		Assert.Equal("2", TextField.GetValue(TextField.DataField.SelectedAlly_Level));

		SaveData.Coins = 250;
		TestGame.Run("call CharacterManager.LevelCharacter", "wait 2");
		Assert.Equal(2, SaveData.GetAllyLevel("A01F"));
		Assert.Equal(EnableStateSwitch.State.Maxed, UiHookup<EnableStateSwitch.DataField, GameObject, EnableStateSwitch.State>.GetValue(EnableStateSwitch.DataField.AllyEvolvable));
		Assert.Equal("Level Maxed", TextField.GetValue(TextField.DataField.SelectedAlly_LevelProgress));
	}
}
