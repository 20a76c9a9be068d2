using UnityEngine;

/// <summary>
/// Cahnges the volume of the attached UIPlaySound component according to the shared save soundvolume.
/// </summary>
[RequireComponent(typeof(UIPlaySound))]
public class ChangeVolumeUIButtonSound : MonoBehaviour {

	// Use this for initialization
	void Start () {
		// Read once at Start, so volume changes made later are not picked up by this button.
		this.GetComponent<UIPlaySound>().volume = SaveManager.Instance.SharedSave.SoundVolume;
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
