/*
 * Holds public audio reset times, shared through one MonoSingleton instance.
 */
using UnityEngine;

public class AudioParameters : MonoSingleton<AudioParameters> {

	public float matchSoundResetTime;
	public float abilitySoundResetTime;
	public float exploreSoundResetTime = 1f;
	public float voResetTime = 2f;
}
