// Stand-in for the Unity engine: the script life cycle (Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnDisable, OnDestroy),
// called on the scripts' own (often private) methods found by reflection and cached per type.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;

namespace UnityEngine.StandIn
{
	internal static class LifeCycle
	{
		internal sealed class Callbacks
		{
			public Func<MonoBehaviour, object> Awake, OnEnable, Start, Update, FixedUpdate, LateUpdate, OnDisable, OnDestroy, OnApplicationQuit, OnTransformParentChanged;
			public MethodInfo OnApplicationPause, OnApplicationFocus;
			public int Order;
		}

		// While > 0 (Instantiate building a copy) no script comes alive.
		internal static int s_Suspend;
		static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
		static readonly List<MonoBehaviour> s_PendingStart = new List<MonoBehaviour>();
		static readonly Dictionary<Type, Callbacks> s_Cache = new Dictionary<Type, Callbacks>();
		static bool s_NeedsCompact;

		const BindingFlags kAll = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		internal static void Clear()
		{
			s_Behaviours.Clear();
			s_PendingStart.Clear();
		}

		internal static Callbacks Get(Type t)
		{
			if (s_Cache.TryGetValue(t, out Callbacks cb)) return cb;
			cb = new Callbacks
			{
				Awake = Compile(t, "Awake"),
				OnEnable = Compile(t, "OnEnable"),
				Start = Compile(t, "Start"),
				Update = Compile(t, "Update"),
				FixedUpdate = Compile(t, "FixedUpdate"),
				LateUpdate = Compile(t, "LateUpdate"),
				OnDisable = Compile(t, "OnDisable"),
				OnDestroy = Compile(t, "OnDestroy"),
				OnApplicationQuit = Compile(t, "OnApplicationQuit"),
				OnTransformParentChanged = Compile(t, "OnTransformParentChanged"),
				OnApplicationPause = FindMethod(t, "OnApplicationPause", 1),
				OnApplicationFocus = FindMethod(t, "OnApplicationFocus", 1),
			};
			var order = t.GetCustomAttribute<DefaultExecutionOrder>(true);
			cb.Order = order != null ? order.order : 0;
			s_Cache[t] = cb;
			return cb;
		}

		internal static MethodInfo FindMethod(Type t, string name, int paramCount)
		{
			for (Type cur = t; cur != null && cur != typeof(MonoBehaviour) && cur != typeof(object); cur = cur.BaseType)
			{
				foreach (MethodInfo m in cur.GetMethods(kAll))
					if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length == paramCount) return m;
			}
			return null;
		}

		static Func<MonoBehaviour, object> Compile(Type t, string name)
		{
			MethodInfo mi = FindMethod(t, name, 0);
			if (mi == null || mi.IsStatic) return null;
			var p = Expression.Parameter(typeof(MonoBehaviour), "b");
			Expression call = Expression.Call(Expression.Convert(p, mi.DeclaringType), mi);
			Expression body = mi.ReturnType == typeof(void)
				? Expression.Block(call, Expression.Constant(null, typeof(object)))
				: Expression.Convert(call, typeof(object));
			try
			{
				return Expression.Lambda<Func<MonoBehaviour, object>>(body, p).Compile();
			}
			catch (Exception)
			{
				return b => mi.Invoke(b, null);
			}
		}

		static object Call(Func<MonoBehaviour, object> f, MonoBehaviour mb)
		{
			if (f == null) return null;
			try
			{
				return f(mb);
			}
			catch (TargetInvocationException e) when (e.InnerException != null)
			{
				Engine.ReportException(e.InnerException, mb);
			}
			catch (Exception e)
			{
				Engine.ReportException(e, mb);
			}
			return null;
		}

		internal static void Register(MonoBehaviour mb)
		{
			int order = Get(mb.GetType()).Order;
			int i = s_Behaviours.Count;
			while (i > 0 && !s_Behaviours[i - 1].m_Destroyed && Get(s_Behaviours[i - 1].GetType()).Order > order) i--;
			s_Behaviours.Insert(i, mb);
		}

		internal static void Unregistered() => s_NeedsCompact = true;

		internal static void Sync(Component c)
		{
			if (c is MonoBehaviour mb) SyncBehaviour(mb);
		}

		internal static void SyncTree(GameObject go)
		{
			if (s_Suspend > 0 || go.m_Destroyed) return;
			foreach (Component c in go.m_Components.ToArray())
				if (c is MonoBehaviour mb) SyncBehaviour(mb);
			foreach (Transform child in go.m_Transform.m_Children.ToArray())
				SyncTree(child.m_GameObject);
		}

		static bool IsLive(GameObject go) => go != null && !go.m_Destroyed && go.activeInHierarchy && !World.IsPrefabAsset(go);

