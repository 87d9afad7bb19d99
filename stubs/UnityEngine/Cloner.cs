// Stand-in for UnityEngine (Unity 5): what Unity's serializer does for Instantiate (deep copy of the object tree, references
// inside the copied tree remapped) and for new components (null serialized arrays, lists, strings and classes made empty).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace UnityStandIn
{
	static class Serialized
	{
		const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		static readonly Assembly engine = typeof(UnityEngine.Object).Assembly;

		internal static bool IsEngine(Type t) { return t.Assembly == engine; }

		static bool IsCollection(Type t) { return t.IsArray || t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>); }
		static Type ElementType(Type t) { return t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0]; }

		static bool IsSerializableType(Type t, bool allowCollection)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(UnityEngine.Object).IsAssignableFrom(t)) return true;
			if (IsCollection(t)) return allowCollection && (!t.IsArray || t.GetArrayRank() == 1) && IsSerializableType(ElementType(t), false);
			return IsPlainSerializable(t);
		}

		// A [Serializable] class or struct of the game or of the engine (not the framework's, not generic, not a delegate).
		static bool IsPlainSerializable(Type t)
		{
			return t.IsDefined(typeof(SerializableAttribute), false) && !t.IsAbstract && !t.IsGenericType && !t.IsPrimitive && !t.IsEnum
				&& !typeof(Delegate).IsAssignableFrom(t) && t.Assembly != typeof(object).Assembly && (t.Namespace == null || !t.Namespace.StartsWith("System"));
		}

		// Engine types keep their whole state (except [NonSerialized] and delegates); game types as Unity serializes them.
		internal static bool IsSerialized(FieldInfo f)
		{
			if (f.IsNotSerialized || f.IsInitOnly || f.IsLiteral || typeof(Delegate).IsAssignableFrom(f.FieldType)) return false;
			if (IsEngine(f.DeclaringType)) return !(IsCollection(f.FieldType) && typeof(Delegate).IsAssignableFrom(ElementType(f.FieldType)));
			return (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && IsSerializableType(f.FieldType, true);
		}

		static IEnumerable<FieldInfo> AllFields(Type type)
		{
			for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(Fields))
					if (IsSerialized(f)) yield return f;
		}

		internal static void FillEmpty(object obj, int depth)
		{
			if (depth > 7) return;
			foreach (FieldInfo f in AllFields(obj.GetType()))
			{
				if (IsEngine(f.DeclaringType)) continue;
				Type t = f.FieldType;
				object v = f.GetValue(obj);
				if (v == null)
				{
					if (t == typeof(string)) v = "";
					else if (t.IsArray) v = Array.CreateInstance(t.GetElementType(), 0);
					else if (IsCollection(t) || IsPlainSerializable(t) && !IsEngine(t) && t.GetConstructor(Type.EmptyTypes) != null) v = Activator.CreateInstance(t);
					else continue;
					f.SetValue(obj, v);
				}
				if (!IsEngine(t) && IsPlainSerializable(t))
				{
					FillEmpty(v, depth + 1);
					if (t.IsValueType) f.SetValue(obj, v);
				}
			}
		}

		internal static void CopyFields(object src, object dst, Dictionary<UnityEngine.Object, UnityEngine.Object> map, int depth)
		{
			foreach (FieldInfo f in AllFields(src.GetType()))
				f.SetValue(dst, Copy(f.GetValue(src), map, depth));
		}

		static object Copy(object v, Dictionary<UnityEngine.Object, UnityEngine.Object> map, int depth)
		{
			if (v == null || v is string || v.GetType().IsPrimitive || v.GetType().IsEnum) return v;
			UnityEngine.Object o = v as UnityEngine.Object;
			if (o != null) { UnityEngine.Object r; return map.TryGetValue(o, out r) ? r : o; }
			Type t = v.GetType();
			// Past ten levels of nesting, the value is returned as it is, so the original and the
			// clone share it. Unity's serializer does not share here; it stops at its own nesting
			// limit.
			if (depth > 10) return v;
			if (t.IsArray)
			{
				Array a = (Array)v, copy = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) copy.SetValue(Copy(a.GetValue(i), map, depth + 1), i);
				return copy;
			}
			if (v is IList)
			{
				IList copy = (IList)Activator.CreateInstance(t);
				foreach (object e in (IList)v) copy.Add(Copy(e, map, depth + 1));
				return copy;
			}
			if (v is IDictionary)
			{
				IDictionary copy = (IDictionary)Activator.CreateInstance(t);
				// Unity's serializer skips dictionaries. Here a dictionary held by an engine-type
				// field becomes a new dictionary that holds the very same keys and values, so
				// Object references inside it are not remapped to the clone.
				foreach (DictionaryEntry e in (IDictionary)v) copy[e.Key] = e.Value;
				return copy;
			}
			if (!IsPlainSerializable(t)) return v;
			if (t.IsValueType)
			{
				if (!IsEngine(t)) CopyFields(v, v, map, depth + 1);
				return v;
			}
			object n = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
				? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
			CopyFields(v, n, map, depth + 1);
			return n;
		}
	}

	static class Cloner
	{
		internal static UnityEngine.Object Clone(UnityEngine.Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
		{
			if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject src = original as GameObject ?? (original is Component ? ((Component)original).gameObject : null);
			if (src == null)
			{
				ConstructorInfo copyCtor = original.GetType().GetConstructor(new[] { original.GetType() });
				UnityEngine.Object plain = copyCtor != null ? (UnityEngine.Object)copyCtor.Invoke(new object[] { original }) : original.Copy();
				plain.name = original.name + "(Clone)";
				return plain;
			}
			Dictionary<UnityEngine.Object, UnityEngine.Object> map = new Dictionary<UnityEngine.Object, UnityEngine.Object>();
			GameObject root = CopyTree(src, map);
			root.selfActive = false;
			foreach (KeyValuePair<UnityEngine.Object, UnityEngine.Object> p in map)
				if (p.Key is Component) Serialized.CopyFields(p.Key, p.Value, map, 0);
			root.name = src.name + "(Clone)";
			Transform t = root.transform;
			if (position.HasValue)
			{
				t.SetParent(parent, false);
				t.position = position.Value;
				t.rotation = rotation ?? Quaternion.identity;
			}
			else if (parent == null || worldPositionStays)
			{
				t.position = src.transform.position;
				t.rotation = src.transform.rotation;
				t.localScale = src.transform.lossyScale;
				t.SetParent(parent, true);
			}
			else t.SetParent(parent, false);
			root.SetActive(src.activeSelf);
			return map[original];
		}

		static GameObject CopyTree(GameObject src, Dictionary<UnityEngine.Object, UnityEngine.Object> map)
		{
			GameObject go = src.transform is RectTransform ? new GameObject(src.name, typeof(RectTransform)) : new GameObject(src.name);
			go.selfActive = false;
			go.tag = src.tag;
			go.layer = src.layer;
			map[src] = go;
			map[src.transform] = go.transform;
			foreach (Component c in src.components)
				if (!(c is Transform))
				{
					Component n = Engine.CreateComponent(c.GetType(), go);
					go.components.Add(n);
					Engine.ComponentAdded(n);
					map[c] = n;
				}
			foreach (Transform child in src.transform.children)
				CopyTree(child.gameObject, map).transform.SetParent(go.transform, false);
			go.selfActive = src.selfActive;
			return go;
		}
	}
}
