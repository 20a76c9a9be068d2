using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Keeps finished copies of a prefab for reuse instead of destroying and instantiating them again.
/// A prefab gets a pool with CreatePool; Spawn then takes a waiting copy (or makes one), and Recycle
/// puts a spawned copy back. A copy that was destroyed from outside is forgotten. Without a pool,
/// Spawn instantiates and Recycle destroys.
/// </summary>
public static class ObjectPool
{
	#region Private Variables
	// Waiting (inactive) copies per prefab.
	private static Dictionary<GameObject, List<GameObject>> _pooled = new Dictionary<GameObject, List<GameObject>>();
	// The prefab of every copy that is out.
	private static Dictionary<GameObject, GameObject> _spawned = new Dictionary<GameObject, GameObject>();
	#endregion

	/// <summary>
	/// Makes the pool of this prefab with initialPoolSize waiting copies; an existing pool is kept.
	/// </summary>
	public static void CreatePool(GameObject prefab, int initialPoolSize)
	{
		if (prefab == null || _pooled.ContainsKey(prefab))
			return;

		List<GameObject> list = new List<GameObject>();
		_pooled.Add(prefab, list);
		for (int i = 0; i < initialPoolSize; i++)
		{
			list.Add(MakeWaitingCopy(prefab));
		}
	}

	/// <summary>
	/// Position and rotation are local to the parent (to the world without one).
	/// </summary>
	public static GameObject Spawn(GameObject prefab, Transform parent, Vector3 position, Quaternion rotation)
	{
		List<GameObject> list;
		if (!_pooled.TryGetValue(prefab, out list))
		{
			// No pool: a plain copy that is not tracked.
			GameObject copy = Object.Instantiate(prefab);
			Place(copy, parent, position, rotation);
			return copy;
		}

		GameObject obj = null;
		while (list.Count > 0 && obj == null)
		{
			obj = list[list.Count - 1];
			list.RemoveAt(list.Count - 1);
		}
		if (obj == null)
			obj = Object.Instantiate(prefab);

		Place(obj, parent, position, rotation);
		obj.SetActive(true);
		_spawned[obj] = prefab;
		return obj;
	}

	/// <summary>
	/// Puts a spawned copy back into its pool, inactive and without a parent; an object that was
	/// not spawned from a pool is destroyed.
	/// </summary>
	public static void Recycle(GameObject obj)
	{
		if (obj == null)
			return;

		GameObject prefab;
		if (_spawned.TryGetValue(obj, out prefab))
		{
			_spawned.Remove(obj);
			obj.SetActive(false);
			obj.transform.parent = null;
			_pooled[prefab].Add(obj);
		}
		else
		{
			Object.Destroy(obj);
		}
	}

	/// <summary>
	/// Recycles every spawned copy of this prefab.
	/// </summary>
	public static void RecycleAll(GameObject prefab)
	{
		foreach (GameObject obj in GetSpawned(prefab, null, false))
		{
			Recycle(obj);
		}
	}

	/// <summary>
	/// Makes sure the pool has at least count waiting copies (making the pool if needed).
	/// </summary>
	public static void Reuse(GameObject prefab, int count)
	{
		CreatePool(prefab, 0);
		List<GameObject> list = _pooled[prefab];
		list.RemoveAll(x => x == null);
		while (list.Count < count)
		{
			list.Add(MakeWaitingCopy(prefab));
		}
	}

	public static int CountPooled(GameObject prefab)
	{
		List<GameObject> list;
		if (!_pooled.TryGetValue(prefab, out list))
			return 0;
		list.RemoveAll(x => x == null);
		return list.Count;
	}

	public static int CountSpawned(GameObject prefab)
	{
		return GetSpawned(prefab, null, false).Count;
	}

	/// <summary>
	/// The spawned copies of this prefab, in list (cleared first unless appendList) or a new list.
	/// </summary>
	public static List<GameObject> GetSpawned(GameObject prefab, List<GameObject> list, bool appendList)
	{
		list = PrepareList(list, appendList);
		ForgetDestroyed();
		foreach (KeyValuePair<GameObject, GameObject> pair in _spawned)
		{
			if (pair.Value == prefab)
				list.Add(pair.Key);
		}
		return list;
	}

	/// <summary>
	/// The waiting copies of this prefab, in list (cleared first unless appendList) or a new list.
	/// </summary>
	public static List<GameObject> GetPooled(GameObject prefab, List<GameObject> list, bool appendList)
	{
		list = PrepareList(list, appendList);
		List<GameObject> pooled;
		if (_pooled.TryGetValue(prefab, out pooled))
		{
			pooled.RemoveAll(x => x == null);
			list.AddRange(pooled);
		}
		return list;
	}

	#region Helpers
	private static GameObject MakeWaitingCopy(GameObject prefab)
	{
		GameObject obj = Object.Instantiate(prefab);
		obj.SetActive(false);
		return obj;
	}

	private static void Place(GameObject obj, Transform parent, Vector3 position, Quaternion rotation)
	{
		Transform t = obj.transform;
		t.parent = parent;
		t.localPosition = position;
		t.localRotation = rotation;
	}

	private static List<GameObject> PrepareList(List<GameObject> list, bool appendList)
	{
		if (list == null)
			return new List<GameObject>();
		if (!appendList)
			list.Clear();
		return list;
	}

	// Copies destroyed from outside (by Destroy or a scene change) compare equal to null.
	private static void ForgetDestroyed()
	{
		List<GameObject> dead = new List<GameObject>();
		foreach (GameObject obj in _spawned.Keys)
		{
			if (obj == null)
				dead.Add(obj);
		}
		foreach (GameObject obj in dead)
		{
			_spawned.Remove(obj);
		}
	}
	#endregion
}
