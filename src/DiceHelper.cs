/*
 * Holds references to dice UI widgets, with no logic.
 */
using UnityEngine;

public class DiceHelper : MonoBehaviour
{
	public UISprite dice;
	public UILabel diceNumberLabel;
	public UILabel changeLabel;
	public GameObject shine;
}
