using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// These are element settings edited in the Inspector. A value created with new keeps its lists and
/// arrays null until they are assigned.
/// </summary>
[Serializable]
public struct ElementProperties
{
    public Element element;
    /// <summary>
    /// The two relations are separate lists, so strong and weak need not mirror each other.
    /// </summary>
    public List<Element> strongAgainst;
    public List<Element> weakAgainst;
    public GameObject abilityBar; // Ability UI prefab for this element
    public GameObject chargeEffect; // Used for wisp when charged
    public string[] freezeEffectNames; // Used when block is frozen
    public GameObject bombEffect; // Used for bomb
    public GameObject lanternPrefab;

    public Color effectColour; // Colour to use for effects
    public Color outlineColour; // Outline colour for wisp

    public Color uiColour; // In-battle color
    public Color highlightColour; // Darker in-battle color
    public Color allyFrameColour;
    public Color allyFrameOutlineColour;

    public Sprite icon;
    public Sprite characterIcon;

    public int points; // How much each matched block is worth

    public GameObject hitPrefab; // Effect object to instantiate during ability attack hit

    public GameObject blockPrefab; // Block prefab to instantiate

    public int eggValue;
}
