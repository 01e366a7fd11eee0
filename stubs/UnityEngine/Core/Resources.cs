// Stand-in for the Unity engine: Resources and TextAsset. Load reads the files that src/Resources/ ships (copied next to the
// build output under Resources/): a text file (.txt .json .bytes .csv .xml .html .htm .yaml) gives a TextAsset; a .json file
// loaded as a ScriptableObject type gives an instance of it filled by JsonUtility (a "$type" field may name a derived class).
// Objects that host/ or tests register with Engine.RegisterResource load too. Anything else: null, as for an asset that is
// not there.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine.StandIn;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		readonly byte[] m_Bytes;
		string m_Text;

		public TextAsset() : this("") { }
		public TextAsset(string text)
		{
			m_Text = text ?? "";
			m_Bytes = Encoding.UTF8.GetBytes(m_Text);
		}
		internal TextAsset(byte[] bytes)
		{
			m_Bytes = bytes;
		}

		public string text
		{
			get
			{
				if (m_Text == null)
				{
					int start = m_Bytes.Length >= 3 && m_Bytes[0] == 0xEF && m_Bytes[1] == 0xBB && m_Bytes[2] == 0xBF ? 3 : 0;
					m_Text = Encoding.UTF8.GetString(m_Bytes, start, m_Bytes.Length - start);
				}
				return m_Text;
			}
		}
		public override string ToString() => text;
	}

	public class ResourceRequest : AsyncOperation
	{
		internal Object m_Asset;
		public Object asset => m_Asset;
	}

	public sealed class Resources
	{
		static readonly string[] s_TextExtensions = { ".txt", ".json", ".bytes", ".csv", ".xml", ".html", ".htm", ".yaml", ".fnt" };
		static readonly Dictionary<string, Object> s_Registered = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
		static readonly Dictionary<string, TextAsset> s_Loaded = new Dictionary<string, TextAsset>(StringComparer.OrdinalIgnoreCase);

		static string Root => System.IO.Path.Combine(AppContext.BaseDirectory, "Resources");

		internal static void Register(string path, Object asset) => s_Registered[Normalize(path)] = asset;

		static string Normalize(string path) => (path ?? "").Replace('\\', '/').Trim('/');

		static TextAsset LoadText(string path)
		{
			path = Normalize(path);
			if (s_Loaded.TryGetValue(path, out TextAsset cached) && cached) return cached;
			string full = System.IO.Path.Combine(Root, path);
			string dir = System.IO.Path.GetDirectoryName(full);
			if (!System.IO.Directory.Exists(dir)) return null;
			string fileName = System.IO.Path.GetFileName(full);
			foreach (string ext in s_TextExtensions)
			{
				string candidate = System.IO.Path.Combine(dir, fileName + ext);
				if (System.IO.File.Exists(candidate))
				{
					var ta = new TextAsset(System.IO.File.ReadAllBytes(candidate)) { name = fileName };
					s_Loaded[path] = ta;
					return ta;
				}
			}
			return null;
		}

		static readonly Dictionary<string, ScriptableObject> s_Assets = new Dictionary<string, ScriptableObject>(StringComparer.OrdinalIgnoreCase);

		static Object LoadAny(string path, Type type)
		{
			if (s_Registered.TryGetValue(Normalize(path), out Object reg) && reg && type.IsInstanceOfType(reg)) return reg;
			if (type.IsAssignableFrom(typeof(TextAsset))) return LoadText(path);
			if (typeof(ScriptableObject).IsAssignableFrom(type)) return LoadScriptable(path, type);
			return null;
		}

		static ScriptableObject LoadScriptable(string path, Type type)
		{
			path = Normalize(path);
			if (s_Assets.TryGetValue(path, out ScriptableObject cached) && cached) return type.IsInstanceOfType(cached) ? cached : null;
			string file = System.IO.Path.Combine(Root, path + ".json");
			if (!System.IO.File.Exists(file)) return null;
			string json = System.IO.File.ReadAllText(file);
			Type concrete = type;
			try
			{
				var root = Newtonsoft.Json.Linq.JObject.Parse(json);
				if (root["$type"] != null) concrete = World.FindTypeByName((string)root["$type"]) ?? type;
			}
			catch (Newtonsoft.Json.JsonException)
			{
				return null;
			}
			if (!type.IsAssignableFrom(concrete) || concrete.IsAbstract) return null;
			ScriptableObject so = World.CreateScriptableObject(concrete, o =>
			{
				JsonUtility.FromJsonOverwrite(json, o);
				o.name = System.IO.Path.GetFileName(path);
			});
			if (so == null) return null;
			s_Assets[path] = so;
			return so;
		}

		public static Object Load(string path) => LoadAny(path, typeof(Object));
		public static Object Load(string path, Type systemTypeInstance) => LoadAny(path, systemTypeInstance);
		public static T Load<T>(string path) where T : Object => LoadAny(path, typeof(T)) as T;

		public static ResourceRequest LoadAsync<T>(string path) where T : Object => LoadAsync(path, typeof(T));
		public static ResourceRequest LoadAsync(string path, Type type)
		{
			var r = new ResourceRequest { m_Asset = LoadAny(path, type) };
			// The asset is loaded before LoadAsync returns, so the request is already done. In
			// Unity a ResourceRequest finishes on a later frame.
			r.SetDone();
			return r;
		}

		public static T[] LoadAll<T>(string path) where T : Object
		{
			Object[] all = LoadAll(path, typeof(T));
			var arr = new T[all.Length];
			for (int i = 0; i < all.Length; i++) arr[i] = (T)all[i];
			return arr;
		}
		public static Object[] LoadAll(string path, Type systemTypeInstance)
		{
			var list = new List<Object>();
			string prefix = Normalize(path);
			foreach (var kv in s_Registered)
				if ((prefix.Length == 0 || kv.Key.StartsWith(prefix + "/", StringComparison.OrdinalIgnoreCase) || kv.Key.Equals(prefix, StringComparison.OrdinalIgnoreCase))
					&& kv.Value && systemTypeInstance.IsInstanceOfType(kv.Value)) list.Add(kv.Value);
			bool scriptable = typeof(ScriptableObject).IsAssignableFrom(systemTypeInstance);
			if (systemTypeInstance.IsAssignableFrom(typeof(TextAsset)) || scriptable)
			{
				string dir = System.IO.Path.Combine(Root, prefix);
				if (System.IO.Directory.Exists(dir))
				{
					var files = new List<string>(System.IO.Directory.GetFiles(dir, "*", SearchOption.AllDirectories));
					files.Sort(StringComparer.Ordinal);
					foreach (string f in files)
					{
						string ext = System.IO.Path.GetExtension(f).ToLowerInvariant();
						if (scriptable ? ext != ".json" : Array.IndexOf(s_TextExtensions, ext) < 0) continue;
						string rel = System.IO.Path.GetRelativePath(Root, f).Replace('\\', '/');
						rel = rel.Substring(0, rel.Length - System.IO.Path.GetExtension(rel).Length);
						Object asset = scriptable ? LoadScriptable(rel, systemTypeInstance) : LoadText(rel);
						if (asset != null) list.Add(asset);
					}
				}
			}
			return list.ToArray();
		}

		/// <summary>
		/// The body is empty in this stub, and the asset stays in the load cache, so a later Load
		/// returns the same object. Unity unloads the asset from memory.
		/// </summary>
		public static void UnloadAsset(Object assetToUnload) { }
		public static AsyncOperation UnloadUnusedAssets()
		{
			// Nothing is released in this stub and the operation is finished before it returns. In
			// Unity, UnloadUnusedAssets frees unreferenced assets over later frames.
			var op = new AsyncOperation();
			op.SetDone();
			return op;
		}
	}
}
