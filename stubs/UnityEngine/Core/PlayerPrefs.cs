// Stand-in for the Unity engine: PlayerPrefs, kept in memory and written to <persistentDataPath>/PlayerPrefs.json on every change.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
	public class PlayerPrefs
	{
		static Dictionary<string, object> s_Values;
		static string s_LoadedFrom;

		static string FilePath => System.IO.Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

		static Dictionary<string, object> Values
		{
			get
			{
				string path = FilePath;
				if (s_Values == null || s_LoadedFrom != path) Load(path);
				return s_Values;
			}
		}

		static void Load(string path)
		{
			s_Values = new Dictionary<string, object>();
			s_LoadedFrom = path;
			if (!System.IO.File.Exists(path)) return;
			try
			{
				JObject root = JObject.Parse(System.IO.File.ReadAllText(path));
				foreach (var kv in root)
				{
					if (!(kv.Value is JObject entry)) continue;
					string type = (string)entry["t"];
					JToken v = entry["v"];
					if (type == "i") s_Values[kv.Key] = (int)v;
					else if (type == "f") s_Values[kv.Key] = (float)v;
					else s_Values[kv.Key] = (string)v;
				}
			}
			catch (Exception e)
			{
				Debug.LogWarning("PlayerPrefs: could not read " + path + ": " + e.Message);
			}
		}

		static void Write()
		{
			var root = new JObject();
			foreach (var kv in s_Values)
			{
				string t = kv.Value is int ? "i" : kv.Value is float ? "f" : "s";
				root[kv.Key] = new JObject { ["t"] = t, ["v"] = JToken.FromObject(kv.Value) };
			}
			System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(s_LoadedFrom));
			System.IO.File.WriteAllText(s_LoadedFrom, root.ToString(Formatting.Indented));
		}

		/// <summary>
		/// Each setter writes the whole JSON file at once in this stub. Unity keeps changes in
		/// memory and writes them to disk only on PlayerPrefs.Save or when the application quits.
		/// </summary>
		public static void SetInt(string key, int value) { Values[key] = value; Write(); }
		public static void SetFloat(string key, float value) { Values[key] = value; Write(); }
		public static void SetString(string key, string value) { Values[key] = value ?? ""; Write(); }

		public static int GetInt(string key) => GetInt(key, 0);
		public static int GetInt(string key, int defaultValue) => Values.TryGetValue(key, out object v) && v is int i ? i : defaultValue;
		public static float GetFloat(string key) => GetFloat(key, 0f);
		public static float GetFloat(string key, float defaultValue) => Values.TryGetValue(key, out object v) && v is float f ? f : defaultValue;
		public static string GetString(string key) => GetString(key, "");
		public static string GetString(string key, string defaultValue) => Values.TryGetValue(key, out object v) && v is string s ? s : defaultValue;

		public static bool HasKey(string key) => Values.ContainsKey(key);
		public static void DeleteAll()
		{
			Values.Clear();
			Write();
		}

		// Tests: forget the cached values so the next access reads the file again.
		internal static void Reset()
		{
			s_Values = null;
			s_LoadedFrom = null;
		}
	}
}
