/*
 * On Start, moves the object by amount over time seconds with the chosen easing, using iTween.
 */
using UnityEngine;

public class MoveBy : MonoBehaviour {

	public float time;
	public Vector3 amount;
	public iTween.EaseType easetype = iTween.EaseType.linear;
	
	// Use this for initialization
	void Start () 
	{
		iTween.MoveBy(gameObject, iTween.Hash("amount",amount, "time",time, "easetype",easetype));
	}
}
