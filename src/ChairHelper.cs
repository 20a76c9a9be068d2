/*
 * Flickers every child UISprite as an intro effect. Reveal starts the flicker and returns after
 * 0.2 s while the flicker keeps running. Each of six cycles hides the sprites for 0.05 s and then
 * shows them for 0.05·i s, with i counting from 6 down to 1, so the visible gaps shrink from 0.3 s
 * to 0.05 s.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ChairHelper : MonoBehaviour {
	/// <summary>
	/// Updates the chair model playing the introduction animation for the chair.
	/// </summary>
	public IEnumerator Reveal() {
		StartCoroutine(FlashChair());
		yield return new WaitForSeconds(0.2f);		
	}

	private IEnumerator FlashChair() {

		List<UISprite> sprites = new List<UISprite>();
		sprites.AddRange(GetComponentsInChildren<UISprite>());
		
		for (int i = 6; i > 0; i--) {
			sprites.ForEach(DisableSprite);
			yield return new WaitForSeconds(0.05f);

			sprites.ForEach(EnableSprite);
			yield return new WaitForSeconds(0.05f * i);
		}
	}

	private void EnableSprite(UISprite sprite) {
		if (sprite != null) sprite.enabled = true;
	}
	
	private void DisableSprite(UISprite sprite) {
		if (sprite != null) sprite.enabled = false;
	}
}
