/*
 * Maps currency type strings to small icon sprites and lets any caller set an Image's sprite
 * through the static SwapSmallIcon, which uses the most recently awakened instance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class StoreSpriteSwapper : MonoBehaviour {
  [Serializable]
  public class CurrencyIcon {
    public string currencyType;
    public Sprite currencyIconSmall;
  }
  static StoreSpriteSwapper instance;

  public List<CurrencyIcon> icons;

  public void Awake() {
    instance = this;
  }

  public void OnDestroy() {
    if (instance == this) {
      instance = null;
    }
  }

  public static void SwapSmallIcon(string currencyType, Image swapTarget) {
    if (instance == null || swapTarget == null) {
      return;
    }

    // The first entry with a matching type and a sprite wins. If none fits, the target keeps its
    // sprite and a log line is written.
    foreach (var testIcon in instance.icons) {
      if (testIcon.currencyType != currencyType) {
        continue;
      }

      if (testIcon.currencyIconSmall == null) {
        continue;
      }

      swapTarget.sprite = testIcon.currencyIconSmall;
      return;
    }

    Debug.Log("[StoreSpriteSwapper] could not find small icon for currency type: " + currencyType);
  }
}
