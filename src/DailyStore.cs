#pragma warning disable 0649

using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;
using System;
using CustomUtils;

/// <summary>
/// Compares against the local system time to determine if a daily refresh is required.
/// </summary>
public class DailyStore : MonoSingleton<DailyStore>
{
    /// <summary>
    /// A weighted entry in the pool from which daily store slots are drawn.
    /// </summary>
    public struct PossibleItem : IProbabilityItem
    {
        public float PercentageChance { get; set; }
        public Item item;
    }

    /// <summary>
    /// How many buttons should show the locked graphic?
    /// </summary>
    public static int NumLockedButtons { get; set; }

    /// <summary>
    /// Amount of gems required to refresh the daily store.
    /// </summary>
    public static int RefreshCost { get; set; }

    /// <summary>
    /// Amount of gems required to unlock a new daily store slot.
    /// </summary>
    public static int UnlockCost { get; set; }

    /// <summary>
    /// A list of all possible adjusted item probabilities for the daily store refresh highly weighted PRNG.
    /// </summary>
    public static List<PossibleItem> PossibleItems { get; set; }

    /// <summary>
    /// Amount of hours until the next automatic daily store refresh.
    /// </summary>
    public static float HoursTilRefresh { get; set; }

    /// <summary>
    /// The time at which the next daily store refresh will occur.
    /// </summary>
    public static DateTime NextRefresh { get { return SaveData.LastDailyStoreRefresh + TimeSpan.FromHours(HoursTilRefresh); } }

    /// <summary>
    /// Amount of hours remaining until the next automatic refresh of the daily store.
    /// </summary>
    public static float HoursRemaining { get { return (float)(DailyStore.NextRefresh - DateTime.Now).TotalHours; } }

    /// <summary>
    /// The daily store button whose purchase awaits confirmation.
    /// </summary>
    public static DailyStoreButton SelectedButton { get; set; }

    /// <summary>
    /// Saves an item in the current state to a daily store button.
    /// </summary>
    /// <param name="num">The daily store button to save this item to.</param>
    /// <param name="item">The item to save to the daily store button.</param>
    void S_SetCurrentItem(int num, Item item)
    {
        PlayerPrefs.SetString("DailyStoreCurrentItem" + num, item.Serialized());
    }

    /// <summary>
    /// Gets the item of the current state of a daily store button.
    /// </summary>
    /// <param name="num">The number of the button to get an item from.</param>
    /// <returns>The item from the current state of a daily store button.</returns>
    Item S_GetCurrentItem(int num)
    {
        return new Item(PlayerPrefs.GetString("DailyStoreCurrentItem" + num));
    }

    /// <summary>
    /// Saves whether a daily store button is locked or not.
    /// </summary>
    /// <param name="num">The daily store button number.</param>
    /// <param name="locked">true if the button is locked, false otherwise.</param>
    public void S_SetButtonLocked(int num, bool locked)
    {
        PlayerPrefs.SetInt("DailyStoreButtonLocked" + num, locked ? 1 : 0);
    }

    /// <summary>
    /// Gets whether a daily store button is locked or not.
    /// </summary>
    /// <param name="num">The daily store button number.</param>
    /// <returns>true is the button is locked, false otherwise.</returns>
    public bool S_GetButtonLocked(int num)
    {
        return PlayerPrefs.GetInt("DailyStoreButtonLocked" + num, 1) == 1;
    }

    /// <summary>
    /// Randomises the items in the reward pool for every daily store button.
    /// </summary>
    public void RefreshRewardPool()
    {
        for (int i = 0; i < buttons.Length; i++)
        {
            Item item = null;
            int attempts = 0;
            // Draws until the item is valid for slot i or the attempt limit is hit; null counts as
            // invalid, so at least one draw happens.
            for (; attempts < Simulator.Inst.maxRandomAttempts && !IsValidReward(item, i); attempts++)
                item = PossibleItems.ToArray().GetWeightedRandomItem<PossibleItem>().item;
            // When no valid item is found within the limit, a fixed pool entry is used, whether or
            // not it is valid for this slot.
            if (!IsValidReward(item, i)) item = PossibleItems[13].item;

            // The ally code is picked here and not in IsValidReward, so a shown ally is guaranteed
            // to pass the slot's checks.
            if (item.IsOrigami)
                item.OrigamiCode = GetRewardAllyCode(item.OrigamiRarity, i);

            // Saved in slot order, because later slots check earlier saved slots for duplicates.
            S_SetCurrentItem(i, item);
        }
    }

