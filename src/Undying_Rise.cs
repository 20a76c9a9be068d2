/*
 * Animates a character rising from the ground. The first call destroys the object for a null
 * character or starts the rise, and _resurrecting makes later calls do nothing. The rise hides the
 * character's sprites and shows its first idle frame at its monster position. It slides that frame
 * up from below over _duration while revealing it and shaking it sideways. Then it resurrects a
 * dead character or re-shows a living one's sprites, fades out and destroys itself.
 */
using System.Collections;
using UnityEngine;

public class Undying_Rise : MonoBehaviour
{
	[SerializeField]
	private GameObject _go;
	[SerializeField]
	private UISprite _sprite;
	private bool _resurrecting;
	[SerializeField]
	private float _duration = 1f;
	[SerializeField]
	private float _shakeStrength = 0.1f;

	private void OnEnable()
	{
		((Behaviour)_sprite).enabled = false;
	}

	public void RaiseCharacter(Character character)
	{
		if (!_resurrecting)
		{
			if ((UnityEngine.Object)character == (UnityEngine.Object)null)
			{
				Destroy();
			}
			else
			{
				((MonoBehaviour)this).StartCoroutine(RaiseCharacterCoroutine(character));
			}
		}
	}

	private IEnumerator RaiseCharacterCoroutine(Character character)
	{
		_resurrecting = true;
		character.EnableSprites(false);
		((Component)this).transform.position = GameManager.Instance.monsterManager.GetMonsterPos(character.Position, false, false);
		_sprite.spriteName = character.spriteName + "-idle-1";
		_sprite.MakePixelPerfect();
		_sprite.fillAmount = 0f;
		((Behaviour)_sprite).enabled = true;
		float time = 0f;
		float duration = _duration;
		// Starts one full sprite height below its resting point and 4 units to the right.
		Vector3 startPos = new Vector3(4f, (float)(-_sprite.height));
		_go.transform.localPosition = startPos;
		GameObject shakeGo = NGUITools.AddChild(_go);
		iTween.ShakePosition(shakeGo, iTween.Hash("x", _shakeStrength, "time", duration));
		while (time < duration)
		{
			time += Time.deltaTime;
			float t = time / duration;
			_go.transform.localPosition = Vector3.Lerp(startPos, Vector3.zero, t);
			// Fill is the share of the sprite above ground. With height 60 and y at -15, fill is
			// (-15 + 60) / 60 = 0.75.
			_sprite.fillAmount = (_go.transform.localPosition.y + (float)_sprite.height) / (float)_sprite.height;
			// Copies only the shaking child's x, so the shake is sideways and does not upset the
			// upward slide.
			_sprite.transform.SetLocalX(shakeGo.transform.localPosition.x);
			yield return null;
		}
		// A character that is no longer dead gets its own sprites back instead of being
		// resurrected.
		if (character.isDead)
		{
			character.Resurrect(100f);
			GameManager.Instance.monsterManager.ResizeColliders();
		}
		else
		{
			character.EnableSprites(true);
		}
		((Behaviour)_sprite).enabled = false;
		TweenAlpha.Begin(((Component)this).gameObject, 0.5f, 0f);
		yield return (object)new WaitForSeconds(0.5f);
		Destroy();
	}

	private void Destroy()
	{
		UnityEngine.Object.Destroy((UnityEngine.Object)((Component)this).gameObject);
	}
}
