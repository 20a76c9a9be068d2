/*
 * Fans Unity log messages out to any number of registered callbacks. The static constructor
 * registers a single handler with Unity on first use of the class, and that handler calls each
 * non-null callback in registration order.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Handles Log callbacks
/// </summary>
public static class LogCallbackHandler
{
	static readonly List<Application.LogCallback> callbacks;

	static LogCallbackHandler()
	{
		callbacks = new List<Application.LogCallback> ();
		Application.RegisterLogCallback (HandleLog);
	}

	public static void RegisterLogCallback(Application.LogCallback logCallback)
	{
		callbacks.Add (logCallback);
	}

	public static void RemoveLogCallback(Application.LogCallback logCallback)
	{
		if (callbacks.Contains (logCallback)) {
			callbacks.Remove (logCallback);
		}
	}

	static void HandleLog(string condition, string stackTrace, LogType type)
	{
		for (int i = 0; i < callbacks.Count; i++) {
			if (callbacks [i] != null) {
				callbacks [i] (condition, stackTrace, type);
			}
		}
	}
}
