/*
 * Serializable wrapper that holds a single array of GameObject pieces.
 */
using System;
using UnityEngine;

[Serializable]
public struct BoardThemePieces
{
    public GameObject[] pieces;
}
