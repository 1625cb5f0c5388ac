using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

	// Listeners added at run time, called in the order added (layouts set no persistent ones).
	public abstract class UnityEventBase
	{
		internal List<Delegate> calls = new List<Delegate>();
		public void RemoveAllListeners() { calls.Clear(); }
		internal Delegate[] Snapshot() { return calls.ToArray(); }
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) { calls.Add(call); }
		public void RemoveListener(UnityAction call) { calls.Remove(call); }
		public void Invoke() { foreach (UnityAction a in Snapshot()) a(); }
	}
}
