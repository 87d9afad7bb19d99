// Stand-in for UnityEngine (Unity 5): coroutines - YieldInstruction, Coroutine, WaitForSeconds, WaitForEndOfFrame,
// CustomYieldInstruction, and the scheduler that resumes them each frame.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityStandIn;

namespace UnityEngine
{
	public class YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal string methodName;
		internal bool done;
		internal object waitingFor;
		internal int yieldFrame;
		internal bool yieldedAtEndOfFrame;
		internal float resumeTime;
		internal List<Coroutine> waiters = new List<Coroutine>();
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public void Reset() { }
	}
}

namespace UnityStandIn
{
	using UnityEngine;

	static class Coroutines
	{
		internal static List<Coroutine> running = new List<Coroutine>();
		static bool atEndOfFrame;

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			if (!owner.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine { owner = owner, routine = routine, methodName = methodName };
			running.Add(c);
			Step(c);
			return c;
		}

		internal static void Stop(MonoBehaviour owner, Predicate<Coroutine> match)
		{
			foreach (Coroutine c in running.ToArray())
				if (c.owner == (object)owner && !c.done && match(c)) Finish(c);
		}

		static void Finish(Coroutine c)
		{
			c.done = true;
			running.Remove(c);
			foreach (Coroutine w in c.waiters.ToArray())
				if (!w.done && w.waitingFor == c) Step(w);
			c.waiters.Clear();
		}

		static void Step(Coroutine c)
		{
			bool more;
			try { more = c.routine.MoveNext(); }
			catch (Exception e) { Debug.LogException(e); more = false; }
			if (c.done) return;
			if (!more) { Finish(c); return; }
			object y = c.routine.Current;
			c.yieldFrame = Time.frameCount;
			c.yieldedAtEndOfFrame = atEndOfFrame;
			IEnumerator nested = y as IEnumerator;
			if (nested != null && !(y is CustomYieldInstruction)) y = Start(c.owner, nested, null);
			c.waitingFor = y;
			WaitForSeconds wait = y as WaitForSeconds;
			if (wait != null) c.resumeTime = Time.time + wait.seconds;
			Coroutine child = y as Coroutine;
			if (child != null && !child.done) child.waiters.Add(c);
		}

		static bool Ready(Coroutine c)
		{
			object y = c.waitingFor;
			if (y is WaitForEndOfFrame) return atEndOfFrame && !(c.yieldedAtEndOfFrame && c.yieldFrame == Time.frameCount);
			if (atEndOfFrame || c.yieldFrame >= Time.frameCount) return false;
			if (y is WaitForSeconds) return Time.time + 1e-4f >= c.resumeTime;
			if (y is Coroutine) return ((Coroutine)y).done;
			if (y is CustomYieldInstruction) return !((CustomYieldInstruction)y).keepWaiting;
			return true;
		}

		// After Update (endOfFrame false) and at the end of the frame (true).
		internal static void Resume(bool endOfFrame)
		{
			atEndOfFrame = endOfFrame;
			foreach (Coroutine c in running.ToArray())
			{
				if (c.done) continue;
				if (c.owner.destroyed || !c.owner.gameObject.activeInHierarchy) { Finish(c); continue; }
				if (Ready(c)) Step(c);
			}
			atEndOfFrame = false;
		}
	}
}
