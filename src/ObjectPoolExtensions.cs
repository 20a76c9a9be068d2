/*
 * Extension methods that let a prefab GameObject call the static ObjectPool operations directly.
 * Each method forwards its arguments and returns ObjectPool's result unchanged.
 */
using UnityEngine;
using System.Collections.Generic;

public static class ObjectPoolExtensions
{
	public static void CreatePool(this GameObject prefab, int initialPoolSize = 0)
	{
		ObjectPool.CreatePool(prefab, initialPoolSize);
	}
	/// <summary>
	/// Missing position and rotation become Vector3.zero and Quaternion.identity before forwarding.
	/// A null parent is passed on as is.
	/// </summary>
	public static GameObject Spawn(this GameObject prefab, Transform parent = null, Vector3? position = null, Quaternion? rotation = null)
	{
		return ObjectPool.Spawn(prefab, parent, position ?? Vector3.zero, rotation ?? Quaternion.identity);
	}
	public static void Recycle(this GameObject obj)
	{
		ObjectPool.Recycle(obj);
	}
	public static void RecycleAll(this GameObject prefab)
	{
		ObjectPool.RecycleAll(prefab);
	}
	public static void Reuse(this GameObject prefab, int count)
	{
		ObjectPool.Reuse(prefab, count);
	}
	public static int CountPooled(this GameObject prefab)
	{
		return ObjectPool.CountPooled(prefab);
	}
	public static int CountSpawned(this GameObject prefab)
	{
		return ObjectPool.CountSpawned(prefab);
	}
	/// <summary>
	/// The list and appendList arguments are forwarded untouched to ObjectPool.GetSpawned.
	/// </summary>
	public static List<GameObject> GetSpawned(this GameObject prefab, List<GameObject> list = null, bool appendList = false)
	{
		return ObjectPool.GetSpawned(prefab, list, appendList);
	}
	public static List<GameObject> GetPooled(this GameObject prefab, List<GameObject> list = null, bool appendList = false)
	{
		return ObjectPool.GetPooled(prefab, list, appendList);
	}
}
