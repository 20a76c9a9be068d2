/*
 * On enable, hides the sprite and stops its animation. After a random delay between _delay.x and
 * _delay.y seconds, it plays the animation once. If _reverseWhenDone is set, it then plays the
 * animation backwards.
 */
using UnityEngine;
using System.Collections;

public class Background_DelayedAnimation : MonoBehaviour {
	[SerializeField]
	private bool _reverseWhenDone;
	[SerializeField]
	private Vector2 _delay = Vector2.zero;
	
	private UISprite _sprite;
	private UISpriteAnimation _animation;
	
	void OnEnable() {
		_sprite = GetComponent<UISprite>();
		_animation = GetComponent<UISpriteAnimation>();
		
		StartCoroutine(AnimateWithDelay());
	}
	
	IEnumerator AnimateWithDelay() {
		_sprite.enabled = false;
		_animation.loop = false;
		_animation.enabled = false;
		
		yield return new WaitForSeconds(Random.Range(_delay.x, _delay.y));
		_sprite.enabled = true;
		_animation.enabled = true;
		_animation.ResetToBeginning();
		while(_animation.isPlaying) {
			yield return null;
		}
		
		if (_reverseWhenDone) {
			// The pause before reversing is half of a freshly drawn random delay, not half of the
			// first one.
			yield return new WaitForSeconds(Random.Range(_delay.x, _delay.y) * 0.5f);
			_animation.ResetAndReverse();
			while(_animation.isPlaying) {
				yield return null;
			}
		}
	}
}
