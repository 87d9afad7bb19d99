/*
 * Shows one daily store slot, filled by DailyStore.Refresh with an item and a locked flag. Its
 * state is saved in PlayerPrefs under its sibling index and replayed as an animator trigger.
 * SetItem shows either a reward sprite or a pooled ally icon, depending on whether the item is
 * origami. Unlocking costs gems and purchasing costs coins, and each passes through a yes/no popup
 * before its confirm method changes state.
 */
#pragma warning disable 0649

using UnityEngine;
using UnityEngine.UI;
using System;
using CustomUtils;

public class DailyStoreButton : MonoBehaviour
{
    public enum State
    {
        Unlocked,
        Purchased,
        Locked
    }

    public Animator anim;
    public Image img;
    public Transform allyIconHolder;
    public Text nameTxt;
    public Text purchasePricetTxt;
    public Text unlockPricetTxt;

    /// <summary>
    /// The sibling index keys both this state and DailyStore's locked flag, so reordering the
    /// buttons in the hierarchy swaps which saved values they read.
    /// </summary>
    public int Num { get { return transform.GetSiblingIndex(); } }
    public Item CurrentItem { get; private set; }
    public UIAllyButton CurrentIcon { get; private set; }
    public State S_CurrentState {
        // Stored as the enum name, default "Unlocked"; Enum.Parse throws on an unknown name.
        get { return (State)Enum.Parse(typeof(State), PlayerPrefs.GetString("DailyStoreButton.CurrentState" + Num, "Unlocked")); }
        set { PlayerPrefs.SetString("DailyStoreButton.CurrentState" + Num, value.ToString()); }
    }

    /// <summary>
    /// Rebuilds the item display and replays the saved trigger when the state is not Unlocked.
    /// </summary>
    void OnEnable()
    {
        SetItem(CurrentItem);
        if (S_CurrentState != State.Unlocked)
            UpdateStateAnim();
    }

    public void UpdateStateAnim()
    {
        anim.SetTrigger(S_CurrentState.ToString());
    }

    public void Refresh(Item item, bool locked, bool usePreviousState = false)
    {
        // With the saved state kept, only the animation is replayed; otherwise the state becomes
        // Locked or Unlocked and is saved before the item is set.
        if (usePreviousState)
            UpdateStateAnim();
        else if (locked)
        {
            S_CurrentState = State.Locked;
            UpdateStateAnim();        
        }
        else
        {
            S_CurrentState = State.Unlocked;
            anim.SetTrigger("Refresh");
        }
       
        SetItem(item);
    }

    public void SetItem(Item item)
    {
        CurrentItem = item;
        // A null item still clears CurrentItem but leaves the old visuals in place.
        if (item == null) return;

        // The previous icon goes back to the pool first, so repeated calls never stack icons.
        if (CurrentIcon) { Pooling.Destroy(CurrentIcon.gameObject); CurrentIcon = null; }

        img.gameObject.SetActive(!item.IsOrigami);
        allyIconHolder.gameObject.SetActive(item.IsOrigami);

        if (item.IsOrigami)
        {
            // Locked slots get no ally icon; UnlockConfirmed spawns it later.
            if (S_CurrentState != State.Locked)
                SpawnIcon();
            nameTxt.text = Localisation.Inst.GetLocalisedString(item.OrigamiAlly.name, "DailyStoreButton").ToUpperInvariant();
        }
        else
        {
            // The sprite waits on the special event check and runs on Game.Inst rather than this
            // button.
            Game.Inst.StartCoroutine(EdUtils.WaitForCondition(() => SpecialEvent.Inst.Initialised, SetSprite));
            // Example: Box_Common with quantity 3 reads "BOX COMMON x3".
            nameTxt.text = item.type.ToString().Replace('_', ' ').ToUpperInvariant() + " x" + item.quantity;
        }

        purchasePricetTxt.text = item.cost.ToString();
        unlockPricetTxt.text = DailyStore.UnlockCost.ToString();
    }

    public void SetSprite()
    {
        // Event sprites replace the common and premium box art only while an event is active and
        // has that sprite; otherwise the RewardType value indexes rewardSprites, so that array
        // must follow the enum order.
        if (CurrentItem.type == RewardType.Box_Common && SpecialEvent.EventActive && SpecialEvent.SpriteLookup.ContainsKey(ImageField.DataField.SPECIAL_Gachabox_common))
            img.sprite = SpecialEvent.SpriteLookup[ImageField.DataField.SPECIAL_Gachabox_common];
        else if (CurrentItem.type == RewardType.Box_Premium && SpecialEvent.EventActive && SpecialEvent.SpriteLookup.ContainsKey(ImageField.DataField.SPECIAL_Gachabox_rare))
            img.sprite = SpecialEvent.SpriteLookup[ImageField.DataField.SPECIAL_Gachabox_rare];
        else img.sprite = DailyRewards.Inst.rewardSprites[(int)CurrentItem.type];
    }

    private void SpawnIcon()
    {
        CurrentIcon = Pooling.Instantiate(CharacterManager.Inst.allyButtonPrefab, allyIconHolder).GetComponent<UIAllyButton>();
        CurrentIcon.Init(CurrentItem.OrigamiAlly, true, false);
        RectTransform rectTrans = CurrentIcon.GetComponent<RectTransform>();
        rectTrans.pivot = rectTrans.anchorMin = rectTrans.anchorMax = 0.5f.Vec3();
        rectTrans.anchoredPosition = Vector2.zero;
    }

    public void Unlock()
    {
        UI.Inst.TriggerYesNoPopup(Localisation.Inst.GetLocalisedString("Purchase with [X] Gems?", "LocalisedConfirmationPrompt")
            .Replace("[X]", DailyStore.UnlockCost.ToString()), UnlockConfirmed);
    }

    private void UnlockConfirmed()
    {
        // State and icon change only when the gem charge succeeds.
        if (Store.Inst.Charge(Currency.Gems, DailyStore.UnlockCost))
        {
            DailyStore.Inst.S_SetButtonLocked(Num, false);
            S_CurrentState = State.Unlocked;
            UpdateStateAnim();
            if (CurrentItem.IsOrigami) SpawnIcon();
        }
    }

    public void Purchase()
    {
        if (SaveData.Coins >= CurrentItem.cost)
        {
            // Set so DailyStore.ConfirmPurchase can reach this button.
            DailyStore.SelectedButton = this;
            UI.Inst.TriggerYesNoPopup(Localisation.Inst.GetLocalisedString("Purchase with [X] Coins?", "DailyStoreButton")
                .Replace("[X]", CurrentItem.cost.ToString()), ConfirmPurchase);
        }
        else
        {
            // With too few coins, the coin store opens and no popup is shown.
            PanelManager.Inst.Transition(PanelID.StoreCoins, "On");
            VOHandler.Inst.NeedCoins();
        }
    }

    public void ConfirmPurchase()
    {
        Store.Inst.Charge(Currency.Coins, CurrentItem.cost);
        S_CurrentState = State.Purchased;
        UpdateStateAnim();
        Store.Inst.AwardItem(CurrentItem);
    }
}
