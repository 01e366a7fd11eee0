// Stand-in for the Unity engine: scenes. Scenes have no contents here (they are not written): loading one destroys the objects
// of the old scene that are not DontDestroyOnLoad, makes the new scene active and raises the events. Build indices come from
// Engine.BuildScenes; a name not listed there gets the next free index.
using System;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single = 0, Additive = 1 }
	[Flags] public enum UnloadSceneOptions { None = 0 }

	public struct Scene : IEquatable<Scene>
	{
		readonly int m_Handle;
		internal Scene(int handle) { m_Handle = handle; }

		public int handle => m_Handle;
		public bool IsValid() => SceneManager.Info(m_Handle) != null;
		public string name => SceneManager.Info(m_Handle)?.Name;
		public int buildIndex => SceneManager.Info(m_Handle)?.BuildIndex ?? -1;
		public bool isLoaded => SceneManager.Info(m_Handle)?.Loaded ?? false;
		public GameObject[] GetRootGameObjects() => World.Roots(m_Handle).ToArray();

		public static bool operator ==(Scene lhs, Scene rhs) => lhs.m_Handle == rhs.m_Handle;
		public static bool operator !=(Scene lhs, Scene rhs) => lhs.m_Handle != rhs.m_Handle;
		public override bool Equals(object other) => other is Scene s && s.m_Handle == m_Handle;
		public bool Equals(Scene other) => other.m_Handle == m_Handle;
		public override int GetHashCode() => m_Handle;
	}

	public class SceneManager
	{
		internal sealed class SceneInfo
		{
			public int Handle;
			public string Name;
			public int BuildIndex;
			public bool Loaded;
		}

		sealed class PendingLoad
		{
			public string Name;
			public int BuildIndex;
			public LoadSceneMode Mode;
			public AsyncOperation Op;
			public bool Unload;
			public int UnloadHandle;
		}

		internal const int DontDestroyOnLoadHandle = -1;
		static readonly Dictionary<int, SceneInfo> s_Scenes = new Dictionary<int, SceneInfo>();
		static readonly List<PendingLoad> s_Pending = new List<PendingLoad>();
		static int s_NextHandle;
		static int s_Active;

		public static event Action<Scene, LoadSceneMode> sceneLoaded;
		public static event Action<Scene> sceneUnloaded;
		public static event Action<Scene, Scene> activeSceneChanged;

		static SceneManager() => Reset();

		internal static void Reset()
		{
			s_Scenes.Clear();
			s_Pending.Clear();
			s_NextHandle = 0;
			s_Scenes[DontDestroyOnLoadHandle] = new SceneInfo { Handle = DontDestroyOnLoadHandle, Name = "DontDestroyOnLoad", BuildIndex = -1, Loaded = true };
			string first = Engine.BuildScenes.Count > 0 ? Engine.BuildScenes[0] : "Scene0";
			s_Active = NewScene(first, 0).Handle;
			sceneLoaded = null;
			sceneUnloaded = null;
			activeSceneChanged = null;
		}

		static SceneInfo NewScene(string name, int buildIndex)
		{
			var info = new SceneInfo { Handle = ++s_NextHandle, Name = name, BuildIndex = buildIndex, Loaded = true };
			s_Scenes[info.Handle] = info;
			return info;
		}

		internal static SceneInfo Info(int handle) => s_Scenes.TryGetValue(handle, out SceneInfo i) ? i : null;
		internal static int ActiveHandle => s_Active;

		public static int sceneCount
		{
			get
			{
				int n = 0;
				foreach (SceneInfo i in s_Scenes.Values) if (i.Handle != DontDestroyOnLoadHandle && i.Loaded) n++;
				return n;
			}
		}

		public static Scene GetActiveScene() => new Scene(s_Active);
		public static bool SetActiveScene(Scene scene)
		{
			SceneInfo info = Info(scene.handle);
			if (info == null || !info.Loaded || info.Handle == DontDestroyOnLoadHandle) return false;
			if (scene.handle == s_Active) return true;
			Scene old = GetActiveScene();
			s_Active = scene.handle;
			Raise(activeSceneChanged, old, scene);
			return true;
		}
		public static Scene GetSceneAt(int index)
		{
			int n = 0;
			foreach (SceneInfo i in s_Scenes.Values)
				if (i.Handle != DontDestroyOnLoadHandle && i.Loaded && n++ == index) return new Scene(i.Handle);
			return default;
		}
		public static Scene GetSceneByName(string name)
		{
			foreach (SceneInfo i in s_Scenes.Values)
				if (i.Handle != DontDestroyOnLoadHandle && i.Loaded && i.Name == name) return new Scene(i.Handle);
			return default;
		}

		static int IndexOf(string name)
		{
			int i = Engine.BuildScenes.IndexOf(name);
			if (i >= 0) return i;
			foreach (string s in Engine.BuildScenes)
				if (s.EndsWith("/" + name, StringComparison.Ordinal)) return Engine.BuildScenes.IndexOf(s);
			// A name that is not in Engine.BuildScenes is added to the list and then loads. Unity
			// logs an error and loads nothing for a scene that is not in the build settings.
			Engine.BuildScenes.Add(name);
			return Engine.BuildScenes.Count - 1;
		}

		static string NameOf(int index)
		{
			while (Engine.BuildScenes.Count <= index) Engine.BuildScenes.Add("Scene" + Engine.BuildScenes.Count);
			return Engine.BuildScenes[index];
		}

		// LoadScene: the engine loads it at the end of the current frame (here: at once when no frame runs).
		public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
		public static void LoadScene(string sceneName, LoadSceneMode mode) => Queue(sceneName, IndexOf(sceneName), mode, null);
		public static void LoadScene(int sceneBuildIndex) => LoadScene(sceneBuildIndex, LoadSceneMode.Single);
		public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) => Queue(NameOf(sceneBuildIndex), sceneBuildIndex, mode, null);

		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
		{
			var op = new AsyncOperation();
			Queue(sceneName, IndexOf(sceneName), mode, op);
			return op;
		}

		public static AsyncOperation UnloadSceneAsync(string sceneName) => UnloadSceneAsync(GetSceneByName(sceneName));
		public static AsyncOperation UnloadSceneAsync(Scene scene) => UnloadSceneAsync(scene, UnloadSceneOptions.None);
		public static AsyncOperation UnloadSceneAsync(Scene scene, UnloadSceneOptions options)
		{
			// This stub queues an unload even for the only loaded scene. Unity refuses to unload
			// the last loaded scene.
			if (!scene.IsValid() || !scene.isLoaded) return null;
			var op = new AsyncOperation();
			s_Pending.Add(new PendingLoad { Unload = true, UnloadHandle = scene.handle, Op = op });
			return op;
		}

		static void Queue(string name, int buildIndex, LoadSceneMode mode, AsyncOperation op)
		{
			var p = new PendingLoad { Name = name, BuildIndex = buildIndex, Mode = mode, Op = op };
			op?.SetProgress(0f);
			s_Pending.Add(p);
			if (op == null && !Engine.InFrame) ProcessPending();
		}

		// Called by Engine.Frame at the end of each frame.
		internal static void ProcessPending()
		{
			if (s_Pending.Count == 0) return;
			foreach (PendingLoad p in s_Pending.ToArray())
			{
				if (p.Op != null && !p.Unload && !p.Op.allowSceneActivation)
				{
					p.Op.SetProgress(0.9f);
					continue;
				}
				s_Pending.Remove(p);
				if (p.Unload) Unload(p.UnloadHandle);
				else Load(p);
				p.Op?.SetDone();
			}
		}

		// The engine logs an exception thrown by a handler and goes on with the next one.
		static void Raise(Delegate handlers, params object[] args)
		{
			if (handlers == null) return;
			foreach (Delegate d in handlers.GetInvocationList())
			{
				try { d.DynamicInvoke(args); }
				catch (System.Reflection.TargetInvocationException e) { Engine.ReportException(e.InnerException ?? e, d.Target as Object); }
			}
		}

		static void Unload(int handle)
		{
			SceneInfo info = Info(handle);
			if (info == null || !info.Loaded || handle == DontDestroyOnLoadHandle) return;
			World.DestroyScene(handle);
			info.Loaded = false;
			Raise(sceneUnloaded, new Scene(handle));
			if (handle == s_Active)
			{
				foreach (SceneInfo i in s_Scenes.Values)
					if (i.Loaded && i.Handle != DontDestroyOnLoadHandle)
					{
						SetActiveScene(new Scene(i.Handle));
						break;
					}
			}
		}

		static void Load(PendingLoad p)
		{
			if (p.Mode == LoadSceneMode.Single)
			{
				var old = new List<SceneInfo>();
				foreach (SceneInfo i in s_Scenes.Values)
					if (i.Loaded && i.Handle != DontDestroyOnLoadHandle) old.Add(i);
				foreach (SceneInfo i in old)
				{
					World.DestroyScene(i.Handle);
					i.Loaded = false;
				}
				Scene before = GetActiveScene();
				SceneInfo info = NewScene(p.Name, p.BuildIndex);
				s_Active = info.Handle;
				foreach (SceneInfo i in old) Raise(sceneUnloaded, new Scene(i.Handle));
				Raise(activeSceneChanged, before, new Scene(info.Handle));
				Raise(sceneLoaded, new Scene(info.Handle), p.Mode);
			}
			else
			{
				SceneInfo info = NewScene(p.Name, p.BuildIndex);
				Raise(sceneLoaded, new Scene(info.Handle), p.Mode);
			}
		}
	}
}
