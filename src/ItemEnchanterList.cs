/*
 * Drives one slot in the shop's scrolling item grid. Awake caches the required UIDragScrollView,
 * and SetScrollParent then points it at the grid's scroll view; calling it before Awake has run
 * would find the field unset. Start makes the item sprite pixel-perfect. TweenBgColor flashes the
 * background, and ControllerClick passes controller selection on to the wide shop screen.
 */
using UnityEngine;

[RequireComponent(typeof(UIDragScrollView))]
public class ItemEnchanterList : MonoBehaviour 
{
	public string itemName;
	public string itemGameLibraryName;
	public string itemDescription;
	public UISprite itemSprite;
	public string itemPrice;
	public string itemLevel;

	public UISprite background;
	public UISprite primaryEffect;
	public UILabel price;
	public UILabel count;
	/// <summary>
	/// The slot's place in the shop grid, in the order the slots were made.
	/// </summary>
	[HideInInspector]
	public int index;

    private UIDragScrollView _scrollView;
	
	void Awake()
	{
        // RequireComponent makes sure this component exists, so the cached reference is set before
        // SetScrollParent uses it.
        _scrollView = GetComponent<UIDragScrollView>();
	}

    public void SetScrollParent(UIScrollView parent)
    {
        _scrollView.scrollView = parent;
	}
	
	void Start () 
	{
		PixelPerfect();
	}
	
	void PixelPerfect () 
	{
		itemSprite.MakePixelPerfect();
		// MakePixelPerfect sizes the sprite to its art, and the scale is then reset to one so no
		// inherited scale distorts it.
		itemSprite.transform.localScale = Vector3.one;
	}
	
	void TweenBgColor()
	{
		// The first tween moves toward the yellow tint over 0.3 s. The second starts after that
		// 0.3 s delay and fades back to white over 3 s. Both call TweenValue by name each update.
		iTween.ValueTo(gameObject, iTween.Hash( "from", 0, "to", 1,  "time", 0.3f,          "easetype", iTween.EaseType.easeOutExpo, "onupdate", "TweenValue"));
		iTween.ValueTo(gameObject, iTween.Hash( "from", 1, "to", 0,  "delay", 0.3f, "time", 3.0f,          "easetype", iTween.EaseType.easeOutExpo, "onupdate", "TweenValue"));
	}

	void TweenValue(float value)
	{
		background.color = Color.Lerp( Color.white, new Color( 1.0f, 0.9f, 0.4f ), value );
	}

    public void ControllerClick()
    {
        NewShopScreenWide screen = ScreenHelper.Instance.GetScreen<NewShopScreenWide>("Panel-NewShopWide");
        // The call is passed on only when the shop screen exists and is active in the hierarchy.
        if (screen != null && screen.gameObject.activeInHierarchy)
            screen.SelectControllerPosition();
    }
}
