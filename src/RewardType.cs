using UnityEngine;

/// <summary>
/// Reward type. This enum should ideally follow the order that existing projects show when opening gift / prize / packs.
/// </summary>
public enum RewardType
{
    /// <summary>
    /// Coins is 0 and the default. Inserting a value renumbers every later reward type.
    /// </summary>
    Coins,
    PerformanceCoins,
    Gems,
    Paper,
    Sword,
    Helmet,
    Blast,
    Box_Common,
    Box_Premium,
    Box_Epic,
    Box_Legendary,
    Origami_Common,
    Origami_Rare,
    Origami_Epic,
    Origami_Legendary,
    Eggs,
}
