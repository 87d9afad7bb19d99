// Stand-in for the Unity engine (Unity 5): Caching, the store of downloaded asset bundles. It is a
// real cache on disk next to the PlayerPrefs file: <prefs file>.cache/<hash of the url>/<version>/
// holds a copy of the bundle folder (the url's query string is not part of the key).
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
	public sealed class Caching
	{
		public static bool ready { get { return true; } }

		static string Root
		{
			get
			{
				string prefs = PlayerPrefs.FilePath;
				return string.IsNullOrEmpty(prefs) ? Path.Combine(Path.GetTempPath(), "UnityStandIn.cache") : Path.GetFullPath(prefs) + ".cache";
			}
		}

		internal static string Folder(string url, int version)
		{
			int q = url.IndexOf('?');
			byte[] hash = SHA1.HashData(Encoding.UTF8.GetBytes(q < 0 ? url : url.Substring(0, q)));
			return Path.Combine(Root, Convert.ToHexString(hash, 0, 8).ToLowerInvariant(), version.ToString());
		}

		internal static void Store(string source, string target)
		{
			string temp = target + ".part";
			if (Directory.Exists(temp)) Directory.Delete(temp, true);
			foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
			{
				string copy = Path.Combine(temp, Path.GetRelativePath(source, file));
				Directory.CreateDirectory(Path.GetDirectoryName(copy));
				File.Copy(file, copy);
			}
			Directory.CreateDirectory(temp);
			Directory.Move(temp, target);
		}

		public static bool IsVersionCached(string url, int version) { return Directory.Exists(Folder(url, version)); }

		public static bool CleanCache()
		{
			if (Directory.Exists(Root)) Directory.Delete(Root, true);
			return true;
		}
	}
}
