/*
 * Serializable pairing of an Element with three GameObject references, editable in Unity's
 * inspector.
 */
using System;
using UnityEngine;

[Serializable]
public struct BlockGroup
{
	public Element suit;

	public GameObject regular;

	public GameObject directional;

	public GameObject egg;
}
