/*
 * Drives the effort chest button: a saved progress count lights pips, and a full count lets the
 * chest open. UpdateState maps story level and progress to Locked, Ready or Open. Opening draws
 * rewards into the static CurrentRewards queue and puts the level complete panel into reward mode.
 * ShowNextReward then grants the rewards one by one, and AllRewardsShown restores the UI.
 */
using System.Collections;
using System.Collections.Generic;
using CustomUtils;
using UnityEngine;
using UnityEngine.UI;

public class EffortChest : MonoSingleton<EffortChest>
{
    public Animator anim;
    public static List<ChestRewardCategory> EffortRewards { get; private set; }
    public static Queue<Reward> CurrentRewards { get; private set; }
    public static bool OpeningChest { get; private set; }
    public GameObject[] progressPips;
    /// <summary>
    /// Stored in PlayerPrefs and clamped to 0 through the pip count, so with 5 pips a set of 7
    /// stores 5 and reads as Open; every set also runs UpdateState.
    /// </summary>
    public int S_Progress
    {
        get
        {
            return PlayerPrefs.GetInt("EffortChest.S_Progress", 0);
        }
        set
        {
            PlayerPrefs.SetInt("EffortChest.S_Progress", Mathf.Clamp(value, 0, progressPips.Length));
            UpdateState();
        }
    }

