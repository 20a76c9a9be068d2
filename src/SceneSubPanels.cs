using UnityEngine;

/// <summary>
/// Sits on Panel-Scene: holds the dungeon master's sub panel of the scene, whose active flag is
/// GameManager.IsMasterEnabled, and shows the name banner of a place or dungeon floor.
/// </summary>
public class SceneSubPanels : MonoBehaviour
{
	/// <summary>
	/// The dungeon master's sub panel; only its active flag is used.
	/// </summary>
	public Transform masterPanel;

	/// <summary>
	/// Prefab of the banner (a LocationNameAnimation). A banner shows one name and then destroys
	/// itself, so every name gets a new copy.
	/// </summary>
	public GameObject placeNamePrefab;

	private LocationNameAnimation _currentBanner;

	/// <summary>
	/// A call while a banner is still showing is ignored, as LocationNameAnimation does itself.
	/// </summary>
	public void ShowPlaceName(string placeName)
	{
		if (_currentBanner != null && _currentBanner.IsShowing)
			return;
		if (placeNamePrefab == null)
		{
			Debug.LogWarning("SceneSubPanels: no place name prefab");
			return;
		}

		// The copy is made active, so its Awake runs now and hides it until ShowPlaceName.
		GameObject go = Instantiate(placeNamePrefab);
		go.transform.parent = transform;
		go.transform.localPosition = placeNamePrefab.transform.localPosition;
		go.transform.localScale = Vector3.one;

		_currentBanner = go.GetComponent<LocationNameAnimation>();
		if (_currentBanner == null)
		{
			Debug.LogWarning("SceneSubPanels: the place name prefab has no LocationNameAnimation");
			Destroy(go);
			return;
		}
		_currentBanner.ShowPlaceName(placeName);
	}
}
