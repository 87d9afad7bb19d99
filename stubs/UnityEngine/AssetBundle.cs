// Stand-in for the Unity engine (Unity 5): AssetBundle. A bundle is a folder. An asset is found by
// its path in the folder, its file name or its file name without extension (any case). A TextAsset
// holds the file; a GameObject is built from the prefab description in the file (references by name
// resolve in this bundle first, then in the other loaded bundles) and kept as a prefab template;
// sprites, textures, shaders and other assets are blank placeholders named after the file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityStandIn;

namespace UnityEngine
{
	public sealed class AssetBundle : Object
	{
		static readonly List<AssetBundle> loaded = new List<AssetBundle>();

		readonly string folder;
		readonly string[] files;
		readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
		bool unloaded;

		internal AssetBundle(string folder)
		{
			this.folder = folder;
			name = Path.GetFileName(folder.TrimEnd('/', '\\'));
			files = Directory.GetFiles(folder, "*", SearchOption.AllDirectories)
				.Select(f => Path.GetRelativePath(folder, f).Replace('\\', '/')).OrderBy(f => f, StringComparer.Ordinal).ToArray();
			loaded.Add(this);
		}

		string FindFile(string asset)
		{
			if (unloaded || asset == null) return null;
			StringComparison ic = StringComparison.OrdinalIgnoreCase;
			return files.FirstOrDefault(f => f == asset)
				?? files.FirstOrDefault(f => string.Equals(f, asset, ic) || string.Equals(Path.GetFileName(f), asset, ic))
				?? files.FirstOrDefault(f => string.Equals(Path.GetFileNameWithoutExtension(f), asset, ic));
		}

		public Object LoadAsset(string name) { return LoadAsset(name, typeof(Object)); }
		public T LoadAsset<T>(string name) where T : Object { return (T)LoadAsset(name, typeof(T)); }

		public Object LoadAsset(string name, Type type)
		{
			string file = FindFile(name);
			if (file == null) return null;
			string full = Path.Combine(folder, file);
			string assetName = Path.GetFileNameWithoutExtension(file);
			if (type == typeof(Object))
			{
				string ext = Path.GetExtension(file).ToLowerInvariant();
				type = ext == ".json" || ext == ".prefab" ? typeof(GameObject)
					: ext == ".png" || ext == ".tga" || ext == ".jpg" ? typeof(Texture2D)
					: ext == ".shader" ? typeof(Shader) : typeof(TextAsset);
			}
			if (type == typeof(GameObject)) return LoadPrefab(file);
			if (type == typeof(TextAsset)) return new TextAsset(File.ReadAllBytes(full)) { name = assetName };
			if (type == typeof(Sprite)) return new Sprite(assetName);
			Object asset = (Object)Activator.CreateInstance(type == typeof(Texture) ? typeof(Texture2D) : type, true);
			asset.name = assetName;
			return asset;
		}

		GameObject LoadPrefab(string file)
		{
			GameObject prefab;
			if (prefabs.TryGetValue(file, out prefab) && prefab != null) return prefab;
			string json = File.ReadAllText(Path.Combine(folder, file));
			return Prefabs.Build(json, Resolve, true, root => prefabs[file] = root);
		}

		GameObject Resolve(string asset)
		{
			foreach (AssetBundle b in new[] { this }.Concat(loaded.ToArray()))
			{
				string file = b.FindFile(asset);
				if (file != null) return b.LoadPrefab(file);
			}
			return null;
		}

		internal static void UnloadAll()
		{
			foreach (AssetBundle b in loaded.ToArray()) b.Unload(true);
		}

		public void Unload(bool unloadAllLoadedObjects)
		{
			if (unloadAllLoadedObjects)
				foreach (GameObject prefab in prefabs.Values) DestroyImmediate(prefab);
			prefabs.Clear();
			loaded.Remove(this);
			unloaded = true;
		}
	}
}
