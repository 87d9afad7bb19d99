/// <summary>
/// Five attack modes, valued 0 to 4 in declaration order.
/// </summary>
public enum AttackMode
{
	IndividualAttacks,
	SeparatedWispAttacks,
	ConsolidatedAttack,
	AttackBlocks,
	RapidReady
}
