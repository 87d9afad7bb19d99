/// <summary>
/// Names nineteen ally data fields, numbered 0 to 18 in declaration order, from Code to
/// MainBundleOverride.
/// </summary>
public enum AllyDataField
{
	Code,
	Name,
	Element,
	Rarity,
	OrigamiUnlockedOnly,
	UnlockStoryLevel,
	EvolutionStage,
	PrefabName,
	IconName,
	MatchesTilAbility,
	Health,
	AttackPower,
	AbilityPower,
	EvolveCost,
	DupesForLevel,
	EventCode,
	EventShaderProperty1,
	EventShaderProperty2,
	MainBundleOverride
}
