// Stand-in for NGUI's UIRoot: the top of a UI hierarchy, which sets the UI's virtual screen height.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The root of a UI. The UI is laid out for a screen activeHeight pixels high, whatever the real
/// screen is.
/// </summary>
public class UIRoot : MonoBehaviour
{
	public enum Scaling
	{
		Flexible,
		Constrained,
		ConstrainedOnMobiles,
	}

	/// <summary>Every enabled root.</summary>
	public static List<UIRoot> list = new List<UIRoot>();

	public Scaling scalingStyle = Scaling.Flexible;
	public int manualHeight = 720;
	public int minimumHeight = 320;
	public int maximumHeight = 1536;

	/// <summary>The height the UI is laid out for.</summary>
	public int activeHeight
	{
		get {
			if (scalingStyle == Scaling.Flexible) {
				int h = Screen.height > 0 ? Screen.height : manualHeight;
				return Mathf.Clamp(h, minimumHeight, maximumHeight);
			}
			return manualHeight;
		}
	}

	/// <summary>Scales the root so activeHeight UI pixels fill the screen's height (2 world units).</summary>
	public void UpdateScale(bool updateAnchors)
	{
		int h = activeHeight;
		if (h > 0) {
			float size = 2f / h;
			transform.localScale = new Vector3(size, size, size);
		}
		if (updateAnchors) {
			foreach (UIRect rect in GetComponentsInChildren<UIRect>())
				rect.UpdateAnchors();
		}
	}

	protected virtual void OnEnable()
	{
		if (!list.Contains(this)) list.Add(this);
	}

	protected virtual void OnDisable()
	{
		list.Remove(this);
	}

	protected virtual void Start()
	{
		UpdateScale(false);
	}
}
