/// <summary>
/// Columns of ally data. Reordering changes the numeric values of every later entry.
/// </summary>
public enum AllyDataField
{
	Code,
	Name,
	Element,
	Rarity,
	OrigamiUnlockedOnly,
	UnlockStoryLevel,
	Evo,
	Prefab,
	Icon,
	MatchesTilAbility,
	Health,
	AttackPower,
	AbilityPower,
	RequiredEvoPaper,
	DupesForLevel,
	EventCode,
	EventShaderProperty1,
	EventShaderProperty2,
	MainBundleOverride
}
