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
	static List<KeyValuePair<FieldInfo, object>> statics;
	static HashSet<string> keepNull;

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

	/// <summary>Builds the scene from scene.json: its roots are activated in file order (so an Awake
	/// finds the singletons listed before it), then blanks are filled in before the first frame.
	/// Entries marked "prefab" are templates that {"ref":"Name"} reaches.</summary>
	static void LoadScene()
	{
		var scene = new JsonArray();
		descriptions = new Dictionary<string, JsonNode>();
		templates = new Dictionary<string, GameObject>();
		foreach (JsonNode root in JsonNode.Parse(File.ReadAllText(ScenePath)).AsArray())
		{
			if (root["prefab"] != null) descriptions[(string)root["name"]] = root;
			else scene.Add(root.DeepClone());
		}
		foreach (JsonNode c in scene.SelectMany(root => FindComponents(root, "RemoteOTA")))
		{ c["fields"]["bundlePath"] = BundleUrl; }
		// A field the scene sets to null on purpose (e.g. a debug override) stays null.
		keepNull = new HashSet<string>(descriptions.Values.Concat(scene).SelectMany(root => FindComponents(root, null))
			.Where(c => c["fields"] != null).SelectMany(c => c["fields"].AsObject().Where(f => f.Value == null).Select(f => (string)c["type"] + "." + f.Key)));
		// So does one inside a nested serializable value (e.g. a tutorial panel's buttonToPress).
		keepNull.UnionWith(descriptions.Values.Concat(scene).SelectMany(root => FindComponents(root, null))
			.Where(c => c["fields"] != null).SelectMany(c => c["fields"].AsObject().Where(f => f.Value != null).SelectMany(f => NestedNulls(f.Value))));
		Prefabs.Build(scene.ToJsonString(), ResolveRef);
		foreach (JsonNode root in scene)
		{
			GameObject go = GameObject.Find("/" + (string)root["name"]);
			if (go) FillBlanks(go);
		}
	}

	static IEnumerable<string> NestedNulls(JsonNode n)
	{
		if (n is JsonArray) return n.AsArray().Where(e => e != null).SelectMany(NestedNulls);
		if (!(n is JsonObject)) return Enumerable.Empty<string>();
		return n.AsObject().SelectMany(p => p.Value == null ? new[] { "." + p.Key } : NestedNulls(p.Value));
	}

	static IEnumerable<JsonNode> FindComponents(JsonNode node, string type)
	{
		if (node["components"] != null)
		{
			foreach (JsonNode c in node["components"].AsArray())
			{ if (type == null || (string)c["type"] == type) yield return c; }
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
		d["active"] = false;
		var holder = new GameObject("Prefab " + name);
		holder.SetActive(false);
		templates[name] = go = Prefabs.Build(d.ToJsonString(), ResolveRef);
		go.transform.SetParent(holder.transform, false);
		go.SetActive(true);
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
				if (IsPresentation(ft) && !keepNull.Contains(t.Name + "." + f.Name) && !(depth > 0 && keepNull.Contains("." + f.Name)))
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
		// An animator, image or text on the object itself is the one a script there drives.
		if (t != typeof(Transform) && typeof(Component).IsAssignableFrom(t) && owner.GetComponent(t)) return owner.GetComponent(t);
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
			case "touch": if (p[1] == "part") TouchPart(); else Touch(int.Parse(p[1]), int.Parse(p[2]), int.Parse(p[3]), int.Parse(p[4])); break;
			case "back": Back(); break;
			case "pause": Engine.SendPause(true); break;
			case "resume": Engine.SendPause(false); break;
			default: Print("unknown command: " + p[0]); break;
			}
		}
		catch (Exception e)
		{
			if (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
			Print("error: " + e.GetType().Name + ": " + e.Message + "\n" + (e.StackTrace ?? "").Split('\n')[0]);
		}
		return Take();
	}

	const BindingFlags All = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.FlattenHierarchy;

	/// <summary>TARGET is a type of the game (its singleton instance, or its statics) or the path of
	/// a scene object (the first of its components that has the member), then maybe members of it
	/// (e.g. PopupGeneric.instance.header).</summary>
	static void Resolve(string expr, out object target, out Type type, out string member)
	{
		string[] parts = expr.Split('.');
		member = parts[parts.Length - 1];
		type = game.GetType(parts[0]) ?? typeof(Object).Assembly.GetType("UnityEngine." + parts[0]) ?? typeof(Upsight).Assembly.GetType(parts[0]);
		target = null;
		if (type != null)
		{
			if (typeof(Component).IsAssignableFrom(type)) target = Object.FindObjectOfType(type);
		}
		else
		{
			GameObject go = GameObject.Find(parts[0]);
			if (!go) throw new Exception("no type or scene object " + parts[0]);
			target = go.GetComponents<Component>().FirstOrDefault(c => c.GetType().GetMember(parts[1], All).Length > 0) ?? (object)go;
			type = target.GetType();
		}
		for (int i = 1; i < parts.Length - 1; i++)
		{
			target = Get(target, type, parts[i]);
			if (target == null) throw new Exception(parts[i] + " is null");
			type = target.GetType();
		}
	}

	static object Get(object target, Type type, string member)
	{
		// A UI field key (e.g. TextField.Coins): the value last sent to the fields under it.
		Type keys = type.GetNestedType("DataField");
		if (keys != null && Enum.IsDefined(keys, member)) return type.GetMethod("GetValue", All).Invoke(null, new[] { Enum.Parse(keys, member) });
		PropertyInfo pi = type.GetProperty(member, All);
		if (pi != null) return pi.GetValue(pi.GetGetMethod(true).IsStatic ? null : target);
		FieldInfo fi = type.GetField(member, All);
		if (fi != null) return fi.GetValue(fi.IsStatic ? null : target);
		throw new Exception("no field or property " + member + " on " + type.Name);
	}

	static void Call(string expr, string[] args)
	{
		object target; Type type; string member;
		Resolve(expr, out target, out type, out member);
		// Only a test's own call may make a purchase paid or sign a user in.
		if (type.Assembly == typeof(Upsight).Assembly) throw new Exception("call does not reach the SDK stand-ins: " + type.Name);
		MethodInfo m = type.GetMethods(All)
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
		return Get(target, type, member);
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

	static string Format(object v) { return Format(v, 0); }

	static string Format(object v, int depth)
	{
		if (v == null || (v is Object && !(Object)v)) return "null";
		if (v is Panel) return ((Panel)v).id + ":" + (((Panel)v).gameObject.activeSelf ? AnimState(((Panel)v).anim) : "inactive");
		if (v is Tile) return ((Tile)v).CurrentBlock ? ((Tile)v).CurrentBlock.element + (((Tile)v).CurrentBlock.type != BlockType.Regular ? "/" + ((Tile)v).CurrentBlock.type : "") : "-";
		if (v is Object) return ((Object)v).name;
		if (v is string) return (string)v;
		if (v is System.Runtime.CompilerServices.ITuple tuple) return "(" + string.Join(", ", Enumerable.Range(0, tuple.Length).Select(i => Format(tuple[i], depth + 1))) + ")";
		if (v is IEnumerable) return "[" + string.Join(", ", ((IEnumerable)v).Cast<object>().Select(x => Format(x, depth + 1))) + "]";
		if (v is IFormattable) return ((IFormattable)v).ToString(null, CultureInfo.InvariantCulture);
		// The game's own data (an item, a grid position...): its public fields.
		if (v.GetType().Assembly == game && !v.GetType().IsEnum && depth < 4)
			return "{" + string.Join(", ", v.GetType().GetFields().Where(f => !f.IsStatic && !f.FieldType.IsArray).Select(f => f.Name + "=" + Format(f.GetValue(v), depth + 1))) + "}";
		return v.ToString();
	}

	static string AnimState(Animator anim)
	{
		return anim ? anim.LastPlayed : "-";
	}

	/// <summary>Drags the block of one tile onto a neighbour through the tiles' own touch handlers:
	/// a finger goes down on the tile, rests a moment, moves most of the way to the neighbour and
	/// lifts there.</summary>
	static void Touch(int r1, int c1, int r2, int c2)
	{
		Tile from = Board.Inst.Tiles[r1][c1], to = Board.Inst.Tiles[r2][c2];
		Vector2 a = ToScreen(from.transform.position), b = ToScreen(to.transform.position);
		Engine.SetTouch(a);
		from.TouchDown();
		Engine.RunSeconds(0.3f);
		Engine.SetTouch(a + (b - a) * 0.9f);
		Engine.RunFrames(1);
		to.TouchEnter();
		to.TouchUp();
		Engine.SetTouch(null);
		Engine.RunFrames(1);
	}

	// The Android back button: Escape held for one frame.
	static void Back()
	{
		Engine.SetKey(KeyCode.Escape, true);
		Engine.RunFrames(1);
		Engine.SetKey(KeyCode.Escape, false);
	}

	// A finger on the music game's active part nearest its end, slid from its start point to its end
	// point, then lifted: the game scores it by its timing.
	static void TouchPart()
	{
		GachaGameUiPart part = Object.FindObjectsOfType<GachaGameUiPart>().Where(x => x.Active).OrderBy(x => x.TimeLeft).FirstOrDefault();
		if (!part) { Print("no active part"); return; }
		foreach (Transform t in new[] { part.touchStartPoint, part.touchEndPoint, part.touchEndPoint })
		{
			Engine.SetTouch(ToScreen(t.position));
			Engine.RunFrames(1);
		}
		Engine.SetTouch(null);
		Engine.RunFrames(1);
	}

	// Where the main camera shows a world point (the inverse of its ScreenToWorldPoint).
	public static Vector2 ToScreen(Vector3 world)
	{
		Camera cam = Camera.main;
		Vector3 o = cam.ScreenToWorldPoint(Vector3.zero), x = cam.ScreenToWorldPoint(Vector3.right) - o, y = cam.ScreenToWorldPoint(Vector3.up) - o;
		return new Vector2((world.x - o.x) / x.x, (world.y - o.y) / y.y);
	}

	/// <summary>Static state of the game's classes outlives a scene in one process; a later boot puts
	/// it back as it was before the first (collections emptied in place), as a new process would.</summary>
	static void ResetGameStatics()
	{
		if (statics != null)
		{
			foreach (var s in statics)
			{
				if (s.Value is IList && !(s.Value is Array)) { ((IList)s.Value).Clear(); }
				else if (s.Value is IDictionary) { ((IDictionary)s.Value).Clear(); }
				s.Key.SetValue(null, s.Value);
			}
			return;
		}
		statics = new List<KeyValuePair<FieldInfo, object>>();
		var types = game.GetTypes().Where(t => !t.ContainsGenericParameters).ToList();
		types.AddRange(game.GetTypes().Select(t => t.BaseType).Where(b => b != null && b.IsConstructedGenericType && b.Assembly == game && !b.ContainsGenericParameters).Distinct());
		foreach (Type t in types)
		{
			System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(t.TypeHandle);
			foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{ if (!f.IsLiteral && !f.IsInitOnly) statics.Add(new KeyValuePair<FieldInfo, object>(f, f.GetValue(null))); }
		}
	}
}
