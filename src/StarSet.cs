/*
 * Serializable pairing of a UI Image bar with an array of Animators.
 */
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public struct StarSet {
	public Image bar;
	public Animator[] anims;
}
