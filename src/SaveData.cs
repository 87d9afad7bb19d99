using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;


public class SaveData : MonoSingleton<SaveData>
{
	public string defaultWeaponCode;
	public string defaultHelmetCode;
	public string defaultArmourCode;

	public string jalrovexAllyCode;
	public string jalrovexExplorationAllyCode;
	public string defaultAllyCode;

	System.TimeSpan timeToEnergyCharge;

	void Start()
	{
		timeToEnergyCharge = System.TimeSpan.FromMinutes(System.Convert.ToInt64(Game.Inst.minutesToEnergyCharge));

		Paper = Paper; // Set prefs to initially evaluate what energy notifications should be scheduled
	}

	public void Update()
	{
		try
		{
			if(Game.Inst.minutesToEnergyCharge <= 0)
			{
				Debug.LogError("Game.Inst.minutesToEnergyCharge must be > 0");
				return;
			}

			while(System.DateTime.Now - LastEnergyDrop >= timeToEnergyCharge && Paper < Game.Inst.energyLimit)
			{
				LastEnergyDrop += timeToEnergyCharge;
				Paper++;
				UpsightJalrovex.GainResources("paperRecharge", UpsightJalrovex.ResourceType.Paper, 1);

				// If energy is capped, set the timer to now so we have the
				// entire time from energy cap til regeneration
				if(Paper == Game.Inst.energyLimit)
				{
					LastEnergyDrop = System.DateTime.Now;
				}
			}
		}
		catch
		{
			// if we deserialised any corrupted date/times, reset to now
			LastEnergyDrop = System.DateTime.Now;
			Paper = Game.Inst.energyLimit;
		}

		var timeTilNextEnergy = timeToEnergyCharge - (System.DateTime.Now - LastEnergyDrop);
		var s = timeTilNextEnergy.Seconds;
		var timeString = Paper < Game.Inst.energyLimit ? timeTilNextEnergy.Minutes + ":" + (s < 10 ? "0" + s : s.ToString()) : "";
		UiHookup<TextField.DataField, UnityEngine.UI.Text, string>.UpdateUiElement(TextField.DataField.TimeTilEnergyDrop, timeString);
	}

