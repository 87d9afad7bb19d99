// Stand-in for UnityEngine (Unity 5): Time, Random, Debug, Application, Screen.
using System;
using UnityStandIn;

namespace UnityEngine
{
	public static class Time
	{
		static double clock;
		public static float time { get { return (float)clock; } }
		public static float deltaTime { get; private set; }
		internal static int frameCount;
		public static float fixedDeltaTime = Engine.FrameTime;

		internal static void Advance(float frame)
		{
			frameCount++;
			deltaTime = frame;
			clock += frame;
		}

		internal static void Reset()
		{
			clock = 0;
			deltaTime = 0;
			frameCount = 0;
			fixedDeltaTime = Engine.FrameTime;
		}
	}

	public static class Random
	{
		static System.Random rng = new System.Random();

		public static void InitState(int seed) { rng = new System.Random(seed); }
		public static float value { get { return (float)rng.NextDouble(); } }
		public static int Range(int min, int max) { return max <= min ? min : rng.Next(min, max); }
		public static float Range(float min, float max) { return min + (float)rng.NextDouble() * (max - min); }
	}

	public static class Debug
	{
		public static void Log(object message) { Engine.Log(message == null ? "Null" : message.ToString()); }
		public static void Log(object message, Object context) { Log(message); }
		/// <summary>
		/// Warnings and errors go out through the same plain Log with no level or context, whereas
		/// Unity marks each kind and links the context object.
		/// </summary>
		public static void LogWarning(object message) { Log(message); }
		public static void LogWarning(object message, Object context) { Log(message); }
		public static void LogError(object message) { Log(message); }
		public static void LogError(object message, Object context) { Log(message); }
		public static void LogException(Exception exception) { Log(exception.ToString()); }
		public static void Break() { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
	}

	public enum RuntimePlatform { Android = 11 }

	public static class Application
	{
		public static bool isEditor { get { return false; } }
		/// <summary>
		/// This value is fixed: every run reports an Android player outside the editor, whereas
		/// Unity reports the platform it really runs on.
		/// </summary>
		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
		public static void OpenURL(string url) { Debug.Log("Application.OpenURL: " + url); }
		// The player ends after this frame; the PlayerPrefs are written out.
		public static void Quit() { UnityStandIn.Engine.QuitRequested = true; }
	}

	public enum ScreenOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, AutoRotation, Landscape = 3 }

	public static class Screen
	{
		public static int width { get; internal set; }
		public static int height { get; internal set; }
		public static ScreenOrientation orientation = ScreenOrientation.Portrait;
		public static int sleepTimeout = -2;

		static Screen() { Reset(); }

		internal static void Reset()
		{
			width = 1080;
			height = 1920;
			orientation = ScreenOrientation.Portrait;
			sleepTimeout = -2;
		}
	}
}
