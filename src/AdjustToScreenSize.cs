/*
 * Spreads five objects along x at start, with spacing chosen by the screen's aspect ratio; their y
 * and z stay put.
 */
using UnityEngine;
using System.Collections.Generic;

public class AdjustToScreenSize : MonoBehaviour 
{
	public List<GameObject> fiveThingsToAdjust;
	
	void Awake()
	{
		UnityEngine.Debug.LogError("AdjustToScreenSize used in " + gameObject.name);
	}
	
	// Use this for initialization
	void Start () 
	{
		float multiplier = 0f;
		float offset = 0f;

		// Tall screens, with height over width of at least 1.7, get x positions -64, -32, 0, 32,
		// 64; other screens get -68, -34, 0, 34, 68.
		if(((float)Screen.height / (float)Screen.width) >= 1.7)
		{
			offset = -64f;
			multiplier = 32f;
			
		}
		else
		{
			offset = -68f;
			multiplier = 34f;
		}

		for(int i = 0; i < 5; i++)
		{
			fiveThingsToAdjust[i].transform.localPosition = new Vector3(offset, fiveThingsToAdjust[i].transform.localPosition.y, fiveThingsToAdjust[i].transform.localPosition.z);
			offset += multiplier;
		}
	}
}
