/*
 * Shows one tweet entry. SetTweet fills the labels and starts a BestHTTP download of the profile
 * picture. The finished download is scaled to the image's on-screen pixel size and then shown.
 * Update keeps the row height matched to its labels.
 */
using UnityEngine;
using BestHTTP;

public class TORVATRA_MagContentTweet : MonoBehaviour {
	public UIWidget contentArea;
	public UILabel retweetLabel;
	
	public UILabel title;
	public UILabel ago;
	public UILabel text;
	
	public UITexture image;
	public UISprite retweetIcon;
	
	private Vector2 cachedSize = Vector2.zero;
	
	public void Update()
	{
		// Label heights plus 12 padding; an anchored widget gets its height from its anchors, so
		// the bottom anchor moves instead.
		int cHeight = title.height + text.height + ago.height + retweetLabel.height + 12;
		
		if (contentArea.isAnchoredVertically)
			contentArea.bottomAnchor.absolute = contentArea.topAnchor.absolute - cHeight;
		else
			contentArea.height = cHeight;
	}
	
	public void SetTweet(TweetInfo tweet)
	{
		title.text = tweet.tweeterName;
		ago.text = string.Format("@{0} - {1}", tweet.tweeterScreenName, tweet.created);
		text.text = tweet.tweetText;
		
		bool retweet = !string.IsNullOrEmpty(tweet.retweeterName);
		if (retweet)
			retweetLabel.text = string.Format("\n{0} {1}", tweet.retweeterName, "retweeted");
		else
			retweetLabel.text = string.Empty;
		
		retweetIcon.enabled = retweet;
		
		DownloadProfilePic(tweet.tweeterImageUrl);
	}
	
	private void DownloadProfilePic(string url)
	{
		HTTPRequest request = new HTTPRequest(new System.Uri(url), PictureDownloadFinished);
		request.Send();
	}
	
	private void PictureDownloadFinished(HTTPRequest request, HTTPResponse response)
	{ 
		// Only responses with a status below 400 are used; any other result leaves the image as it
		// was.
		if (response != null && response.StatusCode < 400) // success
		{
			try
			{
				Texture2D tex = response.DataAsTexture2D;
				
				Vector2 neededSize = ImagePixelSize(UICamera.mainCamera);
				// Resizes the downloaded texture to the screen size of the image, so it is not
				// stretched when displayed.
				TextureScale.Bilinear(tex, (int)neededSize.x, (int)neededSize.y);
				
				if (tex != null)
					image.mainTexture = tex;
				
			} catch (System.Exception) {
			}
		}
	}
	
	private Vector2 ImagePixelSize(Camera cam)
	{
		// With no camera, falls back to twice the widget's size.
		if (cam == null) // Fallback if camera is null
			return new Vector2(image.width * 2, image.height * 2);
		
		// Measured once between opposite corners of the widget and then reused, so later size
		// changes are not picked up.
		if (cachedSize == Vector2.zero)
		{
			Vector3 one = cam.WorldToScreenPoint(image.worldCorners[0]);
			Vector3 two = cam.WorldToScreenPoint(image.worldCorners[2]);
			
			cachedSize = new Vector2(two.x - one.x, two.y - one.y);
		}
		return cachedSize;
	}
}
