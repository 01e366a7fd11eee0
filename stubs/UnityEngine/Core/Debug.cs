// Stand-in for the Unity engine: Debug (log lines written to standard output; drawing does nothing) and the log types.
using System;
using System.Diagnostics;
using UnityEngine.StandIn;

namespace UnityEngine
{
	public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

	public interface ILogHandler
	{
		void LogFormat(LogType logType, Object context, string format, params object[] args);
		void LogException(Exception exception, Object context);
	}

	public interface ILogger : ILogHandler
	{
		bool logEnabled { get; set; }
		LogType filterLogType { get; set; }
		void Log(object message);
		void Log(LogType logType, object message);
	}

	public class Logger : ILogger
	{
		public Logger(ILogHandler logHandler) { this.logHandler = logHandler; }
		public ILogHandler logHandler { get; set; }
		public bool logEnabled { get; set; } = true;
		public LogType filterLogType { get; set; } = LogType.Log;
		public void Log(object message) => Log(LogType.Log, message);
		public void Log(LogType logType, object message)
		{
			if (logEnabled && (logType == LogType.Exception || logType <= filterLogType)) Debug.Write(logType, message?.ToString() ?? "Null");
		}
		public void LogFormat(LogType logType, Object context, string format, params object[] args) => Log(logType, string.Format(format, args));
		public void LogException(Exception exception, Object context) => Debug.LogException(exception, context);
	}

	sealed class StdoutLogHandler : ILogHandler
	{
		public void LogFormat(LogType logType, Object context, string format, params object[] args) => Debug.Write(logType, string.Format(format, args));
		public void LogException(Exception exception, Object context) => Debug.LogException(exception, context);
	}

	public class Debug
	{
		static readonly object s_Lock = new object();
		public static ILogger unityLogger { get; } = new Logger(new StdoutLogHandler());
		public static ILogger logger => unityLogger;
		public static bool isDebugBuild => false;
		public static bool developerConsoleVisible { get; set; }

		internal static void Write(LogType type, string message, string stackTrace = "")
		{
			string prefix = type == LogType.Log ? "" : type == LogType.Warning ? "Warning: " : type == LogType.Assert ? "Assert: " : type == LogType.Exception ? "Exception: " : "Error: ";
			lock (s_Lock) Console.Out.WriteLine(prefix + message);
			Application.RaiseLogMessage(message, stackTrace, type);
		}

		static string Text(object message) => message == null ? "Null" : message.ToString();

		public static void Log(object message) => Write(LogType.Log, Text(message));
		public static void Log(object message, Object context) => Write(LogType.Log, Text(message));
		public static void LogFormat(string format, params object[] args) => Write(LogType.Log, string.Format(format, args));
		public static void LogFormat(Object context, string format, params object[] args) => Write(LogType.Log, string.Format(format, args));
		public static void LogWarning(object message) => Write(LogType.Warning, Text(message));
		public static void LogWarning(object message, Object context) => Write(LogType.Warning, Text(message));
		public static void LogWarningFormat(string format, params object[] args) => Write(LogType.Warning, string.Format(format, args));
		public static void LogWarningFormat(Object context, string format, params object[] args) => Write(LogType.Warning, string.Format(format, args));
		public static void LogError(object message) => Write(LogType.Error, Text(message));
		public static void LogError(object message, Object context) => Write(LogType.Error, Text(message));
		public static void LogErrorFormat(string format, params object[] args) => Write(LogType.Error, string.Format(format, args));
		public static void LogErrorFormat(Object context, string format, params object[] args) => Write(LogType.Error, string.Format(format, args));
		public static void LogException(Exception exception) => LogException(exception, null);
		public static void LogException(Exception exception, Object context)
			=> Write(LogType.Exception, exception == null ? "Null" : exception.ToString(), exception?.StackTrace ?? "");
		public static void LogAssertion(object message) => Write(LogType.Assert, Text(message));
		public static void LogAssertion(object message, Object context) => Write(LogType.Assert, Text(message));

		[Conditional("UNITY_ASSERTIONS")]
		public static void Assert(bool condition) { if (!condition) Write(LogType.Assert, "Assertion failed"); }
		[Conditional("UNITY_ASSERTIONS")]
		public static void Assert(bool condition, object message) { if (!condition) Write(LogType.Assert, Text(message)); }
		[Conditional("UNITY_ASSERTIONS")]
		public static void Assert(bool condition, string message) { if (!condition) Write(LogType.Assert, message); }
		[Conditional("UNITY_ASSERTIONS")]
		public static void Assert(bool condition, Object context) { if (!condition) Write(LogType.Assert, "Assertion failed"); }
		[Conditional("UNITY_ASSERTIONS")]
		public static void Assert(bool condition, object message, Object context) { if (!condition) Write(LogType.Assert, Text(message)); }
		[Conditional("UNITY_ASSERTIONS")]
		public static void AssertFormat(bool condition, string format, params object[] args) { if (!condition) Write(LogType.Assert, string.Format(format, args)); }

		public static void DrawLine(Vector3 start, Vector3 end) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration, bool depthTest) { }
		public static void DrawRay(Vector3 start, Vector3 dir) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration, bool depthTest) { }
		public static void Break() { }
		public static void ClearDeveloperConsole() { }
	}
}
