/*
 * Shows one search secret as a chest slot. Setup shows the closed or opened chest sprite and takes
 * the icon from the item atlas for treasure or from the search atlas otherwise. It also copies the
 * success rate and found flag. Reveal plays the opening animation once. The icon then rises and
 * fades in with a sparkle, or, when nothing was found, smoke shows and the chest animation plays
 * backwards.
 */
using UnityEngine;
using System.Collections;

public class SecretSlot : MonoBehaviour {

	[SerializeField]UISpriteAnimation	_backgroundAnim;
	[SerializeField]UISpriteAnimation	_smoke;
	[SerializeField]UISpriteAnimation	_sparkle;

	[SerializeField]UISprite			_iconBg;
	[SerializeField]UISprite			_icon;

	[SerializeField]JalririaSimpleButton		_button;
	[SerializeField]UILabel				_clues;
	bool	_revealed	=false;

	public bool	Revealed	{get{return _revealed;}}

	public void Setup(Secret s, UIAtlas itemAtlas, UIAtlas searchAtlas)
	{
		_backgroundAnim.enabled	=false;

		_iconBg.gameObject.SetActive(s.Found);
		_smoke.gameObject.SetActive(false);
		_sparkle.gameObject.SetActive(false);
		_backgroundAnim.GetComponent<UISprite>().spriteName = s.Found? "search_chest-6" : "search_chest-1";

		if (s.Type == Secret.SecretType.treasure) {
			_icon.atlas = itemAtlas;
			_icon.spriteName = s.GetItem().SpriteName;
		} else {
			_icon.atlas = searchAtlas;
			_icon.spriteName = s.Icon;
		}
		SetDifficulty(s);
	}
	public void SetButtonCallback(string callback, MonoBehaviour target, params object[] args)
	{
		_button.SetClickDelegate(callback, target, args);
		_button.SetMouseOverEnterDelegate("Highlight", target, args);
		_button.SetMouseOverLeftDelegate("RemoveHighlight", target);
	}

	public void SetDifficulty(Secret s)
	{
		_clues.text	=s.SuccessRate.ToString();
		// Copies Found, so Reveal does nothing for an already found secret; Reveal itself never
		// sets this flag.
		_revealed	=s.Found;
	}

	public void SelectButton(bool selected)
	{

		_iconBg.spriteName = selected? "search_slot_selected" : "search_slot_found";
	}
	public void Reveal(bool foundStuff)
	{
		if (!_revealed)
			StartCoroutine(RevealAnim(foundStuff));
	}

	IEnumerator RevealAnim(bool foundStuff)
	{
		_backgroundAnim.ResetToBeginning();
		_backgroundAnim.enabled	=true;

		yield return new WaitForSeconds(.35f);
		// The icon starts at y = -3 and tweens up 10 to y = 7 over 0.5 s while alpha goes from 0
		// to 1.
		_iconBg.transform.SetLocalY(-3);
		Vector3 toPos	=_iconBg.transform.localPosition;

		toPos.y += 10;

		TweenPosition.Begin(_iconBg.gameObject, .5f, toPos);
		_iconBg.alpha	=0;
		TweenAlpha.Begin(_iconBg.gameObject, .5f, 1);

		// When nothing was found the icon is hidden again, so the tweens just started on it are
		// not seen.
		_iconBg.gameObject.SetActive(foundStuff);
		_sparkle.gameObject.SetActive(foundStuff);
		_sparkle.ResetToBeginning();
		if (!foundStuff)
		{
			_smoke.ResetToBeginning();
			_smoke.gameObject.SetActive(true);
			yield return new WaitForSeconds(.6f);
			_backgroundAnim.ResetAndReverse();
		}
	}
}
