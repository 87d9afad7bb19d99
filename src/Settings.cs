/*
 * Holds board dimensions, match size limits and debug toggles as public serialized fields.
 */
using UnityEngine;

public class Settings : MonoSingleton<Settings>
{
    public bool showDebug;

	public int rows;
    public int cols;
    public int minTilesForMatch;
    public int maxTilesForMatch;
    public int blockIndex;

    public Level placeholderLevel;

    public bool squishOn;
}
