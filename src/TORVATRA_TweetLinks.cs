/*
 * Shows a popup of link buttons for one tweet. Show rebuilds buttons below a template button,
 * wires each one to an Open method, stretches the background down to the last button and enters
 * the popup panel state. Each Open method builds a web URL with GetLink, reports it to StatsCenter
 * and then opens it. Close, or the cancel key while the popup is enabled, hides it and steps back
 * from the popup state.
 */
using UnityEngine;

public class TORVATRA_TweetLinks : MonoBehaviour, IInputListener, IInputKeyListener
{
	private const string tweetUrlFormat = "twitter://status?id={0}";
	private const string tweetUrlFormatWeb = "http://twitter.com/status/status/{0}";
	
	private const string twitterUserUrlFormat = "twitter://user?screen_name={0}";
	private const string twitterUserUrlFormatWeb = "http://twitter.com/{0}";

	public UISprite bg;
	public GameObject firstButton;
	public Transform buttonNest;
	public Vector3 offset = new Vector3(0, -28);

	TweetInfo tweet;

	public void Show(TweetInfo tweet) 
	{
		this.tweet = tweet;

		// Clearing earlier buttons and the template's handler first lets Show be called again
		// without stacking buttons or click handlers.
		buttonNest.DestroyAllChildren();
		UIEventListener.Get(firstButton).onClick = null;
		firstButton.transform.GetChild(0).GetComponent<UILabel>().text = Language.Get("Magazine_TweetLinks_Tweet", "Interface");
		
		var pos = firstButton.transform.localPosition;
		// Generated buttons start one offset below the template: with the default (0,-28) and a
		// template at y=0, buttons land at -28, -56 and so on.
		pos += offset;
		
		UIEventListener.Get(firstButton).onClick = (X) =>
		{
			OpenTweet();
		};
		
		if (!string.IsNullOrEmpty(tweet.retweeterName))
		{
			CreateButton(ref pos, "@" + tweet.retweeterScreenName, OpenRetweeter);
		}

		// The tweeter button is always created, so last is never null when the background is
		// anchored.
		var last = CreateButton(ref pos, "@" + tweet.tweeterScreenName, OpenOriginalTweeter);
		
		if (!string.IsNullOrEmpty(tweet.linkURL))
		{
			last = CreateButton(ref pos, tweet.linkURL, OpenLinkInText);
		}

		// reset bg
		bg.bottomAnchor.Set(last.transform, 0, -20);
		bg.ResetAndUpdateAnchors();

		this.gameObject.SetActive(true);
		
		ScreenHelper.Instance.Trigger(PanelStates.Popup);
	}

	public void Close()
	{
		this.gameObject.SetActive(false);
		// Back fires only from the popup state, so closing never steps back out of some other
		// panel.
		if (ScreenHelper.Instance.CurrentPanelState == PanelStates.Popup)
		{
			ScreenHelper.Instance.Trigger(PanelStates.Back);
		}
	}

	void OnEnable()
	{
		// Registering only while enabled means key presses reach this popup only while it is
		// shown.
		JalririaInputManager.RegisterListener(this);
	}

	void OnDisable()
	{
		JalririaInputManager.UnregisterListener(this);
	}
	
	public void OnControllerChange() { }
  public void OnKeyPress(string evt, bool isPressed)
  {
    switch (evt)
    {
      case "Cancel / Close":
        Close();
        // still play sound
        MediaLibrary.Instance.PlayTapSound();
      break;
    }
  }

	GameObject CreateButton(ref Vector3 localPosition, string text, System.Action function)
	{
		var newButton = Instantiate(firstButton) as GameObject;
		newButton.transform.SetParentKeepingLocalScale(buttonNest);
		newButton.transform.localPosition = localPosition;
		// Through ref, each call moves the caller's position down one offset for the next button.
		localPosition = localPosition + offset;

		newButton.transform.GetChild(0).GetComponent<UILabel>().text = text;
		
		UIEventListener.Get(newButton).onClick = (X) =>
		{
			function();
		};

		return newButton;
	}
	
	enum LinkType
	{
		Tweet,User
	}
	
	public void OpenTweet() { OpenUrl(GetLink(LinkType.Tweet, tweet.tweetId)); }
	public void OpenRetweeter() { OpenUrl(GetLink(LinkType.User, tweet.retweeterScreenName)); }
	public void OpenOriginalTweeter() { OpenUrl(GetLink(LinkType.User, tweet.tweeterScreenName)); }
	public void OpenLinkInText() { OpenUrl(tweet.linkURL); }

	void OpenUrl(string url)
	{
		StatsCenter.TwitterLinkOpened(url);
		Application.OpenURL(url);
	}
	
	string GetTweetUrlFormat()
	{
		return tweetUrlFormatWeb;
	}
	
	string GetTwitterUserFormat()
	{
		return twitterUserUrlFormatWeb;
	}

	string GetLink(LinkType type, string param)
	{
		string format;
		switch (type)
		{
			case LinkType.Tweet:
				format = GetTweetUrlFormat();
				break;
			case LinkType.User:
				format = GetTwitterUserFormat();
				break;
			default:
				return string.Empty;
		}
		
		return string.Format(format, param);
	}
}
