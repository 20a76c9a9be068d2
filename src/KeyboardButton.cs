/*
 * Holds a button's action and primary labels, sprite and button component.
 */
using UnityEngine;

public class KeyboardButton : MonoBehaviour {
  public UILabel _action;
  public UILabel _primary;
  public UISprite _sprite;
  public JalririaSimpleButton _button;
}
