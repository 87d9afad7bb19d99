/*
 * Runs a daily login reward track whose progress (last claim date and next reward index) lives in
 * PlayerPrefs. Update calls CheckRefresh, which does its work at most once per calendar day: it
 * repairs a future claim date or resets progress in a new month, then restarts the button
 * coroutine and may open the popup. RefreshCr waits for each button's animator to be active before
 * setting its trigger and item, and records the day only when all buttons are done. ClaimReward
 * advances the index, so the next day's refresh marks the following button active.
 */
#pragma warning disable 0649

using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Linq;
using CustomUtils;

public class DailyRewards : MonoSingleton<DailyRewards>
{
    /// <summary>
    /// Set only by CheckReady, so a scene reload keeps the previous value; the popup is held back
    /// until the story level is above zero.
    /// </summary>
    private static bool isReadyToShow = false;

    public static List<Item> RewardsLookup { get; private set; }

    public static DateTime S_LastClaim
    {
        // With no saved value the key reads "0", and DateTime.FromBinary(0) is DateTime.MinValue,
        // so a player who has never claimed counts as due on a later day.
        get { return DateTime.FromBinary(Convert.ToInt64(PlayerPrefs.GetString("S_LastClaim", "0"))); }
        set { PlayerPrefs.SetString("S_LastClaim", value.ToBinary().ToString()); }
    }

    public static int S_NextRewardToClaim
    {
        get { return PlayerPrefs.GetInt("S_NextRewardToClaim", 0); }
        set { PlayerPrefs.SetInt("S_NextRewardToClaim", value); }
    }

    public float claimClosePopupDelay;
    public Sprite[] rewardSprites;
    public RewardButton[] buttons;

    private int lastTime;
    private Item item;

    public static bool IsLaterDay { get { return DateTime.Today > S_LastClaim; } }
    /// <summary>
    /// Progress resets on a new calendar month or after more than 31 days, so a claim in the same
    /// month a year earlier still resets.
    /// </summary>
    public static bool IsLaterMonth { get { return DateTime.Now.Month != S_LastClaim.Month || (DateTime.Now - S_LastClaim).TotalDays > 31; } }

    private IEnumerator refreshCr;
    private DateTime refreshDate;

    public static bool PopupActive { get; private set; }

    public void Init()
    {
        if (RewardsLookup == null)
        {
            // Loaded once; RefreshCr reads RewardsLookup[i] for every button, so the list must be
            // at least as long as buttons.
            RewardsLookup = RemoteOTA.Inst.GetRewards(RemoteOTA.DailyRewardsList);
            if (RewardsLookup.Count != buttons.Length)
                Debug.LogError("RewardsLookup.Count (" + RewardsLookup.Count + ") != buttons.Length (" + buttons.Length + ")");
        }
        Refresh();
    }

    void Start()
    {
        CheckReady();
    }

    void OnApplicationPause(bool paused)
    {
        if (!paused) CheckReady();
    }

    private void CheckReady()
    {
        if (!Game.SceneReload) isReadyToShow = SaveData.StoryLevel > 0;
    }

    void Update()
    {
        CheckRefresh();
    }

    private void CheckPopup()
    {
        // No popup if today's reward is claimed, and none once the index passes the last reward,
        // e.g. index 7 with 7 rewards.
        if ((S_LastClaim == DateTime.Today) || !isReadyToShow || RewardsLookup == null) return;
        if (S_NextRewardToClaim < RewardsLookup.Count) StartCoroutine(EdUtils.WaitForCondition(IsInitialised, ShowPopup));
    }

    private bool IsInitialised()
    {
        return isReadyToShow;
    }

    public void ShowPopup()
    {
        PopupActive = true;
        PanelManager.Inst.Transition(PanelID.DailyReward, "On");
    }

    private void CheckRefresh()
    {
        if (refreshDate == DateTime.Today) return;

        if (S_LastClaim > DateTime.Today)
        {
            PopupGeneric.Trigger("Error", "Last reward claimed on a future date. Resetting day count.");
            S_NextRewardToClaim = 0;
            // Setting yesterday makes IsLaterDay true, so day one is claimable at once.
            S_LastClaim = DateTime.Today - TimeSpan.FromDays(1);
        }
        else if (IsLaterMonth)
            S_NextRewardToClaim = 0;

        Refresh();
        CheckPopup();
    }

    public void Refresh()
    {
        // Stops an earlier pass first, so two passes never set triggers on the same buttons.
        if (refreshCr != null) StopCoroutine(refreshCr);
        StartCoroutine(refreshCr = RefreshCr());
    }

    private IEnumerator RefreshCr()
    {
        if (RewardsLookup == null) yield break;
        for (int i = 0; i < buttons.Length; i++)
        {
            while (!buttons[i].anim.isActiveAndEnabled)
                yield return null;

            // Example: index 2 with last claim yesterday gives CLAIMED, CLAIMED, ACTIVE, then
            // INACTIVE, and the label reads "Day 3".
            if (i == S_NextRewardToClaim && IsLaterDay)
                buttons[i].anim.SetTrigger("ACTIVE");
            else if (i < S_NextRewardToClaim)
                buttons[i].anim.SetTrigger("CLAIMED");
            else
                buttons[i].anim.SetTrigger("INACTIVE");

            buttons[i].SetItem(RewardsLookup[i]);
        }
        UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.CurrentRewardDay, "Day " + (S_NextRewardToClaim + 1));
        refreshDate = DateTime.Today;
    }

    public void ClaimReward()
    {
        S_LastClaim = DateTime.Today;
        Store.Inst.AwardItem(RewardsLookup[S_NextRewardToClaim]);
        buttons[S_NextRewardToClaim].anim.SetTrigger("On");
        // The index is read before the post-increment, so it checks the reward just awarded;
        // origami rewards leave the popup open.
        if (!RewardsLookup[S_NextRewardToClaim++].IsOrigami) StartCoroutine(EdUtils.Delay(claimClosePopupDelay, ClosePopup));
    }

    public void ClosePopup()
    {
        PopupActive = false;
        PanelManager.Inst.Transition(PanelID.DailyReward, "Off");
    }
}
