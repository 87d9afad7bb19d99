/// <summary>
/// Names a single level reward field, FirstReward, numbered 1 rather than 0.
/// </summary>
public enum LevelRewardDataField
{
    FirstReward = 1
}
