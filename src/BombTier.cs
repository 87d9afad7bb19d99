/*
 * Serializable pairing of a float delay with an array of CustomUtils grid positions.
 */
using System;
using UnityEngine;

[Serializable]
public struct BombTier
{
    public float delay;
    public CustomUtils.GridPos[] positions;
}
