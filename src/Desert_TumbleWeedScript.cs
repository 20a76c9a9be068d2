/*
 * Sends a sprite rolling across the screen again and again. After a random pause, it starts at one
 * side at a randomly chosen height. It faces its direction of travel and moves in a straight line
 * to the opposite side.
 */
using System;
using System.Collections;
using UnityEngine;

public class Desert_TumbleWeedScript : MonoBehaviour
{
	[SerializeField]
	private int[] _yPositions;

	private UISprite _widget;

	[SerializeField]
	private Vector2 _rollTime = Vector2.zero;

	[SerializeField]
	private Vector2 _rollDelay = Vector2.zero;

	private int _startX = 330;

	private void OnEnable()
	{
		transform.SetLocalX(_startX);
		_widget = GetComponent<UISprite>();
		StartCoroutine(TheySeeMeeRolling());
	}

	private void OnDisable()
	{
		StopCoroutine(TheySeeMeeRolling());
	}

	private IEnumerator TheySeeMeeRolling()
	{
		bool theyHating = true;
		while (theyHating)
		{
			yield return new WaitForSeconds(UnityEngine.Random.Range(_rollDelay.x, _rollDelay.y));

			int direction = (UnityEngine.Random.value > .5f ? 1 : -1);
			int yPos = _yPositions[UnityEngine.Random.Range(0, _yPositions.Length)];
			float rollTime = UnityEngine.Random.Range(_rollTime.x, _rollTime.y);
			// With _startX at 330, a direction of 1 starts at x 330 and ends at -330, and -1 does
			// the reverse, so the roll always spans both sides.
			Vector3 start = new Vector3(direction * _startX, yPos);
			Vector3 end = new Vector3(direction * (- _startX), yPos);

			_widget.flip = direction == 1 ? UIBasicSprite.Flip.Nothing : UIBasicSprite.Flip.Horizontally;
			transform.localPosition = start;

			iTween.MoveTo(gameObject
			              , iTween.Hash("position", end
			              , "islocal", true
			              , "time", rollTime
			              , "easetype", iTween.EaseType.linear));
			// Waiting the same rollTime that the tween uses keeps the next roll from moving the
			// sprite before this tween has finished.
			yield return new WaitForSeconds(rollTime);

		}
	}
	
}
