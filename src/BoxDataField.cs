/*
 * Box data fields with explicit values; 2 is unused, so UnlockTime 1 jumps to Frequency 3.
 */
using UnityEngine;

public enum BoxDataField
{
    BoxType = 0,
    UnlockTime = 1,
    Frequency = 3,
    RewardRarities = 4,
}
