// Stand-in for the Steamworks.NET sample's SteamManager component: Steam is never initialised
// here (no Steam client), so the game skips every Steam call.
using UnityEngine;

public class SteamManager : MonoBehaviour
{
	public static bool Initialized
	{
		get { return false; }
	}
}
