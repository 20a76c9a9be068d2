// Stand-in for NGUI's UIPanel: a group of widgets with its own depth, alpha and clipping.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Collects the widgets below it. Keeps alpha, depth and the clip region; a panel with clipping
/// covers its clip region, one without covers the screen.
/// </summary>
public class UIPanel : UIRect
{
	/// <summary>Every enabled panel.</summary>
	public static List<UIPanel> list = new List<UIPanel>();

	float mAlpha = 1f;
	int mDepth = 0;
	UIDrawCall.Clipping mClipping = UIDrawCall.Clipping.None;
	Vector4 mClipRange = new Vector4(0f, 0f, 300f, 200f);
	Vector2 mClipOffset = Vector2.zero;

	public override float alpha
	{
		get { return mAlpha; }
		set { mAlpha = Mathf.Clamp01(value); }
	}

	public int depth
	{
		get { return mDepth; }
		set { mDepth = value; }
	}

	public UIDrawCall.Clipping clipping
	{
		get { return mClipping; }
		set { mClipping = value; }
	}

	/// <summary>The clip rectangle before the offset: center (x, y), size (z, w).</summary>
	public Vector4 baseClipRegion
	{
		get { return mClipRange; }
		set { mClipRange = value; }
	}

	/// <summary>Shift of the clip rectangle (scroll views move it opposite to the content).</summary>
	public Vector2 clipOffset
	{
		get { return mClipOffset; }
		set { mClipOffset = value; }
	}

	/// <summary>The clip rectangle with its offset: center (x, y), size (z, w).</summary>
	public Vector4 finalClipRegion
	{
		get {
			if (mClipping == UIDrawCall.Clipping.None) {
				Vector2 size = GetViewSize();
				return new Vector4(0f, 0f, size.x, size.y);
			}
			return new Vector4(mClipRange.x + mClipOffset.x, mClipRange.y + mClipOffset.y, mClipRange.z, mClipRange.w);
		}
	}

	/// <summary>The size of what the panel shows: the clip size, or the screen's.</summary>
	public Vector2 GetViewSize()
	{
		if (mClipping != UIDrawCall.Clipping.None) return new Vector2(mClipRange.z, mClipRange.w);
		UIRoot root = NGUITools.FindInParents<UIRoot>(gameObject);
		if (root != null) {
			float h = root.activeHeight;
			float aspect = Screen.height > 0 ? (float)Screen.width / Screen.height : 1f;
			return new Vector2(h * aspect, h);
		}
		return new Vector2(Screen.width, Screen.height);
	}

	public float width { get { return GetViewSize().x; } }
	public float height { get { return GetViewSize().y; } }

	public override Vector3[] worldCorners
	{
		get {
			if (mClipping == UIDrawCall.Clipping.None) {
				Camera cam = NGUITools.FindCameraForLayer(gameObject.layer);
				if (cam != null) return NGUITools.GetWorldCorners(cam);
			}
			Vector4 clip = finalClipRegion;
			float x0 = clip.x - 0.5f * clip.z;
			float y0 = clip.y - 0.5f * clip.w;
			float x1 = x0 + clip.z;
			float y1 = y0 + clip.w;
			return new Vector3[] {
				transform.TransformPoint(new Vector3(x0, y0, 0f)),
				transform.TransformPoint(new Vector3(x0, y1, 0f)),
				transform.TransformPoint(new Vector3(x1, y1, 0f)),
				transform.TransformPoint(new Vector3(x1, y0, 0f)),
			};
		}
	}

	protected override void OnAnchor()
	{
		if (mClipping == UIDrawCall.Clipping.None) return;
		Vector3 pos = transform.localPosition;
		float left = pos.x + mClipRange.x + mClipOffset.x - 0.5f * mClipRange.z;
		float right = left + mClipRange.z;
		float bottom = pos.y + mClipRange.y + mClipOffset.y - 0.5f * mClipRange.w;
		float top = bottom + mClipRange.w;
		left = AnchorEdge(leftAnchor, true, left);
		right = AnchorEdge(rightAnchor, true, right);
		bottom = AnchorEdge(bottomAnchor, false, bottom);
		top = AnchorEdge(topAnchor, false, top);
		mClipRange = new Vector4(0.5f * (left + right) - pos.x - mClipOffset.x, 0.5f * (bottom + top) - pos.y - mClipOffset.y,
			right - left, top - bottom);
	}

	/// <summary>Tells the panel its widgets changed; nothing is drawn, so there is nothing to do.</summary>
	public void Refresh() { }

	protected virtual void OnEnable()
	{
		if (!list.Contains(this)) list.Add(this);
	}

	protected virtual void OnDisable()
	{
		list.Remove(this);
	}
}
