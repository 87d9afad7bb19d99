// Stand-in for the Unity engine (Unity 5): UnityEngine.SceneManagement. There is one scene; loading
// it (by index or name) destroys the scene's objects at the end of the frame and lets the host build
// it again through UnityStandIn.Engine.SceneLoader.
using UnityStandIn;

namespace UnityEngine.SceneManagement
{
	public class SceneManager
	{
		public static void LoadScene(int sceneBuildIndex) { Engine.RequestSceneLoad(); }
		public static void LoadScene(string sceneName) { Engine.RequestSceneLoad(); }
	}
}
