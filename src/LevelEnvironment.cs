/*
 * Level environments Snow, Beach, Cave and BurntVillage, numbered 0 to 3.
 */
using UnityEngine;

public enum LevelEnvironment
{
	Snow,
	Beach,
	Cave,
	BurntVillage,
}
