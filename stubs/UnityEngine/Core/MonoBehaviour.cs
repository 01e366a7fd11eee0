// Stand-in for the Unity engine: MonoBehaviour (script life cycle state, coroutines, Invoke) and ScriptableObject.
using System;
using System.Collections;
using UnityEngine.StandIn;

namespace UnityEngine
{
	public partial class MonoBehaviour : Behaviour
	{
		internal bool m_Awoken;
		internal bool m_EnabledCalled;
		internal bool m_Started;
		internal bool m_StartQueued;

		public Coroutine StartCoroutine(IEnumerator routine) => Coroutines.Start(this, routine, null);
		public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);
		public Coroutine StartCoroutine(string methodName, object value)
		{
			IEnumerator routine = World.CallForEnumerator(this, methodName, value);
			if (routine == null) return null;
			return Coroutines.Start(this, routine, methodName);
		}

		/// <summary>
		/// Unity also has StopCoroutine overloads that take a method name or the IEnumerator, and
		/// IsInvoking; this stub stops coroutines only by their Coroutine handle or all at once.
		/// </summary>
		public void StopCoroutine(Coroutine routine) => Coroutines.Stop(routine);
		public void StopAllCoroutines() => Coroutines.StopAll(this);

		public void Invoke(string methodName, float time) => Invokes.Add(this, methodName, time, -1f);
		public void InvokeRepeating(string methodName, float time, float repeatRate) => Invokes.Add(this, methodName, time, repeatRate);
		public void CancelInvoke() => Invokes.Cancel(this, null);
		public void CancelInvoke(string methodName) => Invokes.Cancel(this, methodName);
	}

	public partial class ScriptableObject : Object
	{
		public ScriptableObject()
		{
		}

		public static T CreateInstance<T>() where T : ScriptableObject => (T)World.CreateScriptableObject(typeof(T));
	}
}
