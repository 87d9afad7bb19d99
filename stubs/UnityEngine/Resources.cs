// Stand-in for the Unity engine (Unity 5): Resources. There is no Resources folder and no memory to
// give back, so unloading has nothing to do.
namespace UnityEngine
{
	public sealed class Resources
	{
		public static void UnloadAsset(Object assetToUnload) { }
		public static void UnloadUnusedAssets() { }
	}
}
