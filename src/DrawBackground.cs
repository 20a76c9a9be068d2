/*
 * Swaps the background prefab whenever the place changes, hiding the swap behind a tiled square
 * fade, and animates the title logos on the main menu. A place change calls StartChangeBackground,
 * which either starts the ChangeBackground coroutine or, when one is already running, stores the
 * place as the single queued request. That coroutine blocks input, covers the screen with sprites
 * pushed onto a stack, swaps the prefab, shows the place banner, pops the sprites and then starts
 * any queued place. Update polls the panel state each frame, and the static ChangingBackground
 * flag keeps the logos hidden during a transition.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class DrawBackground : MonoBehaviour {
    public UISprite _logo;
	public UISprite _expansionlogo;
    public GameObject currBackground;
	public GameObject fadeSprite;
	public Transform nest;
    /// <summary>
    /// Starts with an empty handler so raising it needs no subscribers; listeners receive the
    /// background resource name.
    /// </summary>
    public static event Action<string> BackgroundChanged = (a)=>{};

    public static string lastPlace;
    /// <summary>
    /// True from the start of ChangeBackground until its fade-out ends; while true, new places go
    /// to queuedPlace and the logos stay hidden.
    /// </summary>
    public static bool ChangingBackground { get; private set; }
    private float timer = 0f;
    private static DrawBackground instance;
    /// <summary>
    /// Holds the running logo coroutine so Update can stop it; null when no animation is running or
    /// it has finished.
    /// </summary>
    private IEnumerator _logoanimation=null;

    // only 1 queuedPlace because there's no point in storing older queues
    // if they're out of date.
    private Place queuedPlace;

    public static DrawBackground Instance
    {
        get { return instance; }
    }
    void Awake()
    {
        // The first instance to wake keeps the static reference; later instances leave it
        // unchanged.
        if (instance == null)
        {
            instance = this;
        }
    }

    void OnEnable()
    {
        // Paired with the unsubscribe in OnDisable, so a disabled background stops reacting to
        // place changes.
        GameManager.PlaceChanged += HandlePlaceChanged;
    }
    void OnDisable()
    {
        GameManager.PlaceChanged -= HandlePlaceChanged;
    }

    void Update()
    {
        PanelStates state = ScreenHelper.Instance.CurrentPanelState;

        bool showLogo = (state == PanelStates.MainMenu) && !ChangingBackground;
        // if logo is not showing and we want it to
        if (showLogo && !_logo.gameObject.activeSelf)
        {
            // A fresh enumerator is made when none is held, and iTween.Stop cancels any leftover
            // tween on both logos before the animation starts.
            if(_logoanimation == null)
            {
                _logoanimation = AnimateLogos();
            }
            _logo.gameObject.SetActive(true);
			_expansionlogo.gameObject.SetActive(true);
            iTween.Stop(_logo.gameObject);
			iTween.Stop(_expansionlogo.gameObject);
            StartCoroutine(_logoanimation);
        }
        // if logo is showing and we don't want it to
        if (!showLogo && _logo.gameObject.activeSelf)
        {
            // Puts both logos back at y = 344, the off-screen position used by AnimateLogos, so
            // the next showing slides in from there.
            _logo.transform.localPosition = new Vector3(0, 344);
			_expansionlogo.transform.localPosition = new Vector3(0, 344);
            _logo.gameObject.SetActive(showLogo);
			_expansionlogo.gameObject.SetActive(showLogo);
            if(_logoanimation != null)
            {
                StopCoroutine(_logoanimation);
            }
            _logoanimation = null;
        }
    }
    /// <summary>
    /// While the second expansion is locked, the main logo slides from y 344 to 144 in one second
    /// and slides back out three seconds after that move started. The expansion logo then slides
    /// in. Clearing _logoanimation at the end lets Update build a new enumerator next time.
    /// </summary>
    IEnumerator AnimateLogos()
    {
        Vector3 targetpos = new Vector3(0, 144);
        Vector3 offscreenpos = new Vector3(0, 344f);
        if (!GameManager.Instance.IsExpansion2Unlocked)
        {
            iTween.MoveTo(_logo.gameObject, iTween.Hash("position", targetpos, "islocal", true, "time", 1, "easetype", iTween.EaseType.easeOutExpo));
            yield return new WaitForSeconds(3f);
            iTween.MoveTo(_logo.gameObject, iTween.Hash("position", offscreenpos, "islocal", true, "time", 1, "easetype", iTween.EaseType.easeOutExpo));
            yield return new WaitForSeconds(1f);
        }
        // The collider lets the expansion logo be clicked, and it is enabled only while the
        // expansion is still locked.
        _expansionlogo.GetComponent<BoxCollider>().enabled = !GameManager.Instance.IsExpansion2Unlocked;
		iTween.MoveTo(_expansionlogo.gameObject, iTween.Hash("position", targetpos, "islocal", true, "time", 1, "easetype", iTween.EaseType.easeOutExpo));
        yield return new WaitForSeconds(3f);
        _logoanimation = null;
    }
    void HandlePlaceChanged(Place newPlace)
    {
        StartChangeBackground (newPlace);
    }

    public void ForceBackgroundRefresh()
    {
        StartChangeBackground (GameManager.Instance.placeGO);
    }

    private bool StateShowsPlaceBanner(PanelStates state)
    {
        // Every panel state except main menu, tavern and credits shows the place name banner after
        // a swap.
        switch (state)
        {
            case PanelStates.MainMenu:
            case PanelStates.Tavern:
            case PanelStates.Credits:
                return false;
        }
        return true;
    }

    void StartChangeBackground (Place newPlace)
    {
        // A null place is ignored, which also makes the call at the end of ChangeBackground do
        // nothing when nothing was queued.
        if (newPlace == null)
        {
            return;
        }
        if (ChangingBackground)
        {
            // Only the latest request is kept: a third request during the same transition
            // overwrites the second.
            queuedPlace = newPlace;
        }
        else
        {
            StartCoroutine(ChangeBackground(newPlace));
        }
    }

    IEnumerator ChangeBackground (Place newPlace)
    {
        ChangingBackground = true;
        // Input stays blocked from here until the fade sprites are removed.
        GameManager.EnableInput(false);
        Stack<GameObject> fadeSprites = new Stack<GameObject>();

        // The first background appears without the square animation, because nothing is on screen
        // yet to cover.
        bool skipTransitionAnim = currBackground == null;

        if (!skipTransitionAnim)
        {
            yield return StartCoroutine(SquareAnimationVisible(fadeSprites));
        }

        // wait for destroy and the swap to happen
        yield return StartCoroutine(DoBackgroundSwap(newPlace));

        if(newPlace != null)
        {
            string placeName = newPlace.placeName;

            // Dungeons never get the banner, whatever the panel state.
            if(StateShowsPlaceBanner(ScreenHelper.Instance.CurrentPanelState) && !(newPlace is Dungeon))
            {
                ScreenHelper.Instance.GetScreen<SceneSubPanels>("Panel-Scene").ShowPlaceName(placeName);

            }
        }

        if(!skipTransitionAnim)
        {
            yield return StartCoroutine(SquareAnimationHide(fadeSprites));
        }

        //wait until we're fully faded in before removing blocker


        GameManager.EnableInput(true);
        ChangingBackground = false;

        // if someone tried to rapidly change us again, we're going to have queued the second place
        // watch out for this breaking in some crazy scenarios :/
        StartChangeBackground(queuedPlace);
        queuedPlace = null;
    }

    IEnumerator SquareAnimationVisible(Stack<GameObject> fadeSprites)
    {

        // Can't use screenHelper.Width http://forum.unity3d.com/threads/best-way-to-convert-pixel-to-local-ngui-coordinates.241494/
        Vector3 [] camWorldCorners =  NGUITools.GetWorldCorners( Camera.main, 0f );
        // Corners 1 and 3 are taken as top-left and bottom-right and are converted into nest's
        // local space, so sprite sizes and positions share units.
        Vector3 screenTopLeft = nest.InverseTransformPoint( camWorldCorners[1] );
        Vector3 screenBottomRight = nest.InverseTransformPoint( camWorldCorners[3] );

        Vector3 screenMiddle = Vector3.Lerp(screenTopLeft, screenBottomRight, 0.5f);

        UISprite sprite = fadeSprite.GetComponent<UISprite>();

        // we need to fill X columns with up to Y rows where columns,rows are in widths of the sprites we need
        // wee need to cover  this interior rows of the screen because its center is only semi aligned with the center of the background
        int rows = Mathf.CeilToInt((screenTopLeft.y - screenBottomRight.y)/sprite.height);
        // Example with a 1280 by 720 area and 100-unit sprites: rows = ceil(7.2) = 8 and columns =
        // ceil(12.8) = 13. The next lines turn columns into 14 (even) and rows into 9 (odd), so
        // the grid holds 126 cells, an even count the loop can halve exactly.
        int columns = Mathf.CeilToInt((screenBottomRight.x - screenTopLeft.x)/sprite.width);
        //make cols and rows even so the fading is squares
        columns += columns % 2;
        rows += 1-(rows % 2);
        // offset sprite positions so they are centered AND we get exactly rows,columns of sprites
        Vector3 tlPos = screenMiddle + new Vector3(-(columns-1)*sprite.width/2f, (rows-1)*sprite.height/2f);
        // Lowers the whole grid by half the status bar height; brPos is derived from tlPos, so
        // both corners move together.
        tlPos.y -= ScreenHelper.Instance.GetScreen<StatusBar>("Panel-StatusBar").StatusBarHeight / 2f;
        Vector3 brPos = tlPos + new Vector3((columns -1)*sprite.width, -(rows-1)*sprite.height);

        int x = 0;
        int y = 0;

        // wait between each instantiation of sprites
        while (x + y * columns < (rows * columns) / 2)
        {
            GameObject go = NGUITools.AddChild(nest.gameObject, fadeSprite);
            UISprite goSprite = go.GetComponent<UISprite>();
            // add 2 pixels to width and height to compensate for match screen size method being slightly off
            goSprite.width +=2;
            goSprite.height +=2;
            go.transform.localPosition = tlPos + new Vector3(x * sprite.width, -y * sprite.height);
            fadeSprites.Push(go);

            go = NGUITools.AddChild(nest.gameObject, fadeSprite);
            goSprite = go.GetComponent<UISprite>();
            goSprite.width +=2;
            goSprite.height +=2;
            go.transform.localPosition = brPos + new Vector3(-x * sprite.width, y * sprite.height);
            fadeSprites.Push(go);

            x++;
            if(x >= columns)
            {
                y++;
                x = 0;
            }
            // At 60 frames per second this wait is shorter than a frame, so roughly one pair
            // appears per frame.
            yield return new WaitForSeconds(0.009f);
        }
    }

    // remove old background, load new background and play music
    IEnumerator DoBackgroundSwap(Place newPlace)
    {
        GameManager gm = GameManager.Instance;
        SaveManager sm = SaveManager.Instance;

        if (currBackground != null)
        {
            // Destroy takes effect at the end of the frame, after the new prefab may already have
            // been instantiated.
            Destroy(currBackground);
        }

        // wait for screen manager
        while(!ScreenHelper.Initialized)
        {
            // Polls every frame until ScreenHelper is ready, because the new background is
            // parented to one of its screens.
            yield return null;
        }

        // Falls back to the throne room background when no place is given.
        string background = newPlace != null ? newPlace.backgroundImage : "Background_ThroneRoom";

        // start fading in new background
        GameObject prefab = Resources.Load("Backgrounds/" + background, typeof(GameObject)) as GameObject;
        currBackground = Instantiate(prefab) as GameObject;
        currBackground.transform.parent = ScreenHelper.Instance.GetScreen("Panel-Background").transform;
        // After reparenting, keeps the prefab's own scale instead of resetting it to one.
        currBackground.transform.localScale = prefab.transform.localScale;
        currBackground.transform.localPosition = Vector3.zero;

        if (BackgroundChanged != null)
        {
            BackgroundChanged(background);
        }

		LocationVariationContainer variation = currBackground.GetComponentInChildren<LocationVariationContainer>();
		if(variation != null)
		{
			int visitCount = 0;
			// Passes true only when the saved visit count for this place exceeds the game's
			// requirement. A place missing from the visit record, or a missing campaign save,
			// skips the variation call entirely.
			if (sm.CampaignSave != null && sm.CampaignSave.PlacesVisited.TryGetValue(newPlace.name, out visitCount))
			{
				variation.ShowRandomVariation(visitCount > gm.PlaceVariationVisitRequirement);
			}
		}

        if (newPlace != null && newPlace.questRequiredBackgroundEffect.questName != string.Empty && newPlace.questRequiredBackgroundEffect.bgEffectName != string.Empty)
        {
            // The effect is shown only while its unlocking quest is completed and its disabling
            // quest, if one is named, is not.
            bool questCompleted = sm.CampaignSave.CompletedQuests.Contains(newPlace.questRequiredBackgroundEffect.questName)
                                  && (string.IsNullOrEmpty(newPlace.questRequiredBackgroundEffect.disableEffectQuest) || !sm.CampaignSave.CompletedQuests.Contains(newPlace.questRequiredBackgroundEffect.disableEffectQuest));
            GameObject backgroundEffect = currBackground.transform.FindChild(newPlace.questRequiredBackgroundEffect.bgEffectName).gameObject;
            backgroundEffect.SetActive(questCompleted);
        }

        // Asks Unity to release assets no longer referenced, such as those used only by the
        // destroyed background.
        Resources.UnloadUnusedAssets();
    }

    // using a String as a parameter for user change background
    public IEnumerator DoBackgroundSwapString(string background)
    {
        // Same prefab swap as DoBackgroundSwap, but by resource name, without visit-based
        // variation, without the fade and without setting ChangingBackground.
        GameManager gm = GameManager.Instance;
        SaveManager sm = SaveManager.Instance;

        if (currBackground != null)
        {
            Destroy(currBackground);
        }

        // wait for screen manager
        while(!ScreenHelper.Initialized)
        {
            yield return null;
        }

        // start fading in new background
        GameObject prefab = Resources.Load("Backgrounds/" + background, typeof(GameObject)) as GameObject;
        currBackground = Instantiate(prefab) as GameObject;
        currBackground.transform.parent = ScreenHelper.Instance.GetScreen("Panel-Background").transform;
        currBackground.transform.localScale = prefab.transform.localScale;
        currBackground.transform.localPosition = Vector3.zero;

        // The quest effect is applied only when the loaded object's name contains the current
        // place's background name, so an unrelated background is left unchanged.
        if (GameManager.Instance.placeGO != null && currBackground.name.Contains(GameManager.Instance.placeGO.backgroundImage) && GameManager.Instance.placeGO.questRequiredBackgroundEffect.questName != string.Empty && GameManager.Instance.placeGO.questRequiredBackgroundEffect.bgEffectName != string.Empty)
        {
            bool questCompleted = sm.CampaignSave.CompletedQuests.Contains(GameManager.Instance.placeGO.questRequiredBackgroundEffect.questName)
                                  && (string.IsNullOrEmpty(GameManager.Instance.placeGO.questRequiredBackgroundEffect.disableEffectQuest) || !sm.CampaignSave.CompletedQuests.Contains(GameManager.Instance.placeGO.questRequiredBackgroundEffect.disableEffectQuest));
            GameObject backgroundEffect = currBackground.transform.FindChild(gm.placeGO.questRequiredBackgroundEffect.bgEffectName).gameObject;
            backgroundEffect.SetActive(questCompleted);
        }

        // Here listeners are notified after the quest effect is set, whereas DoBackgroundSwap
        // notifies them before.
        if (BackgroundChanged != null)
        {
            BackgroundChanged(background);
        }

        Resources.UnloadUnusedAssets();
    }

    IEnumerator SquareAnimationHide(Stack<GameObject> fadeSprites)
    {
        // Pops sprites in reverse order of creation, so the last pair placed near the centre
        // disappears first and the corners clear last, about one sprite per wait.
        while(fadeSprites.Count > 0)
        {
            Destroy(fadeSprites.Pop());
            yield return new WaitForSeconds(0.009f);
        }
    }
	public void ExpLogoClicked(){
        // Opens the GetGold panel.
        ScreenHelper.Instance.Trigger(PanelStates.GetGold);
	}
}
