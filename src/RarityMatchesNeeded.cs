/*
 * Serializable wrapper around an integer array of matches needed.
 */
using System;

[Serializable]
public struct RarityMatchesNeeded
{
	public int[] matchesNeeded;
}
