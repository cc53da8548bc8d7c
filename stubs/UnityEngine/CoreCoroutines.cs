// Stand-in for the engine's coroutines, yield instructions, AsyncOperation and Invoke (UnityEngine).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal string methodName;
		internal object wait;
		internal float waitUntil;
		internal int stepFrame;
		internal bool done;
		internal Coroutine parent;
		internal readonly List<Coroutine> waiters = new List<Coroutine>();
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}
	public sealed class WaitForEndOfFrame : YieldInstruction { }
	public sealed class WaitForFixedUpdate : YieldInstruction { }

	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get; internal set; }
		public float progress { get; internal set; }
		public int priority { get; set; }
		public bool allowSceneActivation { get; set; } = true;
		/// <summary>
		/// This is a plain event, so a handler added after Complete has run is never called; in
		/// Unity, a handler added to an operation that has already completed is called at once.
		/// </summary>
		public event Action<AsyncOperation> completed;
		internal void Complete()
		{
			isDone = true;
			progress = 1f;
			completed?.Invoke(this);
		}
	}

	internal static class Coroutines
	{
		internal enum Phase { Update, Fixed, EndOfFrame }
		static readonly List<Coroutine> running = new List<Coroutine>();

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string name)
		{
			if (routine == null) return null;
			if (owner.destroyed || !owner.gameObject.Live)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			var co = new Coroutine { owner = owner, routine = routine, methodName = name };
			running.Add(co);
			Advance(co);
			return co;
		}

		static void Advance(Coroutine co)
		{
			while (co != null && !co.done)
			{
				co.stepFrame = Time.frameCount;
				co.wait = null;
				bool more;
				try { more = co.routine.MoveNext(); }
				catch (Exception ex)
				{
					Engine.ExceptionCount++;
					if (Engine.RethrowExceptions) throw;
					Debug.LogException(ex);
					more = false;
				}
				if (co.done) return;
				if (!more)
				{
					co.done = true;
					foreach (Coroutine w in co.waiters.ToArray()) if (w.wait == co) Advance(w);
					co = co.parent != null && co.parent.wait == co ? co.parent : null;
					continue;
				}
				object y = co.routine.Current;
				if (y is Coroutine c)
				{
					if (c.done) continue;
					co.wait = c;
					c.waiters.Add(co);
					return;
				}
				if (y is IEnumerator e)
				{
					var child = new Coroutine { owner = co.owner, routine = e, parent = co };
					running.Add(child);
					co.wait = child;
					co = child;
					continue;
				}
				co.wait = y;
				if (y is WaitForSeconds ws) co.waitUntil = Time.time + ws.seconds;
				return;
			}
		}

		static bool Ready(Coroutine co, Phase phase)
		{
			object w = co.wait;
			switch (phase)
			{
				case Phase.Fixed: return w is WaitForFixedUpdate;
				case Phase.EndOfFrame: return w is WaitForEndOfFrame;
			}
			if (w is WaitForFixedUpdate || w is WaitForEndOfFrame || w is Coroutine) return false;
			if (co.stepFrame >= Time.frameCount) return false;
			if (w is WaitForSeconds) return Time.time >= co.waitUntil;
			if (w is AsyncOperation op) return op.isDone;
			return true;
		}

		internal static void Resume(Phase phase)
		{
			running.RemoveAll(c => c.done);
			foreach (Coroutine co in running.ToArray())
			{
				if (co.done) continue;
				if (co.owner.destroyed || !co.owner.gameObject.Live) { Kill(co); continue; }
				if (Ready(co, phase)) Advance(co);
			}
		}

		static void Kill(Coroutine co)
		{
			while (co != null && !co.done)
			{
				co.done = true;
				co = co.wait as Coroutine;
				if (co != null && co.parent == null) break;
			}
		}

		internal static void Stop(MonoBehaviour owner, Func<Coroutine, bool> which)
		{
			foreach (Coroutine co in running.ToArray())
				if (co.owner == (object)owner && !co.done && which(co)) Kill(co);
		}

		internal static void Clear() { running.Clear(); }
	}

	internal static class Invoker
	{
		class Entry { public MonoBehaviour owner; public string name; public float due, rate; }
		static readonly List<Entry> entries = new List<Entry>();

		internal static void Add(MonoBehaviour owner, string name, float time, float rate)
		{
			entries.Add(new Entry { owner = owner, name = name, due = Time.time + time, rate = rate });
		}
		internal static void Cancel(MonoBehaviour owner, string name)
		{
			entries.RemoveAll(e => e.owner == (object)owner && (name == null || e.name == name));
		}
		internal static bool IsInvoking(MonoBehaviour owner, string name)
		{
			return entries.Any(e => e.owner == (object)owner && (name == null || e.name == name));
		}
		internal static void Run()
		{
			foreach (Entry e in entries.ToArray())
			{
				if (!entries.Contains(e) || Time.time < e.due) continue;
				if (e.owner.destroyed) { entries.Remove(e); continue; }
				if (e.rate > 0) e.due += e.rate;
				else entries.Remove(e);
				if (!Engine.Call(e.owner, Messages.Find(e.owner.GetType(), e.name, false)))
					Debug.LogError("Trying to Invoke method: " + e.owner.GetType().Name + "." + e.name + " couldn't be called.");
			}
		}
		internal static void Clear() { entries.Clear(); }
	}
}
