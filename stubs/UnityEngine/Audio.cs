// Stand-in for the Unity engine (Unity 5): UnityEngine.Audio. No sound plays; the mixer keeps its
// exposed parameters and the snapshot it last moved to.
using System.Collections.Generic;

namespace UnityEngine.Audio
{
	public class AudioMixer : Object
	{
		Dictionary<string, float> parameters = new Dictionary<string, float>();

		public AudioMixerSnapshot currentSnapshot { get; internal set; }

		public bool SetFloat(string name, float value) { parameters[name] = value; return true; }
		public bool GetFloat(string name, out float value) { return parameters.TryGetValue(name, out value); }
	}

	public class AudioMixerSnapshot : Object
	{
		public AudioMixer audioMixer;

		public void TransitionTo(float timeToReach)
		{
			if (audioMixer != null) audioMixer.currentSnapshot = this;
		}
	}
}
