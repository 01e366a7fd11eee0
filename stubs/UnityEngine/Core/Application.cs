// Stand-in for the Unity engine: Application. Data folders live under one root: the folder named by the environment variable
// GAME_STANDIN_DATA, else <local application data>/GameStandIn. Quit ends the frame loop (Engine.QuitRequested).
using System;
using System.IO;
using UnityEngine.StandIn;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		WindowsPlayer = 2,
		PS4 = 25, Switch = 32
	}

	public enum SystemLanguage
	{
		English = 10,
		Polish = 27
	}

	public enum ThreadPriority { Low = 0, BelowNormal = 1, High = 4 }

	public class Application
	{
		public const string DataFolderVariable = "GAME_STANDIN_DATA";

		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		public delegate void LowMemoryCallback();

		public static event LogCallback logMessageReceived;
		public static event LogCallback logMessageReceivedThreaded;
		public static event Func<bool> wantsToQuit;
		public static event Action quitting;
		public static event Action unloading;
		public static event LowMemoryCallback lowMemory;
		public static event Action<bool> focusChanged;

		static string Root
		{
			get
			{
				string root = Environment.GetEnvironmentVariable(DataFolderVariable);
				if (string.IsNullOrEmpty(root))
					root = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GameStandIn");
				return root;
			}
		}

		static string Folder(string name)
		{
			string p = System.IO.Path.Combine(Root, name);
			System.IO.Directory.CreateDirectory(p);
			return p.Replace('\\', '/');
		}

		public static string persistentDataPath => Folder("PersistentData");
		public static string dataPath => Folder("Data");
		public static string streamingAssetsPath => Folder(System.IO.Path.Combine("Data", "StreamingAssets"));

		/// <summary>
		/// Always false here, while in Unity it is true when running inside the Editor.
		/// </summary>
		public static bool isEditor => false;
		public static bool isFocused { get; private set; } = true;
		/// <summary>
		/// platform and systemLanguage have setters in this stub, while in Unity both are read-only
		/// and reflect the running device.
		/// </summary>
		public static RuntimePlatform platform { get; set; } = RuntimePlatform.WindowsPlayer;
		public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;

		public static int targetFrameRate { get; set; } = -1;
		public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.BelowNormal;

		public static void Quit() => Engine.RequestQuit();
		/// <summary>
		/// Only prints the URL, while Unity hands it to the system to open.
		/// </summary>
		public static void OpenURL(string url) => Console.Out.WriteLine("OpenURL: " + url);

		internal static void RaiseLogMessage(string condition, string stackTrace, LogType type)
		{
			logMessageReceived?.Invoke(condition, stackTrace, type);
			logMessageReceivedThreaded?.Invoke(condition, stackTrace, type);
		}

		internal static bool RaiseWantsToQuit()
		{
			Func<bool> handlers = wantsToQuit;
			if (handlers == null) return true;
			foreach (Func<bool> h in handlers.GetInvocationList())
				if (!h()) return false;
			return true;
		}

		internal static void RaiseQuitting() => quitting?.Invoke();

		internal static void Reset()
		{
			logMessageReceived = null;
			logMessageReceivedThreaded = null;
			wantsToQuit = null;
			quitting = null;
			unloading = null;
			lowMemory = null;
			focusChanged = null;
			isFocused = true;
			targetFrameRate = -1;
		}
	}
}
