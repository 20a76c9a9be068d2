/*
 * Animates one greenery line. Init sizes the sprite and starts two coroutines. One narrows the
 * line to half width while sliding its highlight and drifting the line right. The other fades the
 * line out during the last half second of its lifetime.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(UISprite))]
public class Greenery_VerticalLine : MonoBehaviour
{
	[SerializeField]
	Transform _highlight;

	UISprite _sprite;
	float _lifetime, _width, _speed;

	void Awake()
	{
	}

	public void Init(int width, float lifetime, float speed)
	{
		_lifetime = lifetime;
		_width = width;
		_speed = speed;

		_sprite = GetComponent<UISprite>();
		_sprite.width = width;
		_highlight.localPosition = new Vector3(-_sprite.width, 0);
		StartCoroutine(FadeAway());
		StartCoroutine(Animate());
	}

	IEnumerator Animate()
	{
		float targetWidth = _width * 0.5f;
		float time = 0;
		float t = 0;

		while (time < _lifetime) {
			time += Time.deltaTime;
			t = time / _lifetime;
			// Example: width 30 at t = 0.5 gives Lerp(30, 15) = 22.5, cast down to 22.
			_sprite.width = (int)Mathf.Lerp(_width, targetWidth, t);
			_highlight.localPosition = new Vector3(Mathf.Lerp(-_sprite.width, 0, t), 0);
			transform.localPosition += Vector3.right * _speed;
			yield return null;
		}
		yield return null;
	}

	IEnumerator FadeAway()
	{
		yield return new WaitForSeconds(_lifetime - 0.5f);
		TweenAlpha.Begin(gameObject, 0.5f, 0);
	}
}
