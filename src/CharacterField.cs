/*
 * Shows a character prefab inside a UI rect. Each update destroys the previous instance, spawns
 * the new prefab at the rect and parents it there. It then applies the scale, offset, layers and
 * animation triggers that the DataField selects. The static CurrentAlly, when set before an
 * update, supplies shader values for the spawned character and is cleared by that update. Hide and
 * show toggle only the spawned character, not this object.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using CustomUtils;

public class CharacterField : UiHookup<CharacterField.DataField, Character, GameObject> {
  public enum DataField {
    SelectedAlly,
    CharSelectJalrovex,
    CapturedAllyWin,
    CapturedAllyFail,
    OrigamiGameWin,
  }
  public DataField type;

  public static AllyVariant CurrentAlly { get; set; }

  RectTransform RT;
  Transform currentCharacterT;
  Character currentCharacter;
  Character c;

  void OnEnable() {
    if (!RT) {
      RT = GetComponent<RectTransform>();
    }
    // This has no guard, so it registers on every enable; c is null until the first update and
    // afterwards holds the last spawned character.
    RegisterDisplayField(this, c, type);
  }

  public override void UpdateField(GameObject prefab) {
    if (currentCharacterT) {
      Destroy(currentCharacterT.gameObject);
    }

    if (!prefab) {
      return;
    }

    // SetParent keeps the world position, so cases that set no localPosition, such as
    // CapturedAllyFail, stay at the rect's position.
    currentCharacterT = (Instantiate(prefab, RT.position, RT.rotation) as GameObject).transform;
    currentCharacterT.SetParent(RT);
    currentCharacter = currentCharacterT.GetComponent<Character>();

    switch (type) {
    case DataField.CharSelectJalrovex:
      c = currentCharacterT.GetComponent<Character>();
      currentCharacterT.localScale = currentCharacter.scaleCharSelect.Vec3();

      currentCharacter.layerSwitch.SetLayer("UI");
      currentCharacter.layerSwitch.SetRenderLayer("UI");
      break;

    case DataField.SelectedAlly:
      c = currentCharacterT.GetComponent<Character>();
      currentCharacterT.localScale = currentCharacter.scaleAllyScreen.Vec3();
      currentCharacterT.localPosition = currentCharacter.offsetAllyScreen;

      currentCharacter.layerSwitch.SetLayer("UI");
      currentCharacter.layerSwitch.SetRenderLayer("UI");
      break;

    case DataField.CapturedAllyWin:
      c = currentCharacterT.GetComponent<Character>();
      c.transform.localScale = currentCharacter.scaleCaptureWin.Vec3();
      currentCharacterT.localPosition = currentCharacter.offsetGatchaScreen;
      c.characterAnim.SetTrigger("In");

      c.layerSwitch.SetLayer("UI_Foreground");
      c.layerSwitch.SetRenderLayer("UI_Foreground");
      c.gameObject.SetLayerRecursive("Gacha");
      break;

    case DataField.CapturedAllyFail:
      c = currentCharacterT.GetComponent<Character>();
      c.transform.localScale = currentCharacter.scaleCaptureFail.Vec3();
      c.characterAnim.SetTrigger("In");

      c.layerSwitch.SetLayer("UI");
      c.layerSwitch.SetRenderLayer("UI");
      break;

    case DataField.OrigamiGameWin:
      c = currentCharacterT.GetComponent<Character>();
      currentCharacterT.localPosition = currentCharacter.offsetGatchaScreen;
      c.transform.localScale = currentCharacter.scaleCaptureWin.Vec3();
      c.characterAnim.SetTrigger("In");

      c.layerSwitch.SetLayer("UI");
      c.layerSwitch.SetRenderLayer("UI");
      c.lightingAnim.SetBool("Black", true);
      break;
    }

    // In every case the puppet is flipped for characters not facing right, and Idle restarts from
    // time zero.
    currentCharacter.puppetControl.flip = !currentCharacter.rightFacing;
    currentCharacter.characterAnim.Play("Idle", 0, 0f);

    // CurrentAlly is static, so whichever CharacterField updates next consumes and clears it. The
    // coroutine runs on Game.Inst, so it continues even if this object is deactivated.
    if (CurrentAlly != null) {
      Game.Inst.StartCoroutine(LateShaderUpdate(currentCharacter, CurrentAlly.eventShaderProptery1, CurrentAlly.eventShaderProptery2));
    }
    CurrentAlly = null;
  }

  public override void HideField() {
    if (currentCharacter) {
      currentCharacter.gameObject.SetActive(false);
    }
  }

  public override void ShowField() {
    if (currentCharacter) {
      currentCharacter.gameObject.SetActive(true);
      currentCharacter.characterAnim.Play("Idle", 0, 0f);
    }
  }

  public IEnumerator LateShaderUpdate(Character c, float v1, float v2) {
    c.GetComponent<ShareMaterial>().SetShader(v1, v2);
    // The same values are set again after the end of the frame, so anything that resets them
    // during that frame is overwritten.
    yield return new WaitForEndOfFrame();
    c.GetComponent<ShareMaterial>().SetShader(v1, v2);
  }
}
