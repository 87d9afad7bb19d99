/*
 * Sends game analytics to Upsight as user attributes and as custom events, each event built as a
 * string-keyed dictionary and passed to Upsight.recordCustomEvent. The MonoBehaviour part seeds
 * retention and spend attributes from SaveData and a PlayerPrefs install date in Start, registers
 * for push, and records a cold-boot open; OnApplicationPause then records each resume or close and
 * changes push registration. Most other members are static calls from game code. The download
 * milestones share static progress state that AppPackageDownloadBegin must set first. The
 * attribution check waits for the AppsFlyer callback before setting the RewardSource pref, and the
 * _Old level events all reuse the parameters that ShowLevelIntroScreen_Old stores.
 */
using UnityEngine;
using System.Collections.Generic;

public class UpsightJalrovex : MonoBehaviour
{
    /// <summary>
    /// Download tracking state is shared by AppPackageDownloadBegin, AppPackageDownloadProgress and
    /// _AppPackageDownloadProgress. Because it is static, one download is tracked at a time across
    /// all instances.
    /// </summary>
    private static System.DateTime downloadStartTime;
    private static bool isFirstDownload;
    /// <summary>
    /// Gates AppPackageDownloadProgress: it is set by Begin and cleared once the 100% milestone
    /// fires.
    /// </summary>
    private static bool isDownloading;
    /// <summary>
    /// When true, OnApplicationPause leaves push registration alone until
    /// SaveData.NotificationRequested is set. Start registers regardless of this flag.
    /// </summary>
    public bool disableNotificationsUntilNufRequested = true;
    /// <summary>
    /// Holds the last progress value seen, expected in 0..1. A milestone fires when a new value
    /// crosses it from below.
    /// </summary>
    private static float downloadProgress = 0;

    public static bool DvdLink { get; set; }

