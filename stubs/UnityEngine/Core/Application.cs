// Stand-in for the Unity engine: Application. Data folders live under one root: the folder named by the environment variable
// GAME_STANDIN_DATA, else <local application data>/GameStandIn. Quit ends the frame loop (Engine.QuitRequested).
using System;
using System.IO;
using UnityEngine.StandIn;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11,
		LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17, WSAPlayerX86 = 18, WSAPlayerX64 = 19, WSAPlayerARM = 20,
		PS4 = 25, XboxOne = 27, tvOS = 31, Switch = 32, Lumin = 33, Stadia = 34, GameCoreXboxSeries = 36, GameCoreXboxOne = 37,
		PS5 = 38, EmbeddedLinuxArm64 = 39
	}

	public enum SystemLanguage
	{
		Afrikaans = 0, Arabic = 1, Basque = 2, Belarusian = 3, Bulgarian = 4, Catalan = 5, Chinese = 6, Czech = 7, Danish = 8,
		Dutch = 9, English = 10, Estonian = 11, Faroese = 12, Finnish = 13, French = 14, German = 15, Greek = 16, Hebrew = 17,
		Hungarian = 18, Icelandic = 19, Indonesian = 20, Italian = 21, Japanese = 22, Korean = 23, Latvian = 24, Lithuanian = 25,
		Norwegian = 26, Polish = 27, Portuguese = 28, Romanian = 29, Russian = 30, SerboCroatian = 31, Slovak = 32, Slovenian = 33,
		Spanish = 34, Swedish = 35, Thai = 36, Turkish = 37, Ukrainian = 38, Vietnamese = 39, ChineseSimplified = 40,
		ChineseTraditional = 41, Unknown = 42, Hungarian2 = 43
	}

	public enum ThreadPriority { Low = 0, BelowNormal = 1, Normal = 2, High = 4 }

	public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }

	public enum ApplicationInstallMode { Unknown, Store, DeveloperBuild, Adhoc, Enterprise, Editor }

	public enum ApplicationSandboxType { Unknown, NotSandboxed, Sandboxed, SandboxBroken }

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
		public static string temporaryCachePath => Folder("Temp");
		public static string consoleLogPath => System.IO.Path.Combine(Folder("Logs"), "Player.log").Replace('\\', '/');
		public static string absoluteURL => "";

		public static bool isEditor => false;
		public static bool isPlaying => true;
		public static bool isFocused { get; private set; } = true;
		public static bool isBatchMode => false;
		public static bool isMobilePlatform => false;
		public static bool isConsolePlatform => false;
		public static bool genuine => true;
		public static bool genuineCheckAvailable => false;
		public static RuntimePlatform platform { get; set; } = RuntimePlatform.WindowsPlayer;
		public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
		public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
		public static ApplicationInstallMode installMode => ApplicationInstallMode.Unknown;
		public static ApplicationSandboxType sandboxType => ApplicationSandboxType.NotSandboxed;

		// Values the player's build settings give; host/ may set them through these setters.
		public static string version { get; set; } = "1.0";
		public static string productName { get; set; } = "Game";
		public static string companyName { get; set; } = "Company";
		public static string identifier { get; set; } = "com.company.game";
		public static string unityVersion => "2021.3.0f1";
		public static string buildGUID => "";
		public static string cloudProjectId => "";

		public static int targetFrameRate { get; set; } = -1;
		public static bool runInBackground { get; set; }
		public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.BelowNormal;
		public static StackTraceLogType GetStackTraceLogType(LogType logType) => StackTraceLogType.ScriptOnly;
		public static void SetStackTraceLogType(LogType logType, StackTraceLogType stackTraceType) { }

		public static bool isShowingSplashScreen => false;
		[Obsolete] public static bool isLoadingLevel => false;
		[Obsolete] public static int loadedLevel => SceneManagement.SceneManager.GetActiveScene().buildIndex;
		[Obsolete] public static string loadedLevelName => SceneManagement.SceneManager.GetActiveScene().name;
		[Obsolete] public static void LoadLevel(string name) => SceneManagement.SceneManager.LoadScene(name);
		[Obsolete] public static void LoadLevel(int index) => SceneManagement.SceneManager.LoadScene(index);

		public static void Quit() => Engine.RequestQuit();
		public static void Quit(int exitCode) => Engine.RequestQuit();
		public static void Unload() => Engine.RequestQuit();
		public static void OpenURL(string url) => Console.Out.WriteLine("OpenURL: " + url);
		public static bool CanStreamedLevelBeLoaded(string levelName) => true;
		public static bool CanStreamedLevelBeLoaded(int levelIndex) => levelIndex >= 0;
		public static bool HasProLicense() => true;
		public static bool RequestAdvertisingIdentifierAsync(Action<string, bool, string> delegateMethod) => false;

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

		// host/ and tests: the window gains or loses focus / the player pauses.
		internal static void SetFocus(bool focus)
		{
			isFocused = focus;
			focusChanged?.Invoke(focus);
			LifeCycle.SendApplicationMessage(true, focus);
		}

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

	public enum StackTraceLogType { None, ScriptOnly, Full }
}
