/*
 * After time seconds, sets the UISpriteAnimation on this object to the newAnimation prefix and
 * applies the loop flag.
 */
using UnityEngine;

public class ChangeAnimation : MonoBehaviour {

	public float time;
	public string newAnimation;
	public bool loop;
	
	// Use this for initialization
	void Start () {
		Invoke("Change", time);
	}
	
	void Change()
	{
		UISpriteAnimation anim = GetComponent<UISpriteAnimation>();
		anim.namePrefix = newAnimation;
		anim.loop = loop;
	}
}
