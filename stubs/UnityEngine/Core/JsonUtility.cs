// Stand-in for the Unity engine: JsonUtility, handed on to Newtonsoft.Json with the engine's rules (public and [SerializeField]
// fields of serializable types; no properties, no static or [NonSerialized] fields).
using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using UnityEngine.StandIn;

namespace UnityEngine
{
	public static class JsonUtility
	{
		sealed class EngineRules : DefaultContractResolver
		{
			protected override List<MemberInfo> GetSerializableMembers(Type objectType)
			{
				var members = new List<MemberInfo>();
				var stack = new List<Type>();
				for (Type t = objectType; t != null && t != typeof(object); t = t.BaseType) stack.Insert(0, t);
				foreach (Type t in stack)
					foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (World.IsSerializedField(f) && !typeof(Object).IsAssignableFrom(f.FieldType)) members.Add(f);
				return members;
			}

			protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
			{
				JsonProperty p = base.CreateProperty(member, memberSerialization);
				p.Readable = true;
				p.Writable = true;
				return p;
			}

			protected override JsonContract CreateContract(Type objectType)
			{
				JsonContract c = base.CreateContract(objectType);
				if (c is JsonObjectContract oc && !objectType.IsPrimitive && objectType != typeof(string))
				{
					// The engine fills objects field by field; a type without a usable constructor is still created.
					if (oc.DefaultCreator == null && !objectType.IsAbstract && !objectType.IsInterface)
						oc.DefaultCreator = () => System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(objectType);
				}
				return c;
			}
		}

		static readonly JsonSerializerSettings s_Settings = new JsonSerializerSettings
		{
			ContractResolver = new EngineRules(),
			ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
			ObjectCreationHandling = ObjectCreationHandling.Replace,
			MissingMemberHandling = MissingMemberHandling.Ignore,
			FloatFormatHandling = FloatFormatHandling.DefaultValue,
		};

		public static string ToJson(object obj) => ToJson(obj, false);
		public static string ToJson(object obj, bool prettyPrint)
		{
			if (obj == null) return "";
			return JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, s_Settings);
		}

		public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
		public static object FromJson(string json, Type type)
		{
			if (string.IsNullOrEmpty(json)) return type.IsValueType ? Activator.CreateInstance(type) : null;
			if (typeof(Object).IsAssignableFrom(type)) throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
			return JsonConvert.DeserializeObject(json, type, s_Settings);
		}

		public static void FromJsonOverwrite(string json, object objectToOverwrite)
		{
			if (string.IsNullOrEmpty(json) || objectToOverwrite == null) return;
			JsonConvert.PopulateObject(json, objectToOverwrite, s_Settings);
		}
	}
}
