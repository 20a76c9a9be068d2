using UnityEngine;

/// <summary>
/// Tavern background variation hack.
/// Shows a random tavern background variation each time this is enabled.
/// </summary>
public class TavernBackgroundVariationHack : MonoBehaviour 
{
	/// <summary>
	/// Runs on every enable, so each time the tavern is shown it picks a new random variation.
	/// </summary>
	private void OnEnable()
	{
		GetComponent<LocationVariationContainer>().ShowRandomVariation(true);
	}
}
