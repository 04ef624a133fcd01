// Stand-in for UnityEngine's Debug and LogType (engine API, headless): prints "[LogType] message" and raises Application's log events.
using System;

namespace UnityEngine
{
	public enum LogType
	{
		Error,
		Assert,
		Warning,
		Log,
		Exception
	}

	public static class Debug
	{
		static readonly object gate = new object();


		internal static void Write(LogType type, string message, string stackTrace)
		{
			lock (gate)
				Console.WriteLine("[" + type + "] " + message + (type == LogType.Exception && !string.IsNullOrEmpty(stackTrace) ? "\n" + stackTrace : ""));
			Application.RaiseLog(message, stackTrace ?? "", type);
		}

		static string Text(object message)
		{
			return message == null ? "Null" : message.ToString();
		}

		public static void Log(object message) { Write(LogType.Log, Text(message), null); }
		/// <summary>
		/// The context is ignored here, as in every overload that takes one, while Unity hands it
		/// to its log handler so the console can point at that object.
		/// </summary>
		public static void Log(object message, Object context) { Log(message); }
		public static void LogFormat(string format, params object[] args) { Log(string.Format(format, args)); }
		public static void LogFormat(Object context, string format, params object[] args) { LogFormat(format, args); }
		public static void LogWarning(object message) { Write(LogType.Warning, Text(message), null); }
		public static void LogWarning(object message, Object context) { LogWarning(message); }
		public static void LogWarningFormat(string format, params object[] args) { LogWarning(string.Format(format, args)); }
		public static void LogWarningFormat(Object context, string format, params object[] args) { LogWarningFormat(format, args); }
		public static void LogError(object message) { Write(LogType.Error, Text(message), null); }
		public static void LogError(object message, Object context) { LogError(message); }
		public static void LogErrorFormat(string format, params object[] args) { LogError(string.Format(format, args)); }
		public static void LogErrorFormat(Object context, string format, params object[] args) { LogErrorFormat(format, args); }
		public static void LogException(Exception exception) { Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace); }
		public static void LogException(Exception exception, Object context) { LogException(exception); }


		public static void Assert(bool condition, object message)
		{
			if (!condition)
				Write(LogType.Assert, Text(message), null);
		}


		/// <summary>
		/// The body is empty here, while Unity draws the ray as a line in the Scene view for the
		/// given duration.
		/// </summary>
		public static void DrawRay(Vector3 start, Vector3 dir, Color color = default(Color), float duration = 0f, bool depthTest = true)
		{
		}
	}
}
