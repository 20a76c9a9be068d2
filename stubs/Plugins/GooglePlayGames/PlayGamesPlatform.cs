// Stand-in for the Google Play Games plugin's PlayGamesPlatform: activating it changes nothing, and
// nobody is signed in (no Google Play services on this machine).
namespace GooglePlayGames
{
	public class PlayGamesPlatform
	{
		/// <summary>
		/// Would make Google Play Games the engine's Social platform; here it does nothing.
		/// </summary>
		public static void Activate()
		{
		}
	}
}
