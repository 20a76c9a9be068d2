/*
 * Inspector-set sprite, three labels and slider of one monster list button.
 */
using UnityEngine;

public class MonsterManualButton : MonoBehaviour
{
	public UISprite monster;

	public UILabel monsterName;

	public UILabel monsterLevel;

	public UILabel completion;

	public UISlider completionSlider;
}
