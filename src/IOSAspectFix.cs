/*
 * Drops this object ten units on screens narrower than 0.57 width per height, rechecked at Awake
 * and on every resolution change.
 */
using UnityEngine;
using static JalririaResolutionChange;

public class IOSAspectFix : MonoBehaviour {
	private void Awake() {
		ScreenResolutionChanged();
		
		ResolutionChanged.Listen (ScreenResolutionChanged);
	}
	
	private void ScreenResolutionChanged() {
		// The float cast avoids integer division; a 1125 by 2436 screen gives about 0.46, which is
		// below the cutoff.
		float aspectRatio = (float)Screen.width / Screen.height;
		if (aspectRatio < 0.57f) {
			transform.localPosition = new Vector3 (0, -10f, 0f);
		} else {
			transform.localPosition = Vector3.zero;
		}
	}
}
