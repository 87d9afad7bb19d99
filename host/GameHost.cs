// The host plays Unity's part: it loads the scene's settings (scene.json), fills presentation-only
// references with blank objects, points RemoteOTA at the ota/ folder, runs frames and carries out
// the commands a player's buttons and touches would give.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Json.Nodes;
using UnityEngine;
using UnityStandIn;
using Object = UnityEngine.Object;

public static class GameHost
{
	public static string ScenePath = Path.Combine(AppContext.BaseDirectory, "scene.json");
	public static string BundleUrl { get; private set; }
	public static Action<string> Echo;

	static readonly StringBuilder printed = new StringBuilder();
	static readonly Assembly game = typeof(RemoteOTA).Assembly;
	static Dictionary<string, JsonNode> descriptions;
	static Dictionary<string, GameObject> templates;

	/// <summary>Starts the game as a fresh process would and runs it until the download and set-up
	/// finish (or maxSeconds of game time pass). Returns what was printed.</summary>
	public static string Boot(string prefsPath, string otaDir, int seed = 1, float maxSeconds = 60f)
	{
		Engine.Reset();
		ResetGameStatics();
		Engine.Log = Print;
		Engine.PlayerPrefsPath = Path.GetFullPath(prefsPath);
		UnityEngine.Random.InitState(seed);
		BundleUrl = new Uri(Path.GetFullPath(otaDir)).AbsoluteUri.TrimEnd('/') + "/";
		Engine.SceneLoader = LoadScene;
		LoadScene();
		for (float t = 0; t < maxSeconds && !(RemoteOTA.InitComplete && PanelManager.Inst && PanelManager.Inst.Initialized); t += 0.1f)
		{ Engine.RunSeconds(0.1f); }
		return Take();
	}

	static void Print(string line)
	{
		printed.AppendLine(line);
		if (Echo != null) Echo(line);
	}

	static string Take()
	{
		string s = printed.ToString();
		printed.Clear();
		return s;
	}

	/// <summary>Builds the scene from scene.json: the roots are built inactive and then activated in
	/// file order (so an Awake finds the singletons listed before it); blanks are filled in before
	/// the first frame.</summary>
	static void LoadScene()
	{
		var roots = JsonNode.Parse(File.ReadAllText(ScenePath)).AsArray();
		descriptions = new Dictionary<string, JsonNode>();
		templates = new Dictionary<string, GameObject>();
		var scene = new List<KeyValuePair<GameObject, bool>>();
		foreach (JsonNode root in roots)
		{
			if (root["prefab"] != null && (bool)root["prefab"])
			{ descriptions[(string)root["name"]] = root; continue; }
			foreach (JsonNode c in FindComponents(root, "RemoteOTA"))
			{ c["fields"]["bundlePath"] = BundleUrl; }
			bool active = root["active"] == null || (bool)root["active"];
			root["active"] = false;
			GameObject go = Prefabs.Build(root.ToJsonString(), ResolveRef);
			scene.Add(new KeyValuePair<GameObject, bool>(go, active));
		}
		foreach (var pair in scene)
		{ pair.Key.SetActive(pair.Value); }
		foreach (var pair in scene)
		{ FillBlanks(pair.Key); }
	}

	static IEnumerable<JsonNode> FindComponents(JsonNode node, string type)
	{
		if (node["components"] != null)
		{
			foreach (JsonNode c in node["components"].AsArray())
			{ if ((string)c["type"] == type) yield return c; }
		}
		if (node["children"] != null)
		{
			foreach (JsonNode child in node["children"].AsArray())
			{ foreach (JsonNode c in FindComponents(child, type)) yield return c; }
		}
	}

	/// <summary>A {"ref":"Name"} names a prefab description of scene.json (one marked "prefab").
	/// It is built once under an inactive holder, so it is a template outside the running scene
	/// while its copies start active, as copies of a prefab do.</summary>
	static GameObject ResolveRef(string name)
	{
		GameObject go;
		if (templates.TryGetValue(name, out go)) return go;
		JsonNode d;
		if (!descriptions.TryGetValue(name, out d)) throw new Exception("scene.json: no prefab named " + name);
		var holder = new JsonObject { ["name"] = "Prefab " + name, ["active"] = false, ["children"] = new JsonArray(d.DeepClone()) };
		go = Prefabs.Build(holder.ToJsonString(), ResolveRef).transform.GetChild(0).gameObject;
		templates[name] = go;
		FillBlanks(go);
		return go;
	}

