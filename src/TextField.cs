/*
 * Writes a string into the Text on this object, optionally upper-cased, wrapped in a prefix and
 * suffix, and passed through Localisation. On the first enable the component is looked up, its
 * authored text is localised when localise is set, and the field is registered. Each update
 * rebuilds the whole text from the new value.
 */
using UnityEngine;
using UnityEngine.UI;

public class TextField : UiHookup<TextField.DataField, Text, string> {
  public enum DataField {
    Coins,
    Gems,
    Paper,
    PlayerHealth,
    EnemyHealth,
    TurnsTilTrap_Old,
    EnemyName,
    PlayerMaxHealth,
    PlayerAttack,
    PlayerDefence,
    Ally1_Name,
    Ally1_Level,
    Ally1_AbilityName,
    Ally1_Attack,
    Ally2_Name,
    Ally2_Level,
    Ally2_AbilityName,
    Ally2_Attack,
    SelectedAlly_Name,
    SelectedAlly_Level,
    SelectedAlly_AbilityName,
    SelectedAlly_AbilityDescription,
    SelectedAlly_Attack,
    TurnsTilTrap_New,
    LevelName,
    RewardPaper,
    RewardAmount,
    TrinketLevelFoundNum,
    TrinketLevelFoundName,
    EvolveCost,
    LimitLeft,
    CurrentScore,
    ScoreFor3Stars,
    LimitType,
    LimitFail,
    FoldsLeft,
    MatchesForAction,
    WonAlly,
    Paper_DEPRECATED_DO_NOT_USE,
    Countdown,
    GachaPercentage,
    Notes,
    GachaReward,
    CaptureChancePercentage,
    CapturedAlly_Name,
    CapturedAlly_AbilityName,
    CapturedAlly_AbilityDescription,
    Level_TargetMoves,
    Level_TotalMoves,
    Level_CaptureAlly_Name,
    Level_CaptureChance,
    Gacha_Currency,
    Gacha_Currency_Required_Play,
    Gacha_Currency_Required_Retry,
    TimeTilEnergyDrop,
    EnergyAndLimit,
    EnergyForLevel,
    Level_TotalTime,
    Level_NextStarScore,
    Capture_RetryCost,
    TotalStars,
    Level_TotalObstacles,
    Level_EnemyLevel,
    Level_EnemyAttack,
    Level_EnemyHealth,
    Level_PlayerAttack,
    Level_PlayerHealth,
    CapturedAlly_Attack,
    CapturedAlly_Health,
    RewardNotes,
    SelectedAlly_Health,
    SelectedAlly_EvoCost,
    Meta_GemsForEnergyRefill,
    Meta_PurchaseGemsBigAmount,
    Meta_PurchaseGemsSmallAmount,
    Meta_PurchasePaperBigAmount,
    Meta_PurchasePaperSmallAmount,
    Meta_BuffedRetryCost,
    Mets_BuffedRetryText,
    ExtraTime,
    LoadingStatus,
    LoadingProgress,
    MatchesRequiredA,
    MatchesRequiredB,
    MatchesRequiredC,
    TargetMaxScore,
    HighScore,
    StarsRequired,
    StarsRequiredChapter2,
    StarsRequiredChapter3,
    SlicesLeft,
    Helmets,
    Swords,
    Blasts,
    BoostRefillLabel1,
    BoostRefillLabel2,
    BoostRefillLabel3,
    BoostRefillcost1,
    BoostRefillcost2,
    BoostRefillcost3,
    Level_Goal,
    CapturedAlly_Rarity,
    CapturedAlly_Level,
    CapturedAlly_LevelProgress,
    SelectedAlly_Rarity,
    SelectedAlly_LevelProgress,
    SelectedAlly_LevelCost,
    OrigamiDifficulty,
    OrigamiPlayCost,
    OrigamiPrizeName,
    NufCustomText,
    SelectedAlly_Level_Numeral,
    SelectedAlly_Level_NumeralAdded,
    CapturedAlly_Level_Numeral,
    CapturedAlly_Level_NumeralAdded,
    MissionDescription,
    NumCommonChests,
    NumCraftedChests,
    NumOrnateChests,
    NumEpicChests,
    VictoryText,
    DamageText,
    ChapterName,
    PromoTimer,
    BoxExpediteCost,
    BoxConfirmation,
    BoxConfirmationHeader,
    FPPText,
    DvdPurchaseLabel,
    PlayerLevel,
    EnemyLevel,
    DailyStoreTimer,
    DailyStoreRefreshCost,
    CurrentRewardDay,
    PopupYesNoText,
    SPECIAL_PopupTitle,
    SPECIAL_PopupDescription,
    SPECIAL_PopupBody,
    SPECIAL_PopupExpiry,
    SPECIAL_PopupFinePrint,
    LoadingLabel,
    Eggs,
    SplitGroupName,
    Ads_FreeGoldNum,
    NextRewardPrompt,
  }
  public bool localise;
  public DataField type;
  public bool forceUpperCase;
  /// <summary>
  /// TextArea shows the prefix and suffix in the Inspector as boxes of 3 to 20 lines.
  /// </summary>
  [TextArea(3, 20)]
  public string prefix;
  [TextArea(3, 20)]
  public string suffix;

  Text fieldText;

  void OnEnable() {
    if (!fieldText) {
      fieldText = GetComponent<Text>();
      if (localise) {
        // Uses the text authored in the scene as the lookup key, with the object's name as the
        // second argument. It runs only once, since fieldText is set just before it.
        fieldText.text = Localisation.Inst.GetLocalisedString(fieldText.text, name);
      }
      RegisterDisplayField(this, fieldText, type);
    }
  }

  public override void UpdateField(string text) {
    // A null value leaves the current text unchanged.
    if (text == null) {
      return;
    }
    if (forceUpperCase) {
      // Only the value is upper-cased, and this happens before localisation, so the upper-cased
      // value becomes the lookup key when there is no prefix or suffix. The prefix and suffix keep
      // their case.
      text = text.ToUpper();
    }
    if (localise) {
      if (prefix != string.Empty || suffix != string.Empty) {
        // The prefix and suffix form one localised template around the [X] placeholder, which then
        // takes the value: prefix Coins: with value 50 looks up Coins: [X] and puts 50 in place of
        // [X] in the translated template.
        fieldText.text = Localisation.Inst.GetLocalisedString(prefix + "[X]" + suffix, name).Replace("[X]", text);
      }
      else {
        // With no prefix or suffix, the value itself is the localisation key.
        fieldText.text = Localisation.Inst.GetLocalisedString(text, name);
      }
    }
    else {
      // Unlocalised text is plain concatenation.
      fieldText.text = prefix + text + suffix;
    }
  }

  public override void HideField() {
    // Hiding deactivates this object, since fieldText is its own component.
    fieldText.gameObject.SetActive(false);
  }

  public override void ShowField() {
    fieldText.gameObject.SetActive(true);
  }
}
