// Stand-in for the Unity engine: yield instructions, Coroutine, AsyncOperation and the scheduler that resumes coroutines each frame.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float m_Seconds;
		public WaitForSeconds(float seconds) { m_Seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public sealed class WaitForFixedUpdate : YieldInstruction
	{
	}

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current => null;
		public bool MoveNext() => keepWaiting;
		public virtual void Reset() { }
	}

	public class WaitForSecondsRealtime : CustomYieldInstruction
	{
		float m_WaitUntilTime = -1f;
		public float waitTime { get; set; }
		public WaitForSecondsRealtime(float time) { waitTime = time; }
		public override bool keepWaiting
		{
			get
			{
				if (m_WaitUntilTime < 0f) m_WaitUntilTime = Time.realtimeSinceStartup + waitTime;
				bool wait = Time.realtimeSinceStartup < m_WaitUntilTime;
				if (!wait) m_WaitUntilTime = -1f;
				return wait;
			}
		}
		public override void Reset() { m_WaitUntilTime = -1f; }
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour m_Owner;
		internal IEnumerator m_Routine;
		internal string m_MethodName;
		internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
		internal bool m_Done;
		internal Coroutines.WaitKind m_Wait;
		internal int m_WaitFrame;
		internal float m_WaitUntil;
		internal Coroutine m_WaitFor;
		internal AsyncOperation m_WaitOp;
		internal Coroutine() { }
	}

	public class AsyncOperation : YieldInstruction
	{
		internal bool m_IsDone;
		internal float m_Progress;
		Action<AsyncOperation> m_Completed;

		public AsyncOperation() { }

		public bool isDone => m_IsDone;
		public float progress => m_IsDone ? 1f : m_Progress;
		public bool allowSceneActivation { get; set; } = true;

		public event Action<AsyncOperation> completed
		{
			add
			{
				if (m_IsDone) value?.Invoke(this);
				else m_Completed += value;
			}
			remove { m_Completed -= value; }
		}

		// Marks the operation done and raises completed (used by the stand-ins that start operations).
		protected internal void SetDone()
		{
			if (m_IsDone) return;
			m_IsDone = true;
			m_Progress = 1f;
			Action<AsyncOperation> c = m_Completed;
			m_Completed = null;
			c?.Invoke(this);
		}
		protected internal void SetProgress(float p) { m_Progress = p; }
	}
}

namespace UnityEngine.StandIn
{
	// Runs the coroutines of all MonoBehaviours: started at once up to their first yield, resumed by Engine.Frame.
	internal static class Coroutines
	{
		internal enum WaitKind { None, NextFrame, Seconds, EndOfFrame, FixedUpdate, Coroutine, Async }

		static readonly List<Coroutine> s_Active = new List<Coroutine>();

		internal static void Clear() => s_Active.Clear();

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			if (routine == null) throw new ArgumentNullException(nameof(routine), "routine is null");
			if (owner.gameObject == null || !owner.gameObject.activeInHierarchy || owner.m_Destroyed)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			var co = new Coroutine { m_Owner = owner, m_Routine = routine, m_MethodName = methodName };
			co.m_Stack.Push(routine);
			s_Active.Add(co);
			Step(co);
			return co;
		}

		static void Step(Coroutine co)
		{
			co.m_Wait = WaitKind.None;
			while (!co.m_Done)
			{
				if (co.m_Owner.m_Destroyed) { Finish(co); return; }
				IEnumerator top = co.m_Stack.Peek();
				bool moved;
				try
				{
					moved = top.MoveNext();
				}
				catch (Exception e)
				{
					Engine.ReportException(e, co.m_Owner);
					Finish(co);
					return;
				}
				if (co.m_Done) return;
				if (!moved)
				{
					co.m_Stack.Pop();
					if (co.m_Stack.Count == 0) { Finish(co); return; }
					continue;
				}
				object y = top.Current;
				co.m_WaitFrame = Time.frameCount;
				switch (y)
				{
					case null:
						co.m_Wait = WaitKind.NextFrame;
						return;
					case WaitForSeconds ws:
						co.m_Wait = WaitKind.Seconds;
						co.m_WaitUntil = Time.time + ws.m_Seconds;
						return;
					case WaitForEndOfFrame _:
						co.m_Wait = WaitKind.EndOfFrame;
						return;
					case WaitForFixedUpdate _:
						co.m_Wait = WaitKind.FixedUpdate;
						return;
					case Coroutine other:
						if (other.m_Done) continue;
						co.m_Wait = WaitKind.Coroutine;
						co.m_WaitFor = other;
						return;
					case AsyncOperation op:
						co.m_Wait = WaitKind.Async;
						co.m_WaitOp = op;
						return;
					case IEnumerator nested:
						co.m_Stack.Push(nested);
						continue;
					default:
						co.m_Wait = WaitKind.NextFrame;
						return;
				}
			}
		}

