/*
 * Holds inspector-assigned references to a list box button's labels, sprites, button and icon
 * animation.
 */
using UnityEngine;


  public class ListBoxButton : MonoBehaviour
  {
      public UILabel label;
      public UILabel progressLabel;
      public UISprite icon;
      public UISprite bg;
      public JalririaSimpleButton button;
      public UISpriteAnimation iconAnim;
  }
