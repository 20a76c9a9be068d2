/*
 * Loops a sprite animation forward, then backward, then waits one second. A second coroutine moves
 * the child label's y position to follow the current frame. Both start on enable and stop on
 * disable, and the label loop only polls the animation's playing state and frame.
 */
using UnityEngine;
using System.Collections;

public class PlayButtonAnimation : MonoBehaviour {
	UISpriteAnimation _animation;
	UILabel _label;
	
	void Awake()
	{
		_animation = GetComponent<UISpriteAnimation>();
		_label = GetComponentInChildren<UILabel>();
	}
	
	void OnEnable()
	{
		StartCoroutine(ButtonAnimation());
		StartCoroutine(LabelAnimation());
	}
	
	void OnDisable()
	{
		StopAllCoroutines();
	}
	
	IEnumerator ButtonAnimation()
	{
		while (true)
		{
			_animation.ResetToBeginning();
			while (_animation.isPlaying)
				yield return null;
			
			_animation.ResetAndReverse();
			while (_animation.isPlaying)
				yield return null;
			
			yield return new WaitForSeconds(1f);
		}
	}
	
	IEnumerator LabelAnimation()
	{
		_label.transform.localPosition = Vector3.zero;
		
		while (true)
		{
			float delay = 1f / _animation.framesPerSecond;
			int step = 0;
			
			while (_animation.isPlaying)
			{
				step = _animation.CurrentFrame;
				_label.transform.localPosition = new Vector3(0, step);
				yield return null;
			}
			
			yield return new WaitForSeconds(delay);
			step++;
			_label.transform.localPosition = new Vector3(0, step);
			yield return new WaitForSeconds(delay);
			
			// After playback the label rises one unit, then drops two per frame time, clamped at
			// zero; a last frame of 5 gives 6, 4, 2, 0.
			while (step > 0)
			{
				step = Mathf.Clamp(step - 2, 0, step);
				_label.transform.localPosition = new Vector3(0, step);
				yield return new WaitForSeconds(delay);
			}
			
			while (_animation.isPlaying == false)
				yield return null;
		}
	}
}