		static void Finish(Coroutine co)
		{
			if (co.m_Done) return;
			co.m_Done = true;
			co.m_Stack.Clear();
			s_Active.Remove(co);
			foreach (Coroutine waiter in s_Active.ToArray())
				if (!waiter.m_Done && waiter.m_Wait == WaitKind.Coroutine && waiter.m_WaitFor == co)
					Step(waiter);
		}

		// Resumes every coroutine whose wait is over in this phase of the frame.
		internal static void Run(WaitKind phase)
		{
			if (s_Active.Count == 0) return;
			foreach (Coroutine co in s_Active.ToArray())
			{
				if (co.m_Done) continue;
				if (co.m_Owner.m_Destroyed) { Finish(co); continue; }
				bool resume = false;
				switch (co.m_Wait)
				{
					case WaitKind.NextFrame:
						resume = phase == WaitKind.NextFrame && Time.frameCount > co.m_WaitFrame;
						break;
					case WaitKind.Seconds:
						resume = phase == WaitKind.NextFrame && Time.frameCount > co.m_WaitFrame && Time.time >= co.m_WaitUntil;
						break;
					case WaitKind.EndOfFrame:
						resume = phase == WaitKind.EndOfFrame;
						break;
					case WaitKind.FixedUpdate:
						resume = phase == WaitKind.FixedUpdate;
						break;
					case WaitKind.Async:
						resume = phase == WaitKind.NextFrame && Time.frameCount > co.m_WaitFrame && co.m_WaitOp.isDone;
						break;
					case WaitKind.Coroutine:
						resume = co.m_WaitFor.m_Done;
						break;
				}
				if (resume) Step(co);
			}
		}

		internal static void Stop(Coroutine co)
		{
			if (co == null) return;
			Finish(co);
		}

		internal static void StopAll(MonoBehaviour owner)
		{
			foreach (Coroutine co in s_Active.ToArray())
				if (co.m_Owner == (object)owner) Finish(co);
		}
	}

	// Invoke / InvokeRepeating timers, run once a frame by Engine.Frame on scaled time.
	internal static class Invokes
	{
		sealed class Entry
		{
			public MonoBehaviour Owner;
			public string Method;
			public float Time;
			public float Repeat;
			public bool Cancelled;
		}

		static readonly List<Entry> s_Entries = new List<Entry>();

		internal static void Clear() => s_Entries.Clear();

		internal static void Add(MonoBehaviour owner, string method, float delay, float repeat)
		{
			s_Entries.Add(new Entry { Owner = owner, Method = method, Time = UnityEngine.Time.time + delay, Repeat = repeat });
		}

		internal static void Cancel(MonoBehaviour owner, string method)
		{
			foreach (Entry e in s_Entries)
				if (e.Owner == (object)owner && (method == null || e.Method == method)) e.Cancelled = true;
			s_Entries.RemoveAll(e => e.Cancelled);
		}

		internal static void Run()
		{
			if (s_Entries.Count == 0) return;
			float now = UnityEngine.Time.time;
			foreach (Entry e in s_Entries.ToArray())
			{
				if (e.Cancelled) continue;
				if (e.Owner.m_Destroyed) { e.Cancelled = true; continue; }
				if (now < e.Time) continue;
				if (e.Repeat > 0f) e.Time += e.Repeat;
				else if (e.Repeat == 0f) e.Time = now;
				else e.Cancelled = true;
				if (e.Owner.gameObject != null && e.Owner.gameObject.activeInHierarchy)
					World.CallByName(e.Owner, e.Method, null, false, true);
			}
			s_Entries.RemoveAll(e => e.Cancelled);
		}
	}
}
