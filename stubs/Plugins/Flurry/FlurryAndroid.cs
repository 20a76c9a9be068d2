// Stand-in for the Flurry analytics plugin's FlurryAndroid bridge: every call records nothing.
using System.Collections.Generic;

public static class FlurryAndroid
{
	public static void onStartSession(string apiKey, bool captureUncaughtExceptions, bool useHttps)
	{
	}

	public static void logEvent(string eventName, bool isTimed)
	{
	}

	public static void logEvent(string eventName, Dictionary<string, string> parameters, bool isTimed)
	{
	}

	public static void endTimedEvent(string eventName)
	{
	}

	public static void endTimedEvent(string eventName, Dictionary<string, string> parameters)
	{
	}

	public static void setAge(int age)
	{
	}

	public static void setUserID(string userId)
	{
	}
}
