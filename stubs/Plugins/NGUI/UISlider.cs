// Stand-in for NGUI's UISlider: a progress bar the player can drag.
using UnityEngine;

/// <summary>
/// A UIProgressBar whose value the player sets; a drag sets value as scripts do (the host's slide
/// command), which runs onChange.
/// </summary>
public class UISlider : UIProgressBar
{
}
