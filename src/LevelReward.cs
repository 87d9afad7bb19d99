/// <summary>
/// Drop chance with lower and upper limits, with one set for first play and one for replay.
/// </summary>
public struct LevelReward
{
	public float dropChanceFirst;
	public int lowerLimitFirst;
	public int upperLimitFirst;

	public float dropChanceReplay;
	public int lowerLimitReplay;
	public int upperLimitReplay;
}
