using UnityEngine;

namespace JalririaGames
{
	/// <summary>
	/// Common base of the game's own behaviours (JalririaSimpleButton, Popup, ItemStatsDisplay,
	/// MapScreen). Its subclasses declare their own Awake, Start, OnEnable and OnDisable and use
	/// nothing beyond MonoBehaviour, so it adds no members.
	/// </summary>
	public class JalririaBehaviour : MonoBehaviour
	{
	}
}
