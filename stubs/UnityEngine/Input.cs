// Stand-in for UnityEngine (Unity 5): Input, Touch, KeyCode - the state the host sets through UnityStandIn.Engine.
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Only position is kept. Unity's Touch also carries fingerId, phase and deltaPosition, which
	/// code cannot read from this stub.
	/// </summary>
	public struct Touch
	{
		public Vector2 position;
	}

	public enum KeyCode
	{
		None = 0, Backspace = 8, Escape = 27, Slash = 47,
		Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, Alpha4 = 52, Alpha8 = 56,
		A = 97, B = 98, C = 99, D = 100, E = 101, F = 102, H = 104, K = 107, N = 110, O = 111, P = 112,
		R = 114, S = 115, T = 116, U = 117, V = 118, W = 119,
		KeypadMultiply = 268, KeypadMinus = 269, KeypadEnter = 271,
		LeftShift = 304, LeftControl = 306, LeftAlt = 308,
		Mouse0 = 323, Mouse1 = 324, Mouse2 = 325
	}

	public static class Input
	{
		internal static Touch[] touchList = new Touch[0];
		internal static Vector3 mousePos;
		static HashSet<KeyCode> held = new HashSet<KeyCode>(), pressed = new HashSet<KeyCode>();

		public static int touchCount { get { return touchList.Length; } }
		public static Touch[] touches { get { return (Touch[])touchList.Clone(); } }
		public static Vector3 mousePosition { get { return mousePos; } }

		public static bool GetKey(KeyCode key) { return held.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return pressed.Contains(key); }
		public static bool GetMouseButton(int button) { return held.Contains(KeyCode.Mouse0 + button); }

		internal static void Set(KeyCode key, bool down)
		{
			if (down && held.Add(key)) pressed.Add(key);
			if (!down) held.Remove(key);
		}

		internal static void EndFrame()
		{
			pressed.Clear();
		}

		internal static void Reset()
		{
			touchList = new Touch[0];
			mousePos = Vector3.zero;
			held.Clear();
			EndFrame();
		}
	}
}
