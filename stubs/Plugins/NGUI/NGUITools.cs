// Stand-in for NGUI's NGUITools: helpers to build and change UI hierarchies.
using UnityEngine;

/// <summary>
/// Helpers the scripts call: adding children and components, activating, depths, colliders,
/// cameras and (silent) sounds.
/// </summary>
public static class NGUITools
{
	/// <summary>No sound is played here; returns null.</summary>
	public static AudioSource PlaySound(AudioClip clip) { return PlaySound(clip, 1f, 1f); }
	public static AudioSource PlaySound(AudioClip clip, float volume) { return PlaySound(clip, volume, 1f); }
	public static AudioSource PlaySound(AudioClip clip, float volume, float pitch) { return null; }

	/// <summary>A new empty child of parent, at its origin, on its layer.</summary>
	public static GameObject AddChild(GameObject parent)
	{
		GameObject go = new GameObject();
		Attach(go, parent);
		return go;
	}

	/// <summary>A copy of prefab as a child of parent, at its origin, on its layer.</summary>
	public static GameObject AddChild(GameObject parent, GameObject prefab)
	{
		GameObject go = Object.Instantiate(prefab);
		if (prefab != null) go.name = prefab.name;
		Attach(go, parent);
		return go;
	}

	/// <summary>A new child of parent holding a T, named after T.</summary>
	public static T AddChild<T>(GameObject parent) where T : Component
	{
		GameObject go = AddChild(parent);
		go.name = typeof(T).Name;
		return go.AddComponent<T>();
	}

	static void Attach(GameObject go, GameObject parent)
	{
		if (parent == null) return;
		Transform t = go.transform;
		t.parent = parent.transform;
		t.localPosition = Vector3.zero;
		t.localRotation = Quaternion.identity;
		t.localScale = Vector3.one;
		go.layer = parent.layer;
	}

	/// <summary>The object's T, added if it has none.</summary>
	public static T AddMissingComponent<T>(this GameObject go) where T : Component
	{
		T comp = go.GetComponent<T>();
		if (comp == null) comp = go.AddComponent<T>();
		return comp;
	}

	/// <summary>A new child sprite of go showing spriteName from atlas, drawn above go's other widgets.</summary>
	public static UISprite AddSprite(GameObject go, UIAtlas atlas, string spriteName)
	{
		UISprite sprite = AddChild<UISprite>(go);
		sprite.name = "Sprite";
		sprite.depth = CalculateNextDepth(go);
		sprite.atlas = atlas;
		sprite.spriteName = spriteName;
		return sprite;
	}

	/// <summary>One more than the highest widget depth in go and its children.</summary>
	public static int CalculateNextDepth(GameObject go)
	{
		int depth = -1;
		foreach (UIWidget w in go.GetComponentsInChildren<UIWidget>())
			depth = Mathf.Max(depth, w.depth);
		return depth + 1;
	}

	/// <summary>
	/// Raises (or lowers) the depth of go's panels by adjustment, or of its widgets if it has no panel.
	/// Returns 1 if panels were changed, 2 if widgets were, 0 if none.
	/// </summary>
	public static int AdjustDepth(GameObject go, int adjustment)
	{
		if (go == null) return 0;
		if (go.GetComponent<UIPanel>() != null) {
			foreach (UIPanel p in go.GetComponentsInChildren<UIPanel>(true))
				p.depth = p.depth + adjustment;
			return 1;
		}
		UIWidget[] widgets = go.GetComponentsInChildren<UIWidget>(true);
		foreach (UIWidget w in widgets)
			w.depth = w.depth + adjustment;
		return widgets.Length > 0 ? 2 : 0;
	}

	/// <summary>Tells go's widgets their parent changed (so they look for their panel again).</summary>
	public static void MarkParentAsChanged(GameObject go)
	{
		if (go == null) return;
		foreach (UIRect rect in go.GetComponentsInChildren<UIRect>())
			rect.ParentHasChanged();
	}

	public static void SetActive(GameObject go, bool state)
	{
		if (go != null) go.SetActive(state);
	}

