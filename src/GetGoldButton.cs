using UnityEngine;

/// <summary>
/// Holds the widget references a custom tooltip needs for one gold purchase entry.
/// </summary>
public class GetGoldButton : MonoBehaviour {

	// Nssary nfo to attach custom tooltip
	public UISprite background;
    public UISprite icon;
    public UILabel productName;
    public UILabel productPrice;
    public JalririaSimpleButton moreinfo;

}
