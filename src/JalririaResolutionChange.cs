/*
 * Polls the screen every frame and raises static events when the resolution or orientation
 * changes. When fullscreen is toggled, it switches between the saved windowed size and the last
 * listed resolution. The static constructor wires both events so the first Listen call creates the
 * singleton component that does the polling. Sizes are static, so IsLandscape reads the last
 * polled values.
 */
using System;
using UnityEngine;

public class JalririaResolutionChange : MonoBehaviour
{
	#region Public Static Variables
	public static JalririaEvent<Action> ResolutionChanged;
	public static JalririaEvent<Action<ScreenOrientation>> ScreenOrientationChanged;
	#endregion
	
	#region Private Static Variables
	private static GenericSingleton<JalririaResolutionChange> __instance;
	/// <summary>
	/// Zero until Start runs, so IsLandscape returns false before the first poll.
	/// </summary>
	private static int __screenHeight = 0;
	private static int __screenWidth = 0;
	private static bool __fullscreen = false;
	private static int __heightBeforeFullscreen = 0;
	private static int __widthBeforeFullscreen = 0;
	#endregion
	#region Private Variables
	private ScreenOrientation __orientation;
	#endregion
	
	static JalririaResolutionChange() {
		__instance = new GenericSingleton<JalririaResolutionChange>();
		ResolutionChanged = new JalririaEvent<Action> (() => __instance.EnsureExists());
		ScreenOrientationChanged = new JalririaEvent<Action<ScreenOrientation>> (() => __instance.EnsureExists());
	}
	
	void Start() {
		__screenHeight = Screen.height;
		__screenWidth = Screen.width;
		__heightBeforeFullscreen = __screenHeight;
		__widthBeforeFullscreen = __screenWidth;
		__orientation = Screen.orientation;
		__fullscreen = Screen.fullScreen;
	}
	
	void Update() {
		if (Screen.fullScreen != __fullscreen) {
			__fullscreen = Screen.fullScreen;
			if (__fullscreen) {
				__heightBeforeFullscreen = __screenHeight;
				__widthBeforeFullscreen = __screenWidth;
				Resolution[] resolutions = Screen.resolutions;
				if (resolutions.Length > 0) {
					// Uses the last entry of Screen.resolutions; with an empty list the resolution
					// is left unchanged.
					Resolution res = resolutions[resolutions.Length-1];
					Screen.SetResolution(res.width, res.height, true);
				}
			} else {
				Screen.SetResolution(__widthBeforeFullscreen, __heightBeforeFullscreen, false);
			}
			Camera.main.ResetAspect();
		}
		if (__screenHeight != Screen.height || __screenWidth != Screen.width) {
			__screenWidth = Screen.width;
			__screenHeight = Screen.height;
			ResolutionChanged.Invoke();
			// Orientation is checked only inside a size change, so an orientation change that
			// keeps width and height never raises ScreenOrientationChanged.
			if (__orientation != Screen.orientation) {
				__orientation = Screen.orientation;
				ScreenOrientationChanged.Invoke(__orientation);
			}
		}
	}
	
	public static bool IsLandscape() {
		return (__screenWidth > __screenHeight);
	}
	
	void OnDisable() {
		// Disabling the component drops every subscriber of both events, so listeners must call
		// Listen again afterwards.
		ResolutionChanged.ClearListeners ();
		ScreenOrientationChanged.ClearListeners ();
	}
}

public static class JalririaResolutionChangeExtension
{
	public static bool IsLandscape (this ScreenOrientation orientation) {
		return (orientation == ScreenOrientation.LandscapeLeft || orientation == ScreenOrientation.LandscapeRight);
	}
}
