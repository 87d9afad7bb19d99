/// <summary>
/// Reward containers from SmallPouch at 0 through GoldChest at 3.
/// </summary>
public enum RewardContainer
{
	SmallPouch,
	LargePouch,
	SmallChest,
	GoldChest
}
