// Stand-in for NGUI's SpringPanel: glides a scroll view's panel to a position.
using UnityEngine;

/// <summary>
/// Moves the panel's object towards target a little each frame (faster with more strength),
/// shifting the clip offset back so the window stays, then runs onFinished and disables itself.
/// </summary>
public class SpringPanel : MonoBehaviour
{
	public delegate void OnFinished();

	/// <summary>The spring that is finishing.</summary>
	public static SpringPanel current;

	public Vector3 target = Vector3.zero;
	public float strength = 10f;
	public OnFinished onFinished;

	protected virtual void Update()
	{
		Vector3 before = transform.localPosition;
		float t = Mathf.Clamp01(strength * Time.deltaTime);
		Vector3 after = Vector3.Lerp(before, target, t);
		bool done = (after - target).sqrMagnitude < 0.01f;
		if (done) after = target;

		transform.localPosition = after;
		Vector3 moved = after - before;
		UIPanel panel = GetComponent<UIPanel>();
		if (panel != null) {
			Vector2 co = panel.clipOffset;
			co.x -= moved.x;
			co.y -= moved.y;
			panel.clipOffset = co;
		}
		UIScrollView scroll = GetComponent<UIScrollView>();
		if (scroll != null) scroll.UpdateScrollbars(false);

		if (done) {
			enabled = false;
			if (onFinished != null) {
				current = this;
				onFinished();
				current = null;
			}
		}
	}

	/// <summary>Starts (or redirects) the object's spring towards the local position pos.</summary>
	public static SpringPanel Begin(GameObject go, Vector3 pos, float strength)
	{
		SpringPanel sp = go.GetComponent<SpringPanel>();
		if (sp == null) sp = go.AddComponent<SpringPanel>();
		sp.target = pos;
		sp.strength = strength;
		sp.onFinished = null;
		sp.enabled = true;
		return sp;
	}
}
