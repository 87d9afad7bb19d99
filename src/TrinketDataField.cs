/*
 * Trinket data fields numbered 0 to 4, Code through OutlineSprite.
 */
using UnityEngine;

public enum TrinketDataField
{
    Code = 0,
    Name = 1,
    Rarity = 2,
    MainSprite = 3,
    OutlineSprite = 4,
}
