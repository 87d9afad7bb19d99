/*
 * Runs the game's ad offers through the Heyzap SDK. Init parses remotely supplied comma-separated
 * text into per-split-group cooldowns and reward amounts, and ReadyForAd gates each offer on
 * connectivity, a per-type cooldown counter and SDK availability. The counters live in
 * PlayerPrefs, count down once per round in RoundStarted and are refilled by ResetCooldown when an
 * offer is shown or accepted. Each Accept method stores its completion method in
 * OnRewardAdComplete before showing a rewarded video; the listener registered in SetCallbacks
 * invokes that delegate when a view completes, while in the editor it is invoked at once.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Heyzap;
using System;
using System.Globalization;
using CustomUtils;

public class AdHandler : MonoSingleton<AdHandler>
{
	/// <summary>
	/// Raised by the interstitial listener when the ad reports "hide", after audio is unpaused.
	/// </summary>
	public static System.Action OnInterstitialClose;
	/// <summary>
	/// Holds the reward of the most recently accepted offer; each Accept method overwrites it, so
	/// only the latest offer is paid out when a video completes.
	/// </summary>
	public static System.Action OnRewardAdComplete;

	/// <summary>
	/// Played with a random "Flutter" state each time the map offer is shown.
	/// </summary>
	public Animator mapBirdAnim;
	public Animator inGameSouldAnim;

	private float splitChance;				//Cumulative chance of getting scenario B
	/// <summary>
	/// Interstitials are withheld while SaveData.StoryLevel is below this value.
	/// </summary>
	private int firstInterstitialStoryLevel;

	/// <summary>
	/// Indexed by chest rarity; Init adds exactly two entries, so only rarities 0 and 1 can be
	/// looked up.
	/// </summary>
	private List<int> deductedMinutesForBoxTimersReward;
	private int deductedMinutesForFreeBoxReward;

	private int freeCoinsReward;

	private int mapGameCoinsReward;

	/// <summary>
	/// The in-game offer pays one of these three, chosen by the type of the current level segment.
	/// </summary>
	private int inGameGameMovesReward;
	private int inGameGameTimeReward;
	/// <summary>
	/// Fraction of Player.MaxHealth, rounded up when healed.
	/// </summary>
	private float inGameGameHealthPctReward;

	/// <summary>
	/// Rounds to wait before each ad type may show again, with separate values for paying and
	/// non-paying players; built in Init.
	/// </summary>
	public static Dictionary<AdType, CooldownSet> Cooldowns { get; private set; }
	
	/// <summary>
	/// Read from the remote data for use outside this class; nothing here reads them.
	/// </summary>
	public static int InGameGameTriggerMovesThreshold { get; private set; }
	public static int InGameGameTriggerTimeThreshold { get; private set; }
	public static float InGameGameTriggerHealthThreshold { get; private set; }

	/// <summary>
	/// True while a rewarded video or the in-game offer popup is in progress; cleared by the
	/// completion methods, a declined or incomplete view, or the closing of the in-game reward
	/// popup.
	/// </summary>
	public static bool AdActive { get; private set; }
	public static bool PaidPlayer { get { return SaveData.TotalSpend > 0f; } }
	/// <summary>
	/// Maps stored groups 0, 1 and 2 to "A", "B" and "C"; only valid once Init has assigned a
	/// group.
	/// </summary>
	public static string SplitGroupName { get { return new string[] { "A", "B", "C" } [S_SplitGroup]; } }

	/// <summary>
	/// The key combines a fixed prefix with the enum name, e.g.
	/// "CurrentCooldownsRemainingFreeCoins".
	/// </summary>
	public static void S_SetCurrentCooldownsRemaining(AdType type, int value)
	{
		PlayerPrefs.SetInt("CurrentCooldownsRemaining" + type, value);
	}

	/// <summary>
	/// Returns -1 when nothing has been stored yet, which Init treats as a first run.
	/// </summary>
	public static int S_GetCurrentCooldownsRemaining(AdType type)
	{
		return PlayerPrefs.GetInt("CurrentCooldownsRemaining" + type, -1);
	}

	/// <summary>
	/// Offline play returns false before anything else; otherwise the counter must be exactly 0
	/// and, outside the editor, Heyzap must report an ad available.
	/// </summary>
	public static bool ReadyForAd(AdType type)
	{
		if (!ConnectionMonitor.Connected)
			return false;

		bool readyForAd = false;
		switch (type)
		{
			case AdType.Interstitial:
				// Interstitials additionally need the player to have reached the configured story
				// level.
				readyForAd = S_GetCurrentCooldownsRemaining(type) == 0 &&
					(Application.isEditor || HZInterstitialAd.IsAvailable()) &&
					SaveData.StoryLevel >= MonoSingleton<AdHandler>.Inst.firstInterstitialStoryLevel;
				break;

			case AdType.InGameGame:
				// In a ScoreAttackMoves segment the in-game offer stops once the minimum score is
				// achieved.
				readyForAd = S_GetCurrentCooldownsRemaining(type) == 0 &&
					(Application.isEditor || HZIncentivizedAd.IsAvailable()) &&
					(MonoSingleton<Levels>.Inst.CurrentSegment.type != LevelSegment.Type.ScoreAttackMoves ||
					!((ScoreAttackMovesSegment)MonoSingleton<Levels>.Inst.CurrentSegment).MinScoreAchieved);
				break;

			default:
				readyForAd = S_GetCurrentCooldownsRemaining(type) == 0 &&
					(Application.isEditor || HZIncentivizedAd.IsAvailable());
				break;
		}

		if (readyForAd)
			Debug.Log("Offering/showing " + type + " ad!");
		else
			Debug.Log("Not offering/showing " + type + " ad - cooldown ends in : " + S_GetCurrentCooldownsRemaining(type) + " games");
		return readyForAd;
	}

	/// <summary>
	/// -1 means no group assigned yet; once stored the group persists across launches, so a player
	/// stays in the same split group.
	/// </summary>
	public static int S_SplitGroup
	{
		get { return PlayerPrefs.GetInt("S_SplitGroup", -1); }
		set { PlayerPrefs.SetInt("S_SplitGroup", value); }
	}

	/// <summary>
	/// Any rewarded ad also restarts the interstitial counter.
	/// </summary>
	void ResetCooldown(AdType type)
	{
		// Refills the counter to the cap for the player's paid state; any non-interstitial ad also
		// refills the interstitial counter.
		AdHandler.S_SetCurrentCooldownsRemaining(type, PaidPlayer ? Cooldowns[type].paid : Cooldowns[type].nonPaid);
		if (type != AdType.Interstitial)
			AdHandler.S_SetCurrentCooldownsRemaining(AdType.Interstitial, PaidPlayer ? Cooldowns[AdType.Interstitial].paid : Cooldowns[AdType.Interstitial].nonPaid);
	}

	/// <summary>
	/// Decrements each counter and clamps it to 0 through the current cap, e.g. 3 becomes 2, an
	/// unset -1 becomes 0, and 5 with a paid cap of 3 becomes 3.
	/// </summary>
	public void RoundStarted()
	{
		int typeCount = Enum.GetNames(typeof(AdType)).Length;
		for (int a = 0; a < typeCount; a++)
		{
			S_SetCurrentCooldownsRemaining((AdType)a, Mathf.Clamp(S_GetCurrentCooldownsRemaining((AdType)a) - 1,
				0,
				PaidPlayer ? Cooldowns[(AdType)a].paid : Cooldowns[(AdType)a].nonPaid)
			);
		}
	}

	/// <summary>
	/// Switches every counter straight to its paid value rather than waiting for the next reset.
	/// </summary>
	public void FirstIapMade()
	{
		int typeCount = Enum.GetNames(typeof(AdType)).Length;
		for (int a = 0; a < typeCount; a++)
			S_SetCurrentCooldownsRemaining((AdType)a, Cooldowns[(AdType)a].paid);
	}

	/// <summary>
	/// Listeners are registered right after the SDK starts so display events reach SetCallbacks'
	/// handlers.
	/// </summary>
	public void StartHeyzap()
	{
		HeyzapAds.ShowDebugLogs();
		HeyzapAds.Start("YOUR_HEYZAP_PUBLISHER_ID", HeyzapAds.FLAG_NO_OPTIONS);
		SetCallbacks();
	}

	/// <summary>
	/// Must run before ReadyForAd, RoundStarted, FirstIapMade or any offer, since they all index
	/// Cooldowns built here.
	/// </summary>
	public void Init()
	{
		if (!HZIncentivizedAd.IsAvailable())
			HZIncentivizedAd.Fetch();

		Cooldowns = new Dictionary<AdType, AdHandler.CooldownSet>();

		List<string> split = new List<string>(RemoteOTA.AdList.text.Split('\n'));
		// Discards the header row.
		split.RemoveAt (0);

		int count = Enum.GetNames(typeof(AdType)).Length;
		if (S_SplitGroup == -1)
		{
			List<float> splitGroupList = new List<float>();
			// The first data row holds group weights in odd columns: a row "Chance,0.5,,0.3,,0.2,"
			// splits into 7 fields, giving (7-1)/2 = 3 weights read from columns 1, 3 and 5.
			var chanceArray = split[0].Split(',');
			for (int i = 0; i < (chanceArray.Length - 1) / 2; i++)
				splitGroupList.Add(float.Parse(chanceArray[(i * 2) + 1], CultureInfo.InvariantCulture));

			S_SplitGroup = CustomUtils.EdUtils.GetWeightedRandomIndex(splitGroupList);
		}

		Debug.Log("Ad Split Group: " + SplitGroupName);

		UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.SplitGroupName, SplitGroupName);

		// Removes the weight row so row index a lines up with AdType a.
		split.RemoveAt(0);
		for (int a = 0; a < count; a++)
		{
			CooldownSet set = new CooldownSet();
			// Each cooldown row has a non-paid and paid column per group, e.g. group 1 (B) reads
			// columns 3 and 4.
			set.nonPaid = int.Parse(split[a].Split(',')[(S_SplitGroup * 2) + 1]);
			set.paid = int.Parse(split[a].Split(',')[(S_SplitGroup * 2) + 2]);
			Cooldowns.Add((AdType)a, set);

			// Seeds a counter only on first run, so saved progress toward the next ad survives
			// restarts.
			if (S_GetCurrentCooldownsRemaining((AdType)a) == -1)
				AdHandler.S_SetCurrentCooldownsRemaining((AdType)a, PaidPlayer ? set.paid : set.nonPaid);
		}
		// The rows after the cooldown rows are read in this fixed order, each from the group's
		// single column (group*2)+1.
		int additionalVariableIndex = count;

		firstInterstitialStoryLevel = int.Parse(split[additionalVariableIndex++].Split(',')[(S_SplitGroup * 2) + 1]);

		deductedMinutesForBoxTimersReward = new List<int>();
		deductedMinutesForBoxTimersReward.Add(int.Parse(split[additionalVariableIndex++].Split(',')[(S_SplitGroup * 2) + 1]));
		deductedMinutesForBoxTimersReward.Add(int.Parse(split[additionalVariableIndex++].Split(',')[(S_SplitGroup * 2) + 1]));
		deductedMinutesForFreeBoxReward = int.Parse(split[additionalVariableIndex++].Split(',')[(S_SplitGroup * 2) + 1]);

		freeCoinsReward = int.Parse(split[additionalVariableIndex++].Split(',')[(S_SplitGroup * 2) + 1]);
		UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.Ads_FreeGoldNum, freeCoinsReward.ToString());

		mapGameCoinsReward = int.Parse(split[additionalVariableIndex++].Split(',')[(S_SplitGroup * 2) + 1]);

		InGameGameTriggerMovesThreshold = int.Parse(split[additionalVariableIndex++].Split(',')[(S_SplitGroup * 2) + 1]);
		InGameGameTriggerTimeThreshold = int.Parse(split[additionalVariableIndex++].Split(',')[(S_SplitGroup * 2) + 1]);
		InGameGameTriggerHealthThreshold = float.Parse(split[additionalVariableIndex++].Split(',')[(S_SplitGroup * 2) + 1], CultureInfo.InvariantCulture);

		inGameGameMovesReward = int.Parse(split[additionalVariableIndex++].Split(',')[(S_SplitGroup * 2) + 1]);
		inGameGameTimeReward = int.Parse(split[additionalVariableIndex++].Split(',')[(S_SplitGroup * 2) + 1]);
		inGameGameHealthPctReward = float.Parse(split[additionalVariableIndex++].Split(',')[(S_SplitGroup * 2) + 1], CultureInfo.InvariantCulture);

		// Clears the in-game offer lock so a new session can use it again.
		lanternUsedThisRound = false;
	}

	/// <summary>
	/// Rewarded offers share one flow: a waiting popup, a cooldown refill, hiding the offer button,
	/// storing the completion method, then showing the video, or in the editor completing at once.
	/// </summary>
	public void AcceptBonusCoinsOffer()
	{
		PopupGeneric.Trigger("Starting Video", "Please wait...", null, true, false);
		this.ResetCooldown(AdType.BonusCoins);
		UiHookup<EnableSwitch.DataField, GameObject, bool>.UpdateUiElement(EnableSwitch.DataField.BonusCoinsRewardAd, false);
		OnRewardAdComplete = this.BonusCoinAdComplete;
		if (Application.isEditor)
			OnRewardAdComplete.Invoke();
		else
			HZIncentivizedAd.Show();
		Upsight.recordCustomEvent("ads.rewarded.eor_bonus_coins.accepted", new Dictionary<string, object>());
	}

	private void BonusCoinAdComplete()
	{
		PopupGeneric.Trigger("Reward Claimed!", "Bonus coins awarded!", null, true, true);
		// The shown amount is the previous reward scaled up by the container's bonus, e.g. 45
		// coins with a 0.25 bonus gives ceil(56.25) = 57; here only Game.BonusCoins is set.
		UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.RewardAmount, Mathf.CeilToInt(Game.prevReward.amount * (1f + Game.LevelRewards[(int)Game.CurrentRewardContainer].adRewardBonusGold)).ToString());
		UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.NextRewardPrompt, "Tap To Continue");
		Game.BonusCoins = true;
		AdActive = false;
		Upsight.recordCustomEvent("ads.rewarded.eor_bonus_coins.completed", new Dictionary<string, object>());
	}

	public void AcceptFreePaperOffer()
	{
		PopupGeneric.Trigger("Starting Video", "Please wait...", null, true, false);
		this.ResetCooldown(AdType.FreePaper);
		UiHookup<EnableSwitch.DataField, GameObject, bool>.UpdateUiElement(EnableSwitch.DataField.FreePaperRewardAd, false);
		OnRewardAdComplete = this.FreePaperAdComplete;
		if (Application.isEditor)
			OnRewardAdComplete.Invoke();
		else
			HZIncentivizedAd.Show();
		Upsight.recordCustomEvent("ads.rewarded.paper_empty_free_paper.accepted", new Dictionary<string, object>());
	}

	private void FreePaperAdComplete()
	{
		PopupGeneric.Trigger("Reward Claimed!", "1 paper awarded!", null, true, true);
		SaveData.Paper += 1;
		AdActive = false;
		Upsight.recordCustomEvent("ads.rewarded.paper_empty_free_paper.completed", new Dictionary<string, object>());
	}

	public void AcceptSpeedUpBoxTimerOffer(int rarity)
	{
		// Saved so the completion method knows which chest timer and list entry to use.
		this.boxTimerRarity = rarity;
		PopupGeneric.Trigger("Starting Video", "Please wait...", null, true, false);
		this.ResetCooldown(AdType.SpeedUpBoxTimer);
		UiHookup<EnableSwitch.DataField, GameObject, bool>.UpdateUiElement(EnableSwitch.DataField.SpeedUpBoxTimerRewardAd, false);
		OnRewardAdComplete = this.SpeedUpBoxTimerAdComplete;
		if (Application.isEditor)
			OnRewardAdComplete.Invoke();
		else
			HZIncentivizedAd.Show();
		Upsight.recordCustomEvent("ads.rewarded.speed_up_box_timer.accepted", new Dictionary<string, object>()
			{
				{ "rarity", this.boxTimerRarity }
		});
	}

	private void SpeedUpBoxTimerAdComplete()
	{
		PopupGeneric.Trigger("Reward Claimed!", "Box timer reduced by " + this.deductedMinutesForBoxTimersReward[this.boxTimerRarity] + " minutes!", null, true, true);
		// Takes the rarity's minutes off the chests of that rarity through Gatcha.
		Gatcha.Inst.RemoveChestTimerMinutes((Rarity)this.boxTimerRarity, this.deductedMinutesForBoxTimersReward[this.boxTimerRarity]);
		AdActive = false;
		Upsight.recordCustomEvent("ads.rewarded.speed_up_box_timer.completed", new Dictionary<string, object>()
			{
				{ "rarity", this.boxTimerRarity }
		});
	}

	public void AcceptSpeedUpFreeBoxOffer()
	{
		PopupGeneric.Trigger("Starting Video", "Please wait...", null, true, false);
		this.ResetCooldown(AdType.SpeedUpFreeBox);
		UiHookup<EnableSwitch.DataField, GameObject, bool>.UpdateUiElement(EnableSwitch.DataField.SpeedUpFreeBoxRewardAd, false);
		OnRewardAdComplete = this.SpeedUpFreeBoxAdComplete;
		if (Application.isEditor)
			OnRewardAdComplete.Invoke();
		else
			HZIncentivizedAd.Show();
		Upsight.recordCustomEvent("ads.rewarded.speed_up_free_box_timer.accepted", new Dictionary<string, object>());
	}

	private void SpeedUpFreeBoxAdComplete()
	{
		PopupGeneric.Trigger("Reward Claimed!", "Free box timer reduced by " + this.deductedMinutesForFreeBoxReward + " minutes!", null, true, true);
		// Moving the start time earlier makes the free box countdown appear further along, e.g. 15
		// minutes earlier ends it 15 minutes sooner.
		StoreFreeOrigamiBoxTimer.CountdownStartTime = StoreFreeOrigamiBoxTimer.CountdownStartTime.AddMinutes(-this.deductedMinutesForFreeBoxReward);
		AdActive = false;
		Upsight.recordCustomEvent("ads.rewarded.speed_up_free_box_timer.completed", new Dictionary<string, object>());
	}

	public void AcceptFreeCoinsOffer()
	{
		PopupGeneric.Trigger("Starting Video", "Please wait...", null, true, false);
		this.ResetCooldown(AdType.FreeCoins);
		UiHookup<EnableSwitch.DataField, GameObject, bool>.UpdateUiElement(EnableSwitch.DataField.FreeCoinsRewardAd, false);
		UiHookup<EnableSwitch.DataField, GameObject, bool>.UpdateUiElement(EnableSwitch.DataField.FreeCoinsRewardAdNotification, false);
		OnRewardAdComplete = this.FreeCoinsComplete;
		if (Application.isEditor)
			OnRewardAdComplete.Invoke();
		else
			HZIncentivizedAd.Show();
		Upsight.recordCustomEvent("ads.rewarded.store_free_coins.accepted", new Dictionary<string, object>());
	}

	private void FreeCoinsComplete()
	{
		PopupGeneric.Trigger("Reward Claimed!", this.freeCoinsReward + " coins awarded!", null, true, true);
		SaveData.Coins += this.freeCoinsReward;
		AdActive = false;
		Upsight.recordCustomEvent("ads.rewarded.store_free_coins.completed", new Dictionary<string, object>());
	}

	/// <summary>
	/// Showing the map bird already refills the cooldown, so accepting the offer does not refill it
	/// again.
	/// </summary>
	public void ShowMapGameOffer()
	{
		this.ResetCooldown(AdType.MapGame);
		string state = "Flutter" + EdUtils.GetRandom(new string[] { "A", "B", "c" });
		this.mapBirdAnim.Play(state, 0, 0f);
		this.ResetCooldown(AdType.MapGame);
		Upsight.recordCustomEvent("ads.gamified.map_screen.shown", new Dictionary<string, object>());
	}

	public void TapMapGameOffer()
	{
		MonoSingleton<UI>.Inst.TriggerYesNoPopup("Would you like to earn " + this.mapGameCoinsReward + " coins by watching a video?", this.AcceptMapGameOffer, null, true);
		Upsight.recordCustomEvent("ads.gamified.map_screen.tapped", new Dictionary<string, object>());
	}

	private void AcceptMapGameOffer()
	{
		PopupGeneric.Trigger("Starting Video", "Please wait...", null, true, false);
		OnRewardAdComplete = this.MapGameComplete;
		if (Application.isEditor)
			OnRewardAdComplete.Invoke();
		else
			HZIncentivizedAd.Show();
		Upsight.recordCustomEvent("ads.gamified.map_screen.accepted", new Dictionary<string, object>());
	}

	private void MapGameComplete()
	{
		PopupGeneric.Trigger("Reward Claimed!", this.mapGameCoinsReward + " coins awarded!", null, true, true);
		SaveData.Coins += this.mapGameCoinsReward;
		AdActive = false;
		Upsight.recordCustomEvent("ads.gamified.map_screen.completed", new Dictionary<string, object>());
	}

	/// <summary>
	/// Showing the offer unlocks it again, allowing one acceptance per showing.
	/// </summary>
	public void ShowInGameGameOffer()
	{
		string state = "Flutter" + EdUtils.GetRandom(new string[] { "A", "B", "c" });
		this.inGameSouldAnim.Play(state, 0, 0f);
		this.ResetCooldown(AdType.InGameGame);
		this.lanternUsedThisRound = false;		
		Upsight.recordCustomEvent("ads.gamified.in_game.shown", new Dictionary<string, object>());
	}

	/// <summary>
	/// Ignores taps once the offer has been accepted since it was last shown.
	/// </summary>
	public void TapInGameGameOffer()
	{
		if (this.lanternUsedThisRound)
			return;

		rewardString = string.Empty;

		// The text matches the reward InGameGameComplete will grant; it stays empty for other
		// segment types.
		if (MonoSingleton<Levels>.Inst.CurrentSegment is TimeAttackSegment)
			rewardString = this.inGameGameTimeReward + " seconds";
		else if (MonoSingleton<Levels>.Inst.CurrentSegment is TurnAttackSegment)
			rewardString = this.inGameGameMovesReward + " moves";
		else if (MonoSingleton<Levels>.Inst.CurrentSegment is CombatSegment)
			rewardString = Mathf.CeilToInt(Player.MaxHealth * inGameGameHealthPctReward) + " health";

		// Set before the popup so gameplay sees an ad in progress; the decline callback clears it.
		AdHandler.AdActive = true;
		MonoSingleton<UI>.Inst.TriggerYesNoPopup("Would you like to earn " + rewardString + " by watching a video?", this.AcceptInGameGameOffer, delegate
		{
			AdHandler.AdActive = false;
		}, true);
		Upsight.recordCustomEvent("ads.gamified.in_game.tapped", new Dictionary<string, object>());
	}

	private void AcceptInGameGameOffer()
	{
		// Locks the offer before the video so repeated taps cannot start a second one.
		this.lanternUsedThisRound = true;
		PopupGeneric.Trigger("Starting Video", "Please wait...", null, true, false);

		this.ResetCooldown(AdType.InGameGame);
		OnRewardAdComplete = this.InGameGameComplete;

		// Hides the lantern object while the video plays.
		this.inGameSouldAnim.gameObject.SetActive(false);

		if (Application.isEditor)
			OnRewardAdComplete.Invoke();
		else
			HZIncentivizedAd.Show();
		Upsight.recordCustomEvent("ads.gamified.in_game.accepted", new Dictionary<string, object>());
	}

	private void InGameGameComplete()
	{
		// AdActive is cleared only when this reward popup is dismissed, not when the video ends.
		PopupGeneric.Trigger("Reward Claimed!", rewardString + " awarded!", delegate
			{
				AdHandler.AdActive = false;
			}, true, true);
		if (MonoSingleton<Levels>.Inst.CurrentSegment is TimeAttackSegment)
		{
			Game.Inst.StopTimers();
			// Restarts the timer from the remaining time plus the reward, e.g. 12 seconds left and
			// a 20 second reward restarts at 32.
			Game.Inst.StartTimer(Board.Inst.TimeLeft + this.inGameGameTimeReward, 10f);
		}
		else if (MonoSingleton<Levels>.Inst.CurrentSegment is TurnAttackSegment)
		{
			((TurnAttackSegment)MonoSingleton<Levels>.Inst.CurrentSegment).MatchLimit += this.inGameGameMovesReward;
			// Raising MatchLimit changes the turns left, so the label is refreshed from
			// Board.TurnsLeft.
			UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.LimitLeft, Board.Inst.TurnsLeft.ToString());
		}
		else if (MonoSingleton<Levels>.Inst.CurrentSegment is CombatSegment)
		{
			// Heals ceil(MaxHealth * fraction), e.g. 90 * 0.15 = 13.5 heals 14.
			MonoSingleton<Player>.Inst.HealAmount(Mathf.CeilToInt(Player.MaxHealth * inGameGameHealthPctReward));
		}
		Upsight.recordCustomEvent("ads.gamified.in_game.complete", new Dictionary<string, object>());
	}

	/// <summary>
	/// Does not check ReadyForAd; it refills the cooldown and shows the interstitial
	/// unconditionally.
	/// </summary>
	public void ShowInterstitial()
	{
		this.ResetCooldown(AdType.Interstitial);
		HZInterstitialAd.Show();
		Upsight.recordCustomEvent("ads.interstitial.shown", new Dictionary<string, object>());
	}

	private void SetCallbacks()
	{
		// Pauses audio while an interstitial is on screen and resumes it on "hide"; other states
		// only log or do nothing.
		HZInterstitialAd.AdDisplayListener listener = delegate(string adState, string adTag)
		{
			if (adState.Equals("show"))
			{
				System.GC.Collect();
				AudioController.PauseAll(0f);
			}
			if (adState.Equals("hide"))
			{
				Debug.Log("HZInterstitialAd adState = hide");
				System.GC.Collect();
				AudioController.UnpauseAll(0f);
				if (OnInterstitialClose != null)
					OnInterstitialClose();
			}
			if (adState.Equals("click"))
			{
			}
			if (adState.Equals("failed"))
			{
				Debug.LogError("HZInterstitialAd adState = failed");
			}
			if (adState.Equals("available"))
			{
				Debug.Log("HZInterstitialAd adState = available");
			}
			if (adState.Equals("fetch_failed"))
			{
				Debug.LogError("HZInterstitialAd adState = fetch_failed");
			}
			if (adState.Equals("audio_starting"))
			{
			}
			if (adState.Equals("audio_finished"))
			{
			}
		};
		HZInterstitialAd.SetDisplayListener(listener);

		// For rewarded videos audio is paused on "show" but resumed only on a complete or
		// incomplete result, not on "hide".
		HZIncentivizedAd.AdDisplayListener incentivizedListener = (state, tag) =>
		{
			if (state.Equals("show"))
			{
				AdActive = true;
				System.GC.Collect();
				AudioController.PauseAll(0f);
			}
			if (state.Equals("hide"))
			{
				Debug.Log("HZIncentivizedAd adState = hide");
				System.GC.Collect();
			}
			if (state.Equals("fetch_failed"))
			{
				Debug.LogError("HZIncentivizedAd adState = fetch_failed");
			}
			// The reward runs before audio resumes, then a new ad is fetched if none is ready so
			// the next offer can be shown.
			if (state.Equals("incentivized_result_complete"))
			{
				Debug.Log("HZIncentivizedAd adState = incentivized_result_complete");
				Debug.Log("OnRewardAdComplete: " + (OnRewardAdComplete != null));
				if (OnRewardAdComplete != null)
					OnRewardAdComplete.Invoke();

				AudioController.UnpauseAll(0f);

				if (!HZIncentivizedAd.IsAvailable())
					HZIncentivizedAd.Fetch();
			}
			// An abandoned video grants nothing: AdActive is cleared and the waiting popup closed.
			if (state.Equals("incentivized_result_incomplete"))
			{
				AdActive = false;
				AudioController.UnpauseAll(0f);
				PopupGeneric.Hide();

				if (!HZIncentivizedAd.IsAvailable())
					HZIncentivizedAd.Fetch();
			}
		};
		HZIncentivizedAd.SetDisplayListener(incentivizedListener);
	}

	public void ShowTestSuite()
	{
		HeyzapAds.ShowMediationTestSuite();
	}

	/// <summary>
	/// Built in TapInGameGameOffer and reused by InGameGameComplete for its popup text.
	/// </summary>
	private string rewardString;
	private bool rewardComplete;

	public struct CooldownSet { public int nonPaid, paid; }
	/// <summary>
	/// Order matters: Init maps remote cooldown rows to these values by position, and the loops
	/// cast indexes to this type, so a new member needs a matching row at the same position.
	/// </summary>
	public enum AdType
	{
		Interstitial,
		BonusCoins,
		FreePaper,
		SpeedUpBoxTimer,
		SpeedUpFreeBox,
		FreeCoins,
		MapGame,
		InGameGame,
	}

	private int boxTimerRarity;
	/// <summary>
	/// Set when the in-game offer is accepted; cleared when it is shown again or in Init.
	/// </summary>
	private bool lanternUsedThisRound;
}
