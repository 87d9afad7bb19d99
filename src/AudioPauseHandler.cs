/*
 * Switches the audio mixer between a paused snapshot and the normal master snapshot, with a zero
 * transition time so the change happens at once.
 */
using UnityEngine;
using UnityEngine.Audio;

public class AudioPauseHandler : MonoSingleton<AudioPauseHandler>
{
	public AudioMixer				masterMixer			= null;
	public AudioMixerSnapshot		pausedSnapshot		= null;
	public AudioMixerSnapshot		masterSnapshot		= null;

	// Pauses the audio
	public void PauseAudio()
	{
		pausedSnapshot.TransitionTo(0.0f);
	}

	// Unpauses the audio
	public void UnpauseAudio()
	{
		masterSnapshot.TransitionTo(0.0f);
	}

}
