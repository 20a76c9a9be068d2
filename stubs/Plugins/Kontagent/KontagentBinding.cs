// Stand-in for the Kontagent analytics plugin's KontagentBinding: every call records nothing.
using System.Collections.Generic;

public static class KontagentBinding
{
	public static void startSession(string apiKey, bool testMode)
	{
	}

	public static void stopSession()
	{
	}

	public static void sendDeviceInformation(Dictionary<string, string> optionalParams)
	{
	}
}