	#region currencies
	public static int Helmets
	{
		get { return PlayerPrefs.GetInt("Candles", 0); }
		set
		{
			PlayerPrefs.SetInt("Candles", value);
			UiHookup<EnableSwitch.DataField, GameObject, bool>.UpdateUiElement(EnableSwitch.DataField.HelmetStore, StoryLevel >= NUF.Inst.helmetStoryLevel);
			if(StoryLevel >= NUF.Inst.helmetStoryLevel)
				UiHookup<AnimationField.DataField, Animator, string>.UpdateUiElement(AnimationField.DataField.Helmets, value > 0 ? "On" : "Off");
			else
				UiHookup<AnimationField.DataField, Animator, string>.UpdateUiElement(AnimationField.DataField.Helmets, "Locked");
			UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.Helmets, value.ToString());
		}
	}

	public static int Swords
	{
		get { return PlayerPrefs.GetInt("Swords", 0); }
		set
		{
			PlayerPrefs.SetInt("Swords", value);
			UiHookup<EnableSwitch.DataField, GameObject, bool>.UpdateUiElement(EnableSwitch.DataField.SwordStore, StoryLevel >= NUF.Inst.swordStoryLevel);
			if(StoryLevel >= NUF.Inst.swordStoryLevel && !Boosts.Inst.TurnAfterSwordBoost)
				UiHookup<AnimationField.DataField, Animator, string>.UpdateUiElement(AnimationField.DataField.Swords, value > 0 ? "On" : "Off");
			else
				UiHookup<AnimationField.DataField, Animator, string>.UpdateUiElement(AnimationField.DataField.Swords, "Locked");
			UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.Swords, value.ToString());
		}
	}

	public static int Blasts
	{
		get { return PlayerPrefs.GetInt("Bombs", 0); }
		set
		{
			PlayerPrefs.SetInt("Bombs", value);
			UiHookup<EnableSwitch.DataField, GameObject, bool>.UpdateUiElement(EnableSwitch.DataField.ArmourStore, StoryLevel >= NUF.Inst.blastStoryLevel);
			if(StoryLevel >= NUF.Inst.blastStoryLevel)
				UiHookup<AnimationField.DataField, Animator, string>.UpdateUiElement(AnimationField.DataField.Blasts, value > 0 ? "On" : "Off");
			else
				UiHookup<AnimationField.DataField, Animator, string>.UpdateUiElement(AnimationField.DataField.Blasts, "Locked");
			UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.Blasts, value.ToString());
		}
	}

	public static int Coins
	{
		get { return PlayerPrefs.GetInt("CurrencyGold", 0); }
		set { 
			PlayerPrefs.SetInt("CurrencyGold", value); 
			UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.Coins, value.ToString());
			Upsight.setUserAttributeInt("player_inventory_coins", value);
		}
	}

	public static int Gems
	{
		get { return PlayerPrefs.GetInt("CurrencyGems", 0); }
		set { 
			PlayerPrefs.SetInt("CurrencyGems", value); 
			UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.Gems, value.ToString());
			Upsight.setUserAttributeInt("player_inventory_gems", value);
		}
	}

	public static int Notes
	{
		get { return PlayerPrefs.GetInt("CurrencyNotes", 0); }

		set
		{
			PlayerPrefs.SetInt("CurrencyNotes", value);
			UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.Gacha_Currency, value.ToString());
			UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.Gacha_Currency_Required_Play, Notes + "/" + Store.Inst.gatchaCost.cost);
		}
	}

	public static int Paper
	{
		get { return PlayerPrefs.GetInt("CurrencyPaper", 0); }
		set
		{
			// Spent from the cap, the next unit takes the whole charge time from now.
			if(value < Game.Inst.energyLimit && Paper >= Game.Inst.energyLimit)
				LastEnergyDrop = System.DateTime.Now;
			PlayerPrefs.SetInt("CurrencyPaper", value);
			UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.Paper, PlayerPrefs.GetInt("CurrencyPaper", 0).ToString());
			UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.EnergyAndLimit, PlayerPrefs.GetInt("CurrencyPaper", 0) + "/" + Game.Inst.energyLimit);
			var p =  PlayerPrefs.GetInt("CurrencyPaper", 0);
			if(p >= Game.Inst.energyLimit)
			{
				UiHookup<TextField.DataField, Text, string>.HideUiElement(TextField.DataField.TimeTilEnergyDrop);
				Notifications.CancelEnergyRechargeCompleteNotifications();
			}
			else
			{
				UiHookup<TextField.DataField, Text, string>.ShowUiElement(TextField.DataField.TimeTilEnergyDrop);
				var paperToGo = Game.Inst.energyLimit - p;
				var minutesForRecharge = (float) paperToGo * Game.Inst.minutesToEnergyCharge;
				Notifications.CancelEnergyRechargeCompleteNotifications();
				Notifications.ScheduleEnergyRechargeCompleteNotification(System.DateTime.Now.AddMinutes(minutesForRecharge));
			}
			UpsightJalrovex.UpdateEnergy(p);
		}
	}

	public static int Eggs
	{
		get { return PlayerPrefs.GetInt("CurrencyEggs", 0); }

		set
		{
			if(value > Eggs)
			{
				PlayerPrefs.SetInt("CurrencyEggs", value);
				UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.Eggs, value.ToString());
				Upsight.setUserAttributeInt("player_inventory_eggs", value);
			}
		}
	}
	#endregion

	#region story

	public static int StoryLevel
	{
		get { return Story.Inst.debugOverrideStoryLevel != 0 ? Story.Inst.debugOverrideStoryLevel : PlayerPrefs.GetInt("StoryLevel", 0); }
		set
		{
			PlayerPrefs.SetInt("StoryLevel", value);
			FacebookJalrovex.OnStoryLevelUpdated(value);
			UpsightJalrovex.NewLevelUnlocked(value);
		}
	}

	public static bool DownloadingNextChapter
	{
		get { return PlayerPrefs.GetInt("DownloadingNextChapter", 0) == 1; }
		set { PlayerPrefs.SetInt("DownloadingNextChapter", value ? 1 : 0); }
	}

	public static int PrevStoryLevel
	{
		get { return Story.Inst.debugOverrideStoryLevel != 0 ? Story.Inst.debugOverrideStoryLevel : PlayerPrefs.GetInt("PrevStoryLevel", 0); }
		set { PlayerPrefs.SetInt("PrevStoryLevel", value); }
	}

	public static int PrevChapter
	{
		get { return PlayerPrefs.GetInt("PrevChapter", 0); }
		set { PlayerPrefs.SetInt("PrevChapter", value); }
	}

	public static int PrevUnlockedChapters
	{
		get { return Story.Inst.debugOverrideStoryLevel != 0 ? Story.Inst.debugOverrideStoryLevel : PlayerPrefs.GetInt("PrevUnlockedChapters", 0); }
		set { PlayerPrefs.SetInt("PrevUnlockedChapters", value); }
	}

	#endregion

	public static bool AbilityUnlocked
	{
		get { return PlayerPrefs.GetInt("AbilityUnlocked", 0) == 1; }
		set { PlayerPrefs.SetInt("AbilityUnlocked", value ? 1 : 0); UiHookup<EnableSwitch.DataField, GameObject, bool>.UpdateUiElement(EnableSwitch.DataField.AbilityUnlocked, value); }
	}

	public static bool AbilityBought
	{
		get { return PlayerPrefs.GetInt("AbilityBought", 0) == 1; }
		set { PlayerPrefs.SetInt("AbilityBought", value ? 1 : 0); UiHookup<EnableSwitch.DataField, GameObject, bool>.UpdateUiElement(EnableSwitch.DataField.AbilityBought, value); }
	}

	public static bool Ally1Unlocked
	{
		get { return true; } // Always unlocked now
		set { PlayerPrefs.SetInt("Ally1Unlocked", value ? 1 : 0); UiHookup<EnableSwitch.DataField, GameObject, bool>.UpdateUiElement(EnableSwitch.DataField.Ally1, value); }
	}

	public static bool Ally2Unlocked
	{
		get { return PlayerPrefs.GetInt("Ally2Unlocked", 0) == 1; }
		set { PlayerPrefs.SetInt("Ally2Unlocked", value ? 1 : 0); UiHookup<EnableSwitch.DataField, GameObject, bool>.UpdateUiElement(EnableSwitch.DataField.Ally2, value); }
	}

	public static bool GatePopupShown
	{
		get { return PlayerPrefs.GetInt("GatePopupShown", 0) == 1; }
		set { PlayerPrefs.SetInt("GatePopupShown", value ? 1 : 0); }
	}

	public static bool RateGamePopupShown
	{
		get { return PlayerPrefs.GetInt("RateGamePopupShown", 0) == 1; }
		set { PlayerPrefs.SetInt("RateGamePopupShown", value ? 1 : 0); }
	}

	public static bool NotificationRequested
	{
		get { return PlayerPrefs.GetInt("NotificationRequested", 0) == 1; }
		set { PlayerPrefs.SetInt("NotificationRequested", value ? 1 : 0); }
	}

	public static bool DvdPopupShown
	{
		get { return PlayerPrefs.GetInt("DvdPopupShown", 0) == 1; }
		set { PlayerPrefs.SetInt("DvdPopupShown", value ? 1 : 0); }
	}

	public static bool FppPopupShown
	{
		get { return PlayerPrefs.GetInt("FppPopupShown", 0) == 1; }
		set { PlayerPrefs.SetInt("FppPopupShown", value ? 1 : 0); }
	}

	public static bool FailPopupShown
	{
		get { return PlayerPrefs.GetInt("FailPopupShown", 0) == 1; }
		set { PlayerPrefs.SetInt("FailPopupShown", value ? 1 : 0); }
	}

	/// <summary>
	/// Stores highest level for which a promo code has been shown.
	/// </summary>
	public static int CurrentPromoLevel
	{
		get { 
			var promoLevel =  PlayerPrefs.GetInt("CurrentPromoLevel", 0);
			if(FppPurchase)
				promoLevel = Mathf.Max(promoLevel, 1);
				
			return promoLevel; 
		}
		set { PlayerPrefs.SetInt("CurrentPromoLevel", value); }
	}

	/// <summary>
	/// Takes 0 for default, 1 for custom. 
	/// </summary>
	public static int CurrentStarterPackVariant
	{
		get { return PlayerPrefs.GetInt("CurrentStarterPackVariant", -1); }
		set { PlayerPrefs.SetInt("CurrentStarterPackVariant", value); }
	}
		
	public static int SessionsTilTimerReset
	{
		get { return PlayerPrefs.GetInt("SessionsTilTimerReset", 0); }
		set { PlayerPrefs.SetInt("SessionsTilTimerReset", value); }
	}

	public static bool ExpiryCountersReset
	{
		get { return PlayerPrefs.GetInt("ExpiryCountersReset", 0) == 1; }
		set { PlayerPrefs.SetInt("ExpiryCountersReset", value ? 1 : 0); }
	}

	public static bool PromoNextPackageDelay
	{
		get { return PlayerPrefs.GetInt("PromoNextPackageDelay", 0) == 1; }
		set { PlayerPrefs.SetInt("PromoNextPackageDelay", value ? 1 : 0); }
	}

	public static System.DateTime PromoExpiry
	{
		get { return System.DateTime.FromBinary(System.Convert.ToInt64(PlayerPrefs.GetString("PromoExpiry", "0"))); }
		set { PlayerPrefs.SetString("PromoExpiry", value.ToBinary().ToString()); }
	}

	public static bool ShowKickerOnMapOpen
	{
		get { return PlayerPrefs.GetInt("ShowKickerOnMapOpen", 0) == 1; }
		set { PlayerPrefs.SetInt("ShowKickerOnMapOpen", value ? 1 : 0); }
	}

	public bool FacebookRefused
	{
		get { return PlayerPrefs.GetInt("FacebookRefused", 0) == 1; }
		set { PlayerPrefs.SetInt("FacebookRefused", value ? 1 : 0); }
	}

	public static bool FppPurchase
	{
		get { return PlayerPrefs.GetInt("FppPurchase", 0) == 1; }
		set { PlayerPrefs.SetInt("FppPurchase", value ? 1 : 0); }
	}

	/// <summary>
	/// Last time we dropped a unit of energy.
	/// </summary>
	public static System.DateTime LastEnergyDrop
	{
		get { return System.DateTime.FromBinary(System.Convert.ToInt64(PlayerPrefs.GetString("LastEnergyDrop", string.Empty)));  }
		set { PlayerPrefs.SetString("LastEnergyDrop", value.ToBinary().ToString()); }
	}

	// OTA
	public static bool DesignOtaLoaded
	{
		get { return PlayerPrefs.GetInt("DesignOtaLoaded", 0) == 1; }
		set { PlayerPrefs.SetInt("DesignOtaLoaded", value ? 1 : 0); }
	}

	public static bool CharactersOtaLoaded
	{
		get { return PlayerPrefs.GetInt("CharactersOtaLoaded", 0) == 1; }
		set { PlayerPrefs.SetInt("CharactersOtaLoaded", value ? 1 : 0); }
	}

	public static bool EnvironmentOtaLoaded
	{
		get { return PlayerPrefs.GetInt("EnvironmentOtaLoaded", 0) == 1; }
		set { PlayerPrefs.SetInt("EnvironmentOtaLoaded", value ? 1 : 0); }
	}

	public static bool StoryOtaLoaded
	{
		get { return PlayerPrefs.GetInt("StoryOtaLoaded", 0) == 1; }
		set { PlayerPrefs.SetInt("StoryOtaLoaded", value ? 1 : 0); }
	}

	public static bool ArtOtaLoaded
	{
		get { return PlayerPrefs.GetInt("ArtOtaLoaded", 0) == 1; }
		set { PlayerPrefs.SetInt("ArtOtaLoaded", value ? 1 : 0); }
	}

	public static bool PropOtaLoaded
	{
		get { return PlayerPrefs.GetInt("PropOtaLoaded", 0) == 1; }
		set { PlayerPrefs.SetInt("PropOtaLoaded", value ? 1 : 0); }
	}

	// The level definitions come in the design bundle, so they are loaded with it.
	public static bool LevelOtaLoaded
	{
		get { return PlayerPrefs.GetInt("DesignOtaLoaded", 0) == 1; }
		set { PlayerPrefs.SetInt("DesignOtaLoaded", value ? 1 : 0); }
	}

	public static bool EventOtaLoaded
	{
		get { return PlayerPrefs.GetInt("EventOtaLoaded", 0) == 1; }
		set { PlayerPrefs.SetInt("EventOtaLoaded", value ? 1 : 0); }
	}

	public static bool AllOtaLoaded
	{
		get
		{ 
			return DesignOtaLoaded && CharactersOtaLoaded && EnvironmentOtaLoaded && StoryOtaLoaded 
			&& ArtOtaLoaded && LevelOtaLoaded && EventOtaLoaded;
		}
	}

	public static int PrevDesignOtaVersion
	{
		get { return PlayerPrefs.GetInt("PrevDesignOtaVersion", 0) ; }
		set { PlayerPrefs.SetInt("PrevDesignOtaVersion", value); }
	}

	public static int PrevArtOtaVersion
	{
		get { return PlayerPrefs.GetInt("PrevArtOtaVersion", 0) ; }
		set { PlayerPrefs.SetInt("PrevArtOtaVersion", value); }
	}

	public static int PrevOtaVersion
	{
		get { return PlayerPrefs.GetInt("PrevOtaVersion", 0) ; }
		set { PlayerPrefs.SetInt("PrevOtaVersion", value); }
	}

	public static bool FirstDownload
	{
		get { return PlayerPrefs.GetInt("FirstDownload", 1) == 1; }
		set { PlayerPrefs.SetInt("FirstDownload", value ? 1 : 0); }
	}

	public static string PrevEventName
	{
		get { return PlayerPrefs.GetString("PrevEventName", ""); }
		set { PlayerPrefs.SetString("PrevEventName", value); }
	}

	public static string PrevEventData
	{
		get { return PlayerPrefs.GetString("PrevEventData", ""); }
		set { PlayerPrefs.SetString("PrevEventData", value); }
	}

	public static int GetPrevChepterOtaVersion(int chapter)
	{
		return PlayerPrefs.GetInt("PrevOtaVersionCh" + chapter, 0);
	}

	public static void SetPrevChepterOtaVersion(int chapter, int version)
	{
		PlayerPrefs.SetInt("PrevOtaVersionCh" + chapter, version);
	}

	// FB
	public static bool FacebookReadPermissionsAquired
	{
		get { return PlayerPrefs.GetInt("FacebookReadPermissionsAquired", 0) == 1; }
		set { PlayerPrefs.SetInt("FacebookReadPermissionsAquired", value ? 1 : 0); }
	}

	public static bool InitialFacebookPromptShown
	{
		get { return PlayerPrefs.GetInt("InitialFacebookPromptShown", 0) == 1; }
		set { PlayerPrefs.SetInt("InitialFacebookPromptShown", value ? 1 : 0); }
	}

	public static bool ShowPromoPackOnMapOpen
	{
		get { return PlayerPrefs.GetInt("ShowPromoPackOnMapOpen", 0) == 1; }
		set { PlayerPrefs.SetInt("ShowPromoPackOnMapOpen", value ? 1 : 0); }
	}

	public static int AppResumes
	{
		get { return PlayerPrefs.GetInt("AppResumes", 0); }
		set { PlayerPrefs.SetInt("AppResumes", value); }
	}

	public static int TotalSessions
	{
		get { return PlayerPrefs.GetInt("TotalSessions", 0); }
		set { PlayerPrefs.SetInt("TotalSessions", value); }
	}

	public static int TotalPurchases
	{
		get { return PlayerPrefs.GetInt("TotalPurchases", 0); }
		set { PlayerPrefs.SetInt("TotalPurchases", value); }
	}

	public static int TotalLevelStarts
	{
		get { return PlayerPrefs.GetInt("TotalLevelStarts", 0); }
		set { PlayerPrefs.SetInt("TotalLevelStarts", value); }
	}

	public static System.DateTime LastIapPurchase
	{
		get { return System.DateTime.FromBinary(System.Convert.ToInt64(PlayerPrefs.GetString("LastIapPurchase", "0"))); }
		set { PlayerPrefs.SetString("LastIapPurchase", value.ToBinary().ToString()); }
	}

	public static float TotalSpend
	{
		get { return PlayerPrefs.GetFloat("TotalSpend", 0); }
		set { PlayerPrefs.SetFloat("TotalSpend", value); }
	}

	public static System.DateTime Level1CompleteDate
	{
		get { return System.DateTime.FromBinary(System.Convert.ToInt64(PlayerPrefs.GetString("Level1CompleteDate", "0"))); }
		set { PlayerPrefs.SetString("Level1CompleteDate", value.ToBinary().ToString()); }
	}

	public static int Level1CompleteSessions 
	{
		get { return PlayerPrefs.GetInt("Level1CompleteSessions", -1); }
		set { PlayerPrefs.SetInt("Level1CompleteSessions", value); }
	}

	public static float Level1TotalSpend
	{
		get { return PlayerPrefs.GetFloat("Level1TotalSpend", 0f); }
		set { PlayerPrefs.SetFloat("Level1TotalSpend", value); }
	}

	public static System.DateTime Level10CompleteDate
	{
		get { return System.DateTime.FromBinary(System.Convert.ToInt64(PlayerPrefs.GetString("Level10CompleteDate", "0"))); }
		set { PlayerPrefs.SetString("Level10CompleteDate", value.ToBinary().ToString()); }
	}

	public static int Level10CompleteSessions
	{
		get { return PlayerPrefs.GetInt("Level10CompleteSessions", -1); }
		set { PlayerPrefs.SetInt("Level10CompleteSessions", value); }
	}

	public static float Level10TotalSpend
	{
		get { return PlayerPrefs.GetFloat("Level10TotalSpend", 0f); }
		set { PlayerPrefs.SetFloat("Level10TotalSpend", value); }
	}

	public static System.DateTime Level35CompleteDate
	{
		get { return System.DateTime.FromBinary(System.Convert.ToInt64(PlayerPrefs.GetString("Level35CompleteDate", "0"))); }
		set { PlayerPrefs.SetString("Level35CompleteDate", value.ToBinary().ToString()); }
	}

	public static int Level35CompleteSessions
	{
		get { return PlayerPrefs.GetInt("Level35CompleteSessions", -1); }
		set { PlayerPrefs.SetInt("Level35CompleteSessions", value); }
	}

	public static float Level35TotalSpend
	{
		get { return PlayerPrefs.GetFloat("Level35TotalSpend", 0f); }
		set { PlayerPrefs.SetFloat("Level35TotalSpend", value); }
	}

	public static void ItemPurchased(string itemId)
	{
		PlayerPrefs.SetInt("ItemPurchased_" + itemId, 1);
	}

	public static bool HasItemBeenPurchased(string itemId)
	{
		return PlayerPrefs.GetInt("ItemPurchased_" + itemId, 0) == 1;
	}

	public static System.DateTime LastDailyStoreRefresh
	{
		get { return System.DateTime.FromBinary(System.Convert.ToInt64(PlayerPrefs.GetString("LastDailyStoreRefresh", "0"))); }
		set { PlayerPrefs.SetString("LastDailyStoreRefresh", value.ToBinary().ToString()); }
	}

	// Items -----------------------------------

	// what do we always need:
	// - a function to return true/false that a particular itemCode was been purchased (owned?)
	public static bool IsOwned(string itemCode)
	{
		return PlayerPrefs.GetInt(itemCode + "_Owned", 0) == 1;
	}

	public static void SetOwned(string itemCode, bool owned = true)
	{
		PlayerPrefs.SetInt(itemCode + "_Owned", owned ? 1 : 0);
	}

	public static AllyVariant GetJalrovexVariant
	{
		get { return CharacterManager.AllyLookup[PlayerPrefs.GetString(Levels.Inst.CurrentSegment.type == LevelSegment.Type.Exploration ? SaveData.Inst.jalrovexExplorationAllyCode : SaveData.Inst.jalrovexAllyCode)]; }
	}

	public static AllyVariant GetSelectedAlly(int num)
	{
		var code = GetSelectedAllyCode(num);
		if(CharacterManager.AllyLookup.ContainsKey(code))
		{
			return CharacterManager.AllyLookup[code];
		}
		return null;
	}
		
	public static string GetSelectedAllyCode(int num)
	{
		return PlayerPrefs.GetString("SelectedAlly" + num, string.Empty);
	}

	public static bool CheckSelectedAlly(int num)
	{
		return PlayerPrefs.GetString("SelectedAlly" + num, string.Empty) != string.Empty;
	}

	public static bool CheckAllyCombatAbilityUnlocked(string code)
	{
		return PlayerPrefs.GetInt(code + "CombatAbil", 0) == 1;
	}

	public static void UnlockAllyCombatAbility(string code)
	{
		PlayerPrefs.SetInt(code + "CombatAbil", 1);
	}

	public static bool CheckAllyPassiveAbilityUnlocked(string code)
	{
		return PlayerPrefs.GetInt(code + "PassiveAbil", 0) == 1;
	}

	public static void UnlockAllyPassiveAbility(string code)
	{
		PlayerPrefs.SetInt(code + "PassiveAbil", 1);
	}

	public static void SetSelectedAlly(int num, string code)
	{
		AllyVariantLevel? currentAllyVariantLevel = null;
		if(CheckSelectedAlly(num))
			currentAllyVariantLevel = GetSelectedAlly(num).CurrentLevel;

		var key = "SelectedAlly" + num;
		PlayerPrefs.SetString(key, code);
		if(code != string.Empty)
		{
			CharacterManager.Inst.EquippedAllyPrefab = GetSelectedAlly(num).CurrentLevel.LoadPrefab();
			CharacterManager.Inst.EquippedAllyCharacter = CharacterManager.Inst.EquippedAllyPrefab.GetComponent<Character>();
			CharacterManager.Inst.RefreshAllAllyStats();

			if(currentAllyVariantLevel.HasValue)
				currentAllyVariantLevel.Value.UnloadPrefab();
		}
		else
		{
			CharacterManager.Inst.EquippedAllyPrefab = null;
			CharacterManager.Inst.EquippedAllyCharacter = null;
			CharacterManager.Inst.RefreshAllAllyStats();
		}
	}

	// returns the number of selected allies
	public static int GetNumSelectedAllies()
	{
		var count = 0;
		for(var i = 0; i < 3; ++i)
		{
			if(CheckSelectedAlly(i) && i < ((CombatSegment)Levels.Inst.CurrentSegment).numAllies)
				count++;
			else
				return count;
		}

		return count;
	}

	public static int GetAllyLevel(string allyCode)
	{
		return PlayerPrefs.GetInt(allyCode + "_Level", 0);
	}

	public static void SetAllyLevel(string allyCode, int level)
	{
		PlayerPrefs.SetInt(allyCode + "_Level", level);
	}

	public static void LevelUpAlly(string allyCode)
	{
		var variant = CharacterManager.AllyLookup[allyCode];
		// deduct gold
		Store.Inst.Charge(Currency.Coins, variant.CurrentLevel.evoCost, true);

		// update resources
		UpsightJalrovex.SpendResources("allyEvolve_" + variant.code + "_" + (variant.CurrentLevelNum + 1), UpsightJalrovex.ResourceType.Coins, variant.CurrentLevel.evoCost);

		var currentLevel = GetAllyLevel(allyCode);
		UpsightJalrovex.OrigamiEvolutionAttempt(UpsightJalrovex.OrigamiEvolutionResult.Success, allyCode, currentLevel);
		SetAllyLevelProgress(allyCode, GetAllyLevelProgress(allyCode) - CharacterManager.AllyLookup[allyCode].CurrentLevel.dupesForLevel);
		PlayerPrefs.SetInt(allyCode + "_Level", currentLevel + 1);

		ApplyPendingCharacterDuplicates();
	}

	public static int GetAllyLevelProgress(string allyCode)
	{
		return PlayerPrefs.GetInt(allyCode + "_Progress", 0);
	}

	public static void SetAllyLevelProgress(string allyCode, int progress)
	{
		PlayerPrefs.SetInt(allyCode + "_Progress", progress);
	}

	public static void IncrementAllyLevelProgress(string allyCode)
	{
		PlayerPrefs.SetInt(allyCode + "_Progress", GetAllyLevelProgress(allyCode) + 1);
	}

	public static bool IsCaptured(string allyCode)
	{
		return PlayerPrefs.GetInt(allyCode + "_Captured", 0) == 1;
	}

	public static void SetCaptured(string allyCode, bool captured = true)
	{
		PlayerPrefs.SetInt(allyCode + "_Captured", captured ? 1 : 0);
	}

	public static bool IsAllyAvailableForUnlock(string allyCode)
	{
		if(CharacterManager.AllyLookup != null && StoryLevel < CharacterManager.AllyLookup[allyCode].unlockStoryLevel)
			return false;

		return PlayerPrefs.GetInt(allyCode + "_AvailableForUnlock", 0) == 1;
	}

	public static void SetAllyAvailableForUnlock(string allyCode, bool available = true)
	{
		PlayerPrefs.SetInt(allyCode + "_AvailableForUnlock", available ? 1 : 0);
	}

	public static int AlliesCollected
	{
		get { return PlayerPrefs.GetInt("AlliesCollected", 0); }
		set { PlayerPrefs.SetInt("AlliesCollected", value); }
	}

	public void IncrementStory()
	{
		Game.Inst.SetStars();

		if(Game.CurrentMapNode.LevelNumber == StoryLevel)
		{
			StoryLevel++;

			//Upsight level completion for gates. totalSpend is the users current spend
			//level_number is the level the user has just beaten.
			// LevelXCompleteDate ids are the dates when users complete levels 1, 10 & 35
			// LevelXCompleteSessions ids are the sessions when users complete level
			switch(StoryLevel)
			{
			case 1: //gate1
				Level1CompleteDate = System.DateTime.Now;
				Level1CompleteSessions = SaveData.TotalSessions;
				Level1TotalSpend = SaveData.TotalSpend;
				break;
			case 10: //gate10
				Level10CompleteDate = System.DateTime.Now;
				Level10CompleteSessions = SaveData.TotalSessions;
				Level10TotalSpend = SaveData.TotalSpend;


				if(FppPurchase)
				{
					// Level 11 and 12 rewards start being given, bonus icons are on by default
					var origamisToStart = new string[] {"A08F", "A10W"};
					foreach(var code in origamisToStart)
					{
						if(IsCaptured(code))
						{
							// If already captured, give bonus icon
							SetAllyLevelProgress(code, GetAllyLevelProgress(code) + 1);
						} else
						{
							SetCaptured(code);
						}
					}
				}

				break;
			case 35: //gate35
				Level35CompleteDate = System.DateTime.Now;
				Level35CompleteSessions = SaveData.TotalSessions;
				Level35TotalSpend = SaveData.TotalSpend;
				break;
			}

			var dict = new Dictionary<string, object>
				{
					{ "level_number", StoryLevel }
				};
			Upsight.recordCustomEvent("level.firstbeaten", dict);

			if(Story.Inst.debugOverrideStoryLevel != 0)
				Story.Inst.debugOverrideStoryLevel++;

			var currentChapter = Levels.Inst.LevelToChapter(StoryLevel);
			if(currentChapter >= RemoteOTA.Inst.firstOtaChapterIndex && currentChapter != Levels.Inst.LevelToChapter(StoryLevel - 1))
				DownloadingNextChapter = true;
		}
	}

	#region Levels
	public static void SetStars(int stars)
	{
		PlayerPrefs.SetInt("LevelStars_" + Game.CurrentMapNode.LevelNumber, Mathf.Max(GetLevelStars(Game.CurrentMapNode.LevelNumber), stars));
	}

	public static int GetStars()
	{
		return PlayerPrefs.GetInt("LevelStars_" + Game.CurrentMapNode.LevelNumber, 0);
	}
	public static int GetLevelStars(int levelNum)
	{
		return PlayerPrefs.GetInt("LevelStars_" + levelNum, 0);
	}
	#endregion

	#region Origami

	public static Rarity GetOrigamiLevelCurrentRarity(int levelNum)
	{
		return (Rarity) PlayerPrefs.GetInt("OrigamiLevelCurrentRarity_" + levelNum, 0);
	}

	public static void IncrementOrigamiLevelRarity()
	{
		PlayerPrefs.SetInt("OrigamiLevelCurrentRarity_" + Levels.Inst.CurrentLevel.number, ((int) GetOrigamiLevelCurrentRarity(Levels.Inst.CurrentLevel.number) + 1) % 4);
	}

    static string PendingOrigamiDupes
        {
        get {
                return PlayerPrefs.GetString("PendingOrigamiDupes", string.Empty);
            }

        set {
                PlayerPrefs.SetString("PendingOrigamiDupes", value);
            }
        }

	public static void AddPendingOrigamiDuplicate(string code)
	{
		PendingOrigamiDupes += code + ",";
	}

	public static void ApplyPendingCharacterDuplicates()
	{
		// Needs to apply any character duplicates in the duplicate queue.
		// Any duplicates it can't apply, remove any instances of it from the list, and then reinstate.
		List<string> entries = new List<string>(PendingOrigamiDupes.Split(','));
		if(entries.Count > 0)
		{
			for(int i = entries.Count - 1; i >= 0; --i)
			{
				if(CharacterManager.AllyLookup.ContainsKey(entries[i]) && !CharacterManager.AllyLookup[entries[i]].IsReadyForEvo) // Ensure ally exists & ensure not ready for evo
				{
					SetAllyLevelProgress(entries[i], GetAllyLevelProgress(entries[i]) + 1);
					entries.RemoveAt(i);
				}
			}
		}

		PendingOrigamiDupes = string.Empty;
		foreach(var entry in entries)
		{
			if(entry != string.Empty)
				PendingOrigamiDupes += entry + ",";
		}
	}

	public static int GetPendingCharacterDuplicates(string code)
	{
		int count = 0;
		List<string> entries = new List<string>(PendingOrigamiDupes.Split(','));
		if(entries.Count > 0)
		{
			for(int i = entries.Count - 1; i >= 0; --i)
			{
				if(entries[i] == code)
					count++;
			}
		}

		return count;
	}

    static string PendingOrigamiRewards
        {
        get {
                return PlayerPrefs.GetString("PendingOrigamiRewards", string.Empty).TrimStart(',');
            }

        set {
                PlayerPrefs.SetString("PendingOrigamiRewards", value.TrimStart(','));
            }
        }

	public static void AddPendingOrigamiReward(string code)
	{
		if(code != string.Empty)
			PendingOrigamiRewards += code + ",";
	}

	public static string GetNextPendingReward()
	{
		var strings = PendingOrigamiRewards.Split(',');
		return strings[0] == string.Empty ? null : strings[0];
	}

	public static void ConsumeNextPendingReward()
	{
		var strings = PendingOrigamiRewards.Split(',');
		var result = string.Empty;
		for(var i = 1; i < strings.Length; ++i)
		{
			if(strings[i] != string.Empty)
				result += strings[i] + ',';
		}
		PendingOrigamiRewards = result;
	}

	public static bool PendingOrigamiReward
	{
		get
		{
			var strings = PendingOrigamiRewards.Split(',');
			return strings.Length > 0 && strings[0] != string.Empty;
		}
	}
	#endregion

	#region Items
	public static int GetItemQty(string itemCode)
	{
		return PlayerPrefs.GetInt(itemCode + "_Qty", 0);
	}

	public static void AddItemQty(string itemCode, int qty = 1)
	{
		PlayerPrefs.SetInt(itemCode + "_Qty", GetItemQty(itemCode) + qty);
	}
	#endregion

	public static int GetHiScore(int levelNumber)
	{
		return PlayerPrefs.GetInt("HiScore" + levelNumber, 0);
	}

	public static void SetHiScore(int levelNumber, int score)
	{
		PlayerPrefs.SetInt("HiScore" + levelNumber, score);
	}

	public static bool HasTutorialShown(int levelNumber)
	{
		return PlayerPrefs.GetInt("TutorialShown" + levelNumber, 0) == 1;
	}

	public static void TutorialShown(int levelNumber)
