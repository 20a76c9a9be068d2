/*
 * Runs a full-screen greenery effect on its own from Start. It fades itself in, adds scrolling
 * vertical lines, and pulses the scale of every enabled screen panel except the status bar several
 * times. Then it fades out and destroys itself. None of the DoCustomStuff parameters are used,
 * which is why Start can pass nulls.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Greenery_CustomAnimationEffect :
	MonoBehaviour,
	ICustomAnimationEffect
{
	[SerializeField]
	GameObject _greeneryLinePrefab;
	[SerializeField]
	Vector2 _verticalLineCount = new Vector2(6, 8);
	[SerializeField]
	Vector2 _verticalLineWidth = new Vector2(20, 40);
	[SerializeField]
	float _zoomLevel = 0.75f;
	[SerializeField]
	float _zoomInterval = 0.5f;
	[SerializeField]
	float _zoomDelay = 1.0f;
	[SerializeField]
	int _zoomCount = 3;

	List<GameObject> _layers = new List<GameObject>();

	IEnumerator ICustomAnimationEffect.DoCustomStuff(Character target,
	                                                 Effect effect,
	                                                 Character caster)
	{
		TweenAlpha.Begin(gameObject, 0, 0);

		foreach (string screen in ScreenHelper.Instance.GetEnabledPanelsWithoutStatusBar()) {
			_layers.Add(ScreenHelper.Instance.GetScreen(screen));
		}

		TweenAlpha.Begin(gameObject, _zoomDelay, 1);
		yield return new WaitForSeconds(_zoomDelay);

		CreateVerticalLines();

		// With the defaults, three rounds of zooming to 0.75 and back, each step 0.5 seconds, take
		// 3 seconds.
		for (int i = 0; i < _zoomCount; i++) {
			ZoomLayers(_zoomLevel);
			yield return new WaitForSeconds(_zoomInterval);
			ZoomLayers(1);
			yield return new WaitForSeconds(_zoomInterval);
		}

		TweenAlpha.Begin(gameObject, _zoomDelay * 0.5f, 0);
		yield return new WaitForSeconds(_zoomDelay * 0.5f);

		Destroy(gameObject);
	}

	void Start()
	{
		StartCoroutine((this as ICustomAnimationEffect).DoCustomStuff(null, null, null));
	}

	void ZoomLayers(float zoom)
	{
		foreach (GameObject layer in _layers) {
			layer.transform.localScale = Vector3.one * zoom;
		}
	}

	void CreateVerticalLines()
	{
		int lineCount = Random.Range((int)_verticalLineCount.x, (int)_verticalLineCount.y);
		int cellWidth = 40;
		float startX = -(FindObjectOfType<UIRoot>().activeHeight * 0.5f);
		// Lifetime covers the zoom rounds plus the final fade: 3 × 0.5 × 2 + 0.5 = 3.5 seconds
		// with the defaults, so the lines last until the object is destroyed.
		float lifetime = ((float)_zoomCount * _zoomInterval * 2f) + (_zoomDelay * 0.5f);

		for (int i = 0; i < lineCount; i++) {
			int width = (int)Random.Range(_verticalLineWidth.x, _verticalLineWidth.y);
			GameObject line = NGUITools.AddChild(gameObject, _greeneryLinePrefab);
			// Lines are spaced 80 units apart starting from startX, each jittered by -20 to 19
			// units.
			line.transform.localPosition = new Vector3((startX + (cellWidth * 2 * i)) + Random.Range(-20, 20), 0);
			line.GetComponent<Greenery_VerticalLine>().Init(width, lifetime, Random.Range(0.25f, 1f));
		}
	}
}
