/*
 * When it starts, flashes its object's color through five fixed colors, three times over, at 0.1
 * seconds per color. A duration of 0 makes each TweenColor.Begin switch at once, so the effect is
 * a hard cycle lasting 1.5 seconds in all. The coroutine then ends and leaves the last color,
 * (255, 149, 136), on the object; it neither loops nor restores the earlier color.
 */
using UnityEngine;
using System.Collections;

public class SuperEffectiveColorTweener : MonoBehaviour
{
	void Start()
	{
		StartCoroutine(Tween());
	}
	
	IEnumerator Tween()
	{
		// This sets the length of every step: 15 steps of 0.1 give 1.5 seconds.
		float delay = 0.1f;
		
		TweenColor.Begin(gameObject, 0, new Color32(255, 250, 136, 255));
		yield return new WaitForSeconds(delay);
		
		TweenColor.Begin(gameObject, 0, new Color32(136, 255, 156, 255));
		yield return new WaitForSeconds(delay);
		
		TweenColor.Begin(gameObject, 0, new Color32(136, 249, 255, 255));
		yield return new WaitForSeconds(delay);
		
		TweenColor.Begin(gameObject, 0, new Color32(196, 136, 255, 255));
		yield return new WaitForSeconds(delay);
		
		TweenColor.Begin(gameObject, 0, new Color32(255, 149, 136, 255));
		yield return new WaitForSeconds(delay);
		
		TweenColor.Begin(gameObject, 0, new Color32(255, 250, 136, 255));
		yield return new WaitForSeconds(delay);
		
		TweenColor.Begin(gameObject, 0, new Color32(136, 255, 156, 255));
		yield return new WaitForSeconds(delay);
		
		TweenColor.Begin(gameObject, 0, new Color32(136, 249, 255, 255));
		yield return new WaitForSeconds(delay);
		
		TweenColor.Begin(gameObject, 0, new Color32(196, 136, 255, 255));
		yield return new WaitForSeconds(delay);
		
		TweenColor.Begin(gameObject, 0, new Color32(255, 149, 136, 255));
		yield return new WaitForSeconds(delay);
		
		TweenColor.Begin(gameObject, 0, new Color32(255, 250, 136, 255));
		yield return new WaitForSeconds(delay);
		
		TweenColor.Begin(gameObject, 0, new Color32(136, 255, 156, 255));
		yield return new WaitForSeconds(delay);
		
		TweenColor.Begin(gameObject, 0, new Color32(136, 249, 255, 255));
		yield return new WaitForSeconds(delay);
		
		TweenColor.Begin(gameObject, 0, new Color32(196, 136, 255, 255));
		yield return new WaitForSeconds(delay);
		
		TweenColor.Begin(gameObject, 0, new Color32(255, 149, 136, 255));
		yield return new WaitForSeconds(delay);		
	}
}
