// Stand-in for the Unity engine: GameObject (components, active state, tag, layer, Find, messages).
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;

namespace UnityEngine
{
	public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

	/// <summary>
	/// Unity's PrimitiveType also has Plane and Quad, which this stub leaves out.
	/// </summary>
	public enum PrimitiveType { Sphere = 0, Capsule = 1, Cylinder = 2, Cube = 3 }

	public sealed partial class GameObject : Object
	{
		internal readonly List<Component> m_Components = new List<Component>();
		internal Transform m_Transform;
		internal bool m_ActiveSelf = true;
		internal string m_Tag = "Untagged";
		internal int m_SceneHandle;
		// A template that never comes alive itself (a prefab asset); its copies do.
		internal bool m_IsPrefabAsset;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, null) { }
		public GameObject(string name, params Type[] components)
		{
			base.name = name;
			bool rect = false;
			if (components != null)
				foreach (Type t in components)
					if (t == typeof(RectTransform)) rect = true;
			m_Transform = rect ? new RectTransform() : new Transform();
			m_Transform.m_GameObject = this;
			m_Components.Add(m_Transform);
			World.Register(this);
			if (components != null)
				foreach (Type t in components)
					if (t != typeof(RectTransform) && t != typeof(Transform)) AddComponent(t);
		}

		public Transform transform => m_Transform;
		public GameObject gameObject => this;

		/// <summary>
		/// Any int is stored here, unlike Unity, which accepts only layers 0 to 31 and reports an
		/// error for others.
		/// </summary>
		public int layer { get; set; }

		public string tag
		{
			get => m_Tag;
			// Any string is accepted here and null or empty becomes Untagged, unlike Unity, which
			// throws for a tag that is not defined in the project.
			set => m_Tag = string.IsNullOrEmpty(value) ? "Untagged" : value;
		}
		/// <summary>
		/// This is a plain string comparison, so an undefined tag just gives false; Unity also
		/// reports an error for a tag that is not defined.
		/// </summary>
		public bool CompareTag(string tag) => m_Tag == tag;

		public bool activeSelf => m_ActiveSelf;
		public bool activeInHierarchy
		{
			get
			{
				if (m_Destroyed || !m_ActiveSelf) return false;
				Transform p = m_Transform.m_Parent;
				return p == null || p.m_GameObject.activeInHierarchy;
			}
		}

		public void SetActive(bool value)
		{
			if (m_ActiveSelf == value) return;
			m_ActiveSelf = value;
			LifeCycle.SyncTree(this);
		}

		public bool isStatic { get; set; }

		public Scene scene
		{
			get
			{
				Transform root = m_Transform;
				while (root.m_Parent != null) root = root.m_Parent;
				return new Scene(root.m_GameObject.m_SceneHandle);
			}
		}

		// ---- components ----
		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
		public Component AddComponent(Type componentType) => World.AddComponent(this, componentType);

		public T GetComponent<T>()
		{
			foreach (Component c in m_Components)
				if (c is T t && c.IsAlive) return t;
			return default;
		}
		public Component GetComponent(Type type)
		{
			foreach (Component c in m_Components)
				if (type.IsInstanceOfType(c) && c.IsAlive) return c;
			return null;
		}
		public bool TryGetComponent<T>(out T component)
		{
			component = GetComponent<T>();
			return component != null && !(component is Object o && !o);
		}

		public T[] GetComponents<T>()
		{
			var list = new List<T>();
			GetComponents(list);
			return list.ToArray();
		}
		public void GetComponents<T>(List<T> results)
		{
			results.Clear();
			foreach (Component c in m_Components)
				if (c is T t && c.IsAlive) results.Add(t);
		}

		public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
		public T GetComponentInChildren<T>(bool includeInactive)
		{
			T mine = GetComponent<T>();
			if (mine != null) return mine;
			foreach (Transform child in m_Transform.m_Children)
			{
				if (!includeInactive && !child.m_GameObject.activeInHierarchy) continue;
				T found = child.m_GameObject.GetComponentInChildren<T>(includeInactive);
				if (found != null) return found;
			}
			return default;
		}

		public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			var list = new List<T>();
			CollectInChildren(list, includeInactive);
			return list.ToArray();
		}
		void CollectInChildren<T>(List<T> list, bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy) return;
			foreach (Component c in m_Components)
				if (c is T t && c.IsAlive) list.Add(t);
			foreach (Transform child in m_Transform.m_Children)
				child.m_GameObject.CollectInChildren(list, includeInactive);
		}

		public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
		public T GetComponentInParent<T>(bool includeInactive)
		{
			for (Transform t = m_Transform; t != null; t = t.m_Parent)
			{
				if (!includeInactive && !t.m_GameObject.activeInHierarchy) continue;
				T found = t.m_GameObject.GetComponent<T>();
				if (found != null) return found;
			}
			return default;
		}

		// ---- messages ----
		public void SendMessage(string methodName, object value) => World.SendMessage(this, methodName, value, true, SendMessageOptions.RequireReceiver);
		public void SendMessage(string methodName, SendMessageOptions options) => World.SendMessage(this, methodName, null, false, options);
		public void SendMessage(string methodName, object value, SendMessageOptions options) => World.SendMessage(this, methodName, value, true, options);
		public void BroadcastMessage(string methodName, SendMessageOptions options) => World.BroadcastMessage(this, methodName, null, false, options);
		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options) => World.BroadcastMessage(this, methodName, parameter, true, options);

		// ---- finding ----
		public static GameObject Find(string name) => World.FindGameObject(name);
		public static GameObject[] FindGameObjectsWithTag(string tag) => World.FindAllWithTag(tag);

		public static GameObject CreatePrimitive(PrimitiveType type) => World.CreatePrimitive(type);
	}
}