	public static void SetActive(GameObject go, bool state, bool compatibilityMode)
	{
		SetActive(go, state);
	}

	/// <summary>Activates or deactivates each direct child of go.</summary>
	public static void SetActiveChildren(GameObject go, bool state)
	{
		if (go == null) return;
		Transform t = go.transform;
		for (int i = 0; i < t.childCount; ++i)
			t.GetChild(i).gameObject.SetActive(state);
	}

	public static bool GetActive(GameObject go)
	{
		return go != null && go.activeInHierarchy;
	}

	public static bool GetActive(Behaviour mb)
	{
		return mb != null && mb.enabled && mb.gameObject.activeInHierarchy;
	}

	/// <summary>Destroys the object (Object.Destroy); null is ignored.</summary>
	public static void Destroy(Object obj)
	{
		if (obj != null) Object.Destroy(obj);
	}

	public static void DestroyImmediate(Object obj)
	{
		if (obj != null) Object.DestroyImmediate(obj);
	}

	/// <summary>The nearest T on go or above it, or null.</summary>
	public static T FindInParents<T>(GameObject go) where T : Component
	{
		if (go == null) return null;
		for (Transform t = go.transform; t != null; t = t.parent) {
			T comp = t.GetComponent<T>();
			if (comp != null) return comp;
		}
		return null;
	}

	public static T FindInParents<T>(Transform trans) where T : Component
	{
		return trans != null ? FindInParents<T>(trans.gameObject) : null;
	}

	/// <summary>The camera drawing the layer: a UI camera first, else any camera, else the main one.</summary>
	public static Camera FindCameraForLayer(int layer)
	{
		int mask = 1 << layer;
		for (int i = 0; i < UICamera.list.size; ++i) {
			Camera cam = UICamera.list[i].cachedCamera;
			if (cam != null && (cam.cullingMask & mask) != 0) return cam;
		}
		Camera main = Camera.main;
		if (main != null && (main.cullingMask & mask) != 0) return main;
		foreach (Camera cam in Camera.allCameras)
			if (cam != null && (cam.cullingMask & mask) != 0) return cam;
		return main;
	}

	/// <summary>The corners of what the camera sees: bottom-left, top-left, top-right, bottom-right.</summary>
	public static Vector3[] GetWorldCorners(Camera cam)
	{
		float depth = cam.orthographic ? Mathf.Lerp(cam.nearClipPlane, cam.farClipPlane, 0.5f) : cam.nearClipPlane + 1f;
		return GetWorldCorners(cam, depth);
	}

	/// <summary>The corners of what the camera sees at depth from it.</summary>
	public static Vector3[] GetWorldCorners(Camera cam, float depth)
	{
		return new Vector3[] {
			cam.ViewportToWorldPoint(new Vector3(0f, 0f, depth)),
			cam.ViewportToWorldPoint(new Vector3(0f, 1f, depth)),
			cam.ViewportToWorldPoint(new Vector3(1f, 1f, depth)),
			cam.ViewportToWorldPoint(new Vector3(1f, 0f, depth)),
		};
	}

	/// <summary>Sizes the object's BoxCollider to its widgets (inactive ones too if considerInactive).</summary>
	public static void UpdateWidgetCollider(GameObject go)
	{
		UpdateWidgetCollider(go, false);
	}

	public static void UpdateWidgetCollider(GameObject go, bool considerInactive)
	{
		if (go == null) return;
		BoxCollider box = go.GetComponent<BoxCollider>();
		if (box != null) UpdateWidgetCollider(box, considerInactive);
	}

	public static void UpdateWidgetCollider(BoxCollider box, bool considerInactive)
	{
		if (box == null) return;
		GameObject go = box.gameObject;
		UIWidget w = go.GetComponent<UIWidget>();
		Bounds b = w != null ? w.CalculateBounds() : NGUIMath.CalculateRelativeWidgetBounds(go.transform, go.transform, considerInactive);
		box.center = b.center;
		box.size = new Vector3(b.size.x, b.size.y, 0f);
	}
}
