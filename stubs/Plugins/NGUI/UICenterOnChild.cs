// Stand-in for NGUI's UICenterOnChild: brings a child of a scroll view to the middle of its window.
using UnityEngine;

/// <summary>
/// On the content of a scroll view: CenterOn springs the scroll view so the child sits in the middle
/// of the panel's window.
/// </summary>
public class UICenterOnChild : MonoBehaviour
{
	public float springStrength = 8f;
	public SpringPanel.OnFinished onFinished;

	/// <summary>Springs the scroll view so target is in the middle of the window.</summary>
	public void CenterOn(Transform target)
	{
		UIScrollView scrollView = NGUITools.FindInParents<UIScrollView>(gameObject);
		if (target == null || scrollView == null || scrollView.panel == null) return;
		UIPanel panel = scrollView.panel;
		Transform panelTrans = panel.transform;

		Vector4 clip = panel.finalClipRegion;
		Vector3 center = new Vector3(clip.x, clip.y, 0f);
		Vector3 targetPos = panelTrans.InverseTransformPoint(target.position);
		Vector3 offset = targetPos - center;
		if (!scrollView.canMoveHorizontally) offset.x = 0f;
		if (!scrollView.canMoveVertically) offset.y = 0f;
		offset.z = 0f;

		SpringPanel sp = SpringPanel.Begin(panel.gameObject, panelTrans.localPosition - offset, springStrength);
		sp.onFinished = onFinished;
	}
}
