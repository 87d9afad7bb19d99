/*
 * Applies a colour to one component on this object, picked by fieldType: a Graphic's color, an
 * Outline's or Shadow's effect colour, or a particle system's start colour. OnEnable looks the
 * component up and registers the field once it is found. Each update runs a coroutine on Game.Inst
 * that waits until the component is active and enabled before setting the colour.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class ColourField : UiHookup<ColourField.DataField, Graphic, Color?> {
  public enum DataField {
    Ally1,
    Ally2,
    SelectedAlly,
    ObstacleCounter,
    WonAlly,
    GachaReward,
    Level_CaptureAlly_Name,
    MatchRequiredA,
    MatchRequiredB,
    MatchRequiredC,
    PrePlayBanner,
    CapturedAlly_Rarity,
    CapturedAlly_EleOutline,
    SelectedAlly_Rarity,
    SelectedAlly_EleOutline,
    CapturedAlly_Banner,
    SelectedAlly_Banner,
    CapturedAlly_BannerHighlight,
    SelectedAlly_BannerHighlight,
    OrigamiPrizeRarity,
    SelectedAlly_RarityCharSelect,
    PlayerAbilityGlow,
    PlayerAbilityPfx,
    PlayerAbilityFrame,
    PlayerAbilityFrameDark,
    PlayerAbilityFrameStroke,
    EnemyAbilityGlow,
    EnemyAbilityPfx,
    EnemyAbilityFrame,
    EnemyAbilityFrameDark,
    EnemyAbilityFrameStroke,
    SPECIAL_EventWhite,
    SPECIAL_EventA,
    SPECIAL_EventB,
  }
  public enum FieldType {
    Image,
    Text,
    TextOutline,
    TextShadow,
    Pfx,
  }
  public DataField type;
  public FieldType fieldType;

  Graphic fieldGraphic;
  Outline fieldOutline;
  Shadow fieldShadow;
  ParticleSystem fieldPfx;

  /// <summary>
  /// Registration happens only while the looked-up component is still unset, so re-enabling after a
  /// successful lookup does not register twice.
  /// </summary>
  void OnEnable() {
    switch (fieldType) {
    case FieldType.Image:
    case FieldType.Text:
      if (!fieldGraphic) {
        fieldGraphic = GetComponent<Graphic>();
        RegisterDisplayField(this, null, type);
      }
      break;
    case FieldType.TextOutline:
      if (!fieldOutline) {
        fieldOutline = GetComponent<Outline>();
        RegisterDisplayField(this, null, type);
      }
      break;
    case FieldType.TextShadow:
      if (!fieldShadow) {
        fieldShadow = GetComponent<Shadow>();
        RegisterDisplayField(this, null, type);
      }
      break;
    case FieldType.Pfx:
      if (!fieldPfx) {
        fieldPfx = GetComponent<ParticleSystem>();
        RegisterDisplayField(this, null, type);
      }
      break;
    }
  }

  public override void UpdateField(Color? color) {
    // A null colour makes Value throw before any coroutine starts.
    Game.Inst.StartCoroutine(UpdateFieldCr(color.Value));
  }

  /// <summary>
  /// Polls once per frame while the target is inactive or disabled, so a colour sent to a hidden
  /// field is applied after ShowField. The coroutine lives on Game.Inst because a coroutine cannot
  /// start on an inactive object.
  /// </summary>
  IEnumerator UpdateFieldCr(Color color) {
    switch (fieldType) {
    case ColourField.FieldType.Image:
    case ColourField.FieldType.Text:
      while (!fieldGraphic.isActiveAndEnabled) {
        yield return null;
      }

      fieldGraphic.color = color;
      break;
    case ColourField.FieldType.TextOutline:
      while (!fieldOutline.isActiveAndEnabled) {
        yield return null;
      }

      fieldOutline.effectColor = color;
      break;
    case FieldType.TextShadow:
      while (!fieldShadow.isActiveAndEnabled) {
        yield return null;
      }

      fieldShadow.effectColor = color;
      break;
    case ColourField.FieldType.Pfx:
      // This is set at once, with no wait for the particle system to be active.
      fieldPfx.startColor = color;
      break;
    }
  }

  /// <summary>
  /// Hide and show act on this object, which holds the field's component whatever its type.
  /// </summary>
  public override void HideField() {
    gameObject.SetActive(false);
  }

  public override void ShowField() {
    gameObject.SetActive(true);
  }
}
