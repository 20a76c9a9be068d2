/*
 * Runs the game's ending sequence. On enable it loads the end-screen atlas, positions the scene
 * and starts ShowCredits. ShowCredits gathers numbered credit sections and optional chat groups
 * from the current quest, plays the chats timed against the ending music, pans the scene, rolls
 * the credits over the main theme, plays a shooting-star animation and then returns to the game or
 * the menu. skipChat, set in OnEnable, chooses between the full sequence and a short credits-only
 * replay. A first cancel press reveals a skip widget, and a second press while it is fully shown
 * calls Skip, which stops the coroutines and runs the same exit steps. OnDisable undoes what
 * OnEnable set up.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;



public class EndingScreen : MonoBehaviour, IInputListener, IInputKeyListener
{

    /// <summary>
    /// Local Y the nest pans down to; ShowCredits waits until the nest reaches it, and the
    /// credits-only path places the nest there at once.
    /// </summary>
    [SerializeField]
    private int _panToY = -1140;
    [SerializeField]
    private float _panTime = 5f;
    [SerializeField]
    private float _fadeTime = 4f;
    [SerializeField]
    private float _darkenerFadeTime = 0.5f;
    [SerializeField]
    private float _astralGooseFlyTime = 5f;
    /// <summary>
    /// Frame of the shooting-star animation at which its sound is played.
    /// </summary>
    [SerializeField]
    private int _shootingStarAudioFrame;
    [SerializeField]
    private GameObject _backgroundDarkener;
    [SerializeField]
    private UISprite _parallaxLayer;
    [SerializeField]
    private GameObject _astralGooseGo;
    [SerializeField]
    private UISpriteAnimation _shootingStarAnim;
    [SerializeField]
    private GameObject _thanksLabel;
    [SerializeField]
    private CreditRollContainer _creditTextContainer;
    /// <summary>
    /// Either the button sprite or the controller label, picked in OnControllerChange; this is the
    /// widget that fades in and out, and its alpha decides whether cancel skips.
    /// </summary>
    private UIWidget _skipbutton;
    [SerializeField]
    private JalririaSimpleButton _skipButtonLabel;
    [SerializeField]
    private UILabel _skipController;
    [SerializeField]
    private GameObject _nest;
    private CreditsData _creditsData;
    /// <summary>
    /// True when the ending is viewed outside the campaign's end quest; then no chats play, the
    /// save is not prepared for NG+, and all credits are queued at once.
    /// </summary>
    public bool skipChat = false;
    private UIAtlas endScreenAtlas;

    /// <summary>
    /// Handle of the running ShowCredits coroutine; null means none is running, so OnEnable starts
    /// one only then.
    /// </summary>
    IEnumerator _showcredits = null;
    /// <summary>
    /// Handle of the running HighlightExit coroutine, kept so that a new highlight can stop the old
    /// one.
    /// </summary>
    IEnumerator highlight = null;

    private void OnEnable()
    {
        _skipButtonLabel.Text = Language.Get("Endscreen_Skip", "Interface");
        _skipController.text = "[icon_gamepad_b] " + _skipButtonLabel.Text;
        OnControllerChange();
        endScreenAtlas = RuntimeAtlasLoader.GetAtlasByName("EndScreenAtlas");
        // Sprites under the nest that have no atlas get the runtime-loaded one; OnDisable later
        // clears only sprites holding this same atlas, so sprites with their own atlas are left as
        // they are.
        foreach (UISprite sprite in _nest.GetComponentsInChildren<UISprite>(true))
        {
            if (sprite.atlas == null)
            {
                sprite.atlas = endScreenAtlas;
            }
        }

        // Stays false for the whole ending and is set back to true in OnDisable.
        MasterManager.Instance.IsAvailable = false;
        _nest.transform.localPosition = Vector3.zero;
        _creditTextContainer.transform.localPosition = new Vector3(0, -171f, 0);
        ScreenHelper.Instance.GetScreen("Panel-Npc").transform.localPosition = new Vector3(0, -160f);
        // Chats are shown only when there is a current quest and a campaign, and the quest's name
        // matches the campaign's end quest.
        skipChat = GameManager.Instance.CurrentQuest == null || GameManager.Instance.currentCampaign == null || GameManager.Instance.CurrentQuest.name != GameManager.Instance.currentCampaign.endQuest.name;
        if (_showcredits == null)
        {
            _showcredits = ShowCredits();
            StartCoroutine(_showcredits);
        }
        JalririaInputManager.RegisterListener(this);
    }

    /// <summary>
    /// Walks section indexes from 1 upward, collecting the quest's Dialogue_N chats (unless
    /// skipChat is set) and the Credits roll for each index. It stops at the first index whose roll
    /// has no title and leaves LastIndex at that index, so titles at 1, 2 and 3 give LastIndex 4.
    /// </summary>
    void GetAllCreditChats()
    {
        _creditsData = new CreditsData();
        int chatSelection = 1;
        for (; ; )
        {
            if (!skipChat)
            {
            Quest quest = GameManager.Instance.CurrentQuest;
            List<Chat> list = new List<Chat>();
            quest.PopulateChatType(list, "Dialogue_" + chatSelection, "Credits", 1);
                bool hasChat = list.Count > 0;
            if (hasChat)
            {
                _creditsData.ChatList_List.Add(chatSelection, list);
                // Sum of chat lines over all groups; ShowCredits uses it to split the credits time
                // by each group's share.
                _creditsData.TotalChatCount += list.Count;
            }
            }

            EndingScreen.CreditRollData data = new EndingScreen.CreditRollData();
            Quest.GetCreditRoll("Credits", data, chatSelection, "Credits");
            bool hasContent = !string.IsNullOrEmpty(data.Title);
            if (hasContent)
            {
                _creditsData.CreditRollList.Add(chatSelection, data);
            }

            if (!hasContent) break;

            chatSelection++;
        }

        _creditsData.LastIndex = chatSelection;
    }

    IEnumerator ShowCredits()
    {
        GetAllCreditChats();
        _shootingStarAnim.ResetToBeginning();
        _shootingStarAnim.enabled = false;
        _shootingStarAnim.gameObject.SetActive(false);
        // Zero-time tweens hide the thanks label and the darkener, together with all their
        // children, at once.
        this.TweenAlphaRecursive(_thanksLabel, 0f, 0f);
        this.TweenAlphaRecursive(_backgroundDarkener, 0f, 0f);
        // Manual advance stays off while chats advance on a timer.
        this.EnableManualChatAdvance(false);
        float usableTime = 0f;
        float creditsRollTime = 0f;
        float creditsTime = 0f;
        AudioSource music = null;
        if (!skipChat)
        {
            MediaLibrary.Instance.PlayMusic("music-ending", false, false);
            Helper.FadeToBlack(1f, 0.5f);
            // Fades to black over 0.5 s, then back out over _fadeTime before the music is
            // measured.
            yield return new WaitForSeconds(0.5f);
            Helper.FadeToBlack(0f, this._fadeTime);
            yield return new WaitForSeconds(this._fadeTime);
            music = MediaLibrary.Instance.CurrentMusic;
            // Time left in the ending music once the fades are done.
            usableTime = music.clip.length - music.time;
            creditsRollTime = usableTime - this._panTime - this._fadeTime - 0.5f + this._darkenerFadeTime;
            // With 200 s left and the default 5, 4 and 0.5 s settings, creditsRollTime is 200 - 5
            // - 4 - 0.5 + 0.5 = 191, and three chat groups leave creditsTime = 191 - 12 + 4 = 183
            // s to share among the chats.
            creditsTime = creditsRollTime - 4f * _creditsData.ChatList_List.Count + 4f;
        }
        else
        {
            // The credits-only path skips the pan by putting the nest at its final position.
            _nest.transform.localPosition = new Vector3(0f, _panToY);
            usableTime = 45f;
            creditsRollTime = 45f;
            creditsTime = 45f;
        }
        if (skipChat)
        {
            // Queues the credit sections in a single pass, since no chats need to be interleaved.
            for (int i = 1; i <= _creditsData.CreditRollList.Count; i++)
            {
                if (_creditsData.CreditRollList.ContainsKey(i))
                {
                    _creditTextContainer.AddStuff(_creditsData.CreditRollList[i]);
                }
            }
        }
        if (!skipChat)
        {
            int i = 1;
            // Each pass starts at a section that has a chat group, queues the credit sections up
            // to the next chat group, then plays the group.
            while (i < _creditsData.LastIndex)
            {
                int foundChat = -1;
                if (_creditsData.ChatList_List.ContainsKey(i))
                {
                    foundChat = i;
                }

                // Each group's time is proportional to its line count: a 2-line group out of 6
                // lines with creditsTime 183 gets 61 s.
                float usableCreditsTime = (float)_creditsData.ChatList_List[foundChat].Count / (float)_creditsData.TotalChatCount * creditsTime;
                // With chats at 1 and 3 and titles 1 to 4 (LastIndex 5), sections 1 and 2 are
                // queued before chat 1, then sections 3 and 4 before chat 3.
                do
                {
                    if (_creditsData.CreditRollList.ContainsKey(i))
                    {
                        _creditTextContainer.AddStuff(_creditsData.CreditRollList[i]);
                    }
                    i++;
                }
                while (!_creditsData.ChatList_List.ContainsKey(i) && i < _creditsData.LastIndex);

                // Blocks until the chat ends; ShowAndWaitChat advances it on its own.
                yield return StartCoroutine(ShowAndWaitChat(_creditsData.ChatList_List[foundChat], usableCreditsTime));
            }

            _creditTextContainer.AddThanksForPlayingLabel();
            this.EnableManualChatAdvance(true);

            // The parallax layer and the nest pan over the same _panTime + 9 s, so they move
            // together.
            TweenPosition.Begin(_parallaxLayer.gameObject, _panTime + 9f, new Vector3(0f, _parallaxLayer.transform.localPosition.y - _parallaxLayer.height));
            iTween.MoveTo(this._nest, iTween.Hash(new object[]
			{
				"position",
				new Vector3(0f, this._panToY),
				"islocal",
				true,
				"time",
				this._panTime + 9f,
				"easetype",
				iTween.EaseType.easeInOutSine
			}));
            // Once the nest passes y -450 on its way down, the goose starts flying to x 0 at its
            // current height.
            while (_nest.transform.localPosition.y > -450)
            {
                yield return null;
            }
            TweenPosition.Begin(_astralGooseGo, _astralGooseFlyTime, new Vector3(0f, _astralGooseGo.transform.localPosition.y));

            // Wait for panning
            while (_nest.transform.localPosition.y > _panToY)
            {
                yield return null;
            }
            yield return new WaitForSeconds(4f);
        }
        else
        {
            _creditTextContainer.AddThanksForPlayingLabel();
        }

        // Both paths meet here: the credits roll for the full clip length of the main theme.
        MediaLibrary.Instance.PlayMusic("main-theme", false, false);
        music = MediaLibrary.Instance.CurrentMusic;
        creditsRollTime = music.clip.length;
        yield return StartCoroutine(this._creditTextContainer.RollCredits(creditsRollTime));

        _shootingStarAnim.gameObject.SetActive(true);
        _shootingStarAnim.enabled = true;
        // Polls each frame so that the sound lines up with the chosen animation frame.
        while (_shootingStarAnim.CurrentFrame < _shootingStarAudioFrame)
        {
            yield return null;
        }
        MediaLibrary.Instance.PlayAudio("shootingstar");
        yield return new WaitForSeconds(4f);
        // Only a real campaign ending prepares the save for NG+.
        if (!skipChat)
        {
            SaveManager.Instance.PrepareCurrentSaveForNGPlus();
        }
        // Goes to the background panel when a campaign is loaded and goes back otherwise; Skip
        // repeats these same exit steps.
        if (GameManager.Instance.IsCampaignLoaded)
        {
            ScreenHelper.Instance.Trigger(PanelStates.Background);
        }
        else
        {
            ScreenHelper.Instance.Trigger(PanelStates.Back);
        }
        // Leaving the end-screen place moves the game to the village spawn point.
        if (GameManager.Instance.placeGO.name == "Place_EndScreen")
        {
            GameManager.Instance.ChangePlace("Place_SpawnPointVillage", true, false);
        }
        if (!GameManager.Instance.IsCampaignLoaded)
        {
            MediaLibrary.Instance.PlayMenuMusic();
        }
        else
        {
            MediaLibrary.Instance.PlayPlaceMusic(GameManager.Instance.placeGO.placeMusic, false);
        }
        // Cleared so that a later OnEnable can start the sequence again.
        _showcredits = null;
    }

    private void EnableManualChatAdvance(bool enabled)
    {
        // Takes the first button, inactive ones included, under the next-chat panel.
        ScreenHelper.Instance.GetScreen("Panel-GoToNextChat").GetComponentsInChildren<JalririaSimpleButton>(true)[0].IsEnabled = enabled;
    }

    /// <summary>
    /// Shows one empty chat with no timer and waits until the player finishes it.
    /// </summary>
    private IEnumerator WaitForInput()
    {
        List<Chat> thanksForPlaying = new List<Chat>();
        thanksForPlaying.Add(new Chat());
        yield return StartCoroutine(ShowAndWaitChat(thanksForPlaying));
    }

    /// <summary>
    /// A positive autoScrollSpeed is the total time for the whole list: each line gets
    /// autoScrollSpeed / count seconds before it is advanced (61 s over 2 lines gives 30.5 s each),
    /// and every chat is flagged with callbackType. Otherwise it only polls every 0.5 s until the
    /// player ends the chat.
    /// </summary>
    private IEnumerator ShowAndWaitChat(List<Chat> chatList, float autoScrollSpeed = -1)
    {
        ScreenHelper.Instance.GetScreen<NPCscreen>("Panel-Npc").UpdateDepth();
		if (autoScrollSpeed > 0)
		{
			chatList.ForEach(X => X.callbackType = true);
		}
        ChatManager.Instance.AddChat(chatList, null);
        while (ChatManager.Instance.IsInChat)
        {
			if (autoScrollSpeed > 0)
			{
				float delay = autoScrollSpeed / chatList.Count;
				yield return new WaitForSeconds(delay);
				ChatManager.Instance.GoToNextChat();
			}
			else
			{
				yield return new WaitForSeconds(0.5f);
			}
        }
    }


    /// <summary>
    /// Stops any highlight already running so that two fade timers never overlap.
    /// </summary>
    public void HighlightExitButton()
    {
        if (highlight != null)
        {
            StopCoroutine(highlight);
        }

        highlight = this.HighlightExit();
        StartCoroutine(highlight);
    }

    /// <summary>
    /// Fades the skip widget in over 0.5 s and starts fading it out at 2.5 s; cancel skips only
    /// while its alpha is exactly 1.
    /// </summary>
    private IEnumerator HighlightExit()
    {
        UpdateAnchors();
        TweenAlpha.Begin(_skipbutton.gameObject, 0.5f, 1f);
        yield return new WaitForSeconds(2.5f);
        TweenAlpha.Begin(_skipbutton.gameObject, 0.5f, 0f);
        highlight = null;
    }

    /// <summary>
    /// Applies the same alpha tween to a GameObject and to every descendant, depth first.
    /// </summary>
    private void TweenAlphaRecursive(GameObject go, float time, float alpha)
    {
        TweenAlpha.Begin(go, time, alpha);
        foreach (Transform child in go.transform)
        {
            this.TweenAlphaRecursive(child.gameObject, time, alpha);
        }
    }

    /// <summary>
    /// Anchors the skip widget to the right edge of the main camera, 10 px in on the right. The
    /// left edge sits 34 px in for the button sprite, or 10 px plus the label width for the
    /// controller label so that the text fits.
    /// </summary>
    private void UpdateAnchors()
    {
        if (!MasterManager.Instance.controllerPanels)
        {
            _skipbutton = _skipButtonLabel.ButtonSprite;
            _skipbutton.rightAnchor.target = Camera.main.gameObject.transform;
            _skipbutton.rightAnchor.Set(1f, -10f);
            _skipbutton.leftAnchor.target = Camera.main.gameObject.transform;
            _skipbutton.leftAnchor.Set(1f, -34f);
        }
        else
        {
            _skipbutton.rightAnchor.target = Camera.main.gameObject.transform;
            _skipbutton.rightAnchor.Set(1f, -10f);
            _skipbutton.leftAnchor.target = Camera.main.gameObject.transform;
            _skipbutton.leftAnchor.Set(1f, -(10 + _skipController.width));
        }
    }

    /// <summary>
    /// Hides both skip widgets, picks the one matching the input mode, anchors it and reparents it
    /// under this screen; OnEnable calls it as well.
    /// </summary>
    public void OnControllerChange()
    {
        _skipButtonLabel.ButtonSprite.alpha = 0f;
        _skipController.alpha = 0f;

        if (!MasterManager.Instance.controllerPanels)
        {
            _skipbutton = _skipButtonLabel.ButtonSprite;
            UpdateAnchors();
        }
        else
        {
            _skipbutton = _skipController;
            UpdateAnchors();
        }

        TweenAlpha.Begin(_skipbutton.gameObject, 0f, 0f);
        _skipbutton.transform.parent = transform;
    }

    // Input
    public void OnKeyPress(string evt, bool isPressed)
    {
        switch (evt)
        {
            case "Cancel / Close":
                // A first cancel reveals the skip widget, and a second press while it is fully
                // visible skips.
                if (_skipbutton.alpha < 1f)
                {
                    this.HighlightExitButton();
                }
                else
                {
                    Skip();
                }

                break;
            default:
                // Other keys return before the tap sound plays.
                return;
        }
        MediaLibrary.Instance.PlayTapSound();
    }

    /// <summary>
    /// Stops every coroutine on this screen, including ShowCredits and any highlight, then runs the
    /// same exit steps as the end of ShowCredits.
    /// </summary>
    public void Skip()
    {
        StopAllCoroutines();
        _showcredits = null;

        if (!skipChat)
        {
            SaveManager.Instance.PrepareCurrentSaveForNGPlus();
        }
        if (GameManager.Instance.IsCampaignLoaded)
        {
            ScreenHelper.Instance.Trigger(PanelStates.Background);
        }
        else
        {
            ScreenHelper.Instance.Trigger(PanelStates.Back);
        }
        if (GameManager.Instance.placeGO.name == "Place_EndScreen")
        {
            GameManager.Instance.ChangePlace("Place_SpawnPointVillage", true, false);
        }
        if (!GameManager.Instance.IsCampaignLoaded)
        {
            MediaLibrary.Instance.PlayMenuMusic();
        }
        else
        {
            MediaLibrary.Instance.PlayPlaceMusic(GameManager.Instance.placeGO.placeMusic, false);
        }
    }

    private void OnDisable()
    {
        // The chat UI is used only when chats play, so it is torn down only then.
        if (!skipChat)
        {
            ChatManager.Instance.ClearAll();
            ScreenHelper.Instance.GetScreen<NPCscreen>("Panel-Npc").Close();
            ScreenHelper.Instance.GetScreen("Panel-GoToNextChat").SetActive(false);
            if (GameObject.Find("Panel-ChatBalloon(Clone)") != null)
            {
                Destroy(GameObject.Find("Panel-ChatBalloon(Clone)"));
            }
        }
        StopAllCoroutines();
        if (_showcredits != null) StopCoroutine(_showcredits);
        _showcredits = null;
        _creditTextContainer.Clear();
        MasterManager.Instance.IsAvailable = true;
        this.EnableManualChatAdvance(true);
        ScreenHelper.Instance.GetScreen("Panel-Npc").transform.localPosition = Vector3.zero;

        JalririaInputManager.UnregisterListener(this);
        // Resets only the sprites holding the atlas assigned in OnEnable, undoing that step.
        foreach (UISprite sprite in _nest.GetComponentsInChildren<UISprite>(true))
        {
            if (sprite.atlas == endScreenAtlas)
            {
                sprite.atlas = null;
            }
        }
        endScreenAtlas = null;
    }

    /// <summary>
    /// Sections gathered by GetAllCreditChats, keyed by section index from 1; an index may have a
    /// chat group, a credit roll, or both.
    /// </summary>
    private class CreditsData
    {
        public int TotalChatCount;
        public int LastIndex;
        public Dictionary<int, List<Chat>> ChatList_List = new Dictionary<int, List<Chat>>();
        public Dictionary<int, CreditRollData> CreditRollList = new Dictionary<int, CreditRollData>();
    }

    /// <summary>
    /// Title and names of one credit section, filled by Quest.GetCreditRoll; an empty title marks
    /// the end of the sections.
    /// </summary>
    public class CreditRollData
    {
        public string Title;
        public List<string> Names = new List<string>();
    }
}
