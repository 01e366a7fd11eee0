// Stand-in for the Unity engine: Object, the base of every engine object (name, life, Instantiate, Destroy, Find).
using System;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
	[Flags]
	public enum HideFlags
	{
		/// <summary>
		/// Only HideInHierarchy is defined in this stub, while Unity's HideFlags also has None,
		/// HideInInspector, DontSave and other flags, so code that names those will not compile
		/// against it.
		/// </summary>
		HideInHierarchy = 1,
	}

	public partial class Object
	{
		static int s_NextInstanceID;
		readonly int m_InstanceID;
		string m_Name;
		internal bool m_Destroyed;
		internal bool m_DestroyPending;

		public Object()
		{
			m_InstanceID = ++s_NextInstanceID;
		}

		public HideFlags hideFlags { get; set; }

		public string name
		{
			get => GetObjectName();
			set => SetObjectName(value);
		}

		internal virtual string GetObjectName() => m_Name ?? string.Empty;
		internal virtual void SetObjectName(string value) => m_Name = value;

		public int GetInstanceID() => m_InstanceID;

		// Alive: not yet destroyed. The engine's null check is this.
		internal bool IsAlive => !m_Destroyed;

		public override int GetHashCode() => m_InstanceID;

		public override bool Equals(object other)
		{
			if (other is Object o) return CompareBaseObjects(this, o);
			if (other == null) return !IsAlive;
			return false;
		}

		static bool CompareBaseObjects(Object lhs, Object rhs)
		{
			bool lhsNull = (object)lhs == null;
			bool rhsNull = (object)rhs == null;
			if (lhsNull && rhsNull) return true;
			if (rhsNull) return !lhs.IsAlive;
			if (lhsNull) return !rhs.IsAlive;
			return ReferenceEquals(lhs, rhs);
		}

		public static bool operator ==(Object x, Object y) => CompareBaseObjects(x, y);
		public static bool operator !=(Object x, Object y) => !CompareBaseObjects(x, y);
		public static implicit operator bool(Object exists) => !CompareBaseObjects(exists, null);

		public override string ToString() => name + " (" + GetType().FullName + ")";

		// ---- Instantiate ----
		public static T Instantiate<T>(T original) where T : Object => (T)World.Instantiate(original, null, false, null, null);
		public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)World.Instantiate(original, parent, false, null, null);
		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)World.Instantiate(original, parent, worldPositionStays, null, null);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)World.Instantiate(original, null, true, position, rotation);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)World.Instantiate(original, parent, true, position, rotation);

		// ---- Destroy ----
		public static void Destroy(Object obj) => World.Destroy(obj, 0f);
		public static void Destroy(Object obj, float t) => World.Destroy(obj, t);
		public static void DestroyImmediate(Object obj) => World.DestroyNow(obj);
		public static void DontDestroyOnLoad(Object target) => World.DontDestroyOnLoad(target);

		// ---- Find ----
		public static T FindObjectOfType<T>() where T : Object => (T)World.FindFirst(typeof(T), false);
		public static Object FindObjectOfType(Type type) => World.FindFirst(type, false);
		public static T[] FindObjectsOfType<T>() where T : Object => World.FindAll<T>(false);
		public static Object[] FindObjectsOfType(Type type) => World.FindAll(type, false);
	}
}