    /// <summary>
    /// Determines if a given item is valid to be added to the daily store.
    /// </summary>
    /// <param name="item">The item to determine validity.</param>
    /// <param name="num">The daily store slot the item is intended for.</param>
    /// <returns>True if the item is valid for the given slot, false otherwise.</returns>
    public bool IsValidReward(Item item, int num)
    {
        // Lets the first pass of the draw loop in RefreshRewardPool start from null.
        if (item == null) return false;
        if (item.IsOrigami)
        {
            int itemRarity = (int)item.OrigamiRarity;
            // An origami item is valid if at least one ally of its rarity could be offered in this
            // slot.
            foreach (string code in CharacterManager.AllyLookup.Keys)
                if (IsValidAlly(code, itemRarity, num))
                    return true;
            return false;
        }

        // Progressively unlocks sword, blast, and helmet boost purchases.
        if (item.type == RewardType.Sword && SaveData.StoryLevel < NUF.Inst.swordStoryLevel) return false;
        if (item.type == RewardType.Blast && SaveData.StoryLevel < NUF.Inst.blastStoryLevel) return false;
        if (item.type == RewardType.Helmet && SaveData.StoryLevel < NUF.Inst.helmetStoryLevel) return false;

        // Find out if this item type has already been rolled.
        for (int i = num - 1; i >= 0; i--)
            if (S_GetCurrentItem(i).type == item.type)
                return false;
        return true;
    }

    public bool CharacterAlreadyInStore(string code, int num, bool log = false)
    {
        // As in IsValidReward, only earlier slots are compared, matching the order in which slots
        // are filled.
        for (int i = num - 1; i >= 0; i--)
        {
            Item current = S_GetCurrentItem(i);
            if (current.IsOrigami && log) Debug.Log("num:" + num + ",i:" + i + ",code:" + code + ",item.OrigamiCode:" + current.OrigamiCode);
            if (current.IsOrigami && current.OrigamiCode == code)
                return true;
        }
        return false;
    }

    public string GetRewardAllyCode(Rarity rarity, int num)
    {
        int rarityNum = (int)rarity;
        // Shuffling before the first match gives each valid ally an equal chance; null comes back
        // when none is valid.
        List<string> codes = new List<string>(CharacterManager.AllyLookup.Keys).Shuffled();
        for (int i = 0; i < codes.Count; i++)
            if (IsValidAlly(codes[i], rarityNum, num))
                return codes[i];
        return null;
    }

    private bool IsValidAlly(string allyCode, int rarityNum, int num)
    {
        AllyVariant ally = CharacterManager.AllyLookup[allyCode];
        // Unlocking by story level applies only to Common allies; other rarities must already be
        // captured.
        return (ally.rarity == rarityNum) && (ally.name != "Jalrovex") && (!ally.IsFullyEvolved) && (!ally.IsFullyCollected) // Ally is correct rarity, is not Jalrovex, and is neither fully evolved nor fully collected
            && (((SaveData.StoryLevel >= ally.unlockStoryLevel) && rarityNum == (int)Rarity.Common) || SaveData.IsCaptured(allyCode)) // The ally has been unlocked through progression or capture.
            && !CharacterAlreadyInStore(allyCode, num);
    }

    /// <summary>
    /// Paid refreshes ask for confirmation and charge gems; unpaid ones run at once.
    /// </summary>
    public void Refresh(bool paid = false)
    {
        if (paid)
            UI.Inst.TriggerYesNoPopup(Localisation.Inst.GetLocalisedString("Purchase with [X] Gems?", "LocalisedConfirmationPrompt")
                .Replace("[X]", RefreshCost.ToString()), RefreshConfirmed);
        else ProcessRefresh();
    }

    private void RefreshConfirmed()
    {
        if (Store.Inst.Charge(Currency.Gems, RefreshCost))
            ProcessRefresh();
    }

    private void ProcessRefresh()
    {
        RefreshRewardPool();
        RefreshButtons(false);
        // Refresh time is saved after the draw, restarting the timer from now.
        SaveData.LastDailyStoreRefresh = DateTime.Now;
    }

    /// <summary>
    /// Refreshes the appearance of all daily store buttons from cached states.
    /// </summary>
    /// <param name="usePreviousState">true to keep each button's saved state, false to reset it.</param>
    public void RefreshButtons(bool usePreviousState)
    {
        for (int i = 0; i < buttons.Length; i++)
            buttons[i].Refresh(S_GetCurrentItem(i), (i >= buttons.Length - NumLockedButtons) && S_GetButtonLocked(i), usePreviousState);
        Revise();
    }

    public void ConfirmPurchase()
    {
        SelectedButton.ConfirmPurchase();
    }

    internal void Revise()
    {
        for (int i = 0; i < buttons.Length; i++)
            if (buttons[i].CurrentItem.IsOrigami && CharacterManager.AllyLookup[buttons[i].CurrentItem.OrigamiCode].IsFullyCollected)
            {
                buttons[i].S_CurrentState = DailyStoreButton.State.Purchased;
                buttons[i].UpdateStateAnim();
            }
    }

    void Start()
    {
        UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.DailyStoreRefreshCost, RefreshCost.ToString());

        // When the timer has already run out, Update does the refresh, so only saved items are
        // restored here.
        if (DateTime.Now < NextRefresh)
        {
            try
            {
                RefreshButtons(true);
            }
            catch
            {
                Debug.LogError("No daily store items found! Refreshing shop.");
                Refresh();
            }
        }
    }

    void Update()
    {
        // Runs every frame while the timer is out; ProcessRefresh moves the refresh time forward,
        // so it fires once.
        if (DateTime.Now >= NextRefresh)
            Refresh();
        UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.DailyStoreTimer, HoursRemaining.FormatHoursToTime());
    }

    public float allyIconScale;
    public DailyStoreButton[] buttons;
}
