/// <summary>
/// Level data fields with non-contiguous explicit values; declaration order is not numeric, since
/// BuffedRetryCost 13 follows ScoreFor3Stars 17.
/// </summary>
public enum LevelDataField
{
    Code = 3,
    Name = 4,
    SegmentPrefabs = 5,
    EnergyRequired = 9,
    LevelBlocks = 10,
    LevelBlockers = 11,
    CascadeChance = 12,
    ScoreFor1Star = 15,
    ScoreFor2Stars = 16,
    ScoreFor3Stars = 17,
    BuffedRetryCost = 13,
    HasBoss = 14,
    DropChances = 21,
    OrigamiStarCost = 33
}
