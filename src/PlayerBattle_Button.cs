using UnityEngine;

/// <summary>
/// Holds the widget references a custom tooltip needs for one battle skill button.
/// </summary>
public class PlayerBattle_Button : MonoBehaviour {

	// Nssary nfo to attach custom tooltip
	public UISprite background;
    public UISprite icon;
    public UILabel hotkeyLabel;

	public Skill skill;

}
