// Stand-in for the Unity engine's player loop (Unity 5): UnityStandIn.Engine runs the frames, the life cycle of
// behaviours (Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnDisable, OnDestroy), destruction at the end of
// the frame, scene loads and input; the host and the tests drive it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UnityStandIn
{
	public class AnimatorEvent
	{
		public float time;
		public string method;
		// The clip event's string parameter, if it has one.
		public string parameter;
	}

	public static class Engine
	{
		/// <summary>
		/// Every frame advances Time by exactly this step, 60 frames per second of game time. Unity
		/// measures each frame's deltaTime from the clock, so there it varies from frame to frame.
		/// </summary>
		public const float FrameTime = 1f / 60f;

		static List<Transform> roots = new List<Transform>();
		static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		internal static List<Animator> animators = new List<Animator>();
		static List<Object> destroyQueue = new List<Object>();
		static bool sceneLoadRequested;
		static float fixedAccumulator;
		static string playerPrefsPath;

		public static Action<string> Log = Console.WriteLine;
		public static Action SceneLoader;
		// Set by Application.Quit: no frame runs after the one that asked.
		public static bool QuitRequested { get; internal set; }

		public static string PlayerPrefsPath
		{
			get { return playerPrefsPath; }
			set { playerPrefsPath = value; PlayerPrefs.LoadFrom(value); }
		}

		public static void Reset()
		{
			AssetBundle.UnloadAll();
			foreach (Transform t in roots.ToArray()) if (!t.destroyed) DestroyNow(t.gameObject);
			roots.Clear();
			behaviours.Clear();
			animators.Clear();
			destroyQueue.Clear();
			Coroutines.running.Clear();
			sceneLoadRequested = false;
			QuitRequested = false;
			fixedAccumulator = 0;
			Time.Reset();
			Input.Reset();
			Screen.Reset();
		}

		public static void RunSeconds(float seconds) { RunFrames((int)Math.Round(seconds / FrameTime)); }

		public static void RunFrames(int n)
		{
			for (int i = 0; i < n && !QuitRequested; i++) Frame();
		}

		static void Frame()
		{
			Time.Advance(FrameTime);
			foreach (MonoBehaviour b in behaviours.ToArray())
				if (!b.started && b.awoken && b.isActiveAndEnabled)
				{
					b.started = true;
					IEnumerator routine = Messages.Call(b, "Start", null, true) as IEnumerator;
					if (routine != null) b.StartCoroutine(routine);
				}
			fixedAccumulator += Time.deltaTime;
			while (fixedAccumulator >= Time.fixedDeltaTime && Time.fixedDeltaTime > 0)
			{
				fixedAccumulator -= Time.fixedDeltaTime;
				Broadcast("FixedUpdate");
			}
			Broadcast("Update");
			Coroutines.Resume(false);
			foreach (Animator a in animators.ToArray()) a.Tick();
			Broadcast("LateUpdate");
			Coroutines.Resume(true);
			foreach (Object d in destroyQueue.ToArray())
			{
				Lists.RemoveRef(destroyQueue, d);
				if (!d.destroyed) DestroyNow(d);
			}
			Input.EndFrame();
			PlayerPrefs.Flush();
			if (QuitRequested) return;
			if (sceneLoadRequested)
			{
				sceneLoadRequested = false;
				foreach (Transform t in roots.ToArray())
					if (!t.destroyed && !t.gameObject.isPrefabAsset) DestroyNow(t.gameObject);
				if (SceneLoader != null) SceneLoader();
			}
		}

		static void Broadcast(string message)
		{
			foreach (MonoBehaviour b in behaviours.ToArray())
				if (b.started && b.isActiveAndEnabled) Messages.Call(b, message, null, true);
		}

		public static void SendPause(bool paused)
		{
			foreach (MonoBehaviour b in behaviours.ToArray())
				if (b.isActiveAndEnabled) Messages.Call(b, "OnApplicationPause", paused, true);
		}

		// Input as the device would report it; GetKeyDown holds for the next frame only.
		public static void SetTouches(params Touch[] touches) { Input.touchList = touches.ToArray(); }
		// One finger on the screen at position, or none (null).
		public static void SetTouch(Vector2? position)
		{
			if (position == null) SetTouches();
			else SetTouches(new Touch { position = position.Value });
		}
		public static void SetMousePosition(Vector3 position) { Input.mousePos = position; }
		public static void SetMouseButton(int button, bool down) { Input.Set(KeyCode.Mouse0 + button, down); }
		public static void SetKey(KeyCode key, bool down) { Input.Set(key, down); }
		public static void SetScreen(int width, int height) { Screen.width = width; Screen.height = height; }

		internal static void RequestSceneLoad() { sceneLoadRequested = true; }

		internal static List<Transform> Roots() { return roots; }

		internal static void Register(GameObject go) { roots.Add(go.transform); }

		internal static List<GameObject> SceneObjects()
		{
			List<GameObject> list = new List<GameObject>();
			foreach (Transform t in roots.ToArray()) Collect(t, list);
			return list;
		}

		static void Collect(Transform t, List<GameObject> list)
		{
			list.Add(t.gameObject);
			foreach (Transform c in t.children) Collect(c, list);
		}

		internal static Component CreateComponent(Type type, GameObject go)
		{
			Component c = (Component)Activator.CreateInstance(type, true);
			c.go = go;
			Serialized.FillEmpty(c, 0);
			return c;
		}

		internal static void ComponentAdded(Component c)
		{
			MonoBehaviour b = c as MonoBehaviour;
			if (c is Animator) animators.Add((Animator)c);
			if (b == null) return;
			behaviours.Add(b);
			if (c.go.activeInHierarchy) Wake(b);
		}

		static void Wake(MonoBehaviour b)
		{
			if (!b.awoken)
			{
				b.awoken = true;
				Messages.Call(b, "Awake", null, true);
			}
			if (b.enabled && !b.enabledNotified && !b.destroyed && b.go.activeInHierarchy)
			{
				b.enabledNotified = true;
				Messages.Call(b, "OnEnable", null, true);
			}
		}

		static void Sleep(MonoBehaviour b)
		{
			Coroutines.Stop(b, c => true);
			if (!b.enabledNotified) return;
			b.enabledNotified = false;
			Messages.Call(b, "OnDisable", null, true);
		}

		internal static void ActiveChanged(GameObject go, bool wasActive)
		{
			bool now = go.activeInHierarchy;
			if (now == wasActive) return;
			List<GameObject> tree = new List<GameObject>();
			Collect(go.transform, tree);
			foreach (GameObject g in tree)
			{
				// Unity rewinds an animator whose object is deactivated: its clip events are dropped.
				if (!now) foreach (Animator a in g.components.OfType<Animator>()) a.Rewind();
				foreach (MonoBehaviour b in g.components.OfType<MonoBehaviour>().ToArray())
				{
					if (now && g.activeInHierarchy && !b.destroyed) Wake(b);
					if (!now && !g.activeInHierarchy) Sleep(b);
				}
			}
		}

		internal static void EnabledChanged(Behaviour behaviour)
		{
			if (behaviour is Animator && !behaviour.enabled) ((Animator)behaviour).Rewind();
			MonoBehaviour b = behaviour as MonoBehaviour;
			if (b == null || b.go == null || !b.go.activeInHierarchy || b.destroyed) return;
			if (b.enabled) Wake(b);
			else if (b.enabledNotified)
			{
				b.enabledNotified = false;
				Messages.Call(b, "OnDisable", null, true);
			}
		}

		internal static void ScheduleDestroy(Object obj) { destroyQueue.Add(obj); }

		internal static void DestroyNow(Object obj)
		{
			GameObject go = obj as GameObject;
			if (go != null)
			{
				List<GameObject> tree = new List<GameObject>();
				Collect(go.transform, tree);
				foreach (GameObject g in tree)
					foreach (MonoBehaviour b in g.components.OfType<MonoBehaviour>().ToArray()) Sleep(b);
				foreach (GameObject g in tree)
					foreach (Component c in g.components.ToArray()) DestroyComponent(c);
				Lists.RemoveRef(go.transform.Siblings, go.transform);
				foreach (GameObject g in tree) g.destroyed = true;
				return;
			}
			Component comp = obj as Component;
			if (comp is Transform) { Debug.LogError("Destroying the transform component is not permitted."); return; }
			if (comp != null)
			{
				if (comp is MonoBehaviour) Sleep((MonoBehaviour)comp);
				DestroyComponent(comp);
				Lists.RemoveRef(comp.go.components, comp);
				return;
			}
			obj.destroyed = true;
		}

		static void DestroyComponent(Component c)
		{
			MonoBehaviour b = c as MonoBehaviour;
			if (b != null)
			{
				Coroutines.Stop(b, r => true);
				if (b.awoken) Messages.Call(b, "OnDestroy", null, true);
				Lists.RemoveRef(behaviours, b);
			}
			if (c is Animator) Lists.RemoveRef(animators, (Animator)c);
			c.destroyed = true;
		}
	}

	// Engine lists compare by reference: a destroyed Object equals null and every other destroyed Object.
	static class Lists
	{
		internal static int IndexOfRef<T>(List<T> list, T item) where T : class
		{
			for (int i = 0; i < list.Count; i++) if (ReferenceEquals(list[i], item)) return i;
			return -1;
		}

		internal static void RemoveRef<T>(List<T> list, T item) where T : class
		{
			int i = IndexOfRef(list, item);
			if (i >= 0) list.RemoveAt(i);
		}
	}

	// Unity's messages: methods found by name, public or private, in the class or its bases.
	static class Messages
	{
		static Dictionary<KeyValuePair<Type, string>, MethodInfo[]> cache = new Dictionary<KeyValuePair<Type, string>, MethodInfo[]>();

		static MethodInfo[] Find(Type type, string name)
		{
			KeyValuePair<Type, string> key = new KeyValuePair<Type, string>(type, name);
			MethodInfo[] found;
			if (!cache.TryGetValue(key, out found))
			{
				List<MethodInfo> list = new List<MethodInfo>();
				for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
					list.AddRange(t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
						.Where(m => m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition && !list.Any(o => o.GetBaseDefinition() == m.GetBaseDefinition())));
				cache[key] = found = list.ToArray();
			}
			return found;
		}

		static MethodInfo Pick(MonoBehaviour b, string name, object value)
		{
			MethodInfo[] methods = Find(b.GetType(), name);
			return methods.FirstOrDefault(m => m.GetParameters().Length == (value == null ? 0 : 1)
				&& (value == null || m.GetParameters()[0].ParameterType.IsInstanceOfType(value))) ?? methods.FirstOrDefault();
		}

		internal static object Call(MonoBehaviour b, string name, object value, bool quiet = false)
		{
			MethodInfo m = Pick(b, name, value);
			if (m == null)
			{
				if (!quiet) Debug.LogError("Trying to Invoke method: " + b.GetType().Name + "." + name + " couldn't be called.");
				return null;
			}
			return Invoke(b, m, value);
		}

		internal static bool Send(MonoBehaviour b, string name, object value)
		{
			MethodInfo m = Pick(b, name, value);
			if (m == null) return false;
			Invoke(b, m, value);
			return true;
		}

		static object Invoke(MonoBehaviour b, MethodInfo m, object value)
		{
			ParameterInfo[] ps = m.GetParameters();
			object[] args = ps.Length == 0 ? null : new[] { value ?? (ps[0].ParameterType.IsValueType ? Activator.CreateInstance(ps[0].ParameterType) : null) };
			try { return m.Invoke(b, args); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return null; }
			catch (ArgumentException e) { Debug.LogError(b.GetType().Name + "." + m.Name + ": " + e.Message); return null; }
		}
	}
}
