/*
 * Scrolls the UVs of a UITexture or UISprite on the same object at scrollSpeed units per second.
 * Awake removes this component when neither is present, and can randomize the start offset on any
 * axis that moves. Update adds this frame's step to the running offset and wraps or clamps it
 * through CapOrLoop. It then writes the offset into the texture's uvRect, or shifts every sprite
 * UV by the same step.
 */
using UnityEngine;

public class AnimateUVs : MonoBehaviour 
{
	public Vector2 scrollSpeed;
	public bool loop;
	public bool randomizeStartPosition;
	
	private UITexture myTexture;
	private UISprite _sprite;
	private Vector2 currentOffset;
	private Vector2 frameOffset;
	// Use this for initialization
	void Awake () 
	{
		myTexture = GetComponent<UITexture>();
		_sprite = GetComponent<UISprite>();
		
		if(myTexture == null && _sprite == null)
		{
			// Destroy(this) removes only this component; the GameObject stays.
			Destroy(this);
			return;
		}
		
		if(randomizeStartPosition)
		{
			if(scrollSpeed.x != 0.0f)
			{
				currentOffset.x = Random.value;
			}
			if(scrollSpeed.y != 0.0f)
			{
				currentOffset.y = Random.value;
			}
		}
	}
	
	// Update is called once per frame
	void Update () 
	{
		frameOffset = scrollSpeed * Time.deltaTime;
		currentOffset += frameOffset;
		
		currentOffset.x = CapOrLoop(currentOffset.x);
		currentOffset.y = CapOrLoop(currentOffset.y);
		
		if(myTexture != null)
		{
			Rect uvRect = myTexture.uvRect;
			uvRect.x = currentOffset.x;
			uvRect.y = currentOffset.y;
		
			myTexture.uvRect = uvRect;
		}
		if(_sprite != null)
		{
			// Shifts the sprite's current geometry UVs by this frame's offset.
			_sprite.geometry.uvs = MoveUVs(_sprite);
		}
	}
	
	BetterList<Vector2> MoveUVs(UISprite sprite)
	{
		BetterList<Vector2> uv = sprite.geometry.uvs;
		
		for(int i = 0; i < uv.size; i++)
		{
			Vector2 point = uv[i];
			
			point.x = CapOrLoop(point.x + frameOffset.x);
			point.y = CapOrLoop(point.y + frameOffset.y);
			
			uv[i] = point;
		}
		
		return uv; 
	}
	
	/// <summary>
	/// Only the upper bound is checked. With loop on, 1.25 becomes 0.25; with loop off it stays at
	/// 1. Values below zero, from negative speeds, pass through unchanged.
	/// </summary>
	float CapOrLoop(float f)
	{
		if(f >= 1.0f)
		{
			if(loop)
			{
				f--;
			}
			else
			{
				f = 1.0f;
			}
		}
		
		return f;
	}
}
