/*
 * Names four collectable kinds; no values or behaviour are attached.
 */
using CustomUtils;
using UnityEngine;

public enum CollectableType
{
    Banana,
    Fish,
    Gourd,
    Rice
}
