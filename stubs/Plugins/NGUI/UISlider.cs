// Stand-in for NGUI's UISlider: a progress bar the player can drag.
using UnityEngine;

/// <summary>
/// A UIProgressBar whose value the player sets; dragging is not simulated, scripts and tests set
/// value.
/// </summary>
public class UISlider : UIProgressBar
{
}
