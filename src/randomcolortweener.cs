/*
 * Gives the sprite a new random opaque colour every frame.
 */
using UnityEngine;

public class randomcolortweener : MonoBehaviour
{
	public UISprite sprite;

	private void Update()
	{
		sprite.color = new Color(Random.Range(0f, 1f), Random.Range(0f, 1f), Random.Range(0f, 1f), 1f);
	}
}
