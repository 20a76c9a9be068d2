/*
 * Snapshots a transform's position, rotation and scale into a plain holder and writes them back,
 * in world or local space. Scale is localScale in both modes, so a world save restored under
 * another parent may change its world size.
 */
using UnityEngine;

/// <summary>
/// Plain holder; the same fields hold world or local values, depending on which Save method filled
/// them.
/// </summary>
public class StoreTransform
{
	public Vector3 position;
	public Quaternion rotation;
	public Vector3 localScale;
}

public static class TransformSerializationExtension
{
	public static StoreTransform SaveWorld(this Transform aTransform)
	{
		StoreTransform store = new StoreTransform();
		store.position = aTransform.position;
		store.rotation = aTransform.rotation;
		store.localScale = aTransform.localScale;
		
		return store;
	}
	
	public static void LoadWorld(this Transform aTransform, StoreTransform aData)
	{
		aTransform.position = aData.position;
		aTransform.rotation = aData.rotation;
		aTransform.localScale = aData.localScale;
	}
	
	public static StoreTransform SaveLocal(this Transform aTransform)
	{
		StoreTransform store = new StoreTransform();
		store.position = aTransform.localPosition;
		store.rotation = aTransform.localRotation;
		store.localScale = aTransform.localScale;
		
		return store;
	}
	
	public static void LoadLocal(this Transform aTransform, StoreTransform aData)
	{
		aTransform.localPosition = aData.position;
		aTransform.localRotation = aData.rotation;
		aTransform.localScale = aData.localScale;
	}
}
