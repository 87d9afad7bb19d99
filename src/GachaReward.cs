/*
 * Serializable reward entry with a percent chance, a currency, and minimum and maximum amounts.
 */
using UnityEngine;

[System.Serializable]
public struct GachaReward
{
    public float pctChance;
    public Currency currency;
    public int minAmount;
    public int maxAmount;
}
