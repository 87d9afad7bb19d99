/*
 * Serializable bundle of a currency with its icon and colour, reading that currency's current
 * balance from SaveData.
 */
using UnityEngine;

[System.Serializable]
public struct CurrencyProperties {
    public Currency currency;
    public Sprite icon;
    public Color colour;

    public int CurrentAmount() {
        switch (currency) {
            // Any unlisted currency value falls through to the coin balance.
            default:
            case Currency.Coins:
                return SaveData.Coins;
            case Currency.Gems:
                return SaveData.Gems;
            case Currency.Notes:
                return SaveData.Notes;
            case Currency.Paper:
                return SaveData.Paper;
        }
    }
}
