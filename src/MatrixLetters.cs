/*
 * Animates labels as scrolling letter strips. Start hides them and fills each with a 38-character
 * window of a fixed string. One coroutine shifts the windows of visible labels every 0.2 seconds.
 * Another fades in five random labels, waits half a second and fades them out, in an endless
 * cycle.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MatrixLetters : MonoBehaviour 
{
	public List<UILabel> labels;
	private string labelText = "ABCKOPP2DELOLFGHJKOPP2LMNKOPP2VXYZOLOLABCKOPP2DELOLFGHJKOPP2LMNKOPP2VXYZOLOL";
	public int index;

	// Use this for initialization
	void Start () 
	{	
		int counter = 0;
		
		for(int i = 0; i < labels.Count; i++)
		{
			if(counter > 4)
				counter = 0;
			
			labels[i].alpha = 0;
			// Start offsets cycle from 0 to 4 across the labels, so the sixth label reuses offset
			// 0.
			labels[i].text = labelText.Substring(counter, 38);
			counter ++;
		}
		StartCoroutine(UpdateLetters());
		StartCoroutine(TweenLetters());
	}
	
	IEnumerator UpdateLetters()
	{
		int index = 0;
		
		while(true)
		{
			// The index runs from 0 to 34 and label offsets from 0 to 4, so a window starts at 38
			// at most and ends within the 76-character string.
			if(index > 34)
				index = 0;
			
			for(int i = 0, j = 0; i < labels.Count; j ++, i++)
			{
				if(j > 4)
					j = 0;
				
				if(labels[i].alpha > 0)
				{
					labels[i].text = labelText.Substring(j + index, 38);
				}
			}
			
			index ++;
			
			yield return new WaitForSeconds(0.2f);
		}
	}
	
	IEnumerator TweenLetters()
	{
		List<GameObject> currentlyTweening = new List<GameObject>();
		
		while(true)
		{
			for(int i = 0; i < 5; i ++)
			{
				var randomIndex = labels.GetRandomIndex();
				
				if(currentlyTweening.Contains(labels[randomIndex].gameObject) && labels[randomIndex].alpha > 0f)
				{
					currentlyTweening.Add(null);
					continue;
				}
				else
				{
					currentlyTweening.Add(labels[randomIndex].gameObject);
					TweenAlpha.Begin(currentlyTweening[i], 0.5f, 0.2f);
				}
			}
			
			yield return new WaitForSeconds(0.5f);
			
			for(int i = 0; i < 5; i ++)
			{
				if(currentlyTweening[i] != null)
				{
					TweenAlpha.Begin(currentlyTweening[i], 0.5f, 0f);
				}
			}
			
			currentlyTweening.Clear();
			
		}
	}
}
