/*
 * Lays out one magazine article row. SetArticle fills the labels and styles the unlock button by
 * unlock state. Each frame, Update resizes the row to fit its contents.
 */
using UnityEngine;

public class TORVATRA_MagContentItem : MonoBehaviour {
	public UIWidget contentArea;
	public UILabel title;
	public UILabel subtitle;
	public UILabel description;
	public UILabel unlockButtonLabel;
	public UISprite image;
	public UISprite unlockButton;
	public UIAtlas interfaceAtlas;
	public UIAtlas magazineAtlas;
	
	private System.Action unlockDelegate;
	
	public void Update()
	{
		// Sums child heights plus 30 padding, so 20, 15, 60 and 24 give 149. An anchored widget
		// gets its height from its anchors, so the bottom anchor is moved instead.
		int cHeight = title.height + subtitle.height + description.height + unlockButton.height + 30;
		if (contentArea.isAnchoredVertically)
			contentArea.bottomAnchor.absolute = contentArea.topAnchor.absolute - cHeight;
		else
			contentArea.height = cHeight;
	}
	
	public void SetArticle(MagazineInfo.Article article, System.Action unlockDelegate)
	{
		this.unlockDelegate = unlockDelegate;
		
		title.text = article.Title;
		subtitle.text = Language.Get("ContentType_Subtitle_" + article.contentType, "MagazineContent");
		description.text = article.Description;
		image.spriteName = article.image;
		
		bool unlocked = article.IsUnlocked();
		
		string buttonText; 
		Vector3 pos = unlockButtonLabel.transform.localPosition;
		int padding = 0;
		
		// Unlocked articles get a magazine sprite, a wider label inset and a disabled collider, so
		// the button can no longer be clicked; locked ones show the price.
		if (unlocked) // unlocked!
		{
			unlockButton.atlas = magazineAtlas;
			unlockButton.spriteName = "magazine_unlocked";
			buttonText = article.UnlockedText;
			pos.x = 19;
			padding = 24;
		} else {
			unlockButton.atlas = interfaceAtlas;
			unlockButton.spriteName = "window_button_green";
			buttonText = article.Price_text;
			pos.x = 4;
			padding = 8;
		}
		unlockButtonLabel.text = buttonText;
		unlockButton.width = unlockButtonLabel.width + padding;
		unlockButton.collider.enabled = !unlocked;
		unlockButton.leftAnchor.absolute = 0;
		unlockButton.rightAnchor.absolute = unlockButton.width;
		unlockButton.bottomAnchor.absolute = -29;
		unlockButton.topAnchor.absolute = -5;
		unlockButtonLabel.transform.localPosition = pos;
		
		UIEventListener l = UIEventListener.Get(unlockButton.gameObject);
		// Removing before adding keeps a single handler when SetArticle is called again for the
		// same row.
		l.onClick -= UnlockButtonClick;
		l.onClick += UnlockButtonClick;
	}
	
	private void UnlockButtonClick(GameObject go) {
		if (unlockDelegate != null)
			unlockDelegate();
	}
}