		static void SyncBehaviour(MonoBehaviour mb)
		{
			if (s_Suspend > 0 || mb.m_Destroyed) return;
			GameObject go = mb.m_GameObject;
			bool live = IsLive(go);
			Callbacks cb = Get(mb.GetType());
			if (live && !mb.m_Awoken)
			{
				mb.m_Awoken = true;
				Call(cb.Awake, mb);
				if (mb.m_Destroyed) return;
				live = IsLive(go);
			}
			bool on = live && mb.m_Enabled;
			if (on && !mb.m_EnabledCalled)
			{
				mb.m_EnabledCalled = true;
				if (!mb.m_Started && !mb.m_StartQueued)
				{
					mb.m_StartQueued = true;
					s_PendingStart.Add(mb);
				}
				Call(cb.OnEnable, mb);
			}
			else if (!on && mb.m_EnabledCalled)
			{
				mb.m_EnabledCalled = false;
				Call(cb.OnDisable, mb);
			}
			if (!live && !mb.m_Destroyed) Coroutines.StopAll(mb);
		}

		// Destroy: OnDisable if it was enabled, OnDestroy if it was ever awake.
		internal static void Disable(MonoBehaviour mb)
		{
			if (mb.m_EnabledCalled)
			{
				mb.m_EnabledCalled = false;
				Call(Get(mb.GetType()).OnDisable, mb);
			}
			Coroutines.StopAll(mb);
		}

		internal static void Destroyed(MonoBehaviour mb)
		{
			if (mb.m_Awoken) Call(Get(mb.GetType()).OnDestroy, mb);
		}

		internal static void ParentChanged(Transform t)
		{
			foreach (Component c in t.m_GameObject.m_Components.ToArray())
				if (c is MonoBehaviour mb && mb.m_Awoken && !mb.m_Destroyed)
				{
					Callbacks cb = Get(mb.GetType());
					if (cb.OnTransformParentChanged != null) Call(cb.OnTransformParentChanged, mb);
				}
		}

		internal static void RunStarts()
		{
			for (int guard = 0; guard < 100 && s_PendingStart.Count > 0; guard++)
			{
				MonoBehaviour[] batch = s_PendingStart.ToArray();
				s_PendingStart.Clear();
				// Stable sort by execution order.
				var ordered = new List<KeyValuePair<int, MonoBehaviour>>(batch.Length);
				for (int i = 0; i < batch.Length; i++) ordered.Add(new KeyValuePair<int, MonoBehaviour>(i, batch[i]));
				ordered.Sort((a, b) =>
				{
					int c = Get(a.Value.GetType()).Order.CompareTo(Get(b.Value.GetType()).Order);
					return c != 0 ? c : a.Key.CompareTo(b.Key);
				});
				for (int i = 0; i < batch.Length; i++) batch[i] = ordered[i].Value;
				foreach (MonoBehaviour mb in batch)
				{
					mb.m_StartQueued = false;
					if (mb.m_Destroyed || mb.m_Started || !mb.m_EnabledCalled) continue;
					mb.m_Started = true;
					object r = Call(Get(mb.GetType()).Start, mb);
					if (r is IEnumerator routine && !mb.m_Destroyed && mb.gameObject.activeInHierarchy)
					{
						try { Coroutines.Start(mb, routine, "Start"); }
						catch (Exception e) { Engine.ReportException(e, mb); }
					}
				}
			}
		}

		internal enum Phase { FixedUpdate, Update, LateUpdate }

		internal static void Run(Phase phase)
		{
			if (s_NeedsCompact)
			{
				s_Behaviours.RemoveAll(b => b.m_Destroyed);
				s_NeedsCompact = false;
			}
			foreach (MonoBehaviour mb in s_Behaviours.ToArray())
			{
				if (mb.m_Destroyed || !mb.m_EnabledCalled || !mb.m_Started) continue;
				Callbacks cb = Get(mb.GetType());
				Func<MonoBehaviour, object> f = phase == Phase.Update ? cb.Update : phase == Phase.FixedUpdate ? cb.FixedUpdate : cb.LateUpdate;
				if (f != null) Call(f, mb);
			}
		}

		internal static void ApplicationQuit()
		{
			foreach (MonoBehaviour mb in s_Behaviours.ToArray())
			{
				if (mb.m_Destroyed || !mb.m_EnabledCalled) continue;
				Call(Get(mb.GetType()).OnApplicationQuit, mb);
			}
		}

		// ScriptableObject: Awake and OnEnable at creation, OnDisable and OnDestroy when destroyed.
		internal static void CallScriptable(ScriptableObject so, string name)
		{
			MethodInfo m = null;
			for (Type cur = so.GetType(); cur != null && cur != typeof(ScriptableObject); cur = cur.BaseType)
			{
				foreach (MethodInfo mi in cur.GetMethods(kAll))
					if (mi.Name == name && mi.GetParameters().Length == 0 && !mi.IsStatic) { m = mi; break; }
				if (m != null) break;
			}
			if (m == null) return;
			try { m.Invoke(so, null); }
			catch (TargetInvocationException e) { Engine.ReportException(e.InnerException ?? e, so); }
		}
	}
}
