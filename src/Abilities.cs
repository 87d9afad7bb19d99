using System.Collections.Generic;

/// <summary>
/// Every special ability in the scene, keyed by the code that characters name in abilityCode.
/// </summary>
public static class Abilities
{
	public static Dictionary<string, Ability> AbilityLookup = new Dictionary<string, Ability>();

	/// <summary>
	/// The ability triggered last, by either side.
	/// </summary>
	public static Ability CurrentAbility { get; set; }
}
