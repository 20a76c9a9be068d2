/*
 * Deactivates its GameObject on enable in any non-debug build.
 */
using UnityEngine;

public class HideInReleaseBuild : MonoBehaviour {

	private void OnEnable() {
		if (Debug.isDebugBuild) {
			return;
		}

		gameObject.SetActive (false);
	}
}
