// The start: boots the game the way Unity would start its one scene, then reads one command a line
// from standard input (wait, frames, call, touch, show, back, pause, resume, quit) and prints the game's
// log as it goes. Arguments (or GAME_PREFS / GAME_OTA): the PlayerPrefs file and the ota/ folder.
using System;
using System.IO;

public static class Program
{
	public static void Main(string[] args)
	{
		string prefs = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("GAME_PREFS") ?? "playerprefs.txt";
		string ota = args.Length > 1 ? args[1] : Environment.GetEnvironmentVariable("GAME_OTA") ?? FindOta();
		GameHost.Echo = Console.WriteLine;
		GameHost.Boot(prefs, ota);
		string line;
		while (!UnityStandIn.Engine.QuitRequested && (line = Console.ReadLine()) != null && line.Trim() != "quit")
		{ GameHost.Execute(line); }
		// The player quits (or the game calls Application.Quit): Unity writes the PlayerPrefs out.
		UnityEngine.PlayerPrefs.Save();
	}

	// The ota/ folder of the project: from the working directory or the program's, upward.
	static string FindOta()
	{
		foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
		{
			for (DirectoryInfo d = new DirectoryInfo(start); d != null; d = d.Parent)
			{ if (Directory.Exists(Path.Combine(d.FullName, "ota"))) return Path.Combine(d.FullName, "ota"); }
		}
		return "ota";
	}
}
