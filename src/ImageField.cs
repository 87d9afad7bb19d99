/*
 * Shows a sprite on the Image on this object, keyed by one of many DataField entries. The Image is
 * looked up and registered on the first enable only, and updates just swap its sprite.
 */
using UnityEngine;
using UnityEngine.UI;

public class ImageField : UiHookup<ImageField.DataField, Image, Sprite> {
  /// <summary>
  /// Unity serializes an enum field as its integer value, so inserting or reordering entries
  /// changes which entry existing components in scenes and prefabs refer to; add new entries at the
  /// end.
  /// </summary>
  public enum DataField {
    Ally1,
    Ally2,
    SelectedAlly,
    GachaRewardCurrency,
    OrigamiTile,
    EnemyIcon,
    AllyIcon,
    MatchRequiredA,
    MatchRequiredB,
    MatchRequiredC,
    LevelIcon,
    Ally3,
    RewardCurrency,
    CapturedAlly_EleIcon,
    OrigamiPrizePregame,
    BoostCurrency1,
    BoostCurrency2,
    BoostCurrency3,
    ChapterBg1,
    ChapterBg2,
    ChapterBg3,
    BuyBg,
    EventsBg,
    SettingsBg,
    StoriesBg,
    VillageBg,
    BeetleAction,
    BeetleAngry,
    BeetleHappy,
    Karasu,
    JalrovexAction,
    JalrovexDefeated,
    JalrovexFeisty,
    JalrovexHappy,
    MonkeyAngryJump,
    MonkeyAngryLook,
    MonkeyNormal_Old,
    AllySelectBg,
    LogoBlue,
    LogoWhite,
    StoryBg,
    MonkeyNormal,
    TutorialGrass,
    TutorialSword,
    TutorialMatchL,
    TutorialMatchT,
    TutorialBrambles,
    TutorialNavigation,
    TutorialIce,
    TutorialArmour,
    TutorialPots,
    TutorialLanterns,
    TutorialHelmet,
    TutorialMatch5,
    FPP_IceBackground,
    Jalrovex_Title,
    IAP_Coins_Mountain,
    FPP_Oryx,
    FPP_Lion,
    FPP_IceLion,
    TutorialSisterTile,
    FPP_MoonBeetle,
    PlayerElementIcon,
    EnemyElementIcon,
    ChapterBg4,
    ChapterBg5,
    ChapterBg6,
    ChapterBg7,
    ChapterBg8,
    ChapterBg9,
    HudVictory,
    SPECIAL_TrimBorder,
    SPECIAL_MainNav_BG,
    SPECIAL_MainNav_FG,
    SPECIAL_Allies_FG,
    SPECIAL_GachaResultsTitle_FG,
    SPECIAL_Lantern_Stem,
    SPECIAL_Lantern_Body,
    SPECIAL_Lantern_Tassle,
    SPECIAL_LanternB_Stem,
    SPECIAL_LanternB_Body,
    SPECIAL_LanternB_Tassle,
    SPECIAL_SplashMoonCover,
    SPECIAL_SplashMoonGlow,
    SPECIAL_NullInvisible,
    SPECIAL_NullWhite,
    SPECIAL_Gachabox_common,
    SPECIAL_Gachabox_rare,
    SPECIAL_Gachabox_legendary,
    SPECIAL_Gachabox_epic,
    SPECIAL_TrimBorderTint,
    SPECIAL_ChapterSelectFrame,
    SPECIAL_GenericGlow,
    SPECIAL_MasterButton_Active,
    SPECIAL_MasterButton_Inactive,
    SPECIAL_HangingRope,
    SPECIAL_HeaderGlow,
    SPECIAL_PanelHeaderBG,
    SPECIAL_PanelHeaderBGBanner,
    SPECIAL_PanelFooter,
    SPECIAL_PopupImage,
    SPECIAL_PanelHeaderEnd,
    SPECIAL_HangingRopeShort,
    SPECIAL_MapEventTabBG,
    SPECIAL_MapEventButton,
    SPECIAL_MapEventGlow,
    SPECIAL_MapEventGlowB,
    TutorialSwampvine,
    SPECIAL_GlowCorner,
    SPECIAL_MapEventHuntButton,
    SPECIAL_MapEventOfferButton,
    SPECIAL_MapEventMenuBG,
    SPECIAL_EventCurrencyIcon,
  }
  public DataField type;

  Image fieldImage;

  void OnEnable() {
    // The null check makes later enables skip both the lookup and a second registration.
    if (!fieldImage) {
      fieldImage = GetComponent<Image>();
      RegisterDisplayField(this, fieldImage, type);
    }
  }

  public override void UpdateField(Sprite sprite) {
    // A null sprite is assigned as is; an Image without a sprite draws a plain rectangle in its
    // colour.
    fieldImage.sprite = sprite;
  }

  public override void HideField() {
    // fieldImage sits on this object, so hiding deactivates the whole object with its children.
    fieldImage.gameObject.SetActive(false);
  }

  public override void ShowField() {
    // Showing reactivates the object but does not reapply any sprite, so the sprite set last
    // stays.
    fieldImage.gameObject.SetActive(true);
  }
}
