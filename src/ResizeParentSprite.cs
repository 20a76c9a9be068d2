/*
 * Widens a parent sprite when this object's label grows past a normal width, and recenters an
 * optional parent transform. It reruns on enable and on language change.
 */
using UnityEngine;

public class ResizeParentSprite : MonoBehaviour , OnLanguageChange
{
	public UISprite parentSprite;
	public int normalWidth;
	public int widthMultiplier = 1;
	public Transform parentTransform;
	
	int parentWidth;
	float originalXpos;
	
	void Awake()
	{
		parentWidth = parentSprite.width;
		if( parentTransform != null )
		{
			originalXpos = parentTransform.localPosition.x;
		}
	}
	
	void OnEnable()
	{
		OnLanguageChange();
	}
	
	public void OnLanguageChange()
	{
		UILabel label = this.GetComponent<UILabel>();
		if( label.width > normalWidth )
		{
			// Example: parent width 200, normal width 100, label width 130 and multiplier 2 give a
			// width of 260. The parent then moves by (200 - 260) / 2 = -30.
			parentSprite.width = parentWidth + ( label.width - normalWidth ) * widthMultiplier;
		}
		else
		{
			parentSprite.width = parentWidth;
		}
		
		if( parentTransform != null )
		{
			parentTransform.localPosition = new Vector3( originalXpos + ( parentWidth - parentSprite.width ) / 2f, parentTransform.localPosition.y, parentTransform.localPosition.z );
		}
	}
}
