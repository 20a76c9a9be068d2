/*
 * After half a second, repeats forever: the looping skull attack animation for 0.25 seconds, then
 * the idle animation for 4 seconds, so each cycle lasts 4.25 seconds. Each switch sets the prefix
 * and sprite name directly, then makes the sprite pixel-perfect.
 */
using UnityEngine;
using System.Collections;

public class SummonMinion : MonoBehaviour
{
	private UISpriteAnimation spriteAnimation;
	private UISprite sprite;

	// Use this for initialization
	void Start ()
	{
		spriteAnimation = GetComponent<UISpriteAnimation>();
		sprite = GetComponent<UISprite>();

		StartCoroutine(Animate());
	}

	IEnumerator Animate()
	{
		yield return new WaitForSeconds(0.5f);

		while(true)
		{
			spriteAnimation.loop = true;
			spriteAnimation.namePrefix = "dmg-skull_attack";
			sprite.spriteName = "dmg-skull_attack";
			sprite.MakePixelPerfect();

			yield return new WaitForSeconds(0.25f);

			spriteAnimation.namePrefix = "dmg-skull_idle";
			sprite.spriteName = "dmg-skull_idle01";
			sprite.MakePixelPerfect();
			yield return new WaitForSeconds(4.00f);
		}
	}
}
