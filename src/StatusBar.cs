/*
 * Top status bar of the UI. It shows the shared gold total and, each frame, dims and disables the
 * buttons the current panel state does not allow. Awake sets the singleton, lists the toggleable
 * widgets and anchors the gold label according to platform. Update redraws gold only when it
 * changes, shows or hides the recording and monster buttons, and calls SetButtons, which
 * recomputes only when the state differs from lastState. RegisterListener hands controller input
 * to the bar, so the left stick moves a ControllerSelector over four buttons; accept, cancel or
 * menu unregister it again. The remaining public methods are button handlers that forward to
 * managers or screens.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class StatusBar : MonoBehaviour, IInputListener, IInputKeyListener, IMovementAxisListener, IFullInputListener
{

    public UILabel campaignDurationLabel;
    public UILabel goldLabel;
    public UISprite background;

    public UILabel magazineBtnLabel;
    public UISprite magazineBtn;

    public UISprite settingsBtn;

    public UISprite monsterBtn;

    public UISprite everyplayBtn;
    public UISprite shopButton;
    public UISprite handBookButton;

    List<UIWidget> allButtons;

    /// <summary>
    /// This is set in Awake, so it is null before then, and the last StatusBar to wake wins.
    /// </summary>
    private static StatusBar instance;
    public static StatusBar Instance { get { return instance; } }

    private int gold = 0;

    private void Awake ()
    {
        instance = this;
        allButtons = new List<UIWidget>();

        allButtons.Add(magazineBtnLabel);
        allButtons.Add(magazineBtn);
        allButtons.Add(settingsBtn);
        allButtons.Add(monsterBtn);
        allButtons.Add(shopButton);
        allButtons.Add(handBookButton);

        // On PC the shop button is hidden, so the gold label anchors to the settings button
        // instead.
        bool showShopButton = !GameManager.Instance.IsPC;
        shopButton.gameObject.SetActive(showShopButton);
        if (showShopButton)
        {
            goldLabel.SetAnchor(shopButton.gameObject, -67, 2, -22, -2);
        }
        else
        {
            goldLabel.SetAnchor(settingsBtn.gameObject, -67, 2, -22, -2);
        }

        everyplayBtn.gameObject.SetActive(false);

        // There are six slots, indexed 0 to 5, which is every position SetButtons assigns.
        _enabled = new UIWidget[6];
        // Starting from Back means the first SetButtons call with any other state rebuilds the
        // buttons. While the state stays Back, nothing is applied.
        lastState = PanelStates.Back;
	}

    public bool listenerRegistered { get; set; }

    public void RegisterListener()
    {
        JalririaInputManager.RegisterListener(this);
        listenerRegistered = true;

        SpriteHighlighter.SetHighlightState(background.gameObject, true, false);
    }
    public void UnregisterListener()
    {
        JalririaInputManager.UnregisterListener(this);
        listenerRegistered = false;

        ControllerSelector.Instance.Close(false);
        SpriteHighlighter.SetHighlightState(background.gameObject, false, false);
    }

    UIWidget[] _enabled;
    PanelStates lastState;
    void SetButtons(PanelStates state, bool refresh = false)
    {
        if (lastState != state || refresh)
        {
            // All slots are cleared first, so no button from the previous state stays enabled.
            _enabled[0] = _enabled[1] = _enabled[2] = _enabled[3] = _enabled[4] = _enabled[5] = null;

            switch (state)
            {
                case PanelStates.QuestMenu:
                    _enabled[0] = handBookButton;
                    _enabled[1] = settingsBtn;
                    break;
                // These states leave every slot null, so every listed button is dimmed.
                case PanelStates.TravelMode:
                case PanelStates.Rest:
                case PanelStates.Victory:
                case PanelStates.Defeat:
                case PanelStates.GameOver:
                case PanelStates.Popup:
                    break;
                case PanelStates.BattleMode:
                case PanelStates.Dungeon:
                    _enabled[0] = handBookButton;
                    _enabled[1] = settingsBtn;
                    if (MonsterManual.Instance.Unlocked)
                    {
                        _enabled[2] = monsterBtn;
                    }
                    break;
                case PanelStates.GetGold:
                    _enabled[0] = shopButton;
                    break;
                case PanelStates.Bestiary:
                    _enabled[0] = monsterBtn;
                    break;
                case PanelStates.Handbook:
                    _enabled[0] = handBookButton;
                    break;
                case PanelStates.Magazine:
                    _enabled[0] = magazineBtnLabel;
                    _enabled[1] = magazineBtn;
                    _enabled[2] = settingsBtn;
                    _enabled[3] = handBookButton;
                    _enabled[4] = shopButton;
                    break;
                case PanelStates.Settings:
                    _enabled[0] = settingsBtn;
                    break;
                default:
                    // In any other state, the magazine buttons are enabled only while BattleMode
                    // is not in the screen history.
                    if (!ScreenHelper.Instance.HistoryStackIncludes(PanelStates.BattleMode))
                    {
                        _enabled[0] = magazineBtnLabel;
                        _enabled[1] = magazineBtn;
                    }
                    _enabled[2] = settingsBtn;
                    _enabled[3] = handBookButton;
                    _enabled[4] = shopButton;

                    if (GameManager.Instance.currentCampaign != null && MonsterManual.Instance.Unlocked)
                    {
                        _enabled[5] = monsterBtn;
                    }

                    break;
            }

            

            // Index 4 holds the shop button only in the Magazine and default cases, so this dims
            // it there during the intro or tutorial. GetGold keeps it at index 0.
            if (GameManager.Instance.IsInStartCutScene || GameManager.Instance.IsInTutorial)
            {
                _enabled[4] = null;
            }

            // Each listed widget is matched against the six slots. Found widgets get alpha 1; the
            // rest get 0.4 and have their collider turned off so they cannot be clicked.
            // everyplayBtn is not in the list and is left alone.
            for (int ix = 0; ix < allButtons.Count; ix++)
            {
                bool found = false;
                for (int i = 0; i < _enabled.Length; i++)
                {
                    if (_enabled[i] == allButtons[ix])
                    {
                        found = true;
                        break;
                    }
                }

                allButtons[ix].alpha = found ? 1f : 0.4f;
                if (allButtons[ix].collider != null)
                {
                    allButtons[ix].collider.enabled = found;
                }
            }

            lastState = state;

            // The recording button anchors to the monster button when that button is shown, and
            // otherwise to the handbook button.
            if(monsterBtn.gameObject.activeInHierarchy)
            {
                everyplayBtn.SetAnchor(monsterBtn.transform);
            }
            else
            {
                everyplayBtn.SetAnchor(handBookButton.transform);
            }
        }
    }

    public void UpdateButtons()
    {
        SetButtons(lastState, true);
    }

    private void Update()
    {
        // The cached gold starts at 0, so with a saved total of 0 the label is never written here.
        if (gold != SaveManager.Instance.SharedSave.Gold)
        {
            goldLabel.text = "[icon_gold]" + Helper.NumberToHuman(SaveManager.Instance.SharedSave.Gold);
            gold = SaveManager.Instance.SharedSave.Gold;
        }

        everyplayBtn.gameObject.SetActive(GameManager.Instance.isEveryplayRecording);
        // The DLC lookup by name runs every frame; the monster button also needs a loaded
        // campaign.
        monsterBtn.gameObject.SetActive(GameManager.Instance.IsCampaignLoaded && GameLibrary.Instance.DLCs.Find(x => x.name == "DLC_Expansion2") != null);

        SetButtons(ScreenHelper.Instance.CurrentPanelState);
    }
    
    void UpdateCampaignDuration()
    {
    }

    public void ShowToolTip(string buttonname)
    {
        if (buttonname == "Button-PHB")
            ToolTip.ShowToolTip(string.Empty, Language.Get("Handbook_Title", "Handbook"));
        else if (buttonname == "Button-System")
            ToolTip.ShowToolTip(string.Empty, Language.Get("Menu_Settings_Button"));
        else if (buttonname == "Button-Magazine")
        {
            // The tooltip is suppressed while the Magazine panel is open; the monster manual check
            // below tests Magazine as well.
            if (ScreenHelper.Instance.CurrentPanelState != PanelStates.Magazine)
                ToolTip.ShowToolTip(string.Empty, Language.Get("Magazine_ToolTip"));
        }
        else if (buttonname == "Button-MonsterManual")
        {
            if (ScreenHelper.Instance.CurrentPanelState != PanelStates.Magazine)
                ToolTip.ShowToolTip(string.Empty, Language.Get("Bestiary_Title"));
        }
    }

    public void OnControllerChange()
    {

    }
    
    public void OnKeyPress(string evt, bool isPressed)
    {
        switch (evt)
        {
            // Accept confirms the selector's choice and hands input back. Unhandled keys return
            // early, so only these three play the tap sound.
            case "Accept / Confirm":
                ControllerSelector.Instance.Select(false);
                UnregisterListener();
                break;
            case "Cancel / Close":
                UnregisterListener();
                break;
            case "Menu":
                UnregisterListener();
                break;
            default: return;
        }
        MediaLibrary.Instance.PlayTapSound();
    }
    public void OnAxisMovement(string evt, Vector2 movement)
    {
        switch (evt)
        {
            case "leftstick":
                // On the first stick move, the selector is built lazily over the magazine,
                // handbook, settings and monster buttons.
                if (!ControllerSelector.Instance.Initialized)
                {
                    ControllerSelector.Instance.Init(false,true,0,new JalririaSimpleButton[] { magazineBtn.GetComponent<JalririaSimpleButton>(),handBookButton.GetComponent<JalririaSimpleButton>(),settingsBtn.GetComponent<JalririaSimpleButton>(),monsterBtn.GetComponent<JalririaSimpleButton>() });
                }

                ControllerSelector.Instance.Move(movement);
                
                break;
        }
    }

    public void RemoveToolTip()
    {
        ToolTip.HideToolTip();
    }

    public void OpenPlayersHandBook()
    {
        GameManager.Instance.TogglePlayersHandbook();
    }

    public void OpenMonsterManual()
    {
        GameManager.Instance.ToggleMonsterManual();
    }

    public void SkipIntro()
    {
        if (GameManager.Instance.IsInStartCutScene)
        {
            GameManager.Instance.SkipIntro();
        }
    }

    public IEnumerator HighlightPHB()
    {
        int count = 0;
        // The effect is spawned seven times in a row. Each loop waits, frame by frame, until the
        // spawned object has been destroyed before creating the next one.
        while (count < 7)
        {
            GameObject go = GameObject.Instantiate(Resources.Load("Effects/ui-fx/hl-phb")) as GameObject;
            go.transform.parent = handBookButton.transform;
            go.transform.localScale = Vector3.one;
            go.transform.localPosition = new Vector3(-9f, 1f, 0f);
            go.GetComponent<UISprite>().depth = handBookButton.depth + 1;

            while (go != null)
            {
                yield return new WaitForSeconds(Time.deltaTime);
            }
            count++;
        }
    }

    public void OpenSystem()
    {
        MasterManager.Instance.System();
    }

    public void GetGoldButtonClicked()
    {
        GetGoldScreen getGoldScreen = ScreenHelper.Instance.GetScreen<GetGoldScreen>("Panel-GetGold");
        getGoldScreen.StatusBarButtonClicked();
    }

    public void OpenDailyQuests()
    {
        GameManager.Instance.ToggleDailyQuests();
    }

    public void OpenEveryplay()
    {
        if (Everyplay.IsRecording())
        {
    	    StatsCenter.VideoShare();
            Everyplay.SetMetadata("fake_key", "fake");
            Everyplay.ShowSharingModal();
        }
    }

    public void MagazineButtonClicked()
    {
		MagazineScreen magazineScreen = ScreenHelper.Instance.GetScreen<MagazineScreen>("Panel-Magazine");
		magazineScreen.StatusBarButtonClicked();
    }

    /// <summary>
    /// The height is read live from the background sprite.
    /// </summary>
    public float StatusBarHeight { get { return background.height; } }
}
