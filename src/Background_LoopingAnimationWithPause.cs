/*
 * Replays a non-looping sprite animation forever. Between plays it waits a whole number of seconds
 * from 3 to 6, since the integer Random.Range excludes 7. During the wait the sprite is either
 * hidden or shown on frame 1.
 */
using UnityEngine;
using System.Collections;

public class Background_LoopingAnimationWithPause : MonoBehaviour {
	[SerializeField]
	private bool _hideWhenInactive;
	
	private UISprite _sprite;
	private UISpriteAnimation _animation;
	
	void OnEnable() {
		_sprite = GetComponent<UISprite>();
		_animation = GetComponent<UISpriteAnimation>();
		StartCoroutine(UpdateLoop());
	}
	
	IEnumerator UpdateLoop() {
		_animation.loop = false;
		_animation.enabled = true;
		while(true) {
			if (_hideWhenInactive) {
				_sprite.enabled = false;
			} else {
				// While idle, the sprite is set to the prefix's frame 1 and resized to its native
				// size.
				_sprite.spriteName = _animation.namePrefix + "1";
				_sprite.MakePixelPerfect();
			}
			
			// wait a random amount of time
			yield return new WaitForSeconds(Random.Range(3, 7));
			
			if (_hideWhenInactive) {
				_sprite.enabled = true;
			}
			_animation.ResetToBeginning();
			
			while(_animation.isPlaying) {
				yield return null;
			}
		}
	}
}
