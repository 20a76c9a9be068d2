/*
 * Fills one dropdown row from a PlayerDropDownHelper, laying out a die sprite for each nonzero
 * attribute.
 */
using UnityEngine;

public class NewPlayerDropdownButton : MonoBehaviour
{
	public void UpdateButton(UIWidget.Pivot pivot, PlayerDropDownHelper helper)
	{
		base.GetComponent<UIWidget>().pivot = pivot;
		base.GetComponent<UIWidget>().ResizeCollider();
		base.transform.SetLocalX(0f);
		this._label.text = helper.text;
		int offset = 0;
		offset = this.SetDice(offset, "mind", helper.mind, this._mindDice);
		offset = this.SetDice(offset, "senses", helper.senses, this._sensesDice);
		offset = this.SetDice(offset, "body", helper.body, this._bodyDice);
	}

	/// <summary>
	/// Shown dice are packed leftward from x 0 in mind, senses, body order; a value of 0 hides its
	/// die and leaves no gap. With mind 0, senses 2 and body 1, senses sits at 0 using the sprite
	/// createcharacter_senses_2, and body sits one sprite width to the left.
	/// </summary>
	private int SetDice(int offset, string attribute, int value, UISprite sprite)
	{
		bool hasValue = value > 0;
		NGUITools.SetActive(sprite.gameObject, hasValue);
		if (hasValue)
		{
			sprite.transform.SetLocalX((float)(-(float)offset * sprite.width));
			sprite.spriteName = string.Format("createcharacter_{0}_{1}", attribute, value);
			offset++;
		}
		return offset;
	}

	[SerializeField]
	private UILabel _label;

	[SerializeField]
	private UISprite _bodyDice;

	[SerializeField]
	private UISprite _sensesDice;

	[SerializeField]
	private UISprite _mindDice;
}
