// Stand-in for NGUI's UIWidget: a rectangle of the UI with a size, pivot, depth and colour.
using UnityEngine;

/// <summary>
/// Base of everything drawn by the UI. Keeps its state (size, pivot, depth, colour, alpha); nothing
/// is drawn.
/// </summary>
public class UIWidget : UIRect
{
	public enum Pivot
	{
		TopLeft,
		Top,
		TopRight,
		Left,
		Center,
		Right,
		BottomLeft,
		Bottom,
		BottomRight,
	}

	Color mColor = Color.white;
	Pivot mPivot = Pivot.Center;
	int mWidth = 100;
	int mHeight = 100;
	int mDepth = 0;
	UIPanel mPanel;
	UIGeometry mGeometry = new UIGeometry();

	/// <summary>Keeps a BoxCollider on the object the size of the widget.</summary>
	public bool autoResizeBoxCollider = false;

	public Color color
	{
		get { return mColor; }
		set { mColor = value; }
	}

	public override float alpha
	{
		get { return mColor.a; }
		set { mColor.a = value; }
	}

	public Pivot pivot
	{
		get { return mPivot; }
		set { mPivot = value; }
	}

	/// <summary>Where the pivot lies in the rectangle: (0,0) bottom-left, (1,1) top-right.</summary>
	public Vector2 pivotOffset { get { return NGUIMath.GetPivotOffset(mPivot); } }

	public int depth
	{
		get { return mDepth; }
		set { mDepth = value; }
	}

	public virtual int width
	{
		get { return mWidth; }
		set { mWidth = Mathf.Max(0, value); OnSizeChanged(); }
	}

	public virtual int height
	{
		get { return mHeight; }
		set { mHeight = Mathf.Max(0, value); OnSizeChanged(); }
	}

	public void SetDimensions(int w, int h)
	{
		mWidth = Mathf.Max(0, w);
		mHeight = Mathf.Max(0, h);
		OnSizeChanged();
	}

	void OnSizeChanged()
	{
		if (autoResizeBoxCollider) ResizeCollider();
	}

	public Vector2 localSize { get { return new Vector2(mWidth, mHeight); } }

	/// <summary>Bottom-left, top-left, top-right, bottom-right, in the widget's own space.</summary>
	public Vector3[] localCorners
	{
		get {
			Vector2 offset = pivotOffset;
			float x0 = -offset.x * mWidth;
			float y0 = -offset.y * mHeight;
			float x1 = x0 + mWidth;
			float y1 = y0 + mHeight;
			return new Vector3[] {
				new Vector3(x0, y0, 0f),
				new Vector3(x0, y1, 0f),
				new Vector3(x1, y1, 0f),
				new Vector3(x1, y0, 0f),
			};
		}
	}

	public override Vector3[] worldCorners
	{
		get {
			Vector3[] corners = localCorners;
			for (int i = 0; i < 4; ++i) corners[i] = transform.TransformPoint(corners[i]);
			return corners;
		}
	}

	public Vector3 localCenter
	{
		get {
			Vector3[] c = localCorners;
			return Vector3.Lerp(c[0], c[2], 0.5f);
		}
	}

	public Vector3 worldCenter { get { return transform.TransformPoint(localCenter); } }

	/// <summary>The panel the widget belongs to: the nearest UIPanel on it or above it.</summary>
	public UIPanel panel
	{
		get {
			if (mPanel == null) mPanel = NGUITools.FindInParents<UIPanel>(gameObject);
			return mPanel;
		}
		set { mPanel = value; }
	}

	/// <summary>The widget's panel, added to the widget's parent (or the widget) if there is none.</summary>
	public UIPanel CreatePanel()
	{
		if (panel == null) {
			GameObject host = transform.parent != null ? transform.parent.gameObject : gameObject;
			mPanel = host.AddComponent<UIPanel>();
		}
		return mPanel;
	}

	public override void ParentHasChanged()
	{
		mPanel = null;
	}

	/// <summary>The vertices, uvs and colours the widget would draw; kept, not drawn.</summary>
	public UIGeometry geometry { get { return mGeometry; } }

	/// <summary>The widget's rectangle in its own space.</summary>
	public Bounds CalculateBounds()
	{
		Vector3[] c = localCorners;
		Bounds b = new Bounds(c[0], Vector3.zero);
		b.Encapsulate(c[2]);
		return b;
	}

	/// <summary>The widget's rectangle in the space of relativeParent.</summary>
	public Bounds CalculateBounds(Transform relativeParent)
	{
		if (relativeParent == null) return CalculateBounds();
		Vector3[] c = worldCorners;
		Bounds b = new Bounds(relativeParent.InverseTransformPoint(c[0]), Vector3.zero);
		for (int i = 1; i < 4; ++i) b.Encapsulate(relativeParent.InverseTransformPoint(c[i]));
		return b;
	}

	/// <summary>Sets the object's BoxCollider to the widget's rectangle.</summary>
	public void ResizeCollider()
	{
		BoxCollider box = GetComponent<BoxCollider>();
		if (box == null) return;
		Vector3 center = localCenter;
		box.center = new Vector3(center.x, center.y, box.center.z);
		box.size = new Vector3(mWidth, mHeight, box.size.z);
	}

	/// <summary>Sets the size to what the content asks for (the sprite's or texture's own size).</summary>
	public virtual void MakePixelPerfect()
	{
		Vector3 pos = transform.localPosition;
		pos.x = Mathf.RoundToInt(pos.x);
		pos.y = Mathf.RoundToInt(pos.y);
		transform.localPosition = pos;
	}

	protected override void OnAnchor()
	{
		Vector3[] c = localCorners;
		Vector3 pos = transform.localPosition;
		Vector3 scale = transform.localScale;
		float left = pos.x + c[0].x * scale.x;
		float bottom = pos.y + c[0].y * scale.y;
		float right = pos.x + c[2].x * scale.x;
		float top = pos.y + c[2].y * scale.y;

		left = AnchorEdge(leftAnchor, true, left);
		right = AnchorEdge(rightAnchor, true, right);
		bottom = AnchorEdge(bottomAnchor, false, bottom);
		top = AnchorEdge(topAnchor, false, top);

		Vector2 offset = pivotOffset;
		float sx = scale.x != 0f ? scale.x : 1f;
		float sy = scale.y != 0f ? scale.y : 1f;
		mWidth = Mathf.Max(0, Mathf.RoundToInt((right - left) / sx));
		mHeight = Mathf.Max(0, Mathf.RoundToInt((top - bottom) / sy));
		pos.x = Mathf.Lerp(left, right, offset.x);
		pos.y = Mathf.Lerp(bottom, top, offset.y);
		transform.localPosition = pos;
		OnSizeChanged();
	}

	protected virtual void Start()
	{
		if (autoResizeBoxCollider) ResizeCollider();
	}
}
