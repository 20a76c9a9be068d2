// Stand-in for the Steamworks.NET bindings' SteamUserStats: no Steam client runs here, so there
// are no stats to change and each call reports failure.
namespace Steamworks
{
	public static class SteamUserStats
	{
		public static bool ResetAllStats(bool bAchievementsToo)
		{
			return false;
		}
	}
}
