/*
 * Plays a cinematic prefab as a child of this screen under boss music, then hides the screen and
 * restores the place music once the spawned cinematic is gone.
 */
using UnityEngine;
using System.Collections;

using System.Collections.Generic;

public class CinematicsScreen : MonoBehaviour {
	public TweenPosition blackTop;
	public TweenPosition blackBottom;

    void OnEnable(){
		blackTop.ResetToBeginning();
		blackBottom.ResetToBeginning();
    }

    public IEnumerator StartCinematics(GameObject cinematicsPrefab)
    {
		MediaLibrary.Instance.PlayMusic("music_boss");
        GameObject go = (GameObject)Instantiate(cinematicsPrefab);
        go.transform.parent = this.transform;
		go.transform.localScale = Vector3.one;
        go.transform.localPosition = Vector3.zero;

        // Unity compares a destroyed object equal to null, so this loop yields every frame until
        // the cinematic destroys itself.
        while (go != null)
        {
            yield return 1;
        }
		this.gameObject.SetActive (false);
		MediaLibrary.Instance.PlayMusicFromPlace(true);
    }
}
