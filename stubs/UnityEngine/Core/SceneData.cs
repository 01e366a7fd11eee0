// Stand-in for the Unity engine: scene data. The engine loads a scene's objects with their serialized fields; host/ and tests/
// build those objects in code and set the fields with this helper.
//   SceneData.Set(component, "field", value)   sets a serialized field by name, searching the class hierarchy (private fields
//                                               of base classes too); arrays and List<T> are converted from any IEnumerable.
//   SceneData.Get(component, "field")           reads such a field back.
//   SceneData.CreatePrefab(name)                a GameObject that stays a template (never awake, not found, not in a scene);
//                                               Instantiate makes live copies of it, as of a prefab asset.
//   SceneData.CreateAsset<T>(name, fill)        a ScriptableObject asset: fill sets its fields (with Set) before its Awake and
//                                               OnEnable run, as when the engine loads an asset.
//   SceneData.AddListener(unityEvent, call)     a listener the scene holds (persistent): Instantiate copies it, pointed at the
//                                               copy when its target is inside the copied hierarchy. (AddListener in code
//                                               adds run-time listeners, which copies do not get, as in the engine.)
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine.StandIn
{
	public static class SceneData
	{
		const BindingFlags kAll = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		static FieldInfo FindField(Type type, string field)
		{
			for (Type t = type; t != null; t = t.BaseType)
			{
				FieldInfo f = t.GetField(field, kAll);
				if (f != null) return f;
			}
			return null;
		}

		public static void Set(object target, string field, object value)
		{
			if (target == null) throw new ArgumentNullException(nameof(target));
			FieldInfo f = FindField(target.GetType(), field);
			if (f != null)
			{
				f.SetValue(target, Convert(value, f.FieldType));
				return;
			}
			PropertyInfo p = null;
			for (Type t = target.GetType(); t != null && p == null; t = t.BaseType)
				p = t.GetProperty(field, kAll);
			if (p != null && p.CanWrite)
			{
				p.SetValue(target, Convert(value, p.PropertyType));
				return;
			}
			throw new MissingFieldException(target.GetType().FullName, field);
		}

		public static void Set(Component c, string field, object value) => Set((object)c, field, value);

		public static object Get(object target, string field)
		{
			FieldInfo f = FindField(target.GetType(), field);
			if (f == null) throw new MissingFieldException(target.GetType().FullName, field);
			return f.GetValue(target);
		}

		public static GameObject CreatePrefab(string name)
		{
			var go = new GameObject(name);
			go.m_IsPrefabAsset = true;
			return go;
		}

		public static T CreateAsset<T>(string name, Action<T> fill) where T : ScriptableObject
		{
			return (T)World.CreateScriptableObject(typeof(T), so =>
			{
				so.name = name;
				fill?.Invoke((T)so);
			});
		}

		public static void AddListener(UnityEvent unityEvent, UnityAction call) => AddPersistent(unityEvent, call);
		public static void AddListener<T0>(UnityEvent<T0> unityEvent, UnityAction<T0> call) => AddPersistent(unityEvent, call);
		public static void AddListener<T0, T1>(UnityEvent<T0, T1> unityEvent, UnityAction<T0, T1> call) => AddPersistent(unityEvent, call);
		public static void AddListener<T0, T1, T2>(UnityEvent<T0, T1, T2> unityEvent, UnityAction<T0, T1, T2> call) => AddPersistent(unityEvent, call);

		static void AddPersistent(UnityEventBase unityEvent, Delegate call)
		{
			if (unityEvent == null) throw new ArgumentNullException(nameof(unityEvent));
			if (call != null) unityEvent.AddPersistent(call);
		}

		internal static object Convert(object value, Type type)
		{
			if (value == null) return type.IsValueType ? Activator.CreateInstance(type) : null;
			if (type.IsInstanceOfType(value)) return value;
			if (type.IsArray && value is IEnumerable arraySource && !(value is string))
			{
				Type et = type.GetElementType();
				var items = new List<object>();
				foreach (object o in arraySource) items.Add(Convert(o, et));
				Array arr = Array.CreateInstance(et, items.Count);
				for (int i = 0; i < items.Count; i++) arr.SetValue(items[i], i);
				return arr;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) && value is IEnumerable listSource && !(value is string))
			{
				Type et = type.GetGenericArguments()[0];
				var list = (IList)Activator.CreateInstance(type);
				foreach (object o in listSource) list.Add(Convert(o, et));
				return list;
			}
			if (type.IsEnum)
			{
				if (value is string s) return Enum.Parse(type, s);
				return Enum.ToObject(type, value);
			}
			if (value is GameObject go && typeof(Component).IsAssignableFrom(type)) return go.GetComponent(type);
			if (value is Component comp && type == typeof(GameObject)) return comp.gameObject;
			if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(type))
				return System.Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture);
			return value;
		}
	}
}