    /// <summary>
    /// Must run before UpdateState or the S_Progress setter, since animHashes is only created here
    /// and UpdateState indexes it.
    /// </summary>
    public void Init()
    {
        EffortRewards = RemoteOTA.Inst.GetEffortRewards();
        animHashes = new Dictionary<BoxButtonState, int>()
        {
            { BoxButtonState.Locked, Animator.StringToHash("Locked") },
            { BoxButtonState.Ready, Animator.StringToHash("Ready") },
            { BoxButtonState.Open, Animator.StringToHash("Open") }
        };
        UpdateState();
    }
    static BoxButtonState state;
    static Dictionary<BoxButtonState, int> animHashes;
    public GameObject rewardArt;
    public void UpdateState()
    {
        // Below story level 10 the pips are left as they are and only the Locked animation plays.
        if (SaveData.StoryLevel < 10) state = BoxButtonState.Locked;
        else
        {
            var s = S_Progress;
            for (int i = 0; i < progressPips.Length; i++)
            {
                progressPips[i].SetActive(i < s);
            }
            state = s == progressPips.Length ? BoxButtonState.Open : BoxButtonState.Ready;
        }
        anim.Play(animHashes[state]);
    }
    public void ButtonPressed()
    {
        if (state == BoxButtonState.Locked)
        {
            PopupGeneric.Trigger("Locked!", "The Effort Chest is unlocked after completing level 10!", null, true, true);
        }
        else if (state == BoxButtonState.Ready)
        {
            PopupGeneric.Trigger("Locked!", "The GOOD EFFORT CHEST charges up whenever you play levels!", null, true, true);
        }
        else if (state == BoxButtonState.Open)
        {
            OpeningChest = true;
            GetRewards();
            UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.VictoryText, "REWARD!");
            UiHookup<EnableSwitch.DataField, GameObject, bool>.UpdateUiElement(EnableSwitch.DataField.EorStars, false);
            MonoSingleton<PanelManager>.Inst.Transition(PanelID.LevelComplete, "Win");
            Map.Inst.HideBottomUi();
            Map.Inst.HideMainCurrencyUi();
            Map.Inst.HideMapCurrencyUi();
            Map.Inst.HideBoxesUi();
            Map.Inst.HideMapFpp();
            // The spawned reward art reports its animation events to the Game object, and its Open
            // trigger waits until its animator is active and enabled.
            var c = Pooling.Instantiate(rewardArt, UI.Inst.eorRewardHolder);
            c.GetComponent<AnimationEventRelay>().reciever = Game.Inst.gameObject;
            Animator anim = c.GetComponent<Animator>();
            StartCoroutine(EdUtils.WaitForCondition(() => anim.isActiveAndEnabled, () =>
            {
                anim.SetTrigger("Open");
            }));
            AudioController.Play("UI_EOR_Reward_Open");
            Game.prevReward = null;
            // Resetting progress also runs UpdateState, so the button falls back to Ready right
            // away.
            S_Progress = 0;
        }
    }

    private void GetRewards()
    {
        CurrentRewards = new Queue<Reward>();
        // One category is picked per opening, then each reward in it is rolled on its own.
        currentRewardContainerNum = EdUtils.GetWeightedRandomIndex(EffortRewards);
        for (int i = 0; i < EffortRewards[currentRewardContainerNum].rewards.Count; i++)
        {
            var roll = Random.Range(0f, 1f);
            // A reward's position in the list is taken as its RewardType, so list order must
            // follow the enum.
            var type = (RewardType)i;
            var reward = EffortRewards[currentRewardContainerNum].rewards[i];

            if (CheckReward(type, roll, reward))
                CurrentRewards.Enqueue(new Reward(type, Random.Range(reward.lowerLimit, reward.upperLimit + 1)));
        }
    }

    int currentRewardContainerNum = 0;
    public bool CheckReward(RewardType rt, float roll, ChestReward reward)
    {
        // Epic and Legendary boxes and PerformanceCoins are never granted from this chest,
        // whatever their drop chance.
        if (rt == RewardType.Box_Epic || rt == RewardType.Box_Legendary) return false;
        if (rt == RewardType.PerformanceCoins) return false;

        if(rt == RewardType.Box_Common || rt == RewardType.Box_Premium || 
            rt == RewardType.Box_Epic || rt == RewardType.Box_Legendary)
            if (SaveData.StoryLevel <= 9) return false;

        // A roll above dropChance misses: with dropChance 0.25, a roll of 0.3 fails and 0.2
        // passes.
        if (roll > reward.dropChance) return false;

        if (rt == RewardType.Box_Common || rt == RewardType.Box_Premium ||
            rt == RewardType.Box_Epic || rt == RewardType.Box_Legendary)
            if(SaveData.StoryLevel < NUF.Inst.origamiStoryLevel) return false;

        if (rt == RewardType.Blast && SaveData.StoryLevel < NUF.Inst.blastStoryLevel) return false;
        if (rt == RewardType.Helmet && SaveData.StoryLevel < NUF.Inst.helmetStoryLevel) return false;
        if (rt == RewardType.Sword && SaveData.StoryLevel < NUF.Inst.swordStoryLevel) return false;
        return true;
    }

    /// <summary>
    /// Sent by the reward art's opening clip (through its AnimationEventRelay): grants the next
    /// drawn reward and shows it on the level complete screen, one every EorDelay, then closes.
    /// </summary>
    public void ShowNextReward()
    {
        // An empty queue, even one where nothing was drawn, ends the sequence.
        if (CurrentRewards.Count == 0)
        {
            AllRewardsShown();
            return;
        }
        Reward reward = CurrentRewards.Dequeue();
        Item item = new Item { type = reward.type, quantity = reward.amount };
        // Boxes go to the box slots; everything else is credited as a store item.
        if (item.IsBox)
            for (int n = 0; n < reward.amount; n++) Gatcha.Inst.AddChest((Rarity)(reward.type - RewardType.Box_Common));
        else Store.Inst.AwardItem(item);
        // rewardSprites is indexed by RewardType value, so it needs an entry for every type that
        // can be drawn.
        UiHookup<ImageField.DataField, Image, Sprite>.UpdateUiElement(ImageField.DataField.RewardCurrency, DailyRewards.Inst.rewardSprites[(int)reward.type]);
        UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.RewardAmount, reward.amount.ToString());
        // Schedules itself again after EorDelay, so rewards appear one at a time until the queue
        // is empty.
        StartCoroutine(EdUtils.Delay(UI.Inst.EorDelay, ShowNextReward));
    }

    public void AllRewardsShown()
    {
        OpeningChest = false;
        Map.Inst.ShowBottomUi();
        Map.Inst.ShowMainCurrencyUi();
        Map.Inst.ShowMapCurrencyUi();
        Map.Inst.ShowBoxesUi();
        Map.Inst.ShowMapFpp();
        UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.VictoryText, "VICTORY!");
        UiHookup<EnableSwitch.DataField, GameObject, bool>.UpdateUiElement(EnableSwitch.DataField.EorStars, true);
        MonoSingleton<PanelManager>.Inst.Transition(PanelID.LevelComplete, "Off");
        NUF.Inst.CheckEffortChestTut();
    }
}