    /// <summary>
    /// Runs in this order: store or read the install date, push the user attributes, register for
    /// push, refresh the card count, then record the cold-boot open.
    /// </summary>
    public void Start()
    {
        // Only on the first launch is the current time stored, so every later launch measures days
        // from that moment.
        if (!PlayerPrefs.HasKey("install_date"))
        {
            PlayerPrefs.SetString("install_date", System.DateTime.Now.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        // The stored value is written and parsed in the invariant culture, so a culture change
        // between launches reads it the same.
        var installDate = System.DateTime.Parse(PlayerPrefs.GetString("install_date"), System.Globalization.CultureInfo.InvariantCulture);
        // Counts whole days since install, because TimeSpan.Days truncates. For example, 3 days 20
        // hours since install gives 3.
        Upsight.setUserAttributeInt("player_retention_installdays", (System.DateTime.Now - installDate).Days);

        // A default DateTime means no purchase has been recorded. It is sent as -1 instead of a
        // day count measured from DateTime.MinValue.
        Upsight.setUserAttributeInt("player_last_purchase_days", SaveData.LastIapPurchase == default(System.DateTime) ? -1 : (System.DateTime.Now - SaveData.LastIapPurchase).Days);
        Upsight.setUserAttributeFloat("player_lifetime_total_spend", SaveData.TotalSpend);
        // Milestone days are sent only once StoryLevel has reached that level, and -1 means not
        // reached. For example, StoryLevel 5 gives a day count for level 1 but -1 for levels 10
        // and 35. Session counts and spend are sent unconditionally.
        Upsight.setUserAttributeInt("player_level1_installdays", SaveData.StoryLevel < 1 ? -1 : (System.DateTime.Now - SaveData.Level1CompleteDate).Days);
        Upsight.setUserAttributeInt("player_level1_sessioncount", SaveData.Level1CompleteSessions);
        Upsight.setUserAttributeFloat("player_level1_totalspend", SaveData.Level1TotalSpend);
        Upsight.setUserAttributeInt("player_level10_installdays", SaveData.StoryLevel < 10 ? -1 : (System.DateTime.Now - SaveData.Level10CompleteDate).Days);
        Upsight.setUserAttributeInt("player_level10_sessioncount", SaveData.Level10CompleteSessions);
        Upsight.setUserAttributeFloat("player_level10_totalspend", SaveData.Level10TotalSpend);
        Upsight.setUserAttributeInt("player_level35_installdays", SaveData.StoryLevel < 35 ? -1 : (System.DateTime.Now - SaveData.Level35CompleteDate).Days);
        Upsight.setUserAttributeInt("player_level35_sessioncount", SaveData.Level35CompleteSessions);
        Upsight.setUserAttributeFloat("player_level35_totalspend", SaveData.Level35TotalSpend);

        Debug.Log("Upsight: registerForPushNotifications");
        Upsight.registerForPushNotifications();

        // Sets the collected-cards attribute, which falls back to 0 if CharacterManager is not
        // ready yet.
        UpdateUserInventoryAttributes();

        // Passing false marks a cold boot; OnApplicationPause passes true when the app resumes.
        AppOpened(false);
    }


    /// <summary>
    /// Records sessions.app_opened with isResume sent as the text "resume" or "coldBoot", not as a
    /// bool.
    /// </summary>
    public static void AppOpened(bool isResume)
    {
        const string EVENT_NAME = "sessions.app_opened";

        var eventDict = new Dictionary<string, object>();
        eventDict.Add("isResume", isResume ? "resume" : "coldBoot");

        Upsight.recordCustomEvent(EVENT_NAME, eventDict);
    }

    /// <summary>
    /// Records a parameterless close event; OnApplicationPause calls it when the app goes to the
    /// background.
    /// </summary>
    public static void AppClosed()
    {
        const string EVENT_NAME = "sessions.app_close";

        Upsight.recordCustomEvent(EVENT_NAME, new Dictionary<string, object>());
    }

    /// <summary>
    /// Records the first-launch event at most once per PlayerPrefs store: the pref reads 1 when
    /// missing and is set to 0 after sending.
    /// </summary>
    public void AppFirstLaunched()
    {
        if (PlayerPrefs.GetInt("analytics_first_launch", 1) == 1)
        {
            Upsight.recordCustomEvent("newuser.first_launch_process_complete", new Dictionary<string, object>());
            PlayerPrefs.SetInt("analytics_first_launch", 0);
        }
    }

    /// <summary>
    /// Must be called before AppPackageDownloadProgress. It resets the progress to 0 and arms
    /// isDownloading, so a new download can report all four milestones again.
    /// </summary>
    public static void AppPackageDownloadBegin(bool firstDownload)
    {
        isFirstDownload = firstDownload;
        isDownloading = true;
        downloadStartTime = System.DateTime.Now;
        downloadProgress = 0;

        const string EVENT_NAME = "download_started";

        var eventDict = new Dictionary<string, object>();
        eventDict.Add("is_first_download", firstDownload);

        Upsight.recordCustomEvent(EVENT_NAME, eventDict);
    }

    /// <summary>
    /// Each 25% milestone fires when progress crosses it from below, and each check is independent.
    /// For example, going from 0.2 to 0.8 sends the 25%, 50% and 75% events in one call. Calls
    /// before Begin, or after 100%, do nothing.
    /// </summary>
    public static void AppPackageDownloadProgress(float progress)
    {
        if (isDownloading)
        {
            if (progress >= 0.25f && downloadProgress < 0.25f)
            {
                _AppPackageDownloadProgress("download_25Percent");
            }
            if (progress >= 0.50f && downloadProgress < 0.50f)
            {
                _AppPackageDownloadProgress("download_50Percent");
            }
            if (progress >= 0.75f && downloadProgress < 0.75f)
            {
                _AppPackageDownloadProgress("download_75Percent");
            }
            // Clearing the flag here means later calls send nothing until the next
            // AppPackageDownloadBegin.
            if (progress >= 1f && downloadProgress < 1f)
            {
                _AppPackageDownloadProgress("download_100Percent");
                isDownloading = false;
            }

            // Stored after the checks so the next call compares against it. If a lower value is
            // stored, a milestone can fire again on the next rise, as in 0.6, 0.3, 0.6 sending 50%
            // twice.
            downloadProgress = progress;
        }
    }

    /// <summary>
    /// Sends a milestone event with the whole seconds elapsed since AppPackageDownloadBegin.
    /// Duration keeps the span non-negative, and the int cast truncates, so 12.9 s is sent as 12.
    /// </summary>
    private static void _AppPackageDownloadProgress(string eventName)
    {
        int downloadTime = 0;

        var timeSpent = System.DateTime.Now - downloadStartTime;

        downloadTime = (int)timeSpent.Duration().TotalSeconds;

        var eventDict = new Dictionary<string, object>();
        eventDict.Add("is_first_download", isFirstDownload);
        eventDict.Add("download_sec_elapsed", downloadTime);

        Upsight.recordCustomEvent(eventName, eventDict);
    }

    private struct AppFlyerConversionData
    {
        public string af_status; // "Non-organic"/ "Organic"
        public string af_message; // The error message
    }

    /// <summary>
    /// Holds the raw string from didReceiveConversionData, which OnAwakeAttributionCheck reads once
    /// callbackRecieved is set.
    /// </summary>
    private static string conversionDataCopy;

    /// <summary>
    /// Stores the level parameters from ShowLevelIntroScreen_Old, which the other _Old events send
    /// or copy. It stays null until that method runs.
    /// </summary>
    private static Dictionary<string, object> basicLevelData;

    /// <summary>
    /// Stores the raw attribution string as a user attribute, then sets the RewardSource pref from
    /// a case-insensitive substring match.
    /// </summary>
    public static void SetAppConversionData(string conversionData)
    {
        Debug.Log("AttributionCheck, data:" + conversionData);
        Upsight.setUserAttributeString("player_attribution_source", conversionData);

        if (conversionData.ToLower().Contains("facebook"))
        {
            PlayerPrefs.SetString("RewardSource", "Facebook");
            Debug.Log("TheAttributionHAsBeenSetByUpsight_FACEBOOK");
        }
        // Checked after the facebook match, so a string containing both words leaves RewardSource
        // as Fandango.
        if (conversionData.ToLower().Contains("fandango"))
        {
            PlayerPrefs.SetString("RewardSource", "Fandango");
            Debug.Log("TheAttributionHAsBeenSetByUpsight_FANDANGO");
        }
    }

    public static void SetAppConnectedToFacebook(bool connected)
    {
        Upsight.setUserAttributeBool("player_social_facebookconnect", connected);
    }

    /// <summary>
    /// Only ever sets this attribute to true; nothing in this class clears it.
    /// </summary>
    public static void SetUserLinkedToDvd()
    {
        Upsight.setUserAttributeBool("dvd_link_click", true);
    }

    /// <summary>
    /// Unity calls this with paused true when the app goes to the background and false when it
    /// returns.
    /// </summary>
    private void OnApplicationPause(bool paused)
    {
        if (!paused)
        {
            AppOpened(true);
            // Push registration changes only if notifications were requested or the gate flag is
            // off. On resume the app unregisters, and on pause it registers.
            if (SaveData.NotificationRequested || !disableNotificationsUntilNufRequested)
            {
                Debug.Log("Upsight: unregisterForPushNotifications");
                Upsight.unregisterForPushNotifications();
            }

            // Requests fresh conversion data on every resume, then starts the coroutine that waits
            // for didReceiveConversionData before reading the result.
            AppsFlyer.loadConversionData("StartUp", "didReceiveConversionData", "didReceiveConversionDataWithError");
            StartCoroutine(OnAwakeAttributionCheck());
        }
        else
        {
            AppClosed();
            if (SaveData.NotificationRequested || !disableNotificationsUntilNufRequested)
            {
                Debug.Log("Upsight: registerForPushNotifications");
                Upsight.registerForPushNotifications();
            }
        }
    }

    /// <summary>
    /// Set by didReceiveConversionData and cleared by OnAwakeAttributionCheck. It is instance
    /// state, so the callback must reach this same component.
    /// </summary>
    private bool callbackRecieved;

    /// <summary>
    /// AppsFlyer's answer to the request made on resume, sent by name to this object ("StartUp").
    /// </summary>
    private void didReceiveConversionData(string conversionData)
    {
        conversionDataCopy = conversionData;
        callbackRecieved = true;
    }

    /// <summary>
    /// Waits every frame until didReceiveConversionData sets callbackRecieved, then clears it so
    /// the next resume waits again.
    /// </summary>
    public System.Collections.IEnumerator OnAwakeAttributionCheck()
    {
        while (!callbackRecieved)
        {
            yield return null;
        }
        callbackRecieved = false;

        // Uses the same matching as SetAppConversionData, so fandango is checked last and wins
        // when both words appear.
        if (conversionDataCopy.ToLower().Contains("facebook"))
        {
            PlayerPrefs.SetString("RewardSource", "Facebook");
            Debug.Log("TheAttributionHAsBeenSetByUpsight_FACEBOOK");
        }
        if (conversionDataCopy.ToLower().Contains("fandango"))
        {
            PlayerPrefs.SetString("RewardSource", "Fandango");
            Debug.Log("TheAttributionHAsBeenSetByUpsight_FANDANGO");
        }

    }

    /// <summary>
    /// OpenChest sends these names as box_type via ToString, so renaming a member changes the
    /// reported value.
    /// </summary>
    public enum ChestType
    {
        Simple,
        Crafted,
        Ornate,
        Epic
    }

    /// <summary>
    /// These names are sent as source_name or method text. ClaimedEasterOffer also parses
    /// EasterOffer1 and EasterOffer2 by name, so those two must keep their spelling.
    /// </summary>
    public enum OrigamiCaptureSource
    {
        BoxTimerElapse,
        BoxTimerGems,
        StoreCoins,
        StoreGems,
        StoreFreeBox,
        Facebook,
        Fandango,
        StarterPack,
        OrigamiLevel,
        AdventurePack,
        LegendaryPack,
        DestinyPack,
        DailyStore,
        BeetlePack,
        MonkeyPack,
        EasterOffer1,
        EasterOffer2,
        StarterKicker,
        BeetleKicker,
        MonkeyKicker,
        RewardsPopupButton

    }

    /// <summary>
    /// The three PurchaseAttempt methods send this as purchase_result text.
    /// </summary>
    public enum PurchaseResult
    {
        Success,
        Failed,
        Cancelled,
        CantAfford
    }

    /// <summary>
    /// GainResources and SpendResources send this as resource_type text.
    /// </summary>
    public enum ResourceType
    {
        Coins,
        Gems,
        Paper,
        PowerUp1,
        Powerup2,
        Powerup3,
        BoxTier1,
        BoxTier2,
        BoxTier3,
        BoxTier4,
    }

    /// <summary>
    /// LevelPowerUpUsed and UsePowerUp_Old send this as powerup_name text.
    /// </summary>
    public enum PowerUpType
    {
        Slice,
        Bomb,
        Extension
    }

    /// <summary>
    /// OrigamiEvolutionAttempt sends this as the result text.
    /// </summary>
    public enum OrigamiEvolutionResult
    {
        Success,
        CantAfford
    }

    /// <summary>
    /// Used only by ShowLevelIntroScreen_Old, which sends it as level_type.
    /// </summary>
    public enum LevelType
    {
        Highscore,
        Origami
    }

    /// <summary>
    /// LevelEnded sends this as result text, and LevelCompleted_Old uses it to pick the event name.
    /// </summary>
    public enum LevelCompletionType
    {
        Won,
        Lost,
        Quit
    }

    /// <summary>
    /// Used only by ShowLevelIntroScreen_Old, which sends it as level_difficulty.
    /// </summary>
    public enum LevelDifficulty
    {
        Easy,
        Medium,
        Hard
    }

    /// <summary>
    /// LevelSuperAttackUsed sends this as user text.
    /// </summary>
    public enum SpecialAttackUser
    {
        Player,
        Enemy
    }

    public static void OpenFreeChest()
    {
        Upsight.recordCustomEvent("store.freeChest.open", new Dictionary<string, object>());
    }

    /// <summary>
    /// Tags the box opening with the player's current SaveData.StoryLevel, not with a level passed
    /// in.
    /// </summary>
    public static void OpenChest(ChestType type, OrigamiCaptureSource method)
    {
        const string EVENT_NAME = "econ.box.open";

        var eventDict = new Dictionary<string, object>();
        eventDict.Add("level_number", SaveData.StoryLevel);
        eventDict.Add("box_type", type.ToString());
        eventDict.Add("method", method.ToString());

        Upsight.recordCustomEvent(EVENT_NAME, eventDict);
    }

    /// <summary>
    /// Matches the gem and coin variants except for the event name and the product_name key;
    /// screen_name is always "store".
    /// </summary>
    public static void PurchaseAttemptIAP(string itemID, PurchaseResult result)
    {
        const string EVENT_NAME = "store.purchaseAttempt";

        var eventDict = new Dictionary<string, object>();
        eventDict.Add("product_name", itemID);
        eventDict.Add("purchase_result", result.ToString());
        eventDict.Add("screen_name", "store");

        Upsight.recordCustomEvent(EVENT_NAME, eventDict);
    }

    public static void PurchaseAttemptGems(string itemID, PurchaseResult result)
    {
        const string EVENT_NAME = "store.buyWithGemsAttempt";

        var eventDict = new Dictionary<string, object>();
        eventDict.Add("item_name", itemID);
        eventDict.Add("purchase_result", result.ToString());
        eventDict.Add("screen_name", "store");

        Upsight.recordCustomEvent(EVENT_NAME, eventDict);
    }

    public static void PurchaseAttemptCoins(string itemID, PurchaseResult result)
    {
        const string EVENT_NAME = "store.buyWithCoinsAttempt";

        var eventDict = new Dictionary<string, object>();
        eventDict.Add("item_name", itemID);
        eventDict.Add("purchase_result", result.ToString());
        eventDict.Add("screen_name", "store");

        Upsight.recordCustomEvent(EVENT_NAME, eventDict);
    }

    /// <summary>
    /// Records the gain with the quantity as a string, then refreshes the collected-cards
    /// attribute, so every gain also updates that attribute.
    /// </summary>
    public static void GainResources(string source, ResourceType type, int amount)
    {
        const string EVENT_NAME = "econ.resources_gained";

        var eventDict = new Dictionary<string, object>();
        eventDict.Add("source", source);
        eventDict.Add("resource_type", type.ToString());
        eventDict.Add("resource_quantity", amount.ToString());

        Upsight.recordCustomEvent(EVENT_NAME, eventDict);

        UpdateUserInventoryAttributes();
    }

    /// <summary>
    /// Mirrors GainResources for spending: product_purchased names the item, and the card count is
    /// refreshed afterwards.
    /// </summary>
    public static void SpendResources(string itemID, ResourceType type, int amount)
    {
        const string EVENT_NAME = "econ.resources_spent";

        var eventDict = new Dictionary<string, object>();
        eventDict.Add("product_purchased", itemID);
        eventDict.Add("resource_type", type.ToString());
        eventDict.Add("resource_quantity", amount.ToString());

        Upsight.recordCustomEvent(EVENT_NAME, eventDict);

        UpdateUserInventoryAttributes();
    }

    public static void EnergyExhausted()
    {
        const string EVENT_NAME = "econ.energy_exhausted";

        var eventDict = new Dictionary<string, object>();
        eventDict.Add("level_number", SaveData.StoryLevel);

        Upsight.recordCustomEvent(EVENT_NAME, eventDict);
    }

    /// <summary>
    /// heroCode must be a key in CharacterManager.AllyLookup. tier is the rarity plus one, so
    /// rarity 0 is sent as tier 1.
    /// </summary>
    public static void OrigamiCaptured(string heroCode, OrigamiCaptureSource source)
    {
        Debug.Log("Capture code: " + heroCode + ", source: " + source.ToString());

        const string EVENT_NAME = "econ.origami.earned";

        var eventDict = new Dictionary<string, object>();
        eventDict.Add("hero_code", heroCode);
        eventDict.Add("source_name", source.ToString());
        eventDict.Add("tier", CharacterManager.AllyLookup[heroCode].rarity + 1);
        eventDict.Add("element", CharacterManager.AllyLookup[heroCode].element.ToString());

        Upsight.recordCustomEvent(EVENT_NAME, eventDict);
    }

    public static void OrigamiEvolutionReady(string heroCode)
    {
        const string EVENT_NAME = "econ.origami.evolution_ready";

        var eventDict = new Dictionary<string, object>();
        eventDict.Add("hero_code", heroCode);
        eventDict.Add("tier", CharacterManager.AllyLookup[heroCode].rarity + 1);
        eventDict.Add("element", CharacterManager.AllyLookup[heroCode].element.ToString());

        Upsight.recordCustomEvent(EVENT_NAME, eventDict);
    }

    /// <summary>
    /// Builds the before and after codes from the ally code and level; for example, A08F at level 2
    /// gives A08F_level_2 and A08F_level_3. The event is sent for both Success and CantAfford.
    /// </summary>
    public static void OrigamiEvolutionAttempt(OrigamiEvolutionResult result, string allyCode, int currentLevel)
    {
        const string EVENT_NAME = "econ.origami.evolution_upgrade_attempted";

        string heroCodePre = allyCode + "_level_" + currentLevel.ToString();
        string heroCodePost = allyCode + "_level_" + (currentLevel + 1).ToString();

        var eventDict = new Dictionary<string, object>();
        eventDict.Add("result", result.ToString());
        eventDict.Add("hero_code_pre", heroCodePre);
        eventDict.Add("hero_code_post", heroCodePost);
        eventDict.Add("tier", CharacterManager.AllyLookup[allyCode].rarity + 1);
        eventDict.Add("element", CharacterManager.AllyLookup[allyCode].element.ToString());

        Upsight.recordCustomEvent(EVENT_NAME, eventDict);
    }

    /// <summary>
    /// tier arrives zero-based and is sent one-based as a string; for example, 0 becomes "1".
    /// </summary>
    public static void PouchOpened(int tier)
    {
        const string EVENT_NAME = "econ.pouch.opened";

        var eventDict = new Dictionary<string, object>();
        eventDict.Add("tier", (tier + 1).ToString());

        Upsight.recordCustomEvent(EVENT_NAME, eventDict);
    }

    /// <summary>
    /// Uses the same one-based tier text as PouchOpened.
    /// </summary>
    public static void GachaTimerStarted(int tier)
    {
        const string EVENT_NAME = "econ.box.timer_started";

        var eventDict = new Dictionary<string, object>();
        eventDict.Add("tier", (tier + 1).ToString());

        Upsight.recordCustomEvent(EVENT_NAME, eventDict);
    }

    /// <summary>
    /// Single entry point for inventory attributes, called from Start, GainResources and
    /// SpendResources.
    /// </summary>
    private static void UpdateUserInventoryAttributes()
    {
        UpdateCharactersUnlocked();
    }

    /// <summary>
    /// Only an energy of exactly 0 records an event; any other value, including a negative one,
    /// sends nothing.
    /// </summary>
    public static void UpdateEnergy(int energy)
    {
        if (energy == 0)
        {
            EnergyExhausted();
        }
    }

    /// <summary>
    /// Sends 0 when CharacterManager or its lookup is not ready, so the attribute is set either
    /// way.
    /// </summary>
    public static void UpdateCharactersUnlocked()
    {
        if (CharacterManager.Inst != null && CharacterManager.AllyLookup != null)
        {
            Upsight.setUserAttributeInt("player_inventory_cardscollect", CharacterManager.Inst.AlliesUnlocked);
        }
        else
        {
            Upsight.setUserAttributeInt("player_inventory_cardscollect", 0);
        }
    }

    public static void TappedBuyTickets()
    {
        Upsight.recordCustomEvent("moreJalrovex.buyTicket.tap", new Dictionary<string, object>());
    }

    /// <summary>
    /// Records the claim, then logs fixed amounts: 300 coins, 100 gems, 3 PowerUp1 and ally A08F.
    /// Each GainResources call also refreshes the card count.
    /// </summary>
    public static void ClaimedFandango()
    {
        Upsight.recordCustomEvent("offers.fandango.claim", new Dictionary<string, object>());
        UpsightJalrovex.GainResources("Fandango", UpsightJalrovex.ResourceType.Coins, 300);
        UpsightJalrovex.GainResources("Fandango", UpsightJalrovex.ResourceType.Gems, 100);
        UpsightJalrovex.GainResources("Fandango", UpsightJalrovex.ResourceType.PowerUp1, 3);
        UpsightJalrovex.OrigamiCaptured("A08F", UpsightJalrovex.OrigamiCaptureSource.Fandango);
    }

    /// <summary>
    /// Has the same shape as ClaimedFandango, but the claim event is named "Facebook" and the ally
    /// is A08W.
    /// </summary>
    public static void ClaimedFacebook()
    {
        Upsight.recordCustomEvent("Facebook", new Dictionary<string, object>());
        UpsightJalrovex.GainResources("Facebook", UpsightJalrovex.ResourceType.Coins, 300);
        UpsightJalrovex.GainResources("Facebook", UpsightJalrovex.ResourceType.Gems, 100);
        UpsightJalrovex.GainResources("Facebook", UpsightJalrovex.ResourceType.PowerUp1, 3);
        UpsightJalrovex.OrigamiCaptured("A08W", UpsightJalrovex.OrigamiCaptureSource.Facebook);
    }

    /// <summary>
    /// Logs in this order: the claim, gems, one capture per ally code, coins, swords as PowerUp1,
    /// and one BoxTier1. Every ally code must be a key in AllyLookup.
    /// </summary>
    public static void ClaimedStarterPack(int gems, string[] allyCodes, int coins, int swords)
    {
        Upsight.recordCustomEvent("offers.starterpack.claim", new Dictionary<string, object>());

        UpsightJalrovex.GainResources("StarterPack", UpsightJalrovex.ResourceType.Gems, gems);
        foreach (var allyCode in allyCodes)
        {
            UpsightJalrovex.OrigamiCaptured(allyCode, UpsightJalrovex.OrigamiCaptureSource.StarterPack);
        }
        UpsightJalrovex.GainResources("StarterPack", UpsightJalrovex.ResourceType.Coins, coins);
        UpsightJalrovex.GainResources("StarterPack", UpsightJalrovex.ResourceType.PowerUp1, swords);
        UpsightJalrovex.GainResources("StarterPack", UpsightJalrovex.ResourceType.BoxTier1, 1);
    }

    /// <summary>
    /// Follows the same sequence as ClaimedStarterPack under the beetle event and source names.
    /// </summary>
    public static void ClaimedBeetlePack(int gems, string[] allyCodes, int coins, int swords)
    {
        Upsight.recordCustomEvent("offers.beetlepack.claim", new Dictionary<string, object>());

        UpsightJalrovex.GainResources("BeetlePack", UpsightJalrovex.ResourceType.Gems, gems);
        foreach (var allyCode in allyCodes)
        {
            UpsightJalrovex.OrigamiCaptured(allyCode, UpsightJalrovex.OrigamiCaptureSource.BeetlePack);
        }
        UpsightJalrovex.GainResources("BeetlePack", UpsightJalrovex.ResourceType.Coins, coins);
        UpsightJalrovex.GainResources("BeetlePack", UpsightJalrovex.ResourceType.PowerUp1, swords);
        UpsightJalrovex.GainResources("BeetlePack", UpsightJalrovex.ResourceType.BoxTier1, 1);
    }

    /// <summary>
    /// Follows the same sequence as ClaimedStarterPack under the monkey event and source names.
    /// </summary>
    public static void ClaimedMonkeyPack(int gems, string[] allyCodes, int coins, int swords)
    {
        Upsight.recordCustomEvent("offers.monkeypack.claim", new Dictionary<string, object>());

        UpsightJalrovex.GainResources("MonkeyPack", UpsightJalrovex.ResourceType.Gems, gems);
        foreach (var allyCode in allyCodes)
        {
            UpsightJalrovex.OrigamiCaptured(allyCode, UpsightJalrovex.OrigamiCaptureSource.MonkeyPack);
        }
        UpsightJalrovex.GainResources("MonkeyPack", UpsightJalrovex.ResourceType.Coins, coins);
        UpsightJalrovex.GainResources("MonkeyPack", UpsightJalrovex.ResourceType.PowerUp1, swords);
        UpsightJalrovex.GainResources("MonkeyPack", UpsightJalrovex.ResourceType.BoxTier1, 1);
    }

    /// <summary>
    /// Logs one Crafted and one Ornate chest opening, then the resources, with blasts counted as
    /// Powerup3 and one box each of tiers 2 and 3.
    /// </summary>
    public static void ClaimedAdventurePack(int gems, string allyCode, int coins, int blasts)
    {
        Upsight.recordCustomEvent("offers.adventurepack.claim", new Dictionary<string, object>());

        UpsightJalrovex.OpenChest(UpsightJalrovex.ChestType.Crafted, UpsightJalrovex.OrigamiCaptureSource.AdventurePack);
        UpsightJalrovex.OpenChest(UpsightJalrovex.ChestType.Ornate, UpsightJalrovex.OrigamiCaptureSource.AdventurePack);
        UpsightJalrovex.GainResources("AdventurePack", UpsightJalrovex.ResourceType.Gems, gems);
        UpsightJalrovex.GainResources("AdventurePack", UpsightJalrovex.ResourceType.Coins, coins);
        UpsightJalrovex.GainResources("AdventurePack", UpsightJalrovex.ResourceType.Powerup3, blasts);
        UpsightJalrovex.GainResources("AdventurePack", UpsightJalrovex.ResourceType.BoxTier2, 1);
        UpsightJalrovex.GainResources("AdventurePack", UpsightJalrovex.ResourceType.BoxTier3, 1);
    }

    /// <summary>
    /// Logs two Crafted chests and one Epic chest, then the resources, with helms counted as
    /// Powerup2, 2 BoxTier2 and 1 BoxTier4.
    /// </summary>
    public static void ClaimedLegendaryPack(int gems, string allyCode, int coins, int helms)
    {
        Upsight.recordCustomEvent("offers.legendarypack.claim", new Dictionary<string, object>());

        UpsightJalrovex.OpenChest(UpsightJalrovex.ChestType.Crafted, UpsightJalrovex.OrigamiCaptureSource.LegendaryPack);
        UpsightJalrovex.OpenChest(UpsightJalrovex.ChestType.Crafted, UpsightJalrovex.OrigamiCaptureSource.LegendaryPack);
        UpsightJalrovex.OpenChest(UpsightJalrovex.ChestType.Epic, UpsightJalrovex.OrigamiCaptureSource.LegendaryPack);
        UpsightJalrovex.GainResources("LegendaryPack", UpsightJalrovex.ResourceType.Gems, gems);
        UpsightJalrovex.GainResources("LegendaryPack", UpsightJalrovex.ResourceType.Coins, coins);
        UpsightJalrovex.GainResources("LegendaryPack", UpsightJalrovex.ResourceType.Powerup2, helms);
        UpsightJalrovex.GainResources("LegendaryPack", UpsightJalrovex.ResourceType.BoxTier2, 2);
        UpsightJalrovex.GainResources("LegendaryPack", UpsightJalrovex.ResourceType.BoxTier4, 1);
    }

    /// <summary>
    /// Logs four Crafted and two Epic chest openings, then gems, coins, 4 BoxTier2 and 2 BoxTier4.
    /// </summary>
    public static void ClaimedDestinyPack(int gems, int coins, int blasts)
    {
        Upsight.recordCustomEvent("offers.destinypack.claim", new Dictionary<string, object>());

        UpsightJalrovex.OpenChest(UpsightJalrovex.ChestType.Crafted, UpsightJalrovex.OrigamiCaptureSource.DestinyPack);
        UpsightJalrovex.OpenChest(UpsightJalrovex.ChestType.Crafted, UpsightJalrovex.OrigamiCaptureSource.DestinyPack);
        UpsightJalrovex.OpenChest(UpsightJalrovex.ChestType.Crafted, UpsightJalrovex.OrigamiCaptureSource.DestinyPack);
        UpsightJalrovex.OpenChest(UpsightJalrovex.ChestType.Crafted, UpsightJalrovex.OrigamiCaptureSource.DestinyPack);
        UpsightJalrovex.OpenChest(UpsightJalrovex.ChestType.Epic, UpsightJalrovex.OrigamiCaptureSource.DestinyPack);
        UpsightJalrovex.OpenChest(UpsightJalrovex.ChestType.Epic, UpsightJalrovex.OrigamiCaptureSource.DestinyPack);
        UpsightJalrovex.GainResources("DestinyPack", UpsightJalrovex.ResourceType.Gems, gems);
        UpsightJalrovex.GainResources("DestinyPack", UpsightJalrovex.ResourceType.Coins, coins);
        UpsightJalrovex.GainResources("DestinyPack", UpsightJalrovex.ResourceType.BoxTier2, 4);
        UpsightJalrovex.GainResources("DestinyPack", UpsightJalrovex.ResourceType.BoxTier4, 2);
    }

	/// <summary>
	/// offerNum forms both the event name and the capture source. Enum.Parse only finds
	/// EasterOffer1 or EasterOffer2, so with a non-empty allyCodes any other offerNum throws after
	/// the claim and gems are already recorded.
	/// </summary>
	public static void ClaimedEasterOffer(int offerNum, int gems, string[] allyCodes)
	{
		Upsight.recordCustomEvent("offers.easteroffer"+offerNum+".claim", new Dictionary<string, object>());

		UpsightJalrovex.GainResources("EasterOffer" + offerNum, UpsightJalrovex.ResourceType.Gems, gems);
		foreach (var allyCode in allyCodes)
		{
            UpsightJalrovex.OrigamiCaptured(allyCode, (UpsightJalrovex.OrigamiCaptureSource)System.Enum.Parse(typeof(UpsightJalrovex.OrigamiCaptureSource), "EasterOffer" + offerNum));
		}
	}

	/// <summary>
	/// The event name lowercases offerName, but the gain source keeps its case; for example,
	/// "Beetle" gives offers.beetlekicker.claim and source BeetleKicker.
	/// </summary>
	public static void ClaimedKickerOffer(string offerName, int gems)
	{
		Upsight.recordCustomEvent("offers." + offerName.ToLower() + "kicker.claim", new Dictionary<string, object>());

		UpsightJalrovex.GainResources(offerName + "Kicker", UpsightJalrovex.ResourceType.Gems, gems);
	}

    /// <summary>
    /// Also stores the unlocked level as a user attribute, replacing the previous value.
    /// </summary>
    public static void NewLevelUnlocked(int level)
    {
        const string EVENT_NAME = "level.unlocked";

        var eventDict = new Dictionary<string, object>();
        eventDict.Add("level_number", level);

        Upsight.recordCustomEvent(EVENT_NAME, eventDict);

        Upsight.setUserAttributeInt("player_retention_level_unlocked", level);
    }

    /// <summary>
    /// Increments SaveData.TotalLevelStarts before sending, so the first start ever reports 1.
    /// </summary>
    public static void LevelStarted(int level)
    {
        const string EVENT_NAME = "level.started";

        var eventDict = new Dictionary<string, object>();
        eventDict.Add("level_number", level);

        Upsight.recordCustomEvent(EVENT_NAME, eventDict);


        Upsight.setUserAttributeInt("player_lifetime_level_starts", ++SaveData.TotalLevelStarts);
    }

    /// <summary>
    /// Sends score and stars as numbers, unlike the _Old variant, which sends them as strings.
    /// </summary>
    public static void LevelEnded(LevelCompletionType result, int level, int scoreEarned, int starsEarned)
    {
        const string EVENT_NAME = "level.end";

        var eventDict = new Dictionary<string, object>();
        eventDict.Add("level_number", level);
        eventDict.Add("result", result.ToString());
        eventDict.Add("score_earned", scoreEarned);
        eventDict.Add("stars_earned", starsEarned);

        Upsight.recordCustomEvent(EVENT_NAME, eventDict);
    }


    public static void LevelPowerUpUsed(int level, PowerUpType type)
    {
        const string EVENT_NAME = "level.powerup.used";

        var eventDict = new Dictionary<string, object>();
        eventDict.Add("level_number", level);
        eventDict.Add("powerup_name", type.ToString());

        Upsight.recordCustomEvent(EVENT_NAME, eventDict);
    }

    /// <summary>
    /// Builds the shared level parameters and keeps this same dictionary in basicLevelData for the
    /// other _Old events. hero0 to hero2 are sent as hero1_code to hero3_code.
    /// </summary>
    [System.Obsolete]
    public static void ShowLevelIntroScreen_Old(int levelNumber, string levelName, LevelType levelType, LevelDifficulty difficulty, int enemyTiers, int replayCount, int bestStarsEarned, string hero0, string hero1, string hero2, int heroTiers)
    {
        var eventDict = new Dictionary<string, object>();
        eventDict.Add("level_number", levelNumber);
        eventDict.Add("level_name", levelName);
        eventDict.Add("level_type", levelType.ToString());
        eventDict.Add("level_difficulty", difficulty.ToString());
        eventDict.Add("enemy_tiers", enemyTiers);
        eventDict.Add("hero1_code", hero0);
        eventDict.Add("hero2_code", hero1);
        eventDict.Add("hero3_code", hero2);
        eventDict.Add("hero_totalTiers", heroTiers);

        basicLevelData = eventDict;

        Upsight.recordCustomEvent("level.introScreenShow", basicLevelData);
    }
    /// <summary>
    /// Sends basicLevelData as stored by the last ShowLevelIntroScreen_Old call.
    /// </summary>
    [System.Obsolete]
    public static void StartLevelNoEnergy_Old()
    {
        Upsight.recordCustomEvent("level.startAttemptNoEnergy", basicLevelData);
    }

    [System.Obsolete]
    public static void StartLevel_Old()
    {
        Upsight.recordCustomEvent("level.start", basicLevelData);
    }

    [System.Obsolete]
    public static void LevelCompleted_Old(LevelCompletionType completionType, int starsEarned, int scoreEarned, int movesRemaining, int healthRemaining, int timeSpent, int timeRemaining)
    {
        // Copies basicLevelData so the extra keys do not end up in later _Old events. The copy
        // constructor throws if ShowLevelIntroScreen_Old has not run yet.
        var eventDict = new Dictionary<string, object>(basicLevelData);
        eventDict.Add("stars_earned", starsEarned.ToString());
        eventDict.Add("score_earned", scoreEarned.ToString());
        // A negative input means not applicable and is sent as "N/A"; for example, -1 moves gives
        // "N/A" while 0 gives "0".
        eventDict.Add("moves_remaining", movesRemaining < 0 ? "N/A" : movesRemaining.ToString());
        eventDict.Add("health_remaining", healthRemaining < 0 ? "N/A" : healthRemaining.ToString());
        eventDict.Add("time_spent", timeSpent < 0 ? "N/A" : timeSpent.ToString());
        eventDict.Add("time_remaining", timeRemaining < 0 ? "N/A" : timeRemaining.ToString());

        // Each completion type has its own event name; a value outside the three cases sends
        // nothing.
        switch (completionType)
        {
            case LevelCompletionType.Won:
                Upsight.recordCustomEvent("level.win", eventDict);
                break;
            case LevelCompletionType.Lost:
                Upsight.recordCustomEvent("level.lose", eventDict);
                break;
            case LevelCompletionType.Quit:
                Upsight.recordCustomEvent("level.quit", eventDict);
                break;
        }
    }

    /// <summary>
    /// Sends the stored intro parameters unchanged under the keep-going event.
    /// </summary>
    [System.Obsolete]
    public static void SpendToContinueLevel()
    {
        Upsight.recordCustomEvent("level.hardKeepGoing", basicLevelData);
    }

    [System.Obsolete]
    public static void UsePowerUp_Old(PowerUpType type)
    {
        // Copies the stored parameters before adding powerup_name, for the same reason as
        // LevelCompleted_Old.
        var eventDict = new Dictionary<string, object>(basicLevelData);
        eventDict.Add("powerup_name", type.ToString());

        Upsight.recordCustomEvent("level.powerup.used", eventDict);
    }

    [System.Obsolete]
    public static void UseOrigamiBooster_Old()
    {
        Upsight.recordCustomEvent("level.origamiBooster.trigger", basicLevelData);
    }

    [System.Obsolete]
    public static void UseElementalAttack_Old()
    {
        Upsight.recordCustomEvent("level.battle.elementalBonus", basicLevelData);
    }

    /// <summary>
    /// Sends the level and whether the player or an enemy used the attack.
    /// </summary>
    public static void LevelSuperAttackUsed(int level, SpecialAttackUser user)
    {
        const string EVENT_NAME = "level.battle.superattack.used";

        var eventDict = new Dictionary<string, object>();
        eventDict.Add("level_number", level);
        eventDict.Add("user", user.ToString());

        Upsight.recordCustomEvent(EVENT_NAME, eventDict);
    }

    [System.Obsolete]
    public static void UseSuperAttack_Old()
    {
        Upsight.recordCustomEvent("level.battle.superAttack.used", basicLevelData);
    }

    /// <summary>
    /// Generic screen event; LevelIntroScreenShown reuses the same event name.
    /// </summary>
    public static void ScreenShown(string screenName)
    {
        const string EVENT_NAME = "ui.screen_shown";

        var eventDict = new Dictionary<string, object>();
        eventDict.Add("screen_name", screenName);

        Upsight.recordCustomEvent(EVENT_NAME, eventDict);
    }

    /// <summary>
    /// Builds the screen name from LevelIntro_ plus the index; for example, 4 gives LevelIntro_4.
    /// </summary>
    public static void LevelIntroScreenShown(int levelIndex)
    {
        const string EVENT_NAME = "ui.screen_shown";

        var eventDict = new Dictionary<string, object>();
        eventDict.Add("screen_name", "LevelIntro_" + levelIndex);

        Upsight.recordCustomEvent(EVENT_NAME, eventDict);
    }
}
