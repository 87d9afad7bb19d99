/*
 * Serializable timed tap or swipe step with position, rotation, start time, duration and a size
 * whose inspector slider runs from 1.2 to 5.
 */
using System;
using UnityEngine;

[Serializable]
public struct GachaPart
{
	public enum Type
	{
		Tap,
		Swipe,
	}

	public Type type;
	public Vector3 position;
	public float rotation;
	public float startTime;
	public float duration;

    [Range(1.2f, 5f)]
	public float size;
}
