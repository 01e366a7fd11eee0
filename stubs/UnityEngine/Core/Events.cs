// Stand-in for the Unity engine: UnityEvent and UnityAction (listeners added in code, called in order by Invoke).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
	public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

	/// <summary>
	/// Unity's enum also has EditorAndRuntime = 1, which this stub leaves out.
	/// </summary>
	public enum UnityEventCallState { Off = 0, RuntimeOnly = 2 }

	[Serializable]
	public abstract class UnityEventBase
	{
		// Listeners set up "in the inspector" (copied by Instantiate) and listeners added at run time (not copied).
		internal readonly List<Delegate> m_Persistent = new List<Delegate>();
		internal readonly List<UnityEventCallState> m_PersistentState = new List<UnityEventCallState>();
		internal readonly List<Delegate> m_Runtime = new List<Delegate>();

		public void RemoveAllListeners() => m_Runtime.Clear();

		internal void AddPersistent(Delegate d)
		{
			m_Persistent.Add(d);
			m_PersistentState.Add(UnityEventCallState.RuntimeOnly);
		}

		protected void AddDelegate(Delegate d)
		{
			if (d != null) m_Runtime.Add(d);
		}

		protected List<Delegate> Calls()
		{
			var calls = new List<Delegate>();
			for (int i = 0; i < m_Persistent.Count; i++)
				if (m_PersistentState[i] != UnityEventCallState.Off) calls.Add(m_Persistent[i]);
			calls.AddRange(m_Runtime);
			return calls;
		}

		// Instantiate: the copy keeps the persistent listeners, their targets inside the copied hierarchy pointing to the copies.
		internal UnityEventBase CloneForInstantiate(IDictionary<object, object> map)
		{
			var copy = (UnityEventBase)Activator.CreateInstance(GetType(), true);
			foreach (Delegate d in m_Persistent)
			{
				Delegate c = d;
				if (d != null && d.Target != null && map.TryGetValue(d.Target, out object target) && !d.Method.IsStatic)
					c = Delegate.CreateDelegate(d.GetType(), target, d.Method);
				copy.m_Persistent.Add(c);
			}
			copy.m_PersistentState.AddRange(m_PersistentState);
			return copy;
		}

		public override string ToString() => base.ToString() + " " + GetType().FullName;
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public UnityEvent() { }
		/// <summary>
		/// Unlike Unity, this UnityEvent has no RemoveListener, so a runtime listener can only be
		/// dropped through RemoveAllListeners.
		/// </summary>
		public void AddListener(UnityAction call) => AddDelegate(call);
		public void Invoke()
		{
			foreach (Delegate d in Calls()) ((UnityAction)d)();
		}
	}

	[Serializable]
	public class UnityEvent<T0> : UnityEventBase
	{
		public UnityEvent() { }
		public void AddListener(UnityAction<T0> call) => AddDelegate(call);
		public void Invoke(T0 arg0)
		{
			foreach (Delegate d in Calls()) ((UnityAction<T0>)d)(arg0);
		}
	}

	/// <summary>
	/// This two-argument event and the three-argument one below have no AddListener or Invoke here,
	/// unlike Unity's, which have both.
	/// </summary>
	[Serializable]
	public class UnityEvent<T0, T1> : UnityEventBase
	{
		public UnityEvent() { }
	}

	[Serializable]
	public class UnityEvent<T0, T1, T2> : UnityEventBase
	{
		public UnityEvent() { }
	}
}
