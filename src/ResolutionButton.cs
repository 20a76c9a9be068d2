using UnityEngine;

namespace Discover.Elements
{
	/// <summary>
	/// One entry of the resolution list in ResolutionSettingsScreen: only holds references to its
	/// label (the size or the scale, like "1280x720" or "x2") and its radio button.
	/// </summary>
	public class ResolutionButton : MonoBehaviour
	{
		public UILabel _resolution;
		public JalririaSimpleButton _button;
	}
}