	// Presentation-only references (holders, animators, images, texts...) the scene leaves empty
	// get a blank object of their type, as the real scene has something there.
	static void FillBlanks(GameObject root)
	{
		foreach (MonoBehaviour mb in root.GetComponentsInChildren<MonoBehaviour>(true))
		{
			if (mb.GetType().Assembly != game) continue;
			FillObject(mb, mb.GetType(), mb.gameObject, 0);
		}
	}

	static object FillObject(object target, Type type, GameObject owner, int depth)
	{
		for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
		{
			foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				if (f.IsNotSerialized || f.IsInitOnly || (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null)) continue;
				Type ft = f.FieldType;
				object value = f.GetValue(target);
				if (IsPresentation(ft))
				{
					if (value == null || (value is Object && !(Object)value)) f.SetValue(target, Blank(ft, f.Name, owner));
				}
				else if (depth < 2 && value != null && IsSerializableData(ft))
				{
					f.SetValue(target, FillObject(value, ft, owner, depth + 1));
				}
				else if (depth < 2 && value is IList && IsSerializableData(ElementType(ft)))
				{
					IList list = (IList)value;
					for (int i = 0; i < list.Count; i++)
					{ if (list[i] != null) list[i] = FillObject(list[i], ElementType(ft), owner, depth + 1); }
				}
			}
		}
		return target;
	}

	static Type ElementType(Type t)
	{
		if (t.IsArray) return t.GetElementType();
		return t.IsGenericType ? t.GetGenericArguments()[0] : typeof(object);
	}

	static bool IsSerializableData(Type t)
	{
		return t.Assembly == game && t.IsDefined(typeof(SerializableAttribute), false) && !t.IsEnum && !typeof(Object).IsAssignableFrom(t);
	}

	static bool IsPresentation(Type t)
	{
		return t == typeof(GameObject) || (typeof(Component).IsAssignableFrom(t) && t.Assembly == typeof(Component).Assembly && !t.IsAbstract && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component));
	}

	static object Blank(Type t, string name, GameObject owner)
	{
		var go = new GameObject(name);
		go.transform.SetParent(owner.transform, false);
		if (t == typeof(GameObject)) return go;
		if (t == typeof(Transform)) return go.transform;
		return go.GetComponent(t) ?? go.AddComponent(t);
	}

	/// <summary>Carries out one command line and returns what it printed (the game's log
	/// included).</summary>
	public static string Execute(string line)
	{
		string[] p = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
		if (p.Length == 0) return "";
		try
		{
			switch (p[0])
			{
			case "wait": Engine.RunSeconds(float.Parse(p[1], CultureInfo.InvariantCulture)); break;
			case "frames": Engine.RunFrames(int.Parse(p[1])); break;
			case "call": Call(p[1], p.Skip(2).ToArray()); break;
			case "show": Print(p[1] + " = " + Format(Show(p[1]))); break;
			case "touch": Touch(int.Parse(p[1]), int.Parse(p[2]), int.Parse(p[3]), int.Parse(p[4])); break;
			case "pause": Engine.SendPause(true); break;
			case "resume": Engine.SendPause(false); break;
			default: Print("unknown command: " + p[0]); break;
			}
		}
		catch (Exception e)
		{
			if (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
			Print("error: " + e.GetType().Name + ": " + e.Message);
		}
		return Take();
	}

	/// <summary>TARGET is a type of the game (its singleton instance, or its statics) or the path of
	/// a scene object (the first of its components that has the member).</summary>
	static void Resolve(string expr, out object target, out Type type, out string member)
	{
		int dot = expr.LastIndexOf('.');
		string name = expr.Substring(0, dot);
		member = expr.Substring(dot + 1);
		type = game.GetType(name) ?? typeof(Object).Assembly.GetType("UnityEngine." + name);
		target = null;
		if (type != null)
		{
			if (typeof(Component).IsAssignableFrom(type)) target = Object.FindObjectOfType(type);
			return;
		}
		GameObject go = GameObject.Find(name);
		if (!go) throw new Exception("no type or scene object " + name);
		foreach (Component c in go.GetComponents<Component>())
		{
			if (c.GetType().GetMember(member, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static).Length > 0)
			{ target = c; type = c.GetType(); return; }
		}
		target = go;
		type = typeof(GameObject);
	}

	static void Call(string expr, string[] args)
	{
		object target; Type type; string member;
		Resolve(expr, out target, out type, out member);
		MethodInfo m = type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.FlattenHierarchy)
			.Where(x => x.Name == member && x.GetParameters().Count(q => !q.IsOptional) <= args.Length && x.GetParameters().Length >= args.Length)
			.OrderBy(x => x.GetParameters().Length != args.Length).ThenBy(x => x.GetParameters().Any(q => q.ParameterType == typeof(string)))
			.FirstOrDefault();
		if (m == null) throw new Exception("no method " + member + " with " + args.Length + " arguments on " + type.Name);
		ParameterInfo[] ps = m.GetParameters();
		object[] values = new object[ps.Length];
		for (int i = 0; i < ps.Length; i++)
		{ values[i] = i < args.Length ? Convert(args[i], ps[i].ParameterType) : ps[i].DefaultValue; }
		object result = m.Invoke(m.IsStatic ? null : target, values);
		if (result is IEnumerator && target is MonoBehaviour) ((MonoBehaviour)target).StartCoroutine((IEnumerator)result);
		else if (m.ReturnType != typeof(void)) Print(expr + " -> " + Format(result));
	}

	static object Convert(string s, Type t)
	{
		if (t == typeof(string)) return s;
		if (t.IsEnum) return Enum.Parse(t, s);
		if (t == typeof(bool)) return bool.Parse(s);
		return System.Convert.ChangeType(s, t, CultureInfo.InvariantCulture);
	}

	static object Show(string expr)
	{
		if (expr.StartsWith("PlayerPrefs.")) return PlayerPrefsValue(expr.Substring("PlayerPrefs.".Length));
		object target; Type type; string member;
		Resolve(expr, out target, out type, out member);
		const BindingFlags all = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.FlattenHierarchy;
		PropertyInfo pi = type.GetProperty(member, all);
		if (pi != null) return pi.GetValue(pi.GetGetMethod(true).IsStatic ? null : target);
		FieldInfo fi = type.GetField(member, all);
		if (fi != null) return fi.GetValue(fi.IsStatic ? null : target);
		throw new Exception("no field or property " + member + " on " + type.Name);
	}

	static string PlayerPrefsValue(string key)
	{
		if (!PlayerPrefs.HasKey(key)) return "(not set)";
		string s = PlayerPrefs.GetString(key, null);
		if (!string.IsNullOrEmpty(s)) return s;
		int i = PlayerPrefs.GetInt(key, int.MinValue);
		if (i != int.MinValue) return i.ToString();
		return PlayerPrefs.GetFloat(key, 0f).ToString(CultureInfo.InvariantCulture);
	}

	static string Format(object v)
	{
		if (v == null || (v is Object && !(Object)v)) return "null";
		if (v is Panel) return ((Panel)v).id + ":" + (((Panel)v).gameObject.activeSelf ? AnimState(((Panel)v).anim) : "inactive");
		if (v is Object) return ((Object)v).name;
		if (v is string) return (string)v;
		if (v is IEnumerable) return "[" + string.Join(", ", ((IEnumerable)v).Cast<object>().Select(Format)) + "]";
		if (v is IFormattable) return ((IFormattable)v).ToString(null, CultureInfo.InvariantCulture);
		return v.ToString();
	}

	static string AnimState(Animator anim)
	{
		return anim ? anim.LastPlayed : "-";
	}

	/// <summary>Drags the block of one tile onto a neighbour through the tiles' own touch handlers,
	/// with a finger on the screen moving the way the drag goes.</summary>
	static void Touch(int r1, int c1, int r2, int c2)
	{
		Tile from = Board.Inst.Tiles[r1][c1], to = Board.Inst.Tiles[r2][c2];
		Vector2 start = new Vector2(Screen.width / 2f, Screen.height / 2f);
		// Screen y grows upward while rows grow downward.
		Vector2 end = start + new Vector2(c2 - c1, r1 - r2) * 40f;
		Engine.SetTouch(start);
		from.TouchDown();
		Engine.SetTouch(end);
		Engine.RunFrames(1);
		to.TouchEnter();
		to.TouchUp();
		Engine.SetTouch(null);
		Engine.RunFrames(1);
	}

	/// <summary>Static state of the game's classes outlives a scene in one process; a fresh boot
	/// starts it over as a new process would.</summary>
	static void ResetGameStatics()
	{
		var types = game.GetTypes().Where(t => !t.ContainsGenericParameters).ToList();
		types.AddRange(game.GetTypes().Select(t => t.BaseType).Where(b => b != null && b.IsConstructedGenericType && b.Assembly == game && !b.ContainsGenericParameters).Distinct());
		foreach (Type t in types)
		{
			foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{ if (!f.IsLiteral && !f.IsInitOnly) f.SetValue(null, f.FieldType.IsValueType ? Activator.CreateInstance(f.FieldType) : null); }
			if (t.TypeInitializer != null) t.TypeInitializer.Invoke(null, null);
		}
	}
}
