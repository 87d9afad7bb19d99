using UnityEngine;

/// <summary>
/// Shows this object while its value is true and hides it while false.
/// </summary>
public class EnableSwitch : UiHookup<EnableSwitch.DataField, GameObject, bool>
{
    public enum DataField
    {
        StoreButton,
        CharSelectButton,
        GemStore,
        HelmetStore,
        SwordStore,
        ArmourStore,
        AbilityUnlocked,
        AbilityBought,
        Ally1,
        Ally2,
        AllySelected,
        PlayerHealthSegmentBar,
        EnemyHealthSegmentBar,
        GachaUnlocked,
        FreeBoxAvailable,
        StoreNew,
        FreeCommonBox,
        EorStars,
        BonusCoinsRewardAd,
        FreePaperRewardAd,
        FreeCoinsRewardAd,
        FreeCoinsRewardAdNotification,
        SpeedUpBoxTimerRewardAd,
        SpeedUpFreeBoxRewardAd,
    }
    public DataField type;

    bool registered;

    void OnEnable()
    {
        if (!registered)
        {
            registered = true;
            RegisterDisplayField(this, gameObject, type);
        }
    }

    /// <summary>
    /// Applies the last value pushed for this switch's key again.
    /// </summary>
    public void Refresh()
    {
        UpdateField(GetValue(type));
    }

    public override void UpdateField(bool on)
    {
        gameObject.SetActive(on);
    }

    public override void HideField()
    {
        gameObject.SetActive(false);
    }

    public override void ShowField()
    {
        gameObject.SetActive(true);
    }
}
