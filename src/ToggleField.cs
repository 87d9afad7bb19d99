/*
 * Turns a boolean into visibility: every enabledObjects entry is active when the value is true,
 * and every disabledObjects entry is active when it is false.
 */
using UnityEngine;

public class ToggleField : UiHookup<ToggleField.DataField, GameObject, bool> {
  public enum DataField {
    GachaPointer,
    AbilityUnlocked,
  }
  public DataField type;

  public GameObject[] enabledObjects;
  public GameObject[] disabledObjects;

  /// <summary>
  /// Limits registration to the first enable, since there is no component lookup to serve as the
  /// guard.
  /// </summary>
  bool registered;
  void OnEnable() {
    if (!registered) {
      RegisterDisplayField(this, null, type);
      registered = true;
    }
  }

  public override void UpdateField(bool on) {
    foreach (var go in enabledObjects) {
      go.SetActive(on);
    }
    foreach (var go in disabledObjects) {
      go.SetActive(!on);
    }
  }

  public override void HideField() {
    gameObject.SetActive(false);
  }

  public override void ShowField() {
    gameObject.SetActive(true);
  }
}
