// Stand-in for the engine's UnityEvent and UnityAction family (UnityEngine.Events); runtime listeners only.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	[Serializable]
	public abstract class UnityEventBase
	{
		// Run-time listeners only; a copy made by Instantiate starts without them, as in the engine.
		[NonSerialized] List<Delegate> m_Listeners;
		List<Delegate> listeners { get { return m_Listeners ?? (m_Listeners = new List<Delegate>()); } }

		protected void Add(Delegate d) { if (d != null) listeners.Add(d); }
		protected void Remove(Delegate d)
		{
			int i = listeners.LastIndexOf(d);
			if (i >= 0) listeners.RemoveAt(i);
		}
		// Listeners added or removed while invoking take effect from the next call.
		protected Delegate[] Snapshot() => listeners.ToArray();
		public void RemoveAllListeners() => listeners.Clear();
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) => Add(call);
		public void RemoveListener(UnityAction call) => Remove(call);
		public void Invoke() { foreach (var d in Snapshot()) ((UnityAction)d)(); }
	}

	[Serializable]
	public class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) => Add(call);
		public void RemoveListener(UnityAction<T0> call) => Remove(call);
		public void Invoke(T0 arg0) { foreach (var d in Snapshot()) ((UnityAction<T0>)d)(arg0); }
	}
}
