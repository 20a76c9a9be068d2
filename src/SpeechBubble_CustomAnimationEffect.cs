/*
 * Sets the label to a random chat line from the configured category. If the chat manager returns
 * an empty string, it uses a random entry from _tempStrings instead.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SpeechBubble_CustomAnimationEffect : MonoBehaviour, ICustomAnimationEffect
{
	[SerializeField]
	private UILabel _label;
	[SerializeField]
	private ChatCategory _category = ChatCategory.Critical;
	[SerializeField]
	private List<string> _tempStrings = new List<string>();

	IEnumerator ICustomAnimationEffect.DoCustomStuff(Character target, Effect effect, Character caster)
	{
		_label.text = ChatManager.Instance.GetRandomChatString(_category);
		if (_label.text == string.Empty)
		{
			_label.text = _tempStrings.GetRandomItem();
		}
		yield break;
	}
}
