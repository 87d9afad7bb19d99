/*
 * Serializable chest data: each reward has a drop chance and integer limits, grouped into weighted
 * categories.
 */
using System.Collections.Generic;

[System.Serializable]
public class ChestReward
{
	public float dropChance;
	public int lowerLimit, upperLimit;
}


[System.Serializable]
public class ChestRewardCategory : CustomUtils.IProbabilityItem
{
	public float PercentageChance { get; set; }
	public List<ChestReward> rewards;
}
