// Stand-in for the Upsight marketing and analytics SDK: every call records nothing.
public static class Upsight
{
	public static void init(string appToken, string appSecret, string gcmProjectNumber)
	{
	}

	public static void registerForPushNotifications()
	{
	}

	public static void requestAppOpen()
	{
	}
}
