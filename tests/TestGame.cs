// Boots the game the way the host does, with its own PlayerPrefs file, its own copy of the server
// folder where a test changes it, and a fixed random seed.
using System;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class TestGame
{
	public static readonly string Ota = FindOta();

	/// <summary>A new empty folder for one test: its PlayerPrefs file is Dir/prefs.txt.</summary>
	public static string NewDir()
	{
		string dir = Path.Combine(Path.GetTempPath(), "gametest-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		return dir;
	}

	/// <summary>A copy of ota/ under dir, for a test that changes what the server serves.</summary>
	public static string CopyOta(string dir)
	{
		string copy = Path.Combine(dir, "ota");
		foreach (string f in Directory.GetFiles(Ota, "*", SearchOption.AllDirectories))
		{
			string to = Path.Combine(copy, Path.GetRelativePath(Ota, f));
			Directory.CreateDirectory(Path.GetDirectoryName(to));
			File.Copy(f, to);
		}
		return copy;
	}

	public static string Boot(string dir, string ota = null, float maxSeconds = 60f)
	{
		return GameHost.Boot(Path.Combine(dir, "prefs.txt"), ota ?? Ota, 1, maxSeconds);
	}

	/// <summary>Starts the level of a first-chapter map node the way the map does and returns the
	/// board; with cascades off, the level's refills roll no cascade.</summary>
	public static Tile[][] StartLevel(string node, bool cascades = true)
	{
		Run("call Map.SelectChapter 0", "call " + node + ".Selected", "call Game.StartRoundWithTransition", "wait 3");
		Level level = Levels.Inst.CurrentLevel;
		if (!cascades) level.cascadeChance = 0;
		// Level is a struct: the changed copy goes back into the lookup.
		Levels.LevelLookup[level.code] = level;
		return Board.Inst.Tiles;
	}

	/// <summary>Opens a first-chapter node and taps through its story until the round starts; the
	/// in-game tutorial (its own issue) is switched off by the game's debug switch.</summary>
	public static void PlayThroughStory(string node)
	{
		NUF.Inst.debugSkipNuf = true;
		Run("call Map.SelectChapter 0", "wait 2", "call " + node + ".Selected", "wait 1");
		for (int i = 0; i < 8 && !Game.GameStarted; i++) Run("call Story.Continue", "wait 1");
	}

	/// <summary>A panel's state: the clip it last played, or "inactive".</summary>
	public static string Screen(PanelID id)
	{
		Panel p = PanelManager.Inst.GetPanel(id);
		return p.gameObject.activeSelf ? p.anim.LastPlayed : "inactive";
	}

	/// <summary>Runs host commands, one a line, and returns what they printed.</summary>
	public static string Run(params string[] lines)
	{
		string printed = "";
		foreach (string line in lines) printed += GameHost.Execute(line);
		return printed;
	}

	// The project's ota/: above the test's output folder, or beside this file's folder when the
	// build writes its output elsewhere (--artifacts-path).
	static string FindOta([CallerFilePath] string source = "")
	{
		for (DirectoryInfo d = new DirectoryInfo(AppContext.BaseDirectory); d != null; d = d.Parent)
		{ if (File.Exists(Path.Combine(d.FullName, "ota", "binary.txt"))) return Path.Combine(d.FullName, "ota"); }
		return Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(source)), "ota");
	}
}
