/*
 * Runs a magazine screen with a covers view and a single content view. At initialisation it builds
 * one cover per localised magazine. The content view is filled with a magazine's article entries,
 * with lore chapters, or with a downloaded tweet feed. Each fill routine first runs the
 * clearOldContent delegate, stacks new prefab instances through SetAnchors, and then stores a
 * delegate that undoes its own additions. Controller input goes through ControllerSelector to
 * whichever view is active, and the status bar button text follows the view. Purchases ask for
 * confirmation before an article is unlocked, and unlock events refresh the cover, header and
 * entry.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using BestHTTP;
using System.Linq;

public class MagazineScreen : MonoBehaviour, IInputListener, IInputKeyListener, IMovementAxisListener, IFullInputListener, OnLanguageChange
{
	private const string tweets_url = "http://services.publisher.example/head/feeds/KoPP2/content";
	private const string ads_url = "http://192.168.2.100/ads.json";
	public GameObject magazinesView;
	public GameObject magContentView;
	public GameObject magazinePrefab;
	public GameObject magContentItemPrefab;
	public GameObject magContentLoreTextPrefab;
	public GameObject magContentTweetPrefab;
	public UIGrid magazinesHolder;
	public UIScrollView magazinesScrollView;
	public UICenterOnChild magazinesScrollViewCentering;
	public Transform magContentItemHolder;
	public UIScrollView magContentItemScrollView;
	public UICenterOnChild magContentItemScrollViewCentering;
	public TORVATRA_Magazine magContentMagazine;
	public UIWidget magContentContentColumn;
	public UIWidget magContentCoverColumn;
	public UIWidget magContentAdsColumn;
	public UIWidget goToTweetViewButton;
	public GameObject tweetLoadingIndicator;
	public List<UISprite> backgrounds;
	public List<GameObject> tweetViewObjects;
	public List<UITexture> realAds;
	public TORVATRA_TweetLinks tweetLinksPopup;
	public UILabel _closeLabel;
	public UILabel _selectLabel;
	private List<TweetInfo> tweets;
	private bool showingLoreText;
	/// <summary>
	/// Keyed by the localisation index that CreateMagazines counts from 1; a skipped magazine
	/// leaves a gap in the keys.
	/// </summary>
	private Dictionary<int, MagazineStuff> magazines = new Dictionary<int, MagazineStuff>();
	/// <summary>
	/// Teardown for whatever the content view currently holds; it starts as a no-op so the first
	/// call is harmless, and each Show method runs it before building and then replaces it.
	/// </summary>
	private Action clearOldContent = () => {};
	/// <summary>
	/// Stays -1 until ShowMagazine accepts an id; the status bar button uses it to return from lore
	/// text to the same magazine.
	/// </summary>
	private int currentlyShowingMagazine = -1;
	private System.DateTime lastUpdatedFeeds;
	public Vector3 magazineScrollStartingOffset = new Vector3(170.1f, 0);

	/// <summary>
	/// Cover buttons gathered once in CreateMagazines, used to seed ControllerSelector while the
	/// covers view is active.
	/// </summary>
	List<JalririaSimpleButton> magazineCoverList = new List<JalririaSimpleButton>();

	private bool initialized;
	
    /// <summary>
    /// Flattens the articles of every magazine in dictionary enumeration order; it returns an empty
    /// list when no magazine was created.
    /// </summary>
    public List<MagazineInfo.Article> GetMagazines()
    {
        List<MagazineInfo.Article> articles = new List<MagazineInfo.Article>();
        foreach (KeyValuePair<int, MagazineStuff> item in magazines)
        {
            articles.AddRange(item.Value.magInfo.Articles);
        }
        return articles;
    }

	private void Awake()
	{
		// Runs before the object deactivates itself below; GetArticle also calls Initialize, so
		// lookups work whichever runs first.
		Initialize();
		
		// Sorting by sibling index keeps covers in creation order, which is ascending magazine
		// index; a negative result places x before y.
		magazinesHolder.onCustomSort = (x, y) => x.GetSiblingIndex() - y.GetSiblingIndex();
		magazinesHolder.sorting = UIGrid.Sorting.Custom;
		gameObject.SetActive(false);		
	}

	public void Initialize()
	{
		// The guard stops repeated calls from instantiating covers twice and subscribing to
		// article events twice.
		if (initialized)
		{
			return;
		}

		CreateMagazines();

		initialized = true;
	}


	private void OnEnable()
	{
		StatsCenter.MagazineAccessed();
		// The feed is fetched again on every enable; tweets stays null until a response succeeds.
		StartCoroutine(UpdateFeeds ());
		ShowMagazinesView();
		ScreenResolutionChanged();
		JalririaResolutionChange.ResolutionChanged.Listen(ScreenResolutionChanged);
		JalririaInputManager.RegisterListener(this);
		OnControllerChange();
	}

	private void Start()
	{
		AdjustAnchors();
	}

	private void OnDisable()
	{
		SetStatusBarButtonText("Magazine_Open");
		JalririaResolutionChange.ResolutionChanged.Unlisten(ScreenResolutionChanged);
		JalririaInputManager.UnregisterListener(this);
		// Destroying the built content here means each reopening starts empty, and the following
		// unload can free assets that only those instances used.
		clearOldContent();
		Resources.UnloadUnusedAssets();
	}

	public void OnControllerChange()
	{
		magContentItemScrollViewCentering.enabled = false;
		NGUITools.SetActive(_selectLabel.gameObject, MasterManager.Instance.controllerPanels);
		NGUITools.SetActive(_closeLabel.gameObject, MasterManager.Instance.controllerPanels);
	}

    #region IFullInputListener implementation

    /// <summary>
    /// Only the two named events act; any other event returns before the tap sound, so the sound
    /// plays only for handled keys.
    /// </summary>
    public void OnKeyPress(string evt, bool isPressed)
    {
        switch (evt) 
        {
		case "Accept / Confirm": ControllerSelector.Instance.Select(); break;
		case "Cancel / Close": StatusBarButtonClicked(); break;
		default: return;
		}

        MediaLibrary.Instance.PlayTapSound();
    }

	private List<JalririaSimpleButton> GetMagazineContentButtons()
	{
		List<JalririaSimpleButton> result = new List<JalririaSimpleButton>();
		result.AddRange(magContentView.transform.GetComponentsInChildren<JalririaSimpleButton>());
		return result;
	}

    /// <summary>
    /// The left stick scrolls while lore text is shown, because that view has no buttons to select.
    /// Otherwise it moves ControllerSelector through the active view's buttons and centres the
    /// scroll view on the selection when the selection lies inside it. The right stick always
    /// scrolls.
    /// </summary>
    public void OnAxisMovement(string evt, Vector2 movement)
    {
        switch (evt) 
        {
		case "leftstick":
			if (showingLoreText)
			{
				if (magContentView.activeInHierarchy)
				{
					Helper.ControllerScroll(magContentItemScrollView, 0f, movement.y);
				}
				else if (magazinesView.activeInHierarchy)
				{
					Helper.ControllerScroll(magazinesScrollView, movement.x, 0f);
				}
			}
			else
			{
				if (magazinesView.activeInHierarchy)
				{
					if (!ControllerSelector.Instance.Initialized)
					{
						// ControllerSelector is initialised lazily on the first move, with the
						// buttons of the view that is active at that moment.
						ControllerSelector.Instance.Init(false, true, 0, magazineCoverList.ToArray());
					}
					ControllerSelector.Instance.Move(movement);
					if (ControllerSelector.Instance.CurrentSelection != null &&
					    ControllerSelector.Instance.CurrentSelection.transform.IsChildOf(magazinesScrollViewCentering.transform))
					{
						magazinesScrollViewCentering.CenterOn(ControllerSelector.Instance.CurrentSelection.transform);
					}
				}
				else if (magContentView.activeInHierarchy)
				{
					if(!ControllerSelector.Instance.Initialized)
					{
						ControllerSelector.Instance.Init(false, true, 0, GetMagazineContentButtons().ToArray());
					}
					ControllerSelector.Instance.Move(movement);
					if (ControllerSelector.Instance.CurrentSelection != null &&
					    ControllerSelector.Instance.CurrentSelection.transform.IsChildOf(magContentItemScrollViewCentering.transform))
					{
						magContentItemScrollViewCentering.CenterOn(ControllerSelector.Instance.CurrentSelection.transform);
					}
				}
			}
			break;
		case "rightstick":
			if (magContentView.activeInHierarchy)
			{
				Helper.ControllerScroll(magContentItemScrollView, 0f, movement.y);
			}
			else if (magazinesView.activeInHierarchy)
			{
				Helper.ControllerScroll(magazinesScrollView, movement.x, 0f);
			}
			break;
		}
    }

	#endregion
	/// <summary>
	/// Moves each background's top edge down by the status bar height rounded up, for example 43.2
	/// becomes 44; because it uses -=, it runs only once, from Start.
	/// </summary>
	private void AdjustAnchors()
	{
		var statusBar = ScreenHelper.Instance.GetScreen<StatusBar>("Panel-StatusBar");
		int height = Mathf.CeilToInt(statusBar.StatusBarHeight);
		foreach (var bg in backgrounds)
		{
			bg.topAnchor.absolute -= height;
		}
	}

	/// <summary>
	/// The loading indicator is hidden only after a successful response is parsed; ShowTweetsView
	/// refuses to open while it is visible, so the tweets view is only reachable after a fetch
	/// succeeds.
	/// </summary>
	IEnumerator UpdateFeeds()
	{
		HTTPRequest request = new HTTPRequest(new Uri(tweets_url));
		
		request.AddHeader("Accept-Language", "en");
		
		request.Send();
		
		tweetLoadingIndicator.SetActive(true);

		yield return StartCoroutine(request);
		
		HTTPResponse response = request.Response;
		
		if (response != null && response.StatusCode < 400)
		{
			string jsonResponse = response.DataAsText;
			var settings = new JsonSerializerSettings();
			settings.NullValueHandling = NullValueHandling.Ignore;
			settings.MissingMemberHandling = MissingMemberHandling.Ignore;
			settings.DefaultValueHandling = DefaultValueHandling.Include;
			settings.ConstructorHandling = ConstructorHandling.Default;
			
			tweets = (List<TweetInfo>)JsonConvert.DeserializeObject<List<TweetInfo>>(jsonResponse, settings);
			
			foreach(TweetInfo tweet in tweets)
			{
				// ParseExact with the invariant culture throws FormatException for any value that
				// does not match this pattern.
				var datetime = DateTime.ParseExact(tweet.created, "ddd MMM dd HH:mm:ss zzz yyyy", System.Globalization.CultureInfo.InvariantCulture);
				var howlongago = datetime.GetHowLongAgo();
				// created is overwritten with relative text, so each fetched list can be parsed
				// only once.
				tweet.created = howlongago;
			}
			
			tweetLoadingIndicator.SetActive(false);
		}
	}

	/// <summary>
	/// Reads magazines by index starting at 1 until ReadFromLocalisation returns null; that index
	/// becomes both the dictionary key and the click target.
	/// </summary>
	private void CreateMagazines()
	{
		magazineCoverList.Clear();
		int index = 1;
		MagazineInfo info;
		while ((info = MagazineInfo.ReadFromLocalisation(index)) != null)
		{
			// Magazine id 3 is skipped unless the named DLC is in the library; index still
			// advances, so the remaining keys keep their numbers, for example 1, 2 and 4.
			if (info.id == 3 && GameLibrary.Instance.DLCs.Find(x => x.name == "DLC_Expansion2") == null)
			{
				index++;
				continue;
			}

			MagazineStuff stuff = new MagazineStuff();
			stuff.magInfo = info;
			GameObject magObj = (GameObject)Instantiate(magazinePrefab);
			magObj.transform.SetParentKeepingLocalScale(magazinesHolder.transform);
			stuff.magUI = magObj.GetComponent<TORVATRA_Magazine>();
			foreach (var article in info.Articles)
			{
				article.unlockedEvent += ArticleUnlockedHandler;
			}
			stuff.magUI.SetMagInfo(info);
			// index is declared outside the loop, so without this copy every click handler would
			// see its final value.
			int magazineIndex = index;
			UIEventListener.Get(magObj).onClick += X => ShowMagazine(magazineIndex);
			magazines.Add(index, stuff);
			index++;
		}
		magazineCoverList.AddRange(magazinesScrollView.transform.GetComponentsInChildren<JalririaSimpleButton>(true));
	}

	/// <summary>
	/// Looks up the magazine through article.magazine.id, which must equal the dictionary key. It
	/// refreshes the cover and the content header, and rebuilds the article's entry only while that
	/// entry exists.
	/// </summary>
	private void ArticleUnlockedHandler(MagazineInfo.Article article)
	{
		var magStuff = magazines[article.magazine.id];
		var magInfo = magStuff.magInfo;
		magStuff.magUI.SetMagInfo(magInfo);
		magContentMagazine.SetMagInfo(magInfo, true);
		TORVATRA_MagContentItem magItem = null;
		// magContentUI holds entries only while this magazine's content is built; its teardown
		// empties it.
		if (magStuff.magContentUI.TryGetValue(article.id, out magItem))
		{
			magItem.SetArticle(article, () => SelectArticle(article));
		}
	}

    /// <summary>
    /// Linear search over all magazines; the first matching id wins, and null means no match.
    /// </summary>
    public MagazineInfo.Article GetArticle(string id)
	{
		Initialize();
        foreach (var magStuff in magazines.Values)
        {
            var magInfo = magStuff.magInfo;
            foreach (var article in magInfo.Articles)
            {
                if (article.id == id)
                {
                    return article;
                }
            }
        }

        return null;
	}

	/// <summary>
	/// Returns null for an id that has no magazine.
	/// </summary>
	private MagazineInfo GetMagazine(int id)
	{
		MagazineStuff magStuff = null;
		if (magazines.TryGetValue(id, out magStuff))
		{
			return magStuff.magInfo;
		}
		return null;
	}

	private void ShowMagazinesView()
	{
		SetActiveView(magazinesView);
		// The centering is deferred through DelayedAction with zero delay rather than run in the
		// same call that activates the view.
		this.DelayedAction(() => JalririaNGUITools.CenterScrollViewOnLocalPos(magazinesScrollView, magazineScrollStartingOffset), 0);
	}

	public void ShowMagazine(int id)
	{
        ControllerSelector.Instance.Close();
		// Unknown ids are ignored after the selector closes, and the current view stays as it was.
		if (!magazines.ContainsKey(id))
		{
			return;
		}
		currentlyShowingMagazine = id;
		SetActiveView(magContentView);
		// If lore text was showing, this teardown also resets showingLoreText.
		clearOldContent();
		ScreenResolutionChanged();
		var magStuff = magazines[id];
		var magInfo = magStuff.magInfo;
		magContentMagazine.SetMagInfo(magInfo, true);
		UIWidget previous = null;
		magContentItemScrollView.ResetPosition();
		foreach(MagazineInfo.Article article in magInfo.Articles)
		{
			GameObject magContentItemObj = (GameObject)Instantiate(magContentItemPrefab);
			magContentItemObj.transform.SetParentKeepingLocalScale(magContentItemHolder);
			UIWidget magContentItemPanel = magContentItemObj.GetComponent<UIWidget>();
			TORVATRA_MagContentItem magContentItemLogic = magContentItemObj.GetComponent<TORVATRA_MagContentItem>();
			var articleParam = article;
			magContentItemLogic.SetArticle(article, () => SelectArticle(articleParam));
			magContentItemLogic.Update();
			// Dictionary.Add throws on an article id that repeats within a magazine; the teardown
			// clears the dictionary, so showing the magazine again does not collide.
			magStuff.magContentUI.Add(article.id, magContentItemLogic);
			magContentItemObj.transform.localPosition = new Vector3(0f, 0f);
			SetAnchors(previous, magContentItemPanel);
			previous = magContentItemPanel;
		}
		magContentItemScrollView.ResetPosition();
		// The closure captures this magazine's entry so that its teardown clears the right
		// dictionary.
		clearOldContent = () =>
		{
			JalririaExtensions.DestroyAllChildren(magContentItemHolder);
			magStuff.magContentUI.Clear();
		};
	}

	/// <summary>
	/// Replaces the list with one text block per chapter key, localised from the MagazineContent
	/// table. It leaves the view and currentlyShowingMagazine unchanged, so Back rebuilds that
	/// magazine.
	/// </summary>
	private void ShowLoreText(List<string> chapters)
	{
        ControllerSelector.Instance.Close();
		clearOldContent();
		ScreenResolutionChanged();
		UIWidget previous = null;
		magContentItemScrollView.ResetPosition();
		foreach(string chapter in chapters)
		{
			string chapterText = Language.Get(chapter, "MagazineContent");
			GameObject magContentItemObj = (GameObject)Instantiate(magContentLoreTextPrefab);
			magContentItemObj.transform.SetParentKeepingLocalScale(magContentItemHolder);
			UIWidget magContentItemPanel = magContentItemObj.GetComponent<UIWidget>();
			TORVATRA_MagContentLoreText magContentItemLogic = magContentItemObj.GetComponent<TORVATRA_MagContentLoreText>();
			magContentItemLogic.SetText(chapterText);
			magContentItemLogic.Update();
			magContentItemObj.transform.localPosition = new Vector3(0f, 0f);
			SetAnchors(previous, magContentItemPanel);
			previous = magContentItemPanel;
		}
		// The flag is set after the earlier teardown, which clears it when lore text was already
		// showing.
		showingLoreText = true;
		magContentItemScrollView.ResetPosition();
		// A second reset runs after a zero-delay deferral, on top of the immediate one.
		this.DelayedAction(() => magContentItemScrollView.ResetPosition(), 0f);
		clearOldContent = () =>
		{
			showingLoreText = false;
			JalririaExtensions.DestroyAllChildren(magContentItemHolder);
		};
	}

	/// <summary>
	/// Stretches the widget horizontally to the scroll panel. Every widget after the first has its
	/// top anchored to the previous one and its bottom set below that by its own height, which
	/// previousHeight holds. For example, a height of 120 gives a bottom offset of -120 and
	/// preserves the height.
	/// </summary>
	private void SetAnchors(UIWidget previous, UIWidget widget)
	{
		widget.leftAnchor = magContentItemScrollView.panel.leftAnchor;
		widget.rightAnchor = magContentItemScrollView.panel.rightAnchor;
		if (previous != null)
		{
			var previousHeight = widget.height;
			widget.topAnchor.Set(previous.transform, 0, 0);
			widget.bottomAnchor.Set(previous.transform, 0, -previousHeight);
			// The disable and enable cycle re-runs the widget's enable handling so the new anchors
			// take effect.
			widget.enabled = false;
			widget.enabled = true;
		}
	}

	/// <summary>
	/// Uses a PaperosDailyInfo as the header and builds one clickable entry per tweet that opens
	/// the link popup. Its teardown hides the tweet-only objects again.
	/// </summary>
	private void ShowTweetsView()
	{
        ControllerSelector.Instance.Close();
		if (tweetLoadingIndicator.activeInHierarchy)
		{
			return;
		}
		SetActiveView(magContentView);
		PaperosDailyInfo tweetInfo = new PaperosDailyInfo();
		magContentMagazine.SetMagInfo(tweetInfo, true);
		clearOldContent();
		ScreenResolutionChanged();
		tweetViewObjects.ForEach(X => X.SetActive(true));
		UIWidget previous = null;
		magContentItemScrollView.ResetPosition();		
		// tweets is only read once the loading indicator is hidden, which happens only after
		// UpdateFeeds has assigned it.
		foreach(TweetInfo tweet in tweets)
		{
			GameObject magContentItemObj = (GameObject)Instantiate(magContentTweetPrefab);
			magContentItemObj.transform.SetParentKeepingLocalScale(magContentItemHolder);
			UIWidget magContentItemPanel = magContentItemObj.GetComponent<UIWidget>();
			TORVATRA_MagContentTweet magContentItemLogic = magContentItemObj.GetComponent<TORVATRA_MagContentTweet>();
			magContentItemLogic.SetTweet(tweet);
			magContentItemLogic.Update();
			magContentItemObj.transform.localPosition = new Vector3(0f, 0f);
			SetAnchors(previous, magContentItemPanel);
			previous = magContentItemPanel;
			TweetInfo tweetParam = tweet;
			UIEventListener.Get(magContentItemObj).onClick += X => TweetClicked(tweetParam);
		}
		magContentItemScrollView.ResetPosition();
		clearOldContent = delegate {
			tweetViewObjects.ForEach(X => X.SetActive(false));
			JalririaExtensions.DestroyAllChildren(magContentItemHolder);
		};
	}

	/// <summary>
	/// An aspect ratio above 1.4, such as 1920x1080 giving about 1.78, shows the cover and ads
	/// columns and insets the content by 154 on each side. At 4:3, about 1.33, the content takes
	/// the full width.
	/// </summary>
	private void ScreenResolutionChanged()
	{
		float resolution = (float)Screen.width / (float)Screen.height;
		bool changed = resolution > 1.4f;
		if (changed)
		{
			magContentContentColumn.rightAnchor.absolute = -154;
			magContentContentColumn.leftAnchor.absolute = 154;
		}
		else
		{
			magContentContentColumn.rightAnchor.absolute = 0;
			magContentContentColumn.leftAnchor.absolute = 0;
		}
		magContentAdsColumn.gameObject.SetActive(changed);
		magContentCoverColumn.gameObject.SetActive(changed);
		this.DelayedAction(() => magContentItemScrollView.UpdateScrollbars(true), 0f);
	}

	private void TweetClicked(TweetInfo tweet)
	{
		tweetLinksPopup.Show(tweet);
	}

	private void PopulateRealAds()
	{
		foreach (var ad in realAds)
		{
			ad.mainTexture = null;
		}
	}

	private void ClickedAd(string url)
	{
		Application.OpenURL(url);
	}

	/// <summary>
	/// Activates whichever of the two views matches; any other object deactivates both and gets the
	/// Close text.
	/// </summary>
	private void SetActiveView(GameObject view)
	{
		bool isContentView = this.magContentView == view;
		bool isMagazinesView = this.magazinesView == view;
		this.magContentView.SetActive(isContentView);
		this.magazinesView.SetActive(isMagazinesView);
		string localisationKey = null;
		if (isContentView)
		{
			localisationKey = "Magazine_Back";
		}
		else
		{
			localisationKey = "Magazine_Close";
		}
		SetStatusBarButtonText(localisationKey);
	}

	/// <summary>
	/// Error articles do nothing, Text articles open lore text, and every other content type goes
	/// to the purchase flow.
	/// </summary>
	private void SelectArticle(MagazineInfo.Article article)
	{
		switch (article.contentType)
		{
			case MagazineInfo.Article.ContentType.Error:
			break;
			case MagazineInfo.Article.ContentType.Text:
				ShowLoreText(article.content);
			break;
			default:
				StartCoroutine(PurchaseArticle(article));
			break;
		}
	}

	private IEnumerator PurchaseArticle(MagazineInfo.Article article, bool skipConfirm = false)
	{
		// This one DLC id opens the gold panel instead of buying.
		if (article.contentType == MagazineInfo.Article.ContentType.DLC && article.content[0] == "expansion007")
		{
			ScreenHelper.Instance.Trigger(PanelStates.GetGold);
			yield break;
		}
		// The (int) cast truncates the price, so 9.7 is checked as 9.
		if (!GameManager.Instance.CanAfford((int)article.price))
		{
			Helper.ShowGetMoreGoldQuestion();
			yield break;
		}
        bool confirmed = skipConfirm;
        if (!skipConfirm)
        {
            // The [price] and [item] placeholders are replaced with values wrapped in NGUI colour
            // tags, each closed by [-].
            string msg = Language.Get("Magazine_Buy_Message").Replace("[price]", "[000000]" + Mathf.RoundToInt(article.price) + "[-]").Replace("[item]", "[22AA22]" + article.Title + "[-]");

            var options = new Popup.QuestionOptions();
            var popup = PopupQuestion.Show(options.Title(Language.Get("Magazine_Buy_Title")).Message(msg));
            yield return StartCoroutine(popup.Result.Wait);
            confirmed = popup.Result.Value.data.yes;
        }
		// Short-circuit evaluation means Purchase is not called when the popup is declined.
		if (confirmed && TORVATRA_PurchaseHandler.Purchase(article))
		{
			article.Unlocked();
		}
	}

	#region OnLanguageChange implementation
	/// <summary>
	/// A null key keeps the label's current key and only re-localises its text; the covers are then
	/// refreshed.
	/// </summary>
	public void OnLanguageChange()
	{
		SetStatusBarButtonText(null);
		foreach (var magStuff in magazines.Values)
		{
			magStuff.magUI.SetMagInfo(magStuff.magInfo, true);
		}
	}
	#endregion

	#region magazine state changes and navigation

	/// <summary>
	/// A null or empty key only refreshes the existing text; without a status bar the method does
	/// nothing.
	/// </summary>
	private void SetStatusBarButtonText(string localisationKey)
	{
		var statusBar = ScreenHelper.Instance.GetScreen<StatusBar>("Panel-StatusBar");
		if (statusBar == null)
		{
			return;
		}
		var localizer = statusBar.magazineBtnLabel.GetComponent<LabelLocalization>();
		if (!string.IsNullOrEmpty(localisationKey))
		{
			localizer.key = localisationKey;
		}		
		localizer.OnLanguageChange();
	}

	/// <summary>
	/// Outside the magazine panel the button opens it. In the covers view it goes back. From lore
	/// text it rebuilds the current magazine, and from articles or tweets it returns to the covers.
	/// </summary>
	public void StatusBarButtonClicked()
	{
        ControllerSelector.Instance.Close();
		if (ScreenHelper.Instance.CurrentPanelState != PanelStates.Magazine)
		{
			ScreenHelper.Instance.Trigger(PanelStates.Magazine);
		}
		else
		{	
			if (magazinesView.activeInHierarchy)
			{
				ScreenHelper.Instance.Trigger(PanelStates.Back);
			}
			else if (magContentView.activeInHierarchy)
			{
				if (showingLoreText)
				{
					ShowMagazine(currentlyShowingMagazine);
				}
				else
				{
					SetActiveView(magazinesView);
				}
			}
		}
	}
	#endregion

	public void OpenLink(string url)
	{
	}

	/// <summary>
	/// Pairs a magazine's data with its cover; magContentUI maps article id to entry while that
	/// magazine is displayed.
	/// </summary>
	private class MagazineStuff
	{
		public MagazineInfo magInfo;
		public TORVATRA_Magazine magUI;
		public Dictionary<string, TORVATRA_MagContentItem> magContentUI = new Dictionary<string, TORVATRA_MagContentItem>();
	}
}
