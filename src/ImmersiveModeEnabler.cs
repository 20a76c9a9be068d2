using UnityEngine;

/// <summary>
/// Sits beside MasterManager. Immersive mode is Android's full screen that hides the status and
/// navigation bars; other platforms have no such bars, so there it changes nothing.
/// </summary>
public class ImmersiveModeEnabler : MonoBehaviour
{
	private void Start()
	{
		if (SaveManager.Instance.SharedSave.UseImmersionMode)
		{
			EnableImmersion();
		}
	}

	public void EnableImmersion()
	{
		if (Application.platform == RuntimePlatform.Android)
		{
			Screen.fullScreen = true;
		}
	}
}
