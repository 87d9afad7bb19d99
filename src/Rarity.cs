/// <summary>
/// Rarity tiers ordered from Common at 0 up to Legendary at 3.
/// </summary>
public enum Rarity
{
    Common,
    Rare,
    Epic,
    Legendary
}
