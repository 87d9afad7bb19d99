/*
 * Enemy data fields with explicit contiguous values 0 to 16, running from Code and Name through
 * two event shader properties.
 */
using UnityEngine;

public enum EnemyDataField
{
    Code = 0,
    Name = 1,
    PrefabName = 2,
    IconName = 3,
    Element = 4,
    Health = 5,
    AttackPower = 6,
    TrapTurnInterval = 7,
    TrapPower = 8,
    MatchesTilAbility = 9,
    AbilityPower = 10,
    HealCap = 11,
    AbilityXFactor = 12,
    SpawnCost = 13,
    Tier = 14,
    EventShaderProperty1 = 15,
    EventShaderProperty2 = 16
}
