// Stand-in for the Unity engine: Debug (log lines written to standard output; drawing does nothing) and the log types.
using System;
using System.Diagnostics;
using UnityEngine.StandIn;

namespace UnityEngine
{
	public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

	public class Debug
	{
		static readonly object s_Lock = new object();

		internal static void Write(LogType type, string message, string stackTrace = "")
		{
			string prefix = type == LogType.Log ? "" : type == LogType.Warning ? "Warning: " : type == LogType.Assert ? "Assert: " : type == LogType.Exception ? "Exception: " : "Error: ";
			lock (s_Lock) Console.Out.WriteLine(prefix + message);
			Application.RaiseLogMessage(message, stackTrace, type);
		}

		static string Text(object message) => message == null ? "Null" : message.ToString();

		public static void Log(object message) => Write(LogType.Log, Text(message));
		public static void LogWarning(object message) => Write(LogType.Warning, Text(message));
		public static void LogError(object message) => Write(LogType.Error, Text(message));
		/// <summary>
		/// The context object is ignored here; Unity uses it to point at that object from the
		/// console entry.
		/// </summary>
		public static void LogError(object message, Object context) => Write(LogType.Error, Text(message));
		public static void LogException(Exception exception) => LogException(exception, null);
		public static void LogException(Exception exception, Object context)
			=> Write(LogType.Exception, exception == null ? "Null" : exception.ToString(), exception?.StackTrace ?? "");

		public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
		public static void DrawRay(Vector3 start, Vector3 dir) { }
	}
}
