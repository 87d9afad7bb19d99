// Stand-in for the ClockStone Audio Toolkit (AudioController, AudioItem, AudioObject). Nothing is
// heard: the controller keeps what plays, what was stopped, category volumes and the paused flag.
// An item's category is the part of its id before the first '_' ("VO_Victory" -> "VO").
using System.Collections.Generic;

public static class AudioController
{
	public static readonly List<string> played = new List<string>();
	public static readonly List<string> playing = new List<string>();
	public static readonly List<string> stopped = new List<string>();
	public static readonly Dictionary<string, float> categoryVolumes = new Dictionary<string, float>();
	public static bool paused;

	static readonly Dictionary<string, AudioItem> items = new Dictionary<string, AudioItem>();

	public static AudioObject Play(string audioID)
	{
		played.Add(audioID);
		playing.Add(audioID);
		return new AudioObject(audioID);
	}

	public static bool Stop(string audioID)
	{
		stopped.Add(audioID);
		return playing.RemoveAll(id => id == audioID) > 0;
	}

	public static void StopCategory(string categoryName, float fadeOut = 0)
	{
		foreach (string id in playing.FindAll(id => id.Split('_')[0] == categoryName))
			Stop(id);
	}

	public static void SetCategoryVolume(string name, float volume)
	{
		categoryVolumes[name] = volume;
	}

	public static void PauseAll(float fadeOut)
	{
		paused = true;
	}

	public static void UnpauseAll(float fadeIn)
	{
		paused = false;
	}

	public static AudioItem GetAudioItem(string audioID)
	{
		AudioItem item;
		if (!items.TryGetValue(audioID, out item))
			items[audioID] = item = new AudioItem();
		return item;
	}
}

public class AudioItem
{
	public int _lastChosen = -1;
}

public class AudioObject
{
	public readonly string audioID;

	public AudioObject(string audioID)
	{
		this.audioID = audioID;
	}
}
