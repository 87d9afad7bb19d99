// Stand-in for the Unity engine (Unity 5): UnityEngine.Events. Listeners added from code, plus the
// calls a scene description wires up (target object and method name, sent with SendMessage).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	[Serializable]
	public abstract class UnityEventBase
	{
		[Serializable]
		class PersistentCall
		{
			public GameObject target;
			public string method;
			public string argument;
		}

		[SerializeField] List<PersistentCall> persistentCalls = new List<PersistentCall>();
		protected List<Delegate> listeners = new List<Delegate>();

		public void RemoveAllListeners() { listeners.Clear(); }

		protected void InvokePersistent(object arg, bool hasArg)
		{
			// Sent by SendMessage, so every MonoBehaviour on the target with that method receives
			// it, and an inactive target gets nothing. Unity calls one stored method directly.
			foreach (PersistentCall call in persistentCalls)
				if (call.target)
				{
					if (!string.IsNullOrEmpty(call.argument)) call.target.SendMessage(call.method, call.argument);
					else if (hasArg) call.target.SendMessage(call.method, arg);
					else call.target.SendMessage(call.method);
				}
		}
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) { listeners.Add(call); }
		public void RemoveListener(UnityAction call) { listeners.Remove(call); }
		public void Invoke()
		{
			InvokePersistent(null, false);
			foreach (UnityAction a in listeners.ToArray()) a();
		}
	}

	[Serializable]
	public abstract class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) { listeners.Add(call); }
		public void RemoveListener(UnityAction<T0> call) { listeners.Remove(call); }
		public void Invoke(T0 arg0)
		{
			InvokePersistent(arg0, true);
			foreach (UnityAction<T0> a in listeners.ToArray()) a(arg0);
		}
	}
}
