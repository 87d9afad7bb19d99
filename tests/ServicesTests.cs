// Issue 12: ads, settings, analytics and the smaller services.
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class ServicesTests
{
	static bool Offered(EnableSwitch.DataField offer)
	{
		// UiHookup returns the bool bound to the offer's enable switch, so true means the offer is
		// switched on.
		return UiHookup<EnableSwitch.DataField, GameObject, bool>.GetValue(offer);
	}

	static int Cooldown(AdHandler.AdType type)
	{
		// Returns the rounds left before the ad type may show again, where 0 means the count has
		// run down.
		return AdHandler.S_GetCurrentCooldownsRemaining(type);
	}

	// The first level from the map, played as often as asked (each start counts down the ad
	// cooldowns), then back to the map.
	static void PlayRounds(int rounds, bool returnToMap = true)
	{
		TestGame.Run("call Map.SelectChapter 0", "call MapNode.Selected", "call Game.StartRoundWithTransition", "wait 1");
		// The loop starts at 1 because the start above is the first round, so PlayRounds(3) means
		// one start and two restarts.
		for (int i = 1; i < rounds; i++) TestGame.Run("call Game.RestartRoundWithTransition", "wait 1");
		if (returnToMap) TestGame.Run("call Game.ReturnToMap", "wait 0.5");
	}

	[Fact]
	public void FreeCoinsAdPaysOutOnceItsCooldownHasRunDown()
	{
		TestGame.Boot(TestGame.NewDir());
		Assert.True(ConnectionMonitor.Connected);
		// Group A of the ad table: free coins wait 2 rounds and pay 50.
		Assert.Equal("A", AdHandler.SplitGroupName);
		Assert.False(Offered(EnableSwitch.DataField.FreeCoinsRewardAd));
		// Two round starts run the free-coins cooldown down to zero.
		PlayRounds(2);
		Assert.True(Offered(EnableSwitch.DataField.FreeCoinsRewardAd));

		int coins = SaveData.Coins;
		TestGame.Run("call AdHandler.AcceptFreeCoinsOffer", "frames 2");
		Assert.Equal(coins + 50, SaveData.Coins);
		Assert.Equal("Reward Claimed!", PopupGeneric.instance.header.text);
		Assert.False(Offered(EnableSwitch.DataField.FreeCoinsRewardAd));
		// After the claim, the cooldown is saved back at 2 under its PlayerPrefs key.
		Assert.Equal(2, PlayerPrefs.GetInt("CurrentCooldownsRemainingFreeCoins"));
		Assert.False(AdHandler.ReadyForAd(AdHandler.AdType.FreeCoins));
		// A rewarded ad restarts the interstitial on the interstitial's own cooldown.
		Assert.Equal(3, Cooldown(AdHandler.AdType.Interstitial));
	}

	[Fact]
	public void BonusCoinsAdAddsTheContainersShareOfTheLevelsCoins()
	{
		TestGame.Boot(TestGame.NewDir());
		PlayRounds(3, false);
		// The round is won with a score of 1000, and 15 seconds let the results finish before the
		// bonus offer is checked.
		TestGame.Run("call Game.SetScore 1000", "call Game.EndRound true", "wait 15");
		Assert.True(Offered(EnableSwitch.DataField.BonusCoinsRewardAd));
		int coins = SaveData.Coins, won = Game.prevReward.amount;
		float share = Game.Inst.adRewardBonusGold[(int)Game.CurrentRewardContainer];
		TestGame.Run("call AdHandler.AcceptBonusCoinsOffer", "call Game.ReturnToMap", "wait 1");
		// The bonus is rounded up: 75 coins won at a 0.5 share gives 37.5, credited as 38. The
		// next assert rules out both factors being zero, which would make this check pass
		// trivially.
		Assert.Equal(coins + Mathf.CeilToInt(won * share), SaveData.Coins);
		Assert.True(won > 0 && share > 0);
	}

	[Fact]
	public void InterstitialWaitsForItsStoryLevelAndNoAdIsOfferedOffline()
	{
		string dir = TestGame.NewDir();
		// A private copy of the OTA folder is used so it can be moved away later without touching
		// the shared one.
		string ota = TestGame.CopyOta(dir);
		TestGame.Boot(dir, ota);
		PlayRounds(3, false);
		// Three rounds bring the interstitial cooldown to 0, yet the interstitial is still not
		// ready, because of the story-level gate.
		Assert.Equal(0, Cooldown(AdHandler.AdType.Interstitial));
		// Group A shows the first interstitial at story level 5.
		Assert.False(AdHandler.ReadyForAd(AdHandler.AdType.Interstitial));

		// Counting the events first lets Skip(seen) look only at the ones raised afterwards.
		int seen = Upsight.customEvents.Count;
		SaveData.StoryLevel = 5;
		TestGame.Run("call Game.ReturnToMap", "wait 0.5");
		// Returning to the map raises exactly one "ads." event, and it is the interstitial.
		Assert.Equal(new[] { "ads.interstitial.shown" }, Upsight.customEvents.Skip(seen).Select(e => e.name).Where(n => n.StartsWith("ads.")));
		Assert.Equal(3, Cooldown(AdHandler.AdType.Interstitial));
		// The map's own offer waits for the next visit.
		Assert.Equal(0, Cooldown(AdHandler.AdType.MapGame));
		Assert.True(Offered(EnableSwitch.DataField.FreeCoinsRewardAd));

		// With the OTA folder moved away, the next boot finds no connection. Free coins are then
		// hidden even though their cooldown reads 0.
		Directory.Move(ota, ota + "-gone");
		TestGame.Boot(dir, ota);
		Assert.False(ConnectionMonitor.Connected);
		Assert.Equal(0, Cooldown(AdHandler.AdType.FreeCoins));
		Assert.False(Offered(EnableSwitch.DataField.FreeCoinsRewardAd));
	}

	[Fact]
	public void InGameOfferAddsMovesOncePerRound()
	{
		TestGame.Boot(TestGame.NewDir());
		int seen = Upsight.customEvents.Count;
		PlayRounds(2, false);
		Assert.Equal(0, Cooldown(AdHandler.AdType.InGameGame));
		// Twelve of the fifteen moves used: three left reach the table's threshold.
		Game.Turn = 13;
		TestGame.Run("frames 1");
		Assert.Contains(Upsight.customEvents.Skip(seen), e => e.name == "ads.gamified.in_game.shown");
		// Showing the in-game offer sets its cooldown to 2.
		Assert.Equal(2, Cooldown(AdHandler.AdType.InGameGame));

		// Accepting adds five moves to the three left, giving 8.
		TestGame.Run("call AdHandler.TapInGameGameOffer", "call UI.PopupYes", "frames 2");
		Assert.Equal(8, Board.Inst.TurnsLeft);
		Assert.True(AdHandler.AdActive);
		TestGame.Run("call PopupGeneric.OnDismissButtonPressed");
		Assert.False(AdHandler.AdActive);

		int taps = Upsight.customEvents.Count(e => e.name == "ads.gamified.in_game.tapped");
		// A second tap in the same round raises no new tapped event.
		TestGame.Run("call AdHandler.TapInGameGameOffer");
		Assert.Equal(taps, Upsight.customEvents.Count(e => e.name == "ads.gamified.in_game.tapped"));
	}

	[Fact]
	public void EachRoundsStartAndEndAreReported()
	{
		TestGame.Boot(TestGame.NewDir());
		int seen = Upsight.customEvents.Count;
		PlayRounds(1, false);
		// This round is won with a score of 1000. It is then restarted and lost, and the next line
		// restarts it again and quits by returning to the map.
		TestGame.Run("call Game.SetScore 1000", "call Game.EndRound true", "call Game.RestartRoundWithTransition", "wait 1", "call Game.EndRound false");
		TestGame.Run("call Game.RestartRoundWithTransition", "wait 1", "call Game.ReturnToMap", "wait 0.5");
		var levels = Upsight.customEvents.Skip(seen).Where(e => e.name == "level.started" || e.name == "level.end").ToList();
		// Each "level.end" is replaced by its result property, so starts and results read in one
		// ordered list.
		Assert.Equal(new[] { "level.started", "Won", "level.started", "Lost", "level.started", "Quit" }, levels.Select(e => e.name == "level.end" ? (string)e.properties["result"] : e.name));
		Assert.Equal(1000, levels[1].properties["score_earned"]);
		Assert.Equal(3, levels[1].properties["stars_earned"]);
		// A new save counts exactly these three starts.
		Assert.Equal(3, Upsight.userAttributes["player_lifetime_level_starts"]);
	}

	[Fact]
	public void FandangoInstallIsOfferedItsRewardOnce()
	{
		string dir = TestGame.NewDir();
		// The panel is fetched again on every call, so it always reflects the latest boot.
		GameObject panel() => PanelManager.Inst.GetPanel(PanelID.FPPFandango).gameObject;
		// The conversion data marks a non-organic install from fandango_int, and the boot records
		// RewardSource as "Fandango". The finally block clears the data so later boots see no
		// conversion.
		AppsFlyer.SetConversionData("{\"af_status\":\"Non-organic\",\"media_source\":\"fandango_int\"}");
		try
		{
			TestGame.Boot(dir);
			Assert.Equal("Fandango", PlayerPrefs.GetString("RewardSource"));
			// A resume asks again, with the StartUp object as the receiver.
			PlayerPrefs.DeleteKey("RewardSource");
			TestGame.Run("pause", "resume");
			Assert.Equal("Fandango", PlayerPrefs.GetString("RewardSource"));
		}
		finally
		{
			AppsFlyer.SetConversionData(null);
		}

		// The boot after the data is cleared still shows the panel, because the reward source was
		// saved.
		TestGame.Boot(dir);
		Assert.True(panel().activeSelf);
		int seen = Upsight.customEvents.Count, coins = SaveData.Coins, gems = SaveData.Gems, swords = SaveData.Swords;
		TestGame.Run("call Store.ClaimFppReward", "wait 0.5");
		Assert.Equal(new[] { coins + 300, gems + 100, swords + 3 }, new[] { SaveData.Coins, SaveData.Gems, SaveData.Swords });
		Assert.True(SaveData.IsCaptured("A08F"));
		Assert.Contains(Upsight.customEvents.Skip(seen), e => e.name == "offers.fandango.claim");
		Assert.False(panel().activeSelf);
		// The boot after the claim keeps the panel hidden, so the reward is offered only once.
		TestGame.Boot(dir);
		Assert.False(panel().activeSelf);
	}

	[Fact]
	public void MuteIsKeptAcrossARestart()
	{
		string dir = TestGame.NewDir();
		TestGame.Boot(dir);
		TestGame.Run("call MusicMuteFunctionality.muteMusic");
		TestGame.Boot(dir);
		TestGame.Run("wait 0.5");
		float music, sfx;
		// AudioMixer.GetFloat reads the exposed "Music" and "Sfx" parameters in decibels. Muted
		// music reads -100 while sfx stays at 0.
		MusicMuteFunctionality.Inst.masterMixer.GetFloat("Music", out music);
		MusicMuteFunctionality.Inst.masterMixer.GetFloat("Sfx", out sfx);
		Assert.Equal(-100f, music);
		Assert.Equal(0f, sfx);
		Assert.Equal(1, PlayerPrefs.GetInt("MusicMuted"));
	}

	[Fact]
	public void SettingsScreenResetsTheSaveData()
	{
		TestGame.Boot(TestGame.NewDir());
		// Calling AcceptFreeCoinsOffer directly pays 50 even though no rounds have been played to
		// enable the offer.
		TestGame.Run("call AdHandler.AcceptFreeCoinsOffer", "call MusicMuteFunctionality.muteMusic");
		Assert.Equal(50, SaveData.Coins);

		// The button locks every button against a second press for a moment.
		TestGame.Run("call SettingsButton.onClick.Invoke");
		Assert.True(ButtonDisabler.ButtonsDisabled);
		// The transition and half-second wait release the button lock and push Settings onto the
		// back stack.
		TestGame.Run("call SettingsButton.Transition", "wait 0.5");
		Assert.False(ButtonDisabler.ButtonsDisabled);
		Assert.Equal(PanelID.Settings, PanelManager.Inst.BackStack.Peek());

		TestGame.Run("call ResetSaveData.resetSaveData");
		Assert.Equal(0, SaveData.Coins);
		Assert.False(PlayerPrefs.HasKey("MusicMuted"));
		Assert.Equal(-1, AdHandler.S_SplitGroup);
		Assert.False(SaveData.AllOtaLoaded);

		// BackButton still closes Settings after the reset and returns true.
		Assert.True(PanelManager.Inst.BackButton());
		TestGame.Run("wait 0.5");
		Assert.False(PanelManager.Inst.GetPanel(PanelID.Settings).gameObject.activeSelf);
	}

	[Fact]
	public void PaidPurchaseIsReportedAndMovesAdsToThePaidColumn()
	{
		TestGame.Boot(TestGame.NewDir());
		int seen = Upsight.customEvents.Count;
		// The next IAP purchase is set to succeed.
		IAP.SetNextPurchaseResult(true);
		TestGame.Run("call PanelManager.EnableScreen StoreGems", "wait 0.5", "call UI/Panel_StoreGems/Item_gems_100.PurchaseItem", "wait 1");
		// Single throws unless exactly one purchase attempt was reported.
		var purchase = Upsight.customEvents.Skip(seen).Single(e => e.name == "store.purchaseAttempt");
		Assert.Equal("Success", purchase.properties["purchase_result"]);
		Assert.Equal(AFInAppEvents.PURCHASE, AppsFlyer.richEvents.Last().eventName);
		Assert.True(AdHandler.PaidPlayer);

		TestGame.Run("call AdHandler.AcceptFreeCoinsOffer");
		// For a paid player, the free-coins cooldown restarts at 3 rather than the 2 seen for a
		// non-paying player.
		Assert.Equal(3, Cooldown(AdHandler.AdType.FreeCoins));

		TestGame.Run("pause", "resume");
		// A pause followed by a resume reports an app close and then an app open, and the open is
		// marked as a resume.
		Assert.Equal(new[] { "sessions.app_close", "sessions.app_opened" }, Upsight.customEvents.TakeLast(2).Select(e => e.name));
		Assert.Equal("resume", Upsight.customEvents.Last().properties["isResume"]);
	}
}
