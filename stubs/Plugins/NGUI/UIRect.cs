// Stand-in for NGUI's UIRect: the common base of widgets and panels (alpha, corners, anchors).
using UnityEngine;

/// <summary>
/// A rectangle of the UI: a widget or a panel. Holds the four edge anchors; UpdateAnchors moves the
/// edges to their targets.
/// </summary>
public abstract class UIRect : MonoBehaviour
{
	/// <summary>
	/// Where one edge sits: at relative (0 = the target's left/bottom edge, 1 = its right/top edge)
	/// of the target's rectangle, plus absolute pixels.
	/// </summary>
	[System.Serializable]
	public class AnchorPoint
	{
		public Transform target;
		public float relative = 0f;
		public int absolute = 0;

		public AnchorPoint() { }
		public AnchorPoint(float relative) { this.relative = relative; }

		public void Set(float relative, float absolute)
		{
			this.relative = relative;
			this.absolute = Mathf.FloorToInt(absolute + 0.5f);
		}

		public void Set(Transform target, float relative, float absolute)
		{
			this.target = target;
			Set(relative, absolute);
		}
	}

	public AnchorPoint leftAnchor = new AnchorPoint();
	public AnchorPoint rightAnchor = new AnchorPoint(1f);
	public AnchorPoint bottomAnchor = new AnchorPoint();
	public AnchorPoint topAnchor = new AnchorPoint(1f);

	public bool isAnchored { get { return isAnchoredHorizontally || isAnchoredVertically; } }
	public bool isAnchoredHorizontally { get { return leftAnchor.target != null || rightAnchor.target != null; } }
	public bool isAnchoredVertically { get { return bottomAnchor.target != null || topAnchor.target != null; } }

	bool mAnchorsPending = true;

	/// <summary>The UIRoot above the rectangle, or null.</summary>
	public UIRoot root { get { return NGUITools.FindInParents<UIRoot>(gameObject); } }
	public Transform cachedTransform { get { return transform; } }

	/// <summary>Opacity, 0 to 1.</summary>
	public abstract float alpha { get; set; }

	/// <summary>Bottom-left, top-left, top-right, bottom-right, in world space.</summary>
	public abstract Vector3[] worldCorners { get; }

	/// <summary>Anchors all four edges to the object, with no offsets (same rectangle as the target).</summary>
	public void SetAnchor(GameObject go)
	{
		SetAnchor(go != null ? go.transform : null);
	}

	public void SetAnchor(Transform t)
	{
		leftAnchor.Set(t, 0f, 0f);
		rightAnchor.Set(t, 1f, 0f);
		bottomAnchor.Set(t, 0f, 0f);
		topAnchor.Set(t, 1f, 0f);
		UpdateAnchors();
	}

	/// <summary>Anchors all four edges to the object's edges, each moved by its pixel offset.</summary>
	public void SetAnchor(GameObject go, int left, int bottom, int right, int top)
	{
		Transform t = go != null ? go.transform : null;
		leftAnchor.Set(t, 0f, left);
		rightAnchor.Set(t, 1f, right);
		bottomAnchor.Set(t, 0f, bottom);
		topAnchor.Set(t, 1f, top);
		UpdateAnchors();
	}

	public void ResetAnchors() { }

	public void ResetAndUpdateAnchors()
	{
		ResetAnchors();
		UpdateAnchors();
	}

	/// <summary>Moves the anchored edges to where their targets are now.</summary>
	public void UpdateAnchors()
	{
		if (isAnchored) OnAnchor();
	}

	/// <summary>Each frame (and when called): applies the anchors once, after the rectangle starts.</summary>
	public void Update()
	{
		if (!mAnchorsPending) return;
		mAnchorsPending = false;
		UpdateAnchors();
	}

	/// <summary>Applies the anchors; widgets and panels do it their own way.</summary>
	protected virtual void OnAnchor() { }

	/// <summary>
	/// The target's rectangle as (left, bottom, right, top) in the space of this object's parent, or
	/// false if the target has no rectangle (no widget, panel or camera).
	/// </summary>
	protected bool GetTargetEdges(Transform target, out float left, out float bottom, out float right, out float top)
	{
		left = bottom = right = top = 0f;
		if (target == null) return false;
		Vector3[] corners = null;
		UIRect rect = target.GetComponent<UIRect>();
		if (rect != null) corners = rect.worldCorners;
		else {
			Camera cam = target.GetComponent<Camera>();
			if (cam != null) corners = NGUITools.GetWorldCorners(cam);
		}
		if (corners == null) return false;

		Transform parent = transform.parent;
		Vector3 bl = parent != null ? parent.InverseTransformPoint(corners[0]) : corners[0];
		Vector3 tr = parent != null ? parent.InverseTransformPoint(corners[2]) : corners[2];
		left = bl.x;
		bottom = bl.y;
		right = tr.x;
		top = tr.y;
		return true;
	}

	/// <summary>Where an anchored edge falls, or the fallback if its target has no rectangle.</summary>
	protected float AnchorEdge(AnchorPoint anchor, bool horizontal, float fallback)
	{
		float l, b, r, t;
		if (!GetTargetEdges(anchor.target, out l, out b, out r, out t)) return fallback;
		return horizontal ? Mathf.Lerp(l, r, anchor.relative) + anchor.absolute
			: Mathf.Lerp(b, t, anchor.relative) + anchor.absolute;
	}

	/// <summary>Tells the rectangle its parent changed (widgets look for their panel again).</summary>
	public virtual void ParentHasChanged() { }
}
