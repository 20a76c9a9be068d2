// Stand-in for the engine's Debug and LogType (UnityEngine): writes log lines to the console (standard
// error) and passes each message to Application's log callbacks; an exception thrown through a call by
// reflection is logged as its cause.
using System;

namespace UnityEngine
{
	public enum LogType
	{
		Error = 0,
		Assert = 1,
		Warning = 2,
		Log = 3,
		Exception = 4
	}

	public static class Debug
	{
		/// <summary>A player built for development: the debug tools are available.</summary>
		public static bool isDebugBuild { get { return true; } }

		public static void Log(object message) { Application.Emit(Text(message), LogType.Log); }
		public static void Log(object message, Object context) { Log(message); }
		public static void LogWarning(object message) { Application.Emit(Text(message), LogType.Warning); }
		public static void LogWarning(object message, Object context) { LogWarning(message); }
		public static void LogError(object message) { Application.Emit(Text(message), LogType.Error); }
		public static void LogError(object message, Object context) { LogError(message); }

		/// <summary>The cause, as the engine's console gives it: a call by reflection is looked through.</summary>
		public static void LogException(Exception exception)
		{
			while (exception is System.Reflection.TargetInvocationException && exception.InnerException != null)
				exception = exception.InnerException;
			Application.Emit(exception.GetType().Name + ": " + exception.Message, LogType.Exception, exception.StackTrace ?? "");
		}

		static string Text(object message)
		{
			return message == null ? "Null" : message.ToString();
		}
	}
}
