/*
 * Fills a magazine cover: title, subtitle, cover sprite, unlock progress and ads. A white
 * background gets white text, the light progress sprite and black progress text. A dark background
 * restores the title color saved in Awake. Ads are either plain sprites or buttons that open a URL
 * when clicked.
 */
using UnityEngine;

public class TORVATRA_Magazine : MonoBehaviour {
	const string whiteProgressBgSprite = "magazine_progress_light";
	const string darkProgressBgSprite = "magazine_progress_dark";
	
	public UILabel title;
	public UILabel subtitle;
	public UIProgressBar progressBar;
	public UILabel progressLabel;
	public UISprite coverImage;
	
	public UISprite ad1;
	public UISprite ad2;
	public UISprite ad3;
	public JalririaSimpleButton realAd1;
	public JalririaSimpleButton realAd2;
	public JalririaSimpleButton realAd3;
	public JalririaSimpleButton realAd4;
	
	/// <summary>
	/// Static, so it is shared by every magazine instance and holds the title color from the most
	/// recent Awake.
	/// </summary>
	private static Color origTitleColor;
	
	private void Awake()
	{
		origTitleColor = title.color;
	}
	
	public void SetMagInfo(MagazineInfo magInfo, bool whiteBg = false)
	{
		if (whiteBg) {
			title.color = Color.white;
			// magInfo.color is a string placed before the text; on a dark background the title is
			// shown without it.
			title.text = magInfo.color + magInfo.Title;
			progressBar.backgroundWidget.GetComponent<UISprite>().spriteName = whiteProgressBgSprite;
			progressLabel.color = Color.black;
		} else {
			title.color = origTitleColor;
			title.text = magInfo.Title;
			progressBar.backgroundWidget.GetComponent<UISprite>().spriteName = darkProgressBgSprite;
			progressLabel.color = Color.white;
		}
		subtitle.text = magInfo.color + magInfo.Description;
		coverImage.spriteName = magInfo.coverImage;
		
		// The progress bar is hidden for magazines with no articles. Otherwise, an UnlockPct of
		// 0.375 shows 37, floored into the localized message.
		if (magInfo.Articles.Count > 0) {
			string curString = Mathf.FloorToInt(magInfo.UnlockPct * 100).ToString();
			progressBar.value = magInfo.UnlockPct;
			progressLabel.text = Language.GetWithParams("Magazine_UnlockProgress", "Interface", curString);
			progressBar.gameObject.SetActive(true);
		} else {
			progressBar.gameObject.SetActive(false);
		}
		
		if (!magInfo.useRealAds) {
			// ad1 alone gates activating all three sprites, so ad2 and ad3 are expected to exist
			// with it.
			if (ad1 != null) {
				ad1.gameObject.SetActive(true);
				ad2.gameObject.SetActive(true);
				ad3.gameObject.SetActive(true);
			}
				
			if (ad1 != null)
				ad1.spriteName = magInfo.adImage1;
			if (ad2 != null)
				ad2.spriteName = magInfo.adImage2;
			if (ad3 != null)
				ad3.spriteName = magInfo.adImage3;
		} else {
			ad1.gameObject.SetActive(false);
			ad2.gameObject.SetActive(false);
			ad3.gameObject.SetActive(false);
			
			if (realAd1 != null) {
				// Each button is wired by the method name string OpenUrl with its own link, so
				// renaming OpenUrl must update these strings.
				realAd1.SetClickDelegate("OpenUrl", this, magInfo.realAdLink0);
				realAd1.GetComponent<UISprite>().spriteName = magInfo.adImage1;
			}
			if (realAd2 != null) {
				realAd2.SetClickDelegate("OpenUrl", this, magInfo.realAdLink1);
				realAd2.GetComponent<UISprite>().spriteName = magInfo.adImage2;
			}
			if (realAd3 != null) {
				realAd3.SetClickDelegate("OpenUrl", this, magInfo.realAdLink2);
				realAd3.GetComponent<UISprite>().spriteName = magInfo.adImage3;
			}
			if (realAd4 != null) {
				realAd4.SetClickDelegate("OpenUrl", this, magInfo.realAdLink3);
				realAd4.GetComponent<UISprite>().spriteName = magInfo.adImage4;
			}
		}
	}
	
	private void OpenUrl(string url) {
		Application.OpenURL(url);
	}
}
