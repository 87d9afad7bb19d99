/*
 * Describes one level: Level bundles its identity, costs, star scores, drop chances, segment
 * prefabs and blocker layouts, and derives flags from save progress.
 */
using System.Collections.Generic;
using CustomUtils;
using UnityEngine;

public class LevelSpecifiedBlocks
{
    public Element[][] elements;
    public List<GridPos> eggTiles;
	internal List<GridPos> eggBlocks;
}
    
public struct Level
{
	public bool IsFirstPlay => number == SaveData.StoryLevel;
	/// <summary>
	/// The Count check runs first, so numbers beyond the tutorial list give false instead of
	/// indexing out of range.
	/// </summary>
	public bool HasTutorial => number < MonoSingleton<NUF>.Inst.tutorialSets.Count && MonoSingleton<NUF>.Inst.tutorialSets[number].panels.Count > 0;
    public string code;
    public string name;
    public int number;
    public int energyRequired;
    public LevelSpecifiedBlocks levelBlocks;
    public LevelBlockSetup levelBlockers;
    public int[] starScores;
    public int buffedRetryCost;
    public float cascadeChance;
    public bool hasBoss;
    public List<LevelSegment> segmentPrefabs;
    public List<List<float>> dropChances;
    
    public int origamiPlayCost;
}
