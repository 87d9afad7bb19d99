// Stand-in for UnityEngine (Unity 5): GameObject - components, activation, Find, tag, SendMessage.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityStandIn;

namespace UnityEngine
{
	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	public sealed class GameObject : Object
	{
		[NonSerialized] internal List<Component> components = new List<Component>();
		[NonSerialized] internal bool selfActive = true;
		/// <summary>
		/// Any string is accepted here with no check. In Unity, assigning a tag that is not defined
		/// in the project's tag list throws.
		/// </summary>
		public string tag = "Untagged";
		public int layer;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, new Type[0]) { }
		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			Transform t = Array.IndexOf(components, typeof(RectTransform)) >= 0 ? new RectTransform() : new Transform();
			t.go = this;
			this.components.Add(t);
			Engine.Register(this);
			foreach (Type c in components)
				if (!typeof(Transform).IsAssignableFrom(c)) AddComponent(c);
		}

		public Transform transform { get { return (Transform)components[0]; } }
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return selfActive; } }
		public bool activeInHierarchy { get { return ActiveInTree && !transform.root.gameObject.isPrefabAsset; } }
		internal bool ActiveInTree { get { return selfActive && (transform.parent == null || transform.parent.gameObject.ActiveInTree); } }

		public void SetActive(bool value)
		{
			if (value == selfActive) return;
			bool was = activeInHierarchy;
			selfActive = value;
			Engine.ActiveChanged(this, was);
		}

		public static GameObject Find(string name)
		{
			string[] path = name.TrimStart('/').Split('/');
			foreach (GameObject go in Engine.SceneObjects())
			{
				if (!go.activeInHierarchy || go.name != path[path.Length - 1]) continue;
				Transform t = go.transform;
				for (int i = path.Length - 2; i >= 0 && t != null; i--)
					t = t.parent != null && t.parent.name == path[i] ? t.parent : null;
				if (t != null && (!name.StartsWith("/") || t.parent == null)) return go;
			}
			return null;
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type type)
		{
			if (type == typeof(RectTransform) || type == typeof(Transform))
			{
				if (type == typeof(RectTransform) && !(transform is RectTransform)) transform.BecomeRect();
				return transform;
			}
			Component c = Engine.CreateComponent(type, this);
			components.Add(c);
			Engine.ComponentAdded(c);
			return c;
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public Component GetComponent(Type type)
		{
			foreach (Component c in components) if (type.IsInstanceOfType(c)) return c;
			return null;
		}
		public T[] GetComponents<T>() { return components.OfType<T>().ToArray(); }

		public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
		public T GetComponentInChildren<T>(bool includeInactive) { return (T)(object)GetComponentInChildren(typeof(T), includeInactive); }
		public Component GetComponentInChildren(Type type) { return GetComponentInChildren(type, false); }
		public Component GetComponentInChildren(Type type, bool includeInactive)
		{
			return InChildren(type, includeInactive).FirstOrDefault();
		}
		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return InChildren(typeof(T), includeInactive).Cast<T>().ToArray(); }
		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) { return Typed(InChildren(type, includeInactive), type); }

		internal IEnumerable<Component> InChildren(Type type, bool includeInactive)
		{
			if (!includeInactive && !ActiveInTree) yield break;
			foreach (Component c in components) if (type.IsInstanceOfType(c)) yield return c;
			foreach (Transform child in transform.children.ToArray())
				foreach (Component c in child.gameObject.InChildren(type, includeInactive)) yield return c;
		}

		static Component[] Typed(IEnumerable<Component> found, Type type)
		{
			Component[] list = found.ToArray();
			Array result = Array.CreateInstance(typeof(Component).IsAssignableFrom(type) ? type : typeof(Component), list.Length);
			Array.Copy(list, result, list.Length);
			return (Component[])result;
		}

		public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			if (!activeInHierarchy) return;
			bool received = false;
			foreach (MonoBehaviour b in components.OfType<MonoBehaviour>().ToArray())
				if (!b.destroyed && Messages.Send(b, methodName, value)) received = true;
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}
	}
}
