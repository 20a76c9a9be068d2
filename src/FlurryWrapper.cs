/*
 * Forwards analytics calls to the FlurryAndroid plugin through static methods, each passing its
 * arguments straight on, so callers use these names instead of the plugin directly.
 */
using System.Collections.Generic;

public class FlurryWrapper
{
	public FlurryWrapper ()
	{
	}
	
	public static void startSession (string apiKey) {
		FlurryAndroid.onStartSession (apiKey, false, false);
	}
	
	public static void logEvent (string eventName, bool isTimed) {
		FlurryAndroid.logEvent (eventName, isTimed);
	}
	
	/// <summary>
	/// Reaches the same plugin method name as logEvent, with the overload picked by the parameters
	/// dictionary.
	/// </summary>
	public static void logEventWithParameters (string eventName, Dictionary<string,string> parameters, bool isTimed) {
		FlurryAndroid.logEvent (eventName, parameters, isTimed);
	}
	
	public static void endTimedEvent (string eventName) {
		FlurryAndroid.endTimedEvent (eventName);
	}
	
	/// <summary>
	/// Overload that also passes parameters when the timed event ends.
	/// </summary>
	public static void endTimedEvent (string eventName, Dictionary<string,string> parameters) {
		FlurryAndroid.endTimedEvent (eventName, parameters);
	}
	
	public static void setAge (int age) {
		FlurryAndroid.setAge (age);
	}
	
	public static void setGender (string gender) {
	}
	
	public static void setUserId (string userId) {
		FlurryAndroid.setUserID (userId);
	}
	
	public static void setSessionReportsOnCloseEnabled (bool sendSessionReportsOnClose) {
	}
	
	public static void setSessionReportsOnPauseEnabled (bool setSessionReportsOnPauseEnabled) {
	}
}
