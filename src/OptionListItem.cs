/*
 * Shows one choice option: it strips an icon tag from the text and shows the matching icon sprite
 * beside it.
 */
using System;
using UnityEngine;

public class OptionListItem : MonoBehaviour
{
	/// <summary>
	/// Exposes the serialized sprites read-only; the references themselves are set in the
	/// inspector.
	/// </summary>
	public UISprite optionSprite
	{
		get
		{
			return this._optionSprite;
		}
	}

	public UISprite bgSprite
	{
		get
		{
			return this._bgSprite;
		}
	}

	/// <summary>
	/// Tags are tested in a fixed order, and only the first one found is handled, so text holding
	/// two tags keeps the second tag as visible text. Replace removes every copy of the matched
	/// tag. Text with no known tag gets the empty sprite. For example, "[choice_pay]Give coins"
	/// becomes "Give coins" with the choice_pay sprite.
	/// </summary>
	public void SetOption(string text)
	{
		this._optionText.text = text;
		if (this._optionText.text.Contains("[choice_thumbup]"))
		{
			this._optionText.text = this._optionText.text.Replace("[choice_thumbup]", string.Empty);
			this._optionSprite.spriteName = "choice_thumbup";
		}
		else if (this._optionText.text.Contains("[choice_thumbdown]"))
		{
			this._optionText.text = this._optionText.text.Replace("[choice_thumbdown]", string.Empty);
			this._optionSprite.spriteName = "choice_thumbdown";
		}
		else if (this._optionText.text.Contains("[choice_read]"))
		{
			this._optionText.text = this._optionText.text.Replace("[choice_read]", string.Empty);
			this._optionSprite.spriteName = "choice_read";
		}
		else if (this._optionText.text.Contains("[choice_drink]"))
		{
			this._optionText.text = this._optionText.text.Replace("[choice_drink]", string.Empty);
			this._optionSprite.spriteName = "choice_drink";
		}
		else if (this._optionText.text.Contains("[choice_reach]"))
		{
			this._optionText.text = this._optionText.text.Replace("[choice_reach]", string.Empty);
			this._optionSprite.spriteName = "choice_reach";
		}
		else if (this._optionText.text.Contains("[choice_stop]"))
		{
			this._optionText.text = this._optionText.text.Replace("[choice_stop]", string.Empty);
			this._optionSprite.spriteName = "choice_stop";
		}
		else if (this._optionText.text.Contains("[choice_pay]"))
		{
			this._optionText.text = this._optionText.text.Replace("[choice_pay]", string.Empty);
			this._optionSprite.spriteName = "choice_pay";
		}
		else if (this._optionText.text.Contains("[choice_fight]"))
		{
			this._optionText.text = this._optionText.text.Replace("[choice_fight]", string.Empty);
			this._optionSprite.spriteName = "choice_fight";
		}
		else if (this._optionText.text.Contains("[choice_eat]"))
		{
			this._optionText.text = this._optionText.text.Replace("[choice_eat]", string.Empty);
			this._optionSprite.spriteName = "choice_eat";
		}
		else
		{
			this._optionSprite.spriteName = Helper.EmptySprite;
		}
	}

	/// <summary>
	/// Assigned in the inspector; SetOption assumes both the label and the option sprite are set.
	/// </summary>
	[SerializeField]
	private UILabel _optionText;

	[SerializeField]
	private UISprite _optionSprite;

	[SerializeField]
	private UISprite _bgSprite;
}
