// Issue 8: energy, the store, purchases and the promo offers.
using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class StoreTests
{
	/// <summary>
	/// Boots twice on the same folder, so the second boot reads back the same prefs file and works
	/// out paper from the saved count and drop time, not from a fresh start.
	/// </summary>
	[Fact]
	public void PaperRefillsOneUnitPerIntervalAcrossARestartUpToTheLimit()
	{
		string dir = TestGame.NewDir();
		TestGame.Boot(dir);
		Assert.Equal(5, SaveData.Paper);
		// 30 minutes a unit: 75 minutes ago gives two units and 15 minutes towards the third.
		SaveData.Paper = 1;
		SaveData.LastEnergyDrop = DateTime.Now.AddMinutes(-75);
		TestGame.Boot(dir);
		Assert.Equal(3, SaveData.Paper);
		// Fifteen minutes remain until the third unit, and the countdown shows them as 14:xx once
		// any seconds have passed.
		Assert.StartsWith("14:", TextField.GetValue(TextField.DataField.TimeTilEnergyDrop));
		Assert.Equal("3/5", TextField.GetValue(TextField.DataField.EnergyAndLimit));

		// Ten hours is worth twenty units, but paper stops at the limit of 5.
		SaveData.LastEnergyDrop = DateTime.Now.AddHours(-10);
		TestGame.Run("frames 1");
		Assert.Equal(5, SaveData.Paper);
		// At the limit there is nothing to count down, so the label is empty.
		Assert.Equal("", TextField.GetValue(TextField.DataField.TimeTilEnergyDrop));
		// At the cap the clock restarts from now, not from the last unit.
		Assert.True(DateTime.Now - SaveData.LastEnergyDrop < TimeSpan.FromMinutes(1));

		// After hours at the cap, a unit spent takes the whole interval to come back.
		SaveData.LastEnergyDrop = DateTime.Now.AddHours(-10);
		// This frame runs at the cap and resets the drop time to now before a unit is spent.
		TestGame.Run("frames 1");
		SaveData.Paper = 4;
		TestGame.Run("frames 1");
		Assert.Equal(4, SaveData.Paper);
		// The spent unit starts a full 30-minute wait, shown as 29:xx, instead of coming back at
		// once from the stale ten-hour gap.
		Assert.StartsWith("29:", TextField.GetValue(TextField.DataField.TimeTilEnergyDrop));
	}

	/// <summary>
	/// Starting a story with no paper stops before the round and opens the refill panel.
	/// </summary>
	[Fact]
	public void OutOfPaperOpensTheRefillGiftsGemsOnceAndGemsBuyAFullBar()
	{
		TestGame.Boot(TestGame.NewDir());
		SaveData.Paper = 0;
		// Choosing a chapter and node and tapping through the story is the player's path into a
		// round, which zero paper blocks.
		TestGame.Run("call Map.SelectChapter 0", "call MapNode.Selected", "call Story.Continue", "frames 2");
		Assert.Equal("On", TestGame.Screen(PanelID.RefillEnergy));
		Assert.Equal("10", TextField.GetValue(TextField.DataField.Meta_GemsForEnergyRefill));
		// The out-of-paper tutorial gifts exactly the 10 gems the refill costs, and its
		// PlayerPrefs flag keeps it from firing twice.
		Assert.Equal(10, SaveData.Gems);
		Assert.Equal(1, PlayerPrefs.GetInt("MenuTutorialShownOutOfPaper"));
		Assert.False(Game.GameStarted);

		TestGame.Run("call Store.BuyEnergyRefill", "frames 1");
		// Ten gems minus the cost of 10 leaves 0, and paper fills to the limit of 5.
		Assert.Equal(5, SaveData.Paper);
		Assert.Equal(0, SaveData.Gems);
		Assert.NotEqual("On", TestGame.Screen(PanelID.RefillEnergy));

		// The gift comes once; without gems the refill sends the player to the gem store.
		SaveData.Paper = 0;
		// The tutorial flag is already set, so no gems are gifted and the refill cannot be paid.
		TestGame.Run("wait 1", "call Story.Continue", "call Store.BuyEnergyRefill", "frames 2");
		Assert.Equal(0, SaveData.Gems);
		Assert.Equal(0, SaveData.Paper);
		Assert.Equal("On", TestGame.Screen(PanelID.StoreGems));
	}

	/// <summary>
	/// Coin items are priced in gems and boost items in coins, and a shortfall sends the player to
	/// the store for the missing currency.
	/// </summary>
	[Fact]
	public void ItemsSellForCoinsOrGemsAndTooLittleOpensThatStore()
	{
		TestGame.Boot(TestGame.NewDir());
		// Both panels are turned on so their item objects can be found by path and their labels
		// are filled from the product data.
		TestGame.Run("call PanelManager.Transition StoreCoins On", "call PanelManager.Transition Store On", "frames 2");
		var coinPile = GameObject.Find("UI/Panel_StoreCoins/Item_coins_500").GetComponent<StoreItem>();
		var sword = GameObject.Find("UI/Panel_Store/Item_boost_sword").GetComponent<StoreItem>();
		Assert.Equal("20", coinPile.itemCost.text);
		Assert.Equal("500", coinPile.itemQuantity.text);
		Assert.Equal("100", sword.itemCost.text);

		// An item whose product the database does not hold yet leaves its blank cost label alone.
		coinPile.productID = "coins_later";
		coinPile.itemCost.text = "";
		// Run returns the host's printed output, so this shows the label update did not throw for
		// an unknown product.
		Assert.DoesNotContain("Exception", TestGame.Run("frames 2"));
		Assert.Equal("", coinPile.itemCost.text);
		// The real id goes back so the purchases below use the 500-coin product.
		coinPile.productID = "coins_500";
		TestGame.Run("frames 1");

		// With 0 gems the 20-gem price cannot be met, so nothing is granted and the purchasing
		// flag is cleared.
		TestGame.Run("call UI/Panel_StoreCoins/Item_coins_500.PurchaseItem", "frames 2");
		Assert.Equal("Need More Gems", PopupGeneric.instance.header.text);
		Assert.Equal("On", TestGame.Screen(PanelID.StoreGems));
		Assert.Equal(0, SaveData.Coins);
		Assert.False(StoreItem.Purchasing);

		SaveData.Gems = 25;
		TestGame.Run("call UI/Panel_StoreCoins/Item_coins_500.PurchaseItem", "frames 2");
		// 25 gems minus 20 leaves 5, and the 500 coins are added.
		Assert.Equal(5, SaveData.Gems);
		Assert.Equal(500, SaveData.Coins);
		Assert.Equal("Success", PopupGeneric.instance.header.text);
		Assert.Equal("500 Coins Purchased.", PopupGeneric.instance.body.text);

		TestGame.Run("call UI/Panel_Store/Item_boost_sword.PurchaseItem", "frames 2");
		// The sword costs 100 of the 500 coins, leaving 400, and its PlayerPrefs flag records the
		// purchase.
		Assert.Equal(400, SaveData.Coins);
		Assert.Equal(1, SaveData.Swords);
		Assert.Equal(1, PlayerPrefs.GetInt("ItemPurchased_boost_sword"));

		// Boost refill: swords come 1 and 3 for gems, 5 for 400 coins.
		TestGame.Run("call Boosts.BuyBoost 1", "call Store.BuyBoosts 2", "frames 1");
		// Option 2 takes the last 400 coins and adds 5 swords to the 1 already owned, giving 6.
		Assert.Equal("400", TextField.GetValue(TextField.DataField.BoostRefillcost3));
		Assert.Equal(0, SaveData.Coins);
		Assert.Equal(6, SaveData.Swords);
		TestGame.Run("call Boosts.BuyBoost 1", "call Store.BuyBoosts 1", "frames 1");
		// Option 1 is paid in gems; 5 gems buy nothing and the boost refill panel stays open.
		Assert.Equal(6, SaveData.Swords);
		Assert.Equal(5, SaveData.Gems);
		Assert.Equal("On", TestGame.Screen(PanelID.RefillBoosts));
	}

	[Fact]
	public void UnpaidPurchaseGrantsNothingAndAPaidOneGrantsOnceAndIsConsumed()
	{
		TestGame.Boot(TestGame.NewDir());
		// These recorders are static and outlive a test, so they are emptied before counting this
		// test's requests and consumptions.
		IAP.purchaseRequests.Clear();
		GoogleIAB.consumed.Clear();
		TestGame.Run("call PanelManager.Transition StoreGems On", "frames 2", "call UI/Panel_StoreGems/Item_gems_100.PurchaseItem", "frames 2");
		// The store product id is requested, but no paid result was set up, so the purchase fails
		// and grants, records, spends and consumes nothing.
		Assert.Equal(new[] { "com.example.gems100" }, IAP.purchaseRequests);
		Assert.Equal("Error", PopupGeneric.instance.header.text);
		Assert.Equal("Purchase Unsuccessful", PopupGeneric.instance.body.text);
		Assert.Equal(0, SaveData.Gems);
		Assert.False(PlayerPrefs.HasKey("ItemPurchased_gems_100"));
		Assert.Equal(0f, SaveData.TotalSpend);
		Assert.Empty(GoogleIAB.consumed);
		Assert.False(StoreItem.Purchasing);
		// The host's call reaches no SDK stand-in: only a test's own call makes a purchase paid.
		Assert.Contains("does not reach the SDK stand-ins", TestGame.Run("call IAP.SetNextPurchaseResult true", "call UI/Panel_StoreGems/Item_gems_100.PurchaseItem", "frames 2"));
		Assert.Equal(0, SaveData.Gems);

		// A test's own call arms exactly one paid result for the next purchase.
		IAP.SetNextPurchaseResult(true);
		TestGame.Run("call UI/Panel_StoreGems/Item_gems_100.PurchaseItem", "frames 2");
		Assert.Equal(100, SaveData.Gems);
		Assert.Equal("Success", PopupGeneric.instance.header.text);
		Assert.Equal(new[] { "com.example.gems100" }, GoogleIAB.consumed);
		// The pack's price is added to the total spend, compared to three decimals because of
		// float rounding.
		Assert.Equal(0.99f, SaveData.TotalSpend, 3);
		// A consumed purchase is not left in the list of owned Android items.
		Assert.Empty(IAP.androidPurchasedItems);

		// The next attempt is unpaid again.
		TestGame.Run("call UI/Panel_StoreGems/Item_gems_100.PurchaseItem", "frames 2");
		Assert.Equal(100, SaveData.Gems);
		Assert.Equal("Purchase Unsuccessful", PopupGeneric.instance.body.text);

		// A paid pack is reported as its own claim.
		IAP.SetNextPurchaseResult(true);
		// Counting the events first limits the check to events raised by this purchase, filtered
		// to the offer prefix.
		int seen = Upsight.customEvents.Count;
		TestGame.Run("call PanelManager.Transition Store On", "frames 2", "call UI/Panel_Store/Item_adventure_pack.PurchaseItem", "frames 2");
		Assert.Equal("Adventure Pack Purchased.", PopupGeneric.instance.body.text);
		Assert.Equal(new[] { "offers.adventurepack.claim" }, Upsight.customEvents.Skip(seen).Select(e => e.name).Where(n => n.StartsWith("offers.")));
	}

	[Fact]
	public void PromoPopupReturnsAfterResumesAndAPurchaseMovesToTheKickerAndNextPack()
	{
		TestGame.Boot(TestGame.NewDir());
		// With story level 5 the promo check shows the first promo panel.
		SaveData.StoryLevel = 5;
		TestGame.Run("call UI.CheckFppPopup", "frames 1");
		Assert.Equal("On", TestGame.Screen(PanelID.FPPPromo0));
		// The starter variant is drawn once by the #StarterPackChances weights.
		int variant = SaveData.CurrentStarterPackVariant;
		// The variant indexes this list of product ids and, later, the list of gem amounts.
		string id = new[] { "starter_pack", "beetle_pack", "monkey_pack" }[variant];
		Assert.Equal(id, MonoSingleton<PromoLadder>.Inst.fppStoreItem.productID);
		// The promo timer shows h:mm:ss and starts under twenty minutes.
		Assert.StartsWith("0:19:", TextField.GetValue(TextField.DataField.PromoTimer));

		// Two resumes and a map opening are not enough to bring the popup back; the third resume
		// below is.
		TestGame.Run("call PromoLadder.HidePopup", "wait 1", "pause", "resume", "pause", "resume", "call Map.SelectChapter 0", "frames 1");
		Assert.NotEqual("On", TestGame.Screen(PanelID.FPPPromo0));
		TestGame.Run("pause", "resume", "call Map.SelectChapter 0", "frames 1");
		Assert.Equal("On", TestGame.Screen(PanelID.FPPPromo0));
		Assert.Equal(3, SaveData.AppResumes);

		// The third lost round while the timer runs brings the offer back with the defeat text.
		TestGame.Run("call PromoLadder.HidePopup", "call Game.EndRound false", "call Game.EndRound false", "wait 2");
		Assert.NotEqual("On", TestGame.Screen(PanelID.FPPPromo0));
		TestGame.Run("call Game.EndRound false", "wait 2");
		Assert.Equal("On", TestGame.Screen(PanelID.FPPPromo0));
		Assert.Equal("Need a hand?", TextField.GetValue(TextField.DataField.FPPText));

		IAP.SetNextPurchaseResult(true);
		// The paid result was armed above, so buying the shown pack grants its variant's gems.
		TestGame.Run("frames 2", "call UI/Panel_FPPPromo0/Item_starter_pack.PurchaseItem 0", "frames 1");
		Assert.Equal(new[] { 120, 170, 250 }[variant], SaveData.Gems);
		// The purchase moves the promo ladder to level 1 and closes the popup.
		Assert.Equal(1, SaveData.CurrentPromoLevel);
		Assert.True(SaveData.FppPurchase);
		Assert.NotEqual("On", TestGame.Screen(PanelID.FPPPromo0));

		// The next map opening offers the one-time kicker of the pack that was bought.
		TestGame.Run("wait 8", "call Map.SelectChapter 0", "frames 1");
		Assert.Equal("On", TestGame.Screen(PanelID.FPPKicker));
		Assert.Equal(id + "_kicker", MonoSingleton<PromoLadder>.Inst.kickerStoreItem.productID);
		// The flag is cleared once the kicker shows, so it only appears on one map opening.
		Assert.False(SaveData.ShowKickerOnMapOpen);
	}

	[Fact]
	public void FreeOrigamiBoxUnlocksWhenItsTimerRunsOutAndRestartsOnCollection()
	{
		TestGame.Boot(TestGame.NewDir());
		var timer = StoreFreeOrigamiBoxTimer.Inst;
		Assert.False(UiHookup<EnableSwitch.DataField, GameObject, bool>.GetValue(EnableSwitch.DataField.FreeBoxAvailable));
		// Four hours back covers the whole countdown, which a restart shows as 4:00:00.
		StoreFreeOrigamiBoxTimer.CountdownStartTime = DateTime.Now.AddHours(-4);
		TestGame.Run("frames 1");
		Assert.True(UiHookup<EnableSwitch.DataField, GameObject, bool>.GetValue(EnableSwitch.DataField.FreeBoxAvailable));
		// The stored index picks which store item switches to its free node.
		int index = PlayerPrefs.GetInt("free_origimai_free_item_index");
		Assert.True(timer.storeItems[index].freeNode.activeSelf);
		Assert.False(timer.storeItems[index].paidNode.activeSelf);

		TestGame.Run("call PanelManager.Transition Store On", "frames 2");
		timer.storeItems[index].freeNode.GetComponent<StoreItem>().PurchaseComplete();
		timer.OnBoxCollected();
		// Collecting sets the gatcha's capture source to the rewards-popup-button value.
		Assert.Equal(UpsightJalrovex.OrigamiCaptureSource.RewardsPopupButton, Gatcha.Inst.captureSource);
		Assert.True(timer.storeItems[index].paidNode.activeSelf);
		// Collection restarts the countdown from now, so the full four hours show again and the
		// item returns to its paid node.
		Assert.Equal("4:00:00", timer.countdownDisplayText.text);
	}

	[Fact]
	public void FreeBoxCountdownRunsOnAfterALevelAndTheReturnToTheMap()
	{
		TestGame.Boot(TestGame.NewDir());
		DateTime start = StoreFreeOrigamiBoxTimer.CountdownStartTime;
		TestGame.StartLevel("Node00");
		// Accepting the speed-up offer on return to the map moves the start time back by 30
		// minutes; the range allows for the seconds that pass during the run.
		TestGame.Run("call Game.EndRound true", "call Game.ReturnToMap", "wait 5", "call AdHandler.AcceptSpeedUpFreeBoxOffer", "frames 1");
		Assert.InRange((start - StoreFreeOrigamiBoxTimer.CountdownStartTime).TotalMinutes, 29.9, 30.1);
		// Four hours less 30 minutes leaves 3:30, which can drop to 3:29 as seconds pass.
		Assert.Matches("^3:(29|30):", StoreFreeOrigamiBoxTimer.Inst.countdownDisplayText.text);

		// After the speed-up the countdown still ends and unlocks the box.
		StoreFreeOrigamiBoxTimer.CountdownStartTime = DateTime.Now.AddHours(-4);
		TestGame.Run("frames 1");
		Assert.True(UiHookup<EnableSwitch.DataField, GameObject, bool>.GetValue(EnableSwitch.DataField.FreeBoxAvailable));
	}
}
