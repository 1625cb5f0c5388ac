/*
 * Imitates Unity's Debug logging; the context argument is ignored here, while Unity uses it to
 * mark the object in the Editor.
 */
using System;

namespace UnityEngine
{
	// Log to standard output, warnings and errors to standard error; every message also goes to Engine.Log.
	public static class Debug
	{
		static string Text(object message) { return message == null ? "Null" : message.ToString(); }
		internal static void Write(string text, bool error)
		{
			Engine.Log.Add(text);
			if (error) Console.Error.WriteLine(text); else Console.Out.WriteLine(text);
		}

		public static void Log(object message) { Write(Text(message), false); }
		public static void Log(object message, Object context) { Log(message); }
		public static void LogFormat(string format, params object[] args) { Log(string.Format(format, args)); }
		public static void LogWarning(object message) { Write(Text(message), true); }
		public static void LogWarning(object message, Object context) { LogWarning(message); }
		public static void LogError(object message) { Write(Text(message), true); }
		public static void LogError(object message, Object context) { LogError(message); }
		public static void LogException(Exception exception) { Write(exception.ToString(), true); }
		public static void LogException(Exception exception, Object context) { LogException(exception); }
	}
}
