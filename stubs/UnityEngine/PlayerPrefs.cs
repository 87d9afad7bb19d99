// Stand-in for the Unity engine (Unity 5): PlayerPrefs. Values live in memory and are written to
// the file set through UnityStandIn.Engine.PlayerPrefsPath at the end of each frame that changed
// them and on Save, so they survive a restart.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace UnityEngine
{
	public sealed class PlayerPrefs
	{
		class Store
		{
			public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
			public Dictionary<string, float> floats { get; set; } = new Dictionary<string, float>();
			public Dictionary<string, string> strings { get; set; } = new Dictionary<string, string>();
		}

		static readonly JsonSerializerOptions options = new JsonSerializerOptions { WriteIndented = true, NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals };
		static Store store = new Store();
		static string path;
		static bool dirty;

		internal static string FilePath { get { return path; } }

		internal static void LoadFrom(string file)
		{
			Flush();
			path = file;
			store = !string.IsNullOrEmpty(file) && File.Exists(file)
				? JsonSerializer.Deserialize<Store>(File.ReadAllText(file), options) ?? new Store()
				: new Store();
		}

		internal static void Flush()
		{
			if (dirty) Save();
		}

		public static void Save()
		{
			dirty = false;
			// With no file path set, Save only clears the changed flag and nothing persists,
			// whereas Unity always writes the values to the platform's preference store.
			if (string.IsNullOrEmpty(path)) return;
			string dir = Path.GetDirectoryName(Path.GetFullPath(path));
			Directory.CreateDirectory(dir);
			File.WriteAllText(path, JsonSerializer.Serialize(store, options));
		}

		static void Changed() { dirty = true; }

		static void Remove(string key)
		{
			store.ints.Remove(key);
			store.floats.Remove(key);
			store.strings.Remove(key);
		}

		public static void SetInt(string key, int value) { Remove(key); store.ints[key] = value; Changed(); }
		public static void SetFloat(string key, float value) { Remove(key); store.floats[key] = value; Changed(); }
		public static void SetString(string key, string value) { Remove(key); store.strings[key] = value; Changed(); }

		public static int GetInt(string key, int defaultValue = 0) { int v; return store.ints.TryGetValue(key, out v) ? v : defaultValue; }
		public static float GetFloat(string key, float defaultValue = 0f) { float v; return store.floats.TryGetValue(key, out v) ? v : defaultValue; }
		public static string GetString(string key, string defaultValue = "") { string v; return store.strings.TryGetValue(key, out v) ? v : defaultValue; }

		public static bool HasKey(string key) { return store.ints.ContainsKey(key) || store.floats.ContainsKey(key) || store.strings.ContainsKey(key); }
		public static void DeleteKey(string key) { Remove(key); Changed(); }
		public static void DeleteAll() { store = new Store(); Changed(); }
	}
}
