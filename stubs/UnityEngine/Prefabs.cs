// Stand-in for the Unity engine (Unity 5): what Unity's serializer does when it loads a scene or a
// prefab. Builds GameObjects from a JSON description: name, active, tag, position, scale,
// components (type name and field values, an Animator's "events" table) and children. A JSON
// array holds several roots; a path whose first part names another root of the array reaches it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UnityStandIn
{
	public static class Prefabs
	{
		const BindingFlags Members = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly;
		static readonly string[] namespaces = { null, "UnityEngine", "UnityEngine.UI" };
		static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();

		class Tree
		{
			public Func<string, GameObject> resolveRef;
			public List<GameObject> roots = new List<GameObject>();
			public List<Tuple<object, JsonElement, GameObject>> pending = new List<Tuple<object, JsonElement, GameObject>>();
		}

		public static GameObject Load(string path, Func<string, GameObject> resolveRef)
		{
			return Build(File.ReadAllText(path), resolveRef);
		}

		public static GameObject Build(string json, Func<string, GameObject> resolveRef)
		{
			return Build(json, resolveRef, false, null);
		}

		// asset: the roots become prefab templates (outside the scene, no life cycle). created gets the
		// first root before any field is set, so references back to it resolve.
		internal static GameObject Build(string json, Func<string, GameObject> resolveRef, bool asset, Action<GameObject> created)
		{
			using (JsonDocument doc = JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip }))
			{
				JsonElement top = doc.RootElement;
				List<JsonElement> descs = top.ValueKind == JsonValueKind.Array ? top.EnumerateArray().ToList() : new List<JsonElement> { top };
				Tree tree = new Tree { resolveRef = resolveRef };
				foreach (JsonElement d in descs)
				{
					GameObject root = Create(d, null, null, tree);
					root.isPrefabAsset = asset;
					tree.roots.Add(root);
				}
				if (created != null) created(tree.roots[0]);
				foreach (var p in tree.pending)
				{
					JsonElement v;
					if (p.Item2.TryGetProperty("fields", out v))
						foreach (JsonProperty f in v.EnumerateObject()) SetMember(p.Item1, f.Name, f.Value, p.Item3, tree);
					if (p.Item2.TryGetProperty("events", out v)) SetMember(p.Item1, "events", v, p.Item3, tree);
				}
				for (int i = 0; i < descs.Count; i++) tree.roots[i].SetActive(Bool(descs[i], "active"));
				return tree.roots[0];
			}
		}

		static GameObject Create(JsonElement d, Transform parent, GameObject root, Tree tree)
		{
			JsonElement v;
			List<JsonElement> comps = d.TryGetProperty("components", out v) ? v.EnumerateArray().ToList() : new List<JsonElement>();
			string name = d.TryGetProperty("name", out v) ? v.GetString() : "GameObject";
			GameObject go = comps.Any(c => c.GetProperty("type").GetString() == "RectTransform") ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
			if (parent == null)
			{
				go.SetActive(false);
				root = go;
			}
			else
			{
				go.transform.SetParent(parent, false);
				go.SetActive(Bool(d, "active"));
			}
			if (d.TryGetProperty("tag", out v)) go.tag = v.GetString();
			if (d.TryGetProperty("position", out v)) go.transform.localPosition = (Vector3)Convert(v, typeof(Vector3), null, root, tree);
			if (d.TryGetProperty("scale", out v)) go.transform.localScale = (Vector3)Convert(v, typeof(Vector3), null, root, tree);
			foreach (JsonElement c in comps)
				tree.pending.Add(Tuple.Create((object)go.AddComponent(FindType(c.GetProperty("type").GetString())), c, root));
			if (d.TryGetProperty("children", out v))
				foreach (JsonElement child in v.EnumerateArray()) Create(child, go.transform, root, tree);
			return go;
		}

		static bool Bool(JsonElement d, string key)
		{
			JsonElement v;
			return !d.TryGetProperty(key, out v) || v.GetBoolean();
		}

		static void SetMember(object target, string name, JsonElement value, GameObject root, Tree tree)
		{
			// Unity's serializer sets only fields, and private ones only with [SerializeField];
			// this also sets any non-public field and writable properties.
			for (Type t = target.GetType(); t != null; t = t.BaseType)
			{
				FieldInfo f = t.GetField(name, Members);
				if (f != null)
				{
					f.SetValue(target, Convert(value, f.FieldType, f.GetValue(target), root, tree));
					return;
				}
				PropertyInfo p = t.GetProperty(name, Members);
				if (p != null && p.CanWrite)
				{
					p.SetValue(target, Convert(value, p.PropertyType, p.CanRead ? p.GetValue(target) : null, root, tree));
					return;
				}
			}
			// Unity's serializer skips data for a field the class lacks; this throws instead.
			throw new Exception("Prefab description: " + target.GetType().Name + " has no field " + name);
		}

		static float[] Floats(JsonElement v)
		{
			return v.EnumerateArray().Select(x => (float)x.GetDouble()).ToArray();
		}

		static object Convert(JsonElement v, Type t, object current, GameObject root, Tree tree)
		{
			if (v.ValueKind == JsonValueKind.Null) return t.IsValueType ? Activator.CreateInstance(t) : null;
			if (t == typeof(string)) return v.ValueKind == JsonValueKind.String ? v.GetString() : v.GetRawText();
			if (t == typeof(bool)) return v.GetBoolean();
			if (t.IsEnum) return v.ValueKind == JsonValueKind.String ? Enum.Parse(t, v.GetString()) : Enum.ToObject(t, v.GetInt64());
			if (t.IsPrimitive) return System.Convert.ChangeType(v.GetDouble(), t, CultureInfo.InvariantCulture);
			if (t == typeof(Vector2)) { float[] a = Floats(v); return new Vector2(a[0], a[1]); }
			if (t == typeof(Vector3)) { float[] a = Floats(v); return new Vector3(a[0], a[1], a.Length > 2 ? a[2] : 0); }
			if (t == typeof(Quaternion)) { float[] a = Floats(v); return Quaternion.Euler(a[0], a[1], a[2]); }
			if (t == typeof(Rect)) { float[] a = Floats(v); return new Rect(a[0], a[1], a[2], a[3]); }
			if (t == typeof(Color))
			{
				string h = v.GetString().TrimStart('#');
				uint n = uint.Parse(h.Length == 6 ? h + "FF" : h, NumberStyles.HexNumber);
				return new Color((n >> 24) / 255f, (n >> 16 & 255) / 255f, (n >> 8 & 255) / 255f, (n & 255) / 255f);
			}
			if (t == typeof(AnimationCurve))
				return new AnimationCurve(v.EnumerateArray().Select(k => { float[] a = Floats(k); return a.Length > 3 ? new Keyframe(a[0], a[1], a[2], a[3]) : new Keyframe(a[0], a[1]); }).ToArray());
			if (t.IsArray)
			{
				List<object> items = v.EnumerateArray().Select(x => Convert(x, t.GetElementType(), null, root, tree)).ToList();
				Array array = Array.CreateInstance(t.GetElementType(), items.Count);
				for (int i = 0; i < items.Count; i++) array.SetValue(items[i], i);
				return array;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList list = (IList)Activator.CreateInstance(t);
				foreach (JsonElement x in v.EnumerateArray()) list.Add(Convert(x, t.GetGenericArguments()[0], null, root, tree));
				return list;
			}
			// Unity's serializer leaves Dictionary fields unset; this fills them from a JSON
			// object.
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Dictionary<,>))
			{
				IDictionary dict = (IDictionary)Activator.CreateInstance(t);
				Type[] kv = t.GetGenericArguments();
				foreach (JsonProperty p in v.EnumerateObject())
					dict[kv[0].IsEnum ? Enum.Parse(kv[0], p.Name) : p.Name] = Convert(p.Value, kv[1], null, root, tree);
				return dict;
			}
			if (typeof(Object).IsAssignableFrom(t)) return Reference(v, t, root, tree);
			object o = current ?? Activator.CreateInstance(t, true);
			foreach (JsonProperty p in v.EnumerateObject()) SetMember(o, p.Name, p.Value, root, tree);
			return o;
		}

		// A reference: {"ref":"Name"} another description, {"path":"A/B","component":"Type"} an object of
		// this tree; a string is a blank placeholder asset carrying that name (a TextAsset: that text).
		static object Reference(JsonElement v, Type t, GameObject root, Tree tree)
		{
			bool described = v.ValueKind == JsonValueKind.Object;
			JsonElement r;
			GameObject go;
			if (described && v.TryGetProperty("ref", out r))
			{
				go = tree.resolveRef != null ? tree.resolveRef(r.GetString()) : null;
				if (go == null) Debug.LogWarning("Prefab description: no object for ref " + r.GetString());
			}
			else if (described && v.TryGetProperty("path", out r))
			{
				go = FindPath(root, r.GetString(), tree);
				if (go == null) throw new Exception("Prefab description: no object at path " + r.GetString() + " in " + root.name);
			}
			else if (t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t))
				throw new Exception("Prefab description: a " + t.Name + " field takes {\"ref\":...} or {\"path\":...}, not " + v.GetRawText());
			else
			{
				if (t == typeof(TextAsset) && !described) return new TextAsset(v.GetString());
				if (t == typeof(Sprite) && !described) return new Sprite(v.GetString());
				Object asset = (Object)Activator.CreateInstance(t == typeof(Texture) ? typeof(Texture2D) : t, true);
				if (!described) asset.name = v.GetString();
				else foreach (JsonProperty p in v.EnumerateObject()) SetMember(asset, p.Name, p.Value, root, tree);
				return asset;
			}
			if (go == null || t == typeof(GameObject) || t == typeof(Object)) return go;
			Component c = go.GetComponent(v.TryGetProperty("component", out r) ? FindType(r.GetString()) : t);
			if (c == null) throw new Exception("Prefab description: " + go.name + " has no " + (v.TryGetProperty("component", out r) ? r.GetString() : t.Name));
			return c;
		}

		static GameObject FindPath(GameObject root, string path, Tree tree)
		{
			if (path == "" || path == ".") return root;
			Transform t = Walk(root.transform, path);
			if (t == null)
			{
				int i = path.IndexOf('/');
				GameObject other = tree.roots.FirstOrDefault(g => g.name == (i < 0 ? path : path.Substring(0, i)));
				if (other != null) t = i < 0 ? other.transform : Walk(other.transform, path.Substring(i + 1));
			}
			return t != null ? t.gameObject : null;
		}

		static Transform Walk(Transform t, string path)
		{
			foreach (string part in path.Split('/'))
			{
				Transform next = null;
				foreach (Transform c in t)
					if (c.name == part) { next = c; break; }
				if (next == null) return null;
				t = next;
			}
			return t;
		}

		// A component type by full name, or by short name: global namespace first, then UnityEngine,
		// UnityEngine.UI, then any other.
		internal static Type FindType(string name)
		{
			Type found;
			if (types.TryGetValue(name, out found)) return found;
			List<Type> all = ComponentTypes().Where(x => x.FullName == name || x.Name == name).ToList();
			found = all.FirstOrDefault(x => x.FullName == name)
				?? all.OrderBy(x => Array.IndexOf(namespaces, x.Namespace) < 0 ? namespaces.Length : Array.IndexOf(namespaces, x.Namespace)).FirstOrDefault();
			if (found == null) throw new Exception("Prefab description: no component type " + name);
			return types[name] = found;
		}

		static IEnumerable<Type> ComponentTypes()
		{
			Dictionary<string, Assembly> seen = new Dictionary<string, Assembly>();
			Queue<Assembly> queue = new Queue<Assembly>(AppDomain.CurrentDomain.GetAssemblies());
			while (queue.Count > 0)
			{
				Assembly a = queue.Dequeue();
				string n = a.GetName().Name;
				if (seen.ContainsKey(n) || n.StartsWith("System") || n.StartsWith("Microsoft") || n == "netstandard" || n == "mscorlib") continue;
				seen[n] = a;
				foreach (AssemblyName r in a.GetReferencedAssemblies())
					if (!seen.ContainsKey(r.Name))
						try { queue.Enqueue(Assembly.Load(r)); } catch (IOException) { }
			}
			foreach (Assembly a in seen.Values)
			{
				Type[] list;
				try { list = a.GetTypes(); }
				catch (ReflectionTypeLoadException e) { list = e.Types.Where(x => x != null).ToArray(); }
				foreach (Type x in list)
					if (typeof(Component).IsAssignableFrom(x) && !x.IsAbstract && !x.ContainsGenericParameters) yield return x;
			}
		}
	}
}
