/*
 * One terrain-effect icon. It starts fully transparent and is faded by the HUD. On hover it shows
 * a tooltip with its title and description, and ShowDescription hands the same pair to a callback.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(JalririaSimpleButton))]
public class TerrainEffectIcon : MonoBehaviour
{
	#region Fields

	[SerializeField] private UISprite _icon;
	[SerializeField] private UILabel _nameLabel;
	[SerializeField] private UISprite _background;

	private Action<string, string> _callback;
	private JalririaSimpleButton _button;

	private string _effectDescription = string.Empty;
	private string _effectTitle = string.Empty;

	#endregion

	#region Properties

	/// <summary>
	/// Negated so that placing the icon at this x centers its background on the parent's origin;
	/// for example, a background at 30 gives -30.
	/// </summary>
	public float CenterOffset { get { return -_background.transform.localPosition.x; } }

	public UISprite Icon { get { return _icon; } }

	public JalririaSimpleButton Button { get { return _button; } }

	public string NameLabelText { get { return _nameLabel.text; } set { _nameLabel.text = value; } }

	#endregion

	#region Methods

	private void Awake()
	{
		_button = GetComponent<JalririaSimpleButton>();
		// An instant fade to 0 keeps the icon hidden until it is faded in.
		FadeAll(0f, 0f);
	}

    public void SetCallback(Action<string,string> callback, string title, string description)
    {
        _callback = callback;
	    _effectTitle = title;
	    _effectDescription = description;
	    // The delegates are found by string, so renaming ShowToolTip or HideToolTip breaks the
	    // hover.
	    _button.SetMouseOverEnterDelegate("ShowToolTip", this);
	    _button.SetMouseOverLeftDelegate("HideToolTip", this);
		
	    _button.hoverAsToolTip = true;
    }

	public void ShowToolTip()
	{
		ToolTip.ShowToolTip(_effectTitle, _effectDescription);
	}

	public void HideToolTip()
	{
		ToolTip.HideToolTip();
	}

    public void ShowDescription()
    {
        // This throws if SetCallback hasn't run, because _callback is then null.
        _callback(_effectTitle, _effectDescription);
    }

	public void FadeAll(float alpha, float time)
	{
		FadeIcon(alpha, time);
		FadeBackground(alpha, time);
	}

	public void FadeIcon(float alpha, float time)
	{
		TweenAlpha.Begin(_icon.gameObject, time, alpha);
	}

	public void FadeBackground(float alpha, float time)
	{
		TweenAlpha.Begin(_background.gameObject, time, alpha);
		TweenAlpha.Begin(_nameLabel.gameObject, time, alpha);
	}

	#endregion
}
