// Stand-in for the Unity engine: the registry of live objects, AddComponent, Instantiate (copying), Destroy, Find and messages.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace UnityEngine.StandIn
{
	internal static class World
	{
		internal static readonly List<GameObject> s_GameObjects = new List<GameObject>();
		internal static readonly List<ScriptableObject> s_ScriptableObjects = new List<ScriptableObject>();
		static readonly List<Object> s_PendingDestroy = new List<Object>();
		static readonly List<KeyValuePair<Object, float>> s_DelayedDestroy = new List<KeyValuePair<Object, float>>();
		static int s_DestroyedCount;

		const BindingFlags kAll = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		internal static void Register(GameObject go)
		{
			go.m_SceneHandle = SceneManager.ActiveHandle;
			s_GameObjects.Add(go);
		}

		internal static void Clear()
		{
			s_GameObjects.Clear();
			s_ScriptableObjects.Clear();
			s_PendingDestroy.Clear();
			s_DelayedDestroy.Clear();
		}

		static void Compact()
		{
			if (s_DestroyedCount == 0) return;
			s_GameObjects.RemoveAll(g => g.m_Destroyed);
			s_DestroyedCount = 0;
		}

		internal static bool IsPrefabAsset(GameObject go)
		{
			Transform t = go.m_Transform;
			while (t.m_Parent != null) t = t.m_Parent;
			return t.m_GameObject.m_IsPrefabAsset;
		}

		internal static IEnumerable<GameObject> LiveObjects(bool includeInactive)
		{
			Compact();
			foreach (GameObject go in s_GameObjects.ToArray())
			{
				if (go.m_Destroyed || IsPrefabAsset(go)) continue;
				if (!includeInactive && !go.activeInHierarchy) continue;
				yield return go;
			}
		}

		// ---- roots ----
		internal static void RootsChanged(GameObject go, bool isRoot)
		{
			if (!isRoot) return;
			// A new root goes last among the roots.
			int i = s_GameObjects.IndexOf(go);
			if (i >= 0)
			{
				s_GameObjects.RemoveAt(i);
				s_GameObjects.Add(go);
			}
		}

		internal static List<GameObject> Roots(int sceneHandle)
		{
			var list = new List<GameObject>();
			foreach (GameObject go in s_GameObjects)
				if (!go.m_Destroyed && go.m_Transform.m_Parent == null && !go.m_IsPrefabAsset && go.m_SceneHandle == sceneHandle) list.Add(go);
			return list;
		}

		internal static int RootIndex(GameObject go) => Roots(go.m_SceneHandle).IndexOf(go);

		internal static void SetRootIndex(GameObject go, int index)
		{
			List<GameObject> roots = Roots(go.m_SceneHandle);
			roots.Remove(go);
			if (index < 0) index = 0;
			s_GameObjects.Remove(go);
			if (index >= roots.Count) s_GameObjects.Add(go);
			else s_GameObjects.Insert(s_GameObjects.IndexOf(roots[index]), go);
		}

		// ---- components ----
		static object NewInstance(Type type)
		{
			try
			{
				return Activator.CreateInstance(type, true);
			}
			catch (MissingMethodException)
			{
				return RuntimeHelpers.GetUninitializedObject(type);
			}
			catch (TargetInvocationException e)
			{
				Engine.ReportException(e.InnerException ?? e, null);
				return RuntimeHelpers.GetUninitializedObject(type);
			}
		}

		internal static Component AddComponent(GameObject go, Type type)
		{
			if (type == null) throw new ArgumentNullException("componentType");
			if (go.m_Destroyed) throw new MissingReferenceException("The object of type 'GameObject' has been destroyed but you are still trying to access it.");
			if (!typeof(Component).IsAssignableFrom(type) || type.IsAbstract || type.IsInterface || type.ContainsGenericParameters)
			{
				Debug.LogError("AddComponent asking for invalid type " + type.Name);
				return null;
			}
			if (type == typeof(RectTransform))
			{
				if (!(go.m_Transform is RectTransform)) ReplaceTransform(go);
				return go.m_Transform;
			}
			if (type == typeof(Transform)) return go.m_Transform;
			if (type.IsDefined(typeof(DisallowMultipleComponent), true))
			{
				foreach (Component existing in go.m_Components)
					if (existing.GetType() == type)
					{
						Debug.LogWarning("Can't add component '" + type.Name + "' to " + go.name + " because such a component is already added to the game object!");
						return null;
					}
			}
			foreach (RequireComponent req in type.GetCustomAttributes<RequireComponent>(true))
			{
				foreach (Type rt in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
					if (rt != null && go.GetComponent(rt) == null && !rt.IsAbstract) AddComponent(go, rt);
			}
			var c = (Component)NewInstance(type);
			Attach(go, c);
			LifeCycle.Sync(c);
			return c;
		}

		static void Attach(GameObject go, Component c)
		{
			c.m_GameObject = go;
			go.m_Components.Add(c);
			if (c is MonoBehaviour mb) LifeCycle.Register(mb);
		}

		static void ReplaceTransform(GameObject go)
		{
			Transform old = go.m_Transform;
			var rt = new RectTransform();
			rt.m_GameObject = go;
			rt.m_LocalPosition = old.m_LocalPosition;
			rt.m_LocalRotation = old.m_LocalRotation;
			rt.m_LocalScale = old.m_LocalScale;
			rt.m_Parent = old.m_Parent;
			if (old.m_Parent != null)
			{
				int i = old.m_Parent.m_Children.IndexOf(old);
				old.m_Parent.m_Children[i] = rt;
			}
			foreach (Transform child in old.m_Children)
			{
				child.m_Parent = rt;
				rt.m_Children.Add(child);
			}
			old.m_Children.Clear();
			go.m_Transform = rt;
			go.m_Components[go.m_Components.IndexOf(old)] = rt;
			old.m_Destroyed = true;
		}

		internal static ScriptableObject CreateScriptableObject(Type type) => CreateScriptableObject(type, null);

		// fill: sets the serialized data before Awake and OnEnable, as loading an asset does.
		internal static ScriptableObject CreateScriptableObject(Type type, Action<ScriptableObject> fill)
		{
			if (type == null || type.IsAbstract || !typeof(ScriptableObject).IsAssignableFrom(type))
			{
				Debug.LogError("Instance of " + type + " couldn't be created because it is not a usable ScriptableObject type.");
				return null;
			}
			var so = (ScriptableObject)NewInstance(type);
			s_ScriptableObjects.Add(so);
			fill?.Invoke(so);
			LifeCycle.CallScriptable(so, "Awake");
			LifeCycle.CallScriptable(so, "OnEnable");
			return so;
		}

		// ---- Instantiate ----
		internal static Object Instantiate(Object original, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot)
		{
			if ((object)original == null || original.m_Destroyed)
				throw new ArgumentException("The Object you want to instantiate is null.");
			switch (original)
			{
				case GameObject go:
					return CloneGameObject(go, parent, worldStays, pos, rot, out _);
				case Component c:
				{
					CloneGameObject(c.m_GameObject, parent, worldStays, pos, rot, out var map);
					return (Object)map[c];
				}
				case ScriptableObject so:
				{
					var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
					var copy = (ScriptableObject)NewInstance(so.GetType());
					map[so] = copy;
					CopyFields(so, copy, map);
					copy.name = so.name + "(Clone)";
					s_ScriptableObjects.Add(copy);
					LifeCycle.CallScriptable(copy, "Awake");
					LifeCycle.CallScriptable(copy, "OnEnable");
					return copy;
				}
				default:
				{
					var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
					var copy = (Object)NewInstance(original.GetType());
					map[original] = copy;
					CopyFields(original, copy, map);
					copy.name = original.name + "(Clone)";
					return copy;
				}
			}
		}

		static GameObject CloneGameObject(GameObject src, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot, out Dictionary<object, object> map)
		{
			map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			var pairs = new List<KeyValuePair<Component, Component>>();
			GameObject root;
			LifeCycle.s_Suspend++;
			try
			{
				root = CloneTree(src, map, pairs);
				root.name = src.name + "(Clone)";
				foreach (var p in pairs) CopyFields(p.Key, p.Value, map);
				Transform rt = root.m_Transform;
				if ((object)parent != null && parent)
				{
					rt.m_Parent = parent;
					parent.m_Children.Add(rt);
				}
				if (pos.HasValue)
				{
					rt.position = pos.Value;
					rt.rotation = rot ?? Quaternion.identity;
				}
				else if (rt.m_Parent != null && worldStays)
				{
					Transform st = src.m_Transform;
					rt.position = st.position;
					rt.rotation = st.rotation;
					Vector3 ls = st.lossyScale, ps = rt.m_Parent.lossyScale;
					rt.m_LocalScale = new Vector3(ps.x != 0f ? ls.x / ps.x : 0f, ps.y != 0f ? ls.y / ps.y : 0f, ps.z != 0f ? ls.z / ps.z : 0f);
				}
			}
			finally
			{
				LifeCycle.s_Suspend--;
			}
			LifeCycle.SyncTree(root);
			return root;
		}

		static GameObject CloneTree(GameObject src, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> pairs)
		{
			GameObject g = src.m_Transform is RectTransform ? new GameObject(src.name, typeof(RectTransform)) : new GameObject(src.name);
			g.m_ActiveSelf = src.m_ActiveSelf;
			g.m_Tag = src.m_Tag;
			g.layer = src.layer;
			g.isStatic = src.isStatic;
			g.hideFlags = src.hideFlags;
			map[src] = g;
			map[src.m_Transform] = g.m_Transform;
			Transform st = src.m_Transform, dt = g.m_Transform;
			dt.m_LocalPosition = st.m_LocalPosition;
			dt.m_LocalRotation = st.m_LocalRotation;
			dt.m_LocalScale = st.m_LocalScale;
			if (st is RectTransform) pairs.Add(new KeyValuePair<Component, Component>(st, dt));
			foreach (Component c in src.m_Components)
			{
				if (c is Transform || c.m_Destroyed) continue;
				var copy = (Component)NewInstance(c.GetType());
				if (c is Behaviour b) ((Behaviour)copy).m_Enabled = b.m_Enabled;
				copy.hideFlags = c.hideFlags;
				Attach(g, copy);
				map[c] = copy;
				pairs.Add(new KeyValuePair<Component, Component>(c, copy));
			}
			foreach (Transform child in st.m_Children)
			{
				if (child.m_GameObject.m_Destroyed) continue;
				GameObject cc = CloneTree(child.m_GameObject, map, pairs);
				cc.m_Transform.m_Parent = dt;
				dt.m_Children.Add(cc.m_Transform);
			}
			return g;
		}

		static bool IsEngineBase(Type t)
			=> t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)
			|| t == typeof(Transform) || t == typeof(ScriptableObject) || t == typeof(object);

		static readonly Assembly s_StubAssembly = typeof(Object).Assembly;

		internal static bool IsSerializedField(FieldInfo f)
		{
			if (f.IsStatic || f.IsLiteral || f.IsInitOnly || f.IsNotSerialized) return false;
			if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false) && !f.IsDefined(typeof(SerializeReference), false)) return false;
			return IsSerializableType(f.FieldType, 0);
		}

		internal static bool IsSerializableType(Type t, int depth)
		{
			if (depth > 8) return false;
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal)) return true;
			if (typeof(Object).IsAssignableFrom(t)) return true;
			if (typeof(Delegate).IsAssignableFrom(t) || t.IsPointer || t.IsInterface && !typeof(Object).IsAssignableFrom(t)) return false;
			if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType(), depth + 1);
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableType(t.GetGenericArguments()[0], depth + 1);
			if (t.Assembly == s_StubAssembly) return true;
			if (t.Namespace != null && t.Namespace.StartsWith("System")) return false;
			return t.IsSerializable && !t.IsAbstract;
		}

		// Copies the fields of a component for Instantiate: the game's scripts keep what the engine serializes (public and
		// [SerializeField] fields; arrays, lists and serializable classes copied deep), the stand-ins keep every field.
		// References to objects inside the copied hierarchy point to their copies.
		internal static void CopyFields(object src, object dst, Dictionary<object, object> map)
		{
			for (Type t = src.GetType(); t != null && !IsEngineBase(t); t = t.BaseType)
			{
				bool stub = t.Assembly == s_StubAssembly;
				foreach (FieldInfo f in t.GetFields(kAll))
				{
					if (f.IsStatic || f.IsLiteral) continue;
					bool serialized = IsSerializedField(f);
					if (!stub && !serialized) continue;
					object v = f.GetValue(src);
					f.SetValue(dst, CopyValue(v, map, 0));
				}
			}
		}

		static object CopyValue(object v, Dictionary<object, object> map, int depth)
		{
			if (v == null) return null;
			if (v is Object o) return map.TryGetValue(o, out object m) ? m : o;
			Type t = v.GetType();
			if (t.IsPrimitive || t.IsEnum || v is string || v is decimal || t.IsValueType) return v;
			if (depth > 10) return v;
			if (map.TryGetValue(v, out object done)) return done;
			if (v is Array a && t.GetArrayRank() == 1)
			{
				Array copy = Array.CreateInstance(t.GetElementType(), a.Length);
				map[v] = copy;
				for (int i = 0; i < a.Length; i++) copy.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i);
				return copy;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				var src = (IList)v;
				var copy = (IList)Activator.CreateInstance(t, src.Count);
				map[v] = copy;
				foreach (object e in src) copy.Add(CopyValue(e, map, depth + 1));
				return copy;
			}
			if (v is UnityEventBase ev)
			{
				UnityEventBase copy = ev.CloneForInstantiate(map);
				map[v] = copy;
				return copy;
			}
			if (typeof(Delegate).IsAssignableFrom(t)) return v;
			if (t.Namespace != null && t.Namespace.StartsWith("System")) return v;
			if (!t.IsSerializable && t.Assembly != s_StubAssembly) return v;
			object clone = NewInstance(t);
			map[v] = clone;
			CopyFields(v, clone, map);
			return clone;
		}

		// ---- Destroy ----
		internal static void Destroy(Object obj, float t)
		{
			if ((object)obj == null || obj.m_Destroyed) return;
			if (t > 0f)
			{
				s_DelayedDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
				return;
			}
			if (obj.m_DestroyPending) return;
			obj.m_DestroyPending = true;
			s_PendingDestroy.Add(obj);
		}

		// End of frame: everything Destroy'ed during the frame goes now.
		internal static void ProcessDestroys()
		{
			if (s_DelayedDestroy.Count > 0)
			{
				float now = Time.time;
				foreach (var kv in s_DelayedDestroy.ToArray())
					if (now >= kv.Value)
					{
						s_DelayedDestroy.Remove(kv);
						Destroy(kv.Key, 0f);
					}
			}
			for (int guard = 0; guard < 100 && s_PendingDestroy.Count > 0; guard++)
			{
				Object[] batch = s_PendingDestroy.ToArray();
				s_PendingDestroy.Clear();
				foreach (Object o in batch) DestroyNow(o);
			}
			Compact();
		}

		internal static void DestroyNow(Object obj)
		{
			if ((object)obj == null || obj.m_Destroyed) return;
			switch (obj)
			{
				case GameObject go:
					DestroyGameObject(go);
					break;
				case Transform _:
					Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
					break;
				case Component c:
					DestroyComponent(c);
					break;
				case ScriptableObject so:
					LifeCycle.CallScriptable(so, "OnDisable");
					LifeCycle.CallScriptable(so, "OnDestroy");
					so.m_Destroyed = true;
					s_ScriptableObjects.Remove(so);
					break;
				default:
					obj.m_Destroyed = true;
					break;
			}
		}

		static void CollectTree(GameObject go, List<GameObject> list)
		{
			list.Add(go);
			foreach (Transform c in go.m_Transform.m_Children) CollectTree(c.m_GameObject, list);
		}

		static void DestroyGameObject(GameObject go)
		{
			var tree = new List<GameObject>();
			CollectTree(go, tree);
			foreach (GameObject g in tree) g.m_DestroyPending = true;
			foreach (GameObject g in tree)
				foreach (Component c in g.m_Components.ToArray())
					if (c is MonoBehaviour mb && !mb.m_Destroyed) LifeCycle.Disable(mb);
			foreach (GameObject g in tree)
				foreach (Component c in g.m_Components.ToArray())
					if (c is MonoBehaviour mb && !mb.m_Destroyed) LifeCycle.Destroyed(mb);
			foreach (GameObject g in tree)
			{
				foreach (Component c in g.m_Components)
				{
					c.m_Destroyed = true;
					if (c is MonoBehaviour mb) { Invokes.Cancel(mb, null); LifeCycle.Unregistered(); }
				}
				g.m_Destroyed = true;
				s_DestroyedCount++;
			}
			Transform t = go.m_Transform;
			if (t.m_Parent != null)
			{
				t.m_Parent.m_Children.Remove(t);
				t.m_Parent = null;
			}
		}

		static void DestroyComponent(Component c)
		{
			if (c is MonoBehaviour mb)
			{
				LifeCycle.Disable(mb);
				LifeCycle.Destroyed(mb);
				Invokes.Cancel(mb, null);
				LifeCycle.Unregistered();
			}
			c.m_Destroyed = true;
			c.m_GameObject?.m_Components.Remove(c);
		}

		internal static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.m_GameObject;
			if (go == null) return;
			if (go.m_Transform.m_Parent != null)
			{
				Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
				return;
			}
			go.m_SceneHandle = SceneManager.DontDestroyOnLoadHandle;
		}

		// ---- Find ----
		internal static Object FindFirst(Type type, bool includeInactive)
		{
			if (type == typeof(GameObject))
			{
				foreach (GameObject go in LiveObjects(includeInactive)) return go;
				return null;
			}
			if (typeof(ScriptableObject).IsAssignableFrom(type))
			{
				foreach (ScriptableObject so in s_ScriptableObjects)
					if (!so.m_Destroyed && type.IsInstanceOfType(so)) return so;
				return null;
			}
			foreach (GameObject go in LiveObjects(includeInactive))
				foreach (Component c in go.m_Components)
					if (!c.m_Destroyed && type.IsInstanceOfType(c)) return c;
			return null;
		}

		internal static List<Object> FindAllList(Type type, bool includeInactive)
		{
			var list = new List<Object>();
			if (type == typeof(GameObject))
			{
				foreach (GameObject go in LiveObjects(includeInactive)) list.Add(go);
				return list;
			}
			if (typeof(ScriptableObject).IsAssignableFrom(type) || type == typeof(Object))
			{
				foreach (ScriptableObject so in s_ScriptableObjects)
					if (!so.m_Destroyed && type.IsInstanceOfType(so)) list.Add(so);
				if (type != typeof(Object)) return list;
			}
			foreach (GameObject go in LiveObjects(includeInactive))
				foreach (Component c in go.m_Components)
					if (!c.m_Destroyed && type.IsInstanceOfType(c)) list.Add(c);
			return list;
		}

		internal static Object[] FindAll(Type type, bool includeInactive) => FindAllList(type, includeInactive).ToArray();

		internal static T[] FindAll<T>(bool includeInactive) where T : Object
		{
			List<Object> list = FindAllList(typeof(T), includeInactive);
			var arr = new T[list.Count];
			for (int i = 0; i < arr.Length; i++) arr[i] = (T)list[i];
			return arr;
		}

		internal static GameObject FindGameObject(string name)
		{
			if (name == null) throw new ArgumentNullException(nameof(name));
			if (name.Contains("/"))
			{
				bool rootOnly = name.StartsWith("/");
				string[] parts = name.TrimStart('/').Split(new[] { '/' }, 2);
				foreach (GameObject go in LiveObjects(false))
				{
					if (rootOnly && go.m_Transform.m_Parent != null) continue;
					if (go.name != parts[0]) continue;
					if (parts.Length == 1 || parts[1].Length == 0) return go;
					Transform t = go.m_Transform.Find(parts[1]);
					if (t != null && t.m_GameObject.activeInHierarchy) return t.m_GameObject;
				}
				return null;
			}
			foreach (GameObject go in LiveObjects(false))
				if (go.name == name) return go;
			return null;
		}

		/// <summary>
		/// A tag that is not defined gives an empty array in this stub, unlike Unity, which throws
		/// a UnityException.
		/// </summary>
		internal static GameObject[] FindAllWithTag(string tag)
		{
			var list = new List<GameObject>();
			foreach (GameObject go in LiveObjects(false))
				if (go.m_Tag == tag) list.Add(go);
			return list.ToArray();
		}

		/// <summary>
		/// Only the component types are added; unlike Unity, no built-in mesh or default material
		/// is assigned, and any of these types that the stub assembly lacks is silently skipped.
		/// </summary>
		internal static GameObject CreatePrimitive(PrimitiveType type)
		{
			var go = new GameObject(type.ToString());
			string collider = type == PrimitiveType.Sphere ? "SphereCollider"
				: type == PrimitiveType.Cube ? "BoxCollider"
				: type == PrimitiveType.Capsule || type == PrimitiveType.Cylinder ? "CapsuleCollider" : "MeshCollider";
			foreach (string n in new[] { "MeshFilter", "MeshRenderer", collider })
			{
				Type t = s_StubAssembly.GetType("UnityEngine." + n);
				if (t != null && typeof(Component).IsAssignableFrom(t) && !t.IsAbstract) go.AddComponent(t);
			}
			return go;
		}

		// ---- types and methods by name ----
		static readonly Dictionary<string, Type> s_TypesByName = new Dictionary<string, Type>();

		internal static bool TypeNameMatches(Type t, string name) => t.Name == name || t.FullName == name;

		internal static Type FindTypeByName(string name)
		{
			if (string.IsNullOrEmpty(name)) return null;
			if (s_TypesByName.TryGetValue(name, out Type cached)) return cached;
			Type found = null;
			foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type[] types;
				try { types = asm.GetTypes(); }
				catch (ReflectionTypeLoadException e) { types = e.Types; }
				foreach (Type t in types)
					if (t != null && TypeNameMatches(t, name)) { found = t; break; }
				if (found != null) break;
			}
			s_TypesByName[name] = found;
			return found;
		}

		static readonly Dictionary<(Type, string), MethodInfo> s_Methods = new Dictionary<(Type, string), MethodInfo>();

		internal static MethodInfo FindMessageMethod(Type type, string name)
		{
			if (s_Methods.TryGetValue((type, name), out MethodInfo cached)) return cached;
			MethodInfo found = null;
			for (Type t = type; t != null && t != typeof(object) && found == null; t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(kAll))
					if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length <= 1) { found = m; break; }
			s_Methods[(type, name)] = found;
			return found;
		}

		static object InvokeMethod(MethodInfo m, object target, object value, bool hasValue)
		{
			ParameterInfo[] ps = m.GetParameters();
			object[] args = null;
			if (ps.Length == 1)
			{
				Type pt = ps[0].ParameterType;
				object arg = hasValue ? value : null;
				if (arg == null && pt.IsValueType) arg = Activator.CreateInstance(pt);
				args = new[] { arg };
			}
			try
			{
				return m.Invoke(target, args);
			}
			catch (TargetInvocationException e)
			{
				Engine.ReportException(e.InnerException ?? e, target as Object);
				return null;
			}
		}

		// Calls a method of a script by name (Invoke, SendMessage); false when it has none.
		internal static bool CallByName(MonoBehaviour mb, string name, object value, bool hasValue, bool logIfMissing)
		{
			MethodInfo m = FindMessageMethod(mb.GetType(), name);
			if (m == null)
			{
				if (logIfMissing) Debug.LogError("Trying to Invoke method: " + mb.GetType().Name + "." + name + " couldn't be called.");
				return false;
			}
			if (m.IsStatic) InvokeMethod(m, null, value, hasValue);
			else InvokeMethod(m, mb, value, hasValue);
			return true;
		}

		internal static IEnumerator CallForEnumerator(MonoBehaviour mb, string name, object value)
		{
			MethodInfo m = FindMessageMethod(mb.GetType(), name);
			if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
			{
				Debug.LogError("Coroutine '" + name + "' couldn't be started!");
				return null;
			}
			return InvokeMethod(m, m.IsStatic ? null : mb, value, value != null) as IEnumerator;
		}

		// Messages reach active objects only, every script on them (enabled or not).
		internal static void SendMessage(GameObject go, string name, object value, bool hasValue, SendMessageOptions options)
		{
			bool found = false;
			if (go.activeInHierarchy)
				foreach (Component c in go.m_Components.ToArray())
				if (c is MonoBehaviour mb && !mb.m_Destroyed && CallByName(mb, name, value, hasValue, false)) found = true;
			if (!found && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + name + " has no receiver!");
		}

		internal static void BroadcastMessage(GameObject go, string name, object value, bool hasValue, SendMessageOptions options)
		{
			bool found = false;
			var tree = new List<GameObject>();
			CollectTree(go, tree);
			foreach (GameObject g in tree)
			{
				if (!g.activeInHierarchy) continue;
				foreach (Component c in g.m_Components.ToArray())
					if (c is MonoBehaviour mb && !mb.m_Destroyed && CallByName(mb, name, value, hasValue, false)) found = true;
			}
			if (!found && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("BroadcastMessage " + name + " has no receiver!");
		}

		// ---- reset and scenes ----
		internal static void DestroyAll()
		{
			foreach (GameObject go in s_GameObjects.ToArray())
				if (!go.m_Destroyed && go.m_Transform.m_Parent == null) DestroyNow(go);
			foreach (ScriptableObject so in s_ScriptableObjects.ToArray()) DestroyNow(so);
			Clear();
		}

		internal static void DestroyScene(int handle)
		{
			foreach (GameObject go in Roots(handle)) DestroyNow(go);
			Compact();
		}
	}
}
