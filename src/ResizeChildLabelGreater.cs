using UnityEngine;

/// <summary>
/// Widens the widget on this object (a background) to its widest active child label plus padding
/// when that is greater than the widget's own starting width, and shrinks it back to that width
/// otherwise. SystemScreen calls it after switching its controller hints on or off.
/// </summary>
public class ResizeChildLabelGreater : MonoBehaviour
{
	/// <summary>
	/// Width added to the widest label, both sides together.
	/// </summary>
	public int padding = 20;

	private UIWidget _background;
	private int _originalWidth;

	public void OnControllerChange()
	{
		// Looked up on first use: the object may not have been active yet, so Awake may not have
		// run.
		if (_background == null)
		{
			_background = GetComponent<UIWidget>();
			if (_background == null)
				return;
			_originalWidth = _background.width;
		}

		int widest = 0;
		// Inactive labels are skipped, so hidden hints do not count.
		foreach (UILabel label in GetComponentsInChildren<UILabel>())
		{
			widest = Mathf.Max(widest, label.width);
		}

		_background.width = Mathf.Max(_originalWidth, widest + padding);
	}
}
