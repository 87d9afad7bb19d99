/*
 * Runs a timed promo-pack offer whose end time is stored in SaveData.PromoExpiry. Each app resume
 * counts a session. Once the first promo popup has been shown, a resume also checks the timer and
 * flags the pack to show on map open every appResumesTilPopup resumes while the timer runs. Every
 * frame, Update hides the popup once the timer has expired, toggles the store specials when the
 * running state changes and writes the countdown. Reaching a set number of level fails can also
 * raise the popup, with defeat text. A purchase moves to the next promo level, ends the timer and
 * opens any pending boxes.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using CustomUtils;
using UnityEngine.UI;

public class PromoLadder : MonoSingleton<PromoLadder>
{
    public float countdownMinutes = 20f;
    public int appResumesTilPopup = 3;
    
    public static int LevelFails { get; set; }
    public int levelFailsTilPopup = 3;

    public GameObject[] starterContent;
    public GameObject[] storeObjects;
    public GameObject[] gemStoreObjects;
    public ScrollRect gemStoreScrollRect;
    [TextArea]
    public string promoText;
    [TextArea]
    public string defeatText;
    public float failPopupDelay;

    public StoreItem fppStoreItem;
    public StoreItem kickerStoreItem;

    /// <summary>
    /// Set by the first resume that passes the popup gate. Being static, it stays set for the rest
    /// of the process and is part of the calendar-day reset test.
    /// </summary>
    static bool alreadyLoaded = false;

    /// <summary>
    /// Indexed by CurrentPromoLevel. The two starter-pack arrays are indexed by the chosen variant
    /// and must stay in the same order.
    /// </summary>
    private string[] analyticsHooks = new string[] { "starterpack", "adventurepack", "legendarypack", "destinypack" };
    private string[] starterPackAnalyticsHooks = new string[] { "starterpack", "beetlepack", "monkeypack" };
    private string[] starterPackStoreIds = new string[] { "starter_pack", "beetle_pack", "monkey_pack" };

    private float timeRemaining;
    public bool TimerRunning { get { return SaveData.PromoExpiry > System.DateTime.Now; } }
    /// <summary>
    /// Truncates toward zero, so 90.7 seconds left reads as 90.
    /// </summary>
    public int SecondsRemaining { get { return TimerRunning ? (int)(SaveData.PromoExpiry - System.DateTime.Now).TotalSeconds : 0; } }
    
    public static bool PopupOn { get; set; }

    /// <summary>
    /// Compares dates only: an expiry at 23:50 one day counts as advanced at 00:05 the next day.
    /// </summary>
    public static bool CalendarDayAdvanced { get { return System.DateTime.Now.Date > SaveData.PromoExpiry.Date; } }

    void OnApplicationPause(bool paused)
    {   
        if (paused == false)  
        {
            AppResumeCheck();
        }
    }

    public void AppResumeCheck()
    {
        // A scene reload returns before the session count is incremented.
        if (Game.SceneReload) { return; }
        int sessions = ++SaveData.TotalSessions;
        Upsight.setUserAttributeInt("player_sessions_count", sessions);

        if (SaveData.FppPopupShown == true && StoreItem.Purchasing == false)
        {
            CheckTimerExpiry();
            CheckTimerReset();
            int resumes = ++SaveData.AppResumes;
            // Flags on every appResumesTilPopup-th resume (3, 6, 9 with the default 3). The value
            // must be nonzero for the modulo.
            if (resumes % appResumesTilPopup == 0 && SaveData.AppResumes > 0 && TimerRunning)
            {
                SaveData.ShowPromoPackOnMapOpen = true;
            }

            alreadyLoaded = true;
        }
    }

    public static int S_OutstandingCommonBoxes
    {
        get { return PlayerPrefs.GetInt("S_OutstandingCommonBoxes", 0); }
        set { PlayerPrefs.SetInt("S_OutstandingCommonBoxes", value); }
    }

    public static int S_OutstandingPremiumBoxes
    {
        get { return PlayerPrefs.GetInt("S_OutstandingPremiumBoxes", 0); }
        set { PlayerPrefs.SetInt("S_OutstandingPremiumBoxes", value); }
    }

    public static List<float> StarterPackProbabilities { get; set; }

    void Update()
    {
        CheckTimerExpiry();

        // Runs ShowStoreSpecials only when the running state differs from what was last shown.
        if (TimerRunning != specialsShown)
        {
            ShowStoreSpecials(TimerRunning);
        }
        UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.PromoTimer, TimerRunning ? SecondsRemaining.FormatSecondsToTime() : string.Empty);
    }

    public void CheckFailPromoPopup()
    {
        if (SaveData.FppPopupShown == false || TimerRunning == false) { return; }

        // The popup fires only on the exact fail count. This static counter is not saved and keeps
        // rising past that count.
        int fails = ++LevelFails;
        if (fails == levelFailsTilPopup)
        {
            if (SaveData.FailPopupShown == false)
            {
                StartCoroutine(EdUtils.Delay(failPopupDelay, () =>
                {
                    // Deferring by one frame lets the defeat text overwrite the promoText that
                    // ShowPopup writes.
                    StartCoroutine(EdUtils.NextFrame(() =>
                    {
                        UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.FPPText, defeatText);
                    }));
                    ShowPopup();
                }));
            }
            // Flips whether or not the popup was scheduled, so successive times the count is
            // reached alternate between showing it and not.
            SaveData.FailPopupShown = !SaveData.FailPopupShown;
        }
    }

    /// <summary>
    /// Builds the panel name from the promo level, such as "FPPPromo" followed by 2. Enum.Parse
    /// throws if PanelID has no such member.
    /// </summary>
    public static PanelID PromoPackPanelId { get { return (PanelID)System.Enum.Parse(typeof(PanelID), ("FPPPromo" + SaveData.CurrentPromoLevel)); } }

    public void ShowPopup()
    {
        if (SaveData.ShowKickerOnMapOpen) { return; }

        // -1 means no variant has been chosen yet. One is drawn by weight from
        // StarterPackProbabilities and saved, so later popups reuse it.
        if (SaveData.CurrentStarterPackVariant == -1)
        {
            SaveData.CurrentStarterPackVariant = EdUtils.GetWeightedRandomIndex(StarterPackProbabilities);
        }

        if (PopupOn == false)
        {
            // Adjust content for FPP / Combo Choice
            string id = starterPackStoreIds[SaveData.CurrentStarterPackVariant];
            // For a variant id of "beetle_pack", the full-price id becomes
            // "beetle_pack_full_price".
            fppStoreItem.productID = id;
            fppStoreItem.fullPriceProductId = id + "_full_price";

            UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.FPPText, promoText);

            MonoSingleton<PanelManager>.Inst.Transition(PromoPackPanelId, "On");
            PopupOn = true;

            Dictionary<string, object> data = new Dictionary<string, object>();
            string hook = analyticsHooks[SaveData.CurrentPromoLevel];
            // Level 0 is the starter pack: only the chosen variant's content is shown, and its own
            // analytics hook replaces the level hook.
            if (SaveData.CurrentPromoLevel == 0)
            {
                for (int v = 0; v < starterContent.Length; v++)
                {
                    starterContent[v].SetActive(v == SaveData.CurrentStarterPackVariant);
                }
                hook = starterPackAnalyticsHooks[SaveData.CurrentStarterPackVariant];
            }
            data.Add("Type", hook);
            Upsight.recordCustomEvent("store.offerImpression", data);
        }
    }

    public void HidePopup()
    {
        if (PopupOn == true)
        {
            MonoSingleton<PanelManager>.Inst.Transition(PromoPackPanelId, "Off");
            PopupOn = false;
        }
    }
    
    public void SetKickerStoreItem()
    {
        // Adds a kicker suffix, so "monkey_pack" gives "monkey_pack_kicker" and
        // "monkey_pack_kicker_full_price".
        string id = starterPackStoreIds[SaveData.CurrentStarterPackVariant] + "_kicker";
        kickerStoreItem.productID = id;
        kickerStoreItem.fullPriceProductId = id + "_full_price";
    }

    bool specialsShown = false;
    void ShowStoreSpecials(bool show = true)
    {
        ShowStoreSpecials(show, storeObjects);
        ShowStoreSpecials(show, gemStoreObjects);
        gemStoreScrollRect.enabled = show;
        if (show)
        {
            MonoSingleton<Map>.Inst.ShowMapFpp();
        }
        else
        {
            MonoSingleton<Map>.Inst.HideMapFpp();
        }
    }

    void ShowStoreSpecials(bool show, GameObject[] objects)
    {
        // The first object's parent acts as the container, so the array must not be empty. Inside
        // it, only the object at CurrentPromoLevel can be active.
        objects[0].transform.parent.gameObject.SetActive(show);
        for (int g = 0; g < objects.Length; g++)
        {
            objects[g].SetActive(g == SaveData.CurrentPromoLevel && show == true);
        }
        specialsShown = show;
    }

    public void PromoPurchased()
    {
        HidePopup();
        if (SaveData.CurrentPromoLevel == 0)
        {
            SaveData.ShowKickerOnMapOpen = true;
        }
        // Setting the expiry to now stops the timer at once. The delay flag holds back a new
        // countdown until the session counter in CheckTimerReset runs out.
        SaveData.PromoNextPackageDelay = true;
        SaveData.PromoExpiry = System.DateTime.Now;
        SaveData.CurrentPromoLevel = SaveData.CurrentPromoLevel + 1;
        OpenOrigami();
    }

    public void OpenOrigami()
    {
        // Opens at most one common box and one other box per call. The epic and legendary chests
        // are tried only when no premium box is pending.
        if (S_OutstandingCommonBoxes > 0)
        {
            Gatcha.Inst.Capture(Rarity.Common);
            S_OutstandingCommonBoxes--;
        }
        if (S_OutstandingPremiumBoxes > 0)
        {
            Gatcha.Inst.Capture(Rarity.Rare);
            S_OutstandingPremiumBoxes--;
        }
        else if (Gatcha.Inst.GetNumChests(Rarity.Epic) > 0)
        {
            Gatcha.Inst.Capture(Rarity.Epic);
        }
        else if (Gatcha.Inst.GetNumChests(Rarity.Legendary) > 0)
        {
            Gatcha.Inst.Capture(Rarity.Legendary);
        }
    }


    void CheckTimerExpiry()
    {
        if (TimerRunning == false)
        {
            HidePopup();
            // Loads the session countdown once per expiry; CheckTimerReset clears the flag when it
            // starts a new timer.
            if (SaveData.ExpiryCountersReset == false)
            {
                SaveData.SessionsTilTimerReset = appResumesTilPopup;
                SaveData.ExpiryCountersReset = true;
            }
        }
    }

    public void CheckTimerReset(bool force = false)
    {
        if (TimerRunning == false)
        {
            // Counts down on every call while the timer is stopped, whether or not a reset
            // follows.
            int reset = --SaveData.SessionsTilTimerReset;
            // && binds tighter than ||. Without force, a new calendar day is needed, plus either
            // an earlier resume with no post-purchase delay or a counter at 0 or below. With the
            // delay set and the counter at 3, it takes three calls on a later day.
            if (force || (CalendarDayAdvanced && (alreadyLoaded == true && !SaveData.PromoNextPackageDelay || reset <= 0)))
            {
                SaveData.PromoExpiry = System.DateTime.Now.AddMinutes(countdownMinutes);
                SaveData.ExpiryCountersReset = false;
                SaveData.PromoNextPackageDelay = false;
            }
        }
    }

    public void ConfirmKickerClose(Panel panel)
    {
        // Closes the panel only if the player confirms.
        UI.Inst.TriggerYesNoPopup("Are you sure? This ONE-TIME offer will not be available again once this window is closed.",
            () =>
            {
                panel.Transition("Off");
            });
    }
}
