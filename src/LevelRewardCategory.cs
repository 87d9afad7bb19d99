/*
 * Adds ad bonus gold, a fraction multiplier, and an ad cooldown to reward categories.
 */
using System;

[Serializable]
public class LevelRewardCategory : ChestRewardCategory
{
	public float adRewardBonusGold;
	public int adRewardCooldown;
}
