using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Parks tab items, deactivated, under a holder object until ReturnItems moves them to a parent.
/// </summary>
public class JalririaTabHelper {
	public float ScrollPos = 0f;
	public int SelectedIndex = 0;
	private GameObject _itemHolder;
	public JalririaTabHelper(string name) {
		_itemHolder = new GameObject(name);
	}
	
	public void StoreItem(Transform obj) {
		obj.parent = _itemHolder.transform;
		NGUITools.SetActive(obj.gameObject, false);
	}
	
	/// <summary>
	/// Includes inactive objects, so stored, deactivated items are found.
	/// </summary>
	public List<T> GetStored<T> () where T : MonoBehaviour {
		T[] objects = _itemHolder.GetComponentsInChildren<T>(true);
		return new List<T>(objects);
	}
	
	public void ReturnItems(Transform parent) {
		// prevents items from double-disappearing
		if (parent == _itemHolder.transform)
			return;
		Transform[] children = _itemHolder.GetComponentsInChildren<Transform>(true);
		foreach(Transform child in children) {
			// the item holder itself and nested descendants are returned from GetComponentsInChildren;
			// only direct children are moved
			if (child.parent != _itemHolder.transform)
				continue;
			child.parent = parent;
			NGUITools.SetActive(child.gameObject, true);
		}
	}
	
	public void Clear() {
		// iterate through item holder children to destroy all
		foreach(Transform child in _itemHolder.transform) {
			// Destroy is deferred until the frame ends, so the children stay in place while this
			// loop runs.
			GameObject.Destroy(child.gameObject);
		}
	}
	
	/// <summary>
	/// The holder from the constructor is removed only here.
	/// </summary>
	public void Destroy() {
		if (_itemHolder != null) {
			GameObject.Destroy(_itemHolder);
		}
	}
}
