// Stand-in for UnityEngine (Unity 5): Animator - keeps its parameters and the state last played, and fires the
// animation events of its clips (the `events` table: state or trigger name -> time, method and string parameter) through SendMessage.
using System;
using System.Collections.Generic;
using UnityStandIn;

namespace UnityEngine
{
	public class Animator : Behaviour
	{
		public Dictionary<string, List<AnimatorEvent>> events = new Dictionary<string, List<AnimatorEvent>>();
		[NonSerialized] Dictionary<int, object> parameters = new Dictionary<int, object>();
		[NonSerialized] List<KeyValuePair<float, AnimatorEvent>> pending = new List<KeyValuePair<float, AnimatorEvent>>();
		[NonSerialized] string state;

		static Dictionary<int, string> names = new Dictionary<int, string>();

		public static int StringToHash(string name)
		{
			int h = 17;
			unchecked { foreach (char ch in name) h = h * 31 + ch; }
			names[h] = name;
			return h;
		}

		// The state last played or trigger last set (for the host's display; Unity shows it in the editor).
		public string LastPlayed { get { return state; } }

		public void Play(string stateName) { Play(stateName, -1, 0); }
		public void Play(string stateName, int layer) { Play(stateName, layer, 0); }
		public void Play(string stateName, int layer, float normalizedTime) { state = stateName; Fire(stateName); }
		public void Play(int stateNameHash) { Play(NameOf(stateNameHash)); }

		public void SetTrigger(string name) { parameters[StringToHash(name)] = true; state = name; Fire(name); }
		public void SetTrigger(int id) { SetTrigger(NameOf(id)); }
		public void ResetTrigger(string name) { parameters[StringToHash(name)] = false; }
		public void ResetTrigger(int id) { parameters[id] = false; }
		public void SetBool(string name, bool value) { parameters[StringToHash(name)] = value; }
		public void SetBool(int id, bool value) { parameters[id] = value; }
		public void SetFloat(string name, float value) { parameters[StringToHash(name)] = value; }
		public void SetFloat(int id, float value) { parameters[id] = value; }

		static string NameOf(int hash)
		{
			string n;
			return names.TryGetValue(hash, out n) ? n : hash.ToString();
		}

		// A state or trigger with clip events starts that clip: its events replace those of the clip before.
		void Fire(string name)
		{
			List<AnimatorEvent> list;
			if (events == null || !events.TryGetValue(name, out list)) return;
			pending.Clear();
			foreach (AnimatorEvent e in list) pending.Add(new KeyValuePair<float, AnimatorEvent>(Time.time + e.time, e));
		}

		// Unity rewinds an animator that is disabled or whose object is deactivated.
		internal void Rewind() { pending.Clear(); }

		internal void Tick()
		{
			if (!isActiveAndEnabled) { pending.Clear(); return; }
			while (pending.Count > 0)
			{
				int next = 0;
				for (int i = 1; i < pending.Count; i++) if (pending[i].Key < pending[next].Key) next = i;
				if (pending[next].Key > Time.time + 1e-4f) break;
				AnimatorEvent e = pending[next].Value;
				pending.RemoveAt(next);
				SendMessage(e.method, e.parameter, SendMessageOptions.DontRequireReceiver);
				if (destroyed) break;
			}
		}
	}
}
