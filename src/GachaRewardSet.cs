/*
 * Serializable wrapper that holds the array of possible gacha rewards.
 */
using System;

[Serializable]
public struct GachaRewardSet
{
    public GachaReward[] possibleRewards;
}