#if UNITY_EDITOR
	{
		if(!Dev.ShowTutorials)
			PlayerPrefs.SetInt("TutorialShown" + levelNumber, 1);
	}

#else
	{
		PlayerPrefs.SetInt("TutorialShown" + levelNumber, 1);
	}
#endif

	public static bool HasMenuTutorialShown(int levelNumber)
	{
		return PlayerPrefs.GetInt("MenuTutorialShown" + levelNumber, 0) == 1;
	}

	public static void MenuTutorialShown(int levelNumber)
#if UNITY_EDITOR
	{
		if(!Dev.ShowTutorials)
			PlayerPrefs.SetInt("MenuTutorialShown" + levelNumber, 1);
	}
#else
	{
		PlayerPrefs.SetInt("MenuTutorialShown" + levelNumber, 1);
	}
#endif

	public static bool HasMenuTutorialShown(string type)
	{
		return PlayerPrefs.GetInt("MenuTutorialShown" + type, 0) == 1;
	}

	public static void MenuTutorialShown(string type)
#if UNITY_EDITOR
	{
		if(!Dev.ShowTutorials)
			PlayerPrefs.SetInt("MenuTutorialShown" + type, 1);
	}
#else
	{
		PlayerPrefs.SetInt("MenuTutorialShown" + type, 1);
	}
#endif

	public static bool IsRewardGiven()
	{
		return PlayerPrefs.GetInt("RewardGiven" + StoryLevel, 0) == 1;
	}

	public static void RewardGiven()
	{
		PlayerPrefs.SetInt("RewardGiven" + StoryLevel, 1);
	}

	public static bool Match4PositionForced
	{
		get { return PlayerPrefs.GetInt("Match4PositionForced", 0) == 1; }
		set { PlayerPrefs.SetInt("Match4PositionForced", value ? 1 : 0); }
	}

	public static bool Match5PositionForced
	{
		get { return PlayerPrefs.GetInt("Match5PositionForced", 0) == 1; }
		set { PlayerPrefs.SetInt("Match5PositionForced", value ? 1 : 0); }
	}
	public static bool MatchTPositionForced
	{
		get { return PlayerPrefs.GetInt("MatchTPositionForced", 0) == 1; }
		set { PlayerPrefs.SetInt("MatchTPositionForced", value ? 1 : 0); }
	}
	public static bool MatchLPositionForced
	{
		get { return PlayerPrefs.GetInt("MatchLPositionForced", 0) == 1; }
		set { PlayerPrefs.SetInt("MatchLPositionForced", value ? 1 : 0); }
	}
}
