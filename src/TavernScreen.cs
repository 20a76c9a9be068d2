/*
 * Runs the tavern screen, where characters waiting in the tavern appear as a horizontal strip of
 * slots and can be moved into or out of the five group chairs. OnEnable records which class sits
 * in each chair and then builds the strip through PopulateTavern, which is rerun after every add
 * or remove. Selection is tracked by _selectedPlayer and set through SetCurrent, either by
 * tapping, by dragging the strip or by controller input. MasterManager.lastSelectedChair is shared
 * with other screens: values 5 and above mean tavern slot (value - 5), and this is how the
 * selection survives a trip to the character sheet. Close compares the group against the snapshot
 * to pick a chat line before saving and leaving.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JalririaDebug;
using UnityEngine;

public class TavernScreen : MonoBehaviour, IInputListener, IInputKeyListener, IMovementAxisListener, IFullInputListener
{
    private int _selectedPlayer;

    /// <summary>
    /// Per-slot references kept so selection and drag code can recolor sprites and read slot
    /// positions without searching the hierarchy again.
    /// </summary>
    private class CharStuff
    {
        public UISprite charSprite;
        public UISprite shadowSprite;
        public GameObject slot;
    }
    
    /// <summary>
    /// Rebuilt by PopulateTavern in the same order as GameManager.tavernPlayers, so an index here
    /// is also an index into that list.
    /// </summary>
    private List<CharStuff> characters = new List<CharStuff>();

    public UISprite playerDescription;
    public UILabel playerDescriptionLabel;

    public JalririaSimpleButton exitButton;

    public GameObject controllerBG;

    [SerializeField]
    private GameObject _slotPrefab;

    public Transform slotNest;
    
    public AnimationCurve characterPath;

    public List<GameObject> removeBtns;
    public List<GameObject> addBtns;

    /// <summary>
    /// Tint for every slot except the selected one, which SetCurrent turns white.
    /// </summary>
    private Color charDarkColor = new Color (128.0f / 255.0f, 80.0f / 255.0f, 80.0f / 255.0f);

    /// <summary>
    /// Last lastSelectedChair value this screen has acted on; Update compares against it to notice
    /// a change made elsewhere.
    /// </summary>
    private int chairSelection;
    /// <summary>
    /// Class name per chair 0 to 4, or an empty string for an empty chair, captured on enable and
    /// compared in Close.
    /// </summary>
    private List<string> initialStateOfGroup;

    /// <summary>
    /// Horizontal distance between slots, recomputed from the sprite width during PopulateTavern
    /// and also used for tweening and drag limits.
    /// </summary>
    private float spriteSpacing;

    /// <summary>
    /// Index into the controller selector's button list, kept so reinitialising the selector
    /// restores the last focused button.
    /// </summary>
    public int ControllerIndex;

    void OnEnable()
    {
        OnControllerChange();

        MediaLibrary.Instance.PlayPlaceMusic (PlaceMusic.Tavern, false);

        chairSelection = MasterManager.Instance.lastSelectedChair;

        // Snapshot taken before PopulateTavern so that Close can tell whether the group changed
        // during this visit.
        initialStateOfGroup = new List<string>();
        for(int i = 0; i < 5; i++)
        {
            if(GameManager.Instance.players.ContainsKey(i))
                initialStateOfGroup.Add(GameManager.Instance.players[i].characterClass.name);
            else
                initialStateOfGroup.Add(string.Empty);
        }

        PopulateTavern ();

        JalririaInputManager.RegisterListener (this);
        ControllerIndex = 0;
    }

    void OnDisable()
    {
        JalririaInputManager.UnregisterListener(this);
        ControllerSelector.Instance.Close(false);
    }

    public static void Populate ()
    {
        TavernScreen   tavernScreen = ScreenHelper.Instance.GetScreen<TavernScreen>("Panel-Tavern");
        
        if (tavernScreen != null && tavernScreen.gameObject.activeInHierarchy)
            tavernScreen.PopulateTavern();
    }

    /// <summary>
    /// Rebuilds the buttons and the whole slot strip from the current tavern list and then restores
    /// a selection.
    /// </summary>
    private void PopulateTavern()
    {   
        // True when the tavern list is empty; the description panel is then hidden and no add
        // buttons are offered.
        bool hasCharacter = GameManager.Instance.tavernPlayers.Count == 0;
        playerDescription.gameObject.SetActive(!hasCharacter);
        for (int i = 0; i < 5; i++)
        {
            bool playerIsActive = GameManager.Instance.players.ContainsKey(i);
            removeBtns[i].SetActive(playerIsActive);
            // An add button shows only on an empty chair and only while the tavern has someone to
            // add.
            addBtns[i].SetActive(!playerIsActive && hasCharacter == false);
        }

        // clear all slots
        Transform[] transforms = slotNest.GetComponentsInChildren<Transform>();
        foreach (Transform ct in transforms)
        {
            // GetComponentsInChildren also returns slotNest itself, so it is skipped to keep the
            // container alive.
            if(ct != slotNest.transform)
                Destroy(ct.gameObject);
        }

        characters.Clear();
        int slotIndex = 0;
        foreach (Character c in GameManager.Instance.tavernPlayers)
        {
            GameObject slot = (GameObject)Instantiate(_slotPrefab);
            slot.transform.parent = slotNest;
            UISprite _charSprite = slot.transform.FindChild("charSprite").GetComponent<UISprite>();
            slot.transform.localScale = Vector3.one;

            // Example: a sprite 100 wide gives a spacing of 110, so slot 3 sits at local x 330.
            spriteSpacing = _charSprite.width + 10;

            slot.transform.localPosition = new Vector3(slotIndex * spriteSpacing, 0, 0);

            // setup the sprite
            _charSprite.spriteName = c.SpriteName;
            _charSprite.color = charDarkColor;
            _charSprite.MakePixelPerfect();

            // add the proper shadow
            // if this is a specially shaped char, let's use their specific shadow
            string spriteShadowName = GetCharacterShadowSpriteName(c);
            UISprite shadowSprite = (UISprite)NGUITools.AddSprite(_charSprite.gameObject, _charSprite.atlas, spriteShadowName);
            shadowSprite.pivot = UIWidget.Pivot.Bottom;
            shadowSprite.MakePixelPerfect();
            shadowSprite.transform.localPosition = Vector3.zero;

            // setup the draggable script
            slot.GetComponent<TavernSlotDrag>().tavern = this;

            // The slot index is bound into the click delegate, so a tap calls SelectSlot with that
            // slot's position.
            slot.GetComponent<JalririaSimpleButton>().SetClickDelegate("SelectSlot", this, new object[]{slotIndex});

            // Store the references
            var charStuff = new CharStuff();
            characters.Add(charStuff);

            charStuff.charSprite = _charSprite;
            charStuff.shadowSprite = shadowSprite;
            charStuff.slot = slot;

            ++slotIndex;
        }

        int tavernPlayersCount = GameManager.Instance.tavernPlayers.Count;

        // Chairs above 4 encode a tavern slot as chair minus 5, e.g. 7 restores slot 2; otherwise
        // the middle slot is chosen, e.g. 5 players gives slot 2.
        if(MasterManager.Instance.lastSelectedChair > 4)
        {
            // Force selection on the selected group. Offset the index
            SetCurrent(MasterManager.Instance.lastSelectedChair - 5, true);
        }
        else
            SetCurrent (tavernPlayersCount / 2, true);
    }

    /// <summary>
    /// Picks a shadow sprite by the character's name; any name other than the two listed gets the
    /// normal shadow.
    /// </summary>
    private string GetCharacterShadowSpriteName(Character c)
    {
        switch(c.CharacterName(1))
        {
            case "Cheerleader":
                return "playersfront_tavernshadow_cheerleader";
            case "Goth":
                return "playersfront_tavernshadow_goth";
            default:
                return "playersfront_tavernshadow_normal";
        }
    }

    /// <summary>
    /// Updates the class and level label and optionally tweens the strip so the selected slot lands
    /// at the strip's origin, e.g. slot 2 with spacing 110 moves slotNest to x -220.
    /// </summary>
    void ShowCurrent(bool move)
    {
        if(GameManager.Instance.tavernPlayers.Count > _selectedPlayer)
        {
            Character c = GameManager.Instance.tavernPlayers[_selectedPlayer];
            playerDescriptionLabel.text = c.characterClass.TranslatedClassName + ", Lv." + c.Level;

            if(move)
            {
                iTween.MoveTo(slotNest.gameObject, iTween.Hash("isLocal", true, "x", _selectedPlayer * -spriteSpacing, "time", 0.5f));
            }
        }
    }

    /// <summary>
    /// Each frame bends the strip along characterPath and keeps button visibility in step with the
    /// panel state and input mode.
    /// </summary>
    private void Update()
    {
        // cycle through all the slots, putting them in an arc-like path

        for(int i=0; i < characters.Count; i++)
        {
            Transform t = characters[i].slot.transform;
            Vector3 pos = t.position;
            // The curve is sampled with the slot's world x while the result is applied as local y,
            // so height depends on where the slot is on screen, not on its index.
            float height = characterPath.Evaluate(pos.x);
            t.SetLocalY(height);
        }

        bool tavern = ScreenHelper.Instance.CurrentPanelState == PanelStates.Tavern;

        // The exit button is only enabled while the group has at least two players, matching the
        // guard in Close.
        exitButton.IsEnabled = GameManager.Instance.players.Count > 1;
        exitButton.gameObject.SetActive( tavern && !MasterManager.Instance.controllerPanels);
        controllerBG.SetActive(tavern && MasterManager.Instance.controllerPanels);

		// Reacts when another screen writes a tavern chair value; if that slot is already
		// selected, SelectSlot opens its sheet instead of just moving.
		if(chairSelection != MasterManager.Instance.lastSelectedChair && MasterManager.Instance.lastSelectedChair >= 5)
		{
			chairSelection = MasterManager.Instance.lastSelectedChair;
			SelectSlot(chairSelection - 5);
		}
    }

    public void OnControllerChange()
    {
        controllerBG.SetActive(MasterManager.Instance.controllerPanels);
        exitButton.gameObject.SetActive(!MasterManager.Instance.controllerPanels);
    }

    /// <summary>
    /// Maps controller actions to screen actions; unknown events return early so no tap sound plays
    /// for them.
    /// </summary>
    public void OnKeyPress(string evt, bool isPressed)
    {
        switch (evt)
        {
            case "Cancel / Close":Close();break;
            case "Accept / Confirm":
                ControllerSelector.Instance.Select(false);
                ControllerSelector.Instance.Reset();break;
            // Action2 removes the focused group member when the focused button belongs to a
            // PlayerHUD, or presses it when it is an add button.
            case "Action2":
                JalririaSimpleButton current = ControllerSelector.Instance.CurrentSelection;

                if (current != null)
                {
                    PlayerHUD hud = current.transform.parent.GetComponent<PlayerHUD>();

                    if (hud != null)
                        RemoveFromGroup(current.GetDataholder().intParamValue);
                    else
                    {
                        JalririaSimpleButton ret = current as JalririaSimpleButton;

                        if(ret.name.Contains("Button-Add"))
                            ret.ControllerClick();
                    }
                    ControllerSelector.Instance.Reset();
                }
                break;
                case "Previous":SelectSlot(_selectedPlayer - 1);ControllerSelector.Instance.Reset();break;
                case "Next":SelectSlot(_selectedPlayer + 1);ControllerSelector.Instance.Reset();break;
                default: return;
        }
        MediaLibrary.Instance.PlayTapSound();
    }

    /// <summary>
    /// On the first left-stick move the selector is filled with the current tavern slot plus one
    /// button per chair, then every movement is forwarded.
    /// </summary>
    public void OnAxisMovement(string evt, Vector2 movement)
    {
        switch (evt)
        {
            case "leftstick":
                if (!ControllerSelector.Instance.Initialized)
                {
                    var list = new List<JalririaSimpleButton>();
                    var slots = new List<JalririaSimpleButton>(slotNest.GetComponentsInChildren<JalririaSimpleButton>());

                    if (slots.Count > _selectedPlayer)
                        list.Add(slotNest.GetComponentsInChildren<JalririaSimpleButton>()[_selectedPlayer]);

                    var hud = ScreenHelper.Instance.GetScreen("Panel-HUD").GetComponent<HUD>();

                    // For each chair the add button wins when active, otherwise the HUD player
                    // button for that chair is used.
                    for (int count = 0; count < GameManager.Instance.Chairs.Count; count++)
                        if (addBtns[count].activeInHierarchy)
                            list.Add(addBtns[count].GetComponent<JalririaSimpleButton>());
                        else if (hud.PlayerButtons[count].gameObject.activeInHierarchy)
                            list.Add(hud.PlayerButtons[count]);

                    // Drops inactive entries, including a HUD button whose chair check already
                    // excluded it, so the selector never lands on a hidden control.
                    list.RemoveAll(x => !x.gameObject.activeInHierarchy);
                    ControllerSelector.Instance.Init(false, true, ControllerIndex, list.ToArray());
                }

                ControllerSelector.Instance.Move(movement);
                // Index -1 means nothing is focused, so the previous ControllerIndex is kept.
                if (ControllerSelector.Instance.CurrentIndex != -1)
                    ControllerIndex = ControllerSelector.Instance.CurrentIndex;
                break;
        }
    }

    /// <summary>
    /// A second tap on the selected slot opens the character sheet; a tap on any other slot only
    /// selects it.
    /// </summary>
    public void SelectSlot(int i)
    {
        if (_selectedPlayer == i)
            OpenSheet();
        else
            SetCurrent(i, true);
    }
    
    /// <summary>
    /// Moves the selected tavern character into the given chair, renumbers tavern positions and
    /// rebuilds the strip.
    /// </summary>
    public void AddToGroup(int chairIndex)
    {
        GameManager.Instance.AddCharacterToGroup(chairIndex, _selectedPlayer);
        SetCurrent(_selectedPlayer, true);
        RearrangePlayersPosition();
        PopulateTavern();
    }

    /// <summary>
    /// Sends the character in the given chair back to the tavern, then renumbers positions and
    /// rebuilds the strip.
    /// </summary>
    public void RemoveFromGroup(int chairIndex)
    {
        GameManager.Instance.RemoveCharacterFromGroup(chairIndex, _selectedPlayer);
        RearrangePlayersPosition();
        PopulateTavern();
    }

    /// <summary>
    /// Clamps the index, darkens the old slot, highlights the new one and points UICamera selection
    /// at it.
    /// </summary>
    private void SetCurrent(int value, bool move)
    {
        foreach (CharStuff charStuff in characters)
        {
            //For fixing the bug where the character animates while selecting another character (FIX)
            var tween = charStuff.charSprite.GetComponent<TweenColor>();

            if (tween != null)
                Destroy(tween);
        }

        // Clamping order matters: with no characters, Min gives -1 and Max raises it to 0, and the
        // count check below then selects the exit button instead.
        value = Mathf.Min(value, characters.Count - 1);
        value = Mathf.Max(value, 0);

        if (characters.Count > _selectedPlayer)
            characters[_selectedPlayer].charSprite.color = charDarkColor;
        
        _selectedPlayer = value;

        if (characters.Count > value)
        {
            characters[_selectedPlayer].charSprite.color = Color.white;
            UICamera.selectedObject = characters[value].slot;
        }
        else
            UICamera.selectedObject = exitButton.gameObject;

        ShowCurrent (move);
    }

    public void StartDragCharacters()
    {
        iTween.Stop(slotNest.gameObject);
    }

    /// <summary>
    /// Shifts the strip by the drag delta and selects whichever slot is nearest world x 0.
    /// </summary>
    public void DragCharacters(float dragX)
    {
        Vector3 newPos = slotNest.localPosition;
        
        float min = 0;
        // With 4 characters and spacing 110 the strip may move between x -330 and 0, so neither
        // end slot can pass the center.
        float max = (characters.Count - 1) * -spriteSpacing;
        
        newPos.x = Mathf.Floor(Mathf.Clamp(newPos.x + dragX, max, min));
        slotNest.localPosition = newPos;

        // current char is the one closest to screen center = world pos 0,0
        float closestDist = float.MaxValue;
        int newSlotIndex = -1;
        for (int i = 0; i < characters.Count; ++i)
        {
            float currentDist = Mathf.Abs(characters[i].slot.transform.position.x);

            if (currentDist < closestDist)
            {
                closestDist = currentDist;
                newSlotIndex = i;
            }
        }
        
        // Passing false avoids a tween fighting the drag; FinishDragCharacters snaps afterwards.
        if (newSlotIndex != _selectedPlayer)
            SetCurrent (newSlotIndex, false);
    }

    /// <summary>
    /// Called once a drag ends to tween the strip so the selected slot is centred exactly.
    /// </summary>
    public void FinishDragCharacters()
    {
        ShowCurrent(true);
    }

    /** Rearrange player's position, after changing the chair position.
     *  The chair position not changes, just the "Position" attribute from
     *  ties with her. */
    private void RearrangePlayersPosition()
    {
        // Tavern positions start at 5, the same offset used for chair values, so the first tavern
        // character gets 5.
        int position = 5;
        foreach (Character p in GameManager.Instance.tavernPlayers)
        {
            p.Position = position;
            position++;
        }
    }
    
    
    /// <summary>
    /// Tavern index named in the reset confirmation popup, used once the user confirms.
    /// </summary>
    private int _resetSkillsIndex;

    /** Reset's the character's skills. */
    private void ResetSkills()
    {
        // Work runs in a coroutine because it must wait for the confirmation popup.
        StartCoroutine(ResetSkillsCoroutine());
    }
    
    /// <summary>
    /// Asks the player to confirm a 50 gold skill reset for the selected character and resets only
    /// on a yes answer.
    /// </summary>
    private IEnumerator ResetSkillsCoroutine()
    {
        // Captured before waiting so the reset targets the character named in the popup even if
        // the selection changes meanwhile.
        int index = _selectedPlayer;
        // The bracketed hex values are NGUI colour tags around the name and the price.
        string message = Language.Get("ResetPlayer_ConfirmReseting", "Interface")
                                 + " [339933]" + GameManager.Instance.tavernPlayers[index].CharacterName(1) + ", "
                                 + GameManager.Instance.tavernPlayers[index].characterClass.TranslatedClassName
                                 + "[000000] - [F0D209][icon_gold]50 ?";
        
        Popup.QuestionOptions options = new Popup.QuestionOptions();
        PopupQuestion popup = PopupQuestion.Show(options
            .Title(Language.Get("ResetPlayer_ConfirmReseting_Title", "Interface"))
            .Message(message));
        yield return StartCoroutine (popup.Result.Wait);
        if(popup.Result.Value.data.yes)
        {
            _resetSkillsIndex = index;
            ConfirmResetSkills();
        }
    }

    /// <summary>
    /// Charges 50 gold, zeroes every skill level of the chosen tavern character and saves; without
    /// enough gold it offers more gold and changes nothing.
    /// </summary>
    private void ConfirmResetSkills()
    {
        int index = _resetSkillsIndex;
        if(GameManager.Instance.SpendGold(50) == false)
        {
            Helper.ShowGetMoreGoldQuestion(Language.Get("ResetPlayer_NotEnoughGold", "Interface"));
            return;
        }
        
        Character character = GameManager.Instance.tavernPlayers[index];
        int skillPoints = 0;
        foreach (Skill sk in character.skills)
        {
            skillPoints = skillPoints +sk.level;
            sk.level = 0;
        }
        SaveManager.Instance.SaveCharacters();
    }

    /// <summary>
    /// Stores the selection as chair value plus 5 so the tavern restores it on return, then opens
    /// the sheet layout for the platform.
    /// </summary>
    public void OpenSheet()
    {
        MasterManager.Instance.lastSelectedChair = _selectedPlayer + 5;

        if (!GameManager.Instance.IsPC)
            ScreenHelper.Instance.Trigger(PanelStates.CharacterSheet);
        else
            ScreenHelper.Instance.Trigger(PanelStates.PlayerSheetWide);
    }

    /// <summary>
    /// Highlights a chair in the way the current input scheme expects; schemes other than mouse and
    /// controller get no highlight.
    /// </summary>
    public void ShowAddHighlight(int index)
    {
        // Show the highlight effect
        if(UICamera.currentScheme == UICamera.ControlScheme.Mouse)
            GameManager.Instance.Chairs[index].BroadcastMessage("OnHover", true, SendMessageOptions.DontRequireReceiver);
        else if (UICamera.currentScheme == UICamera.ControlScheme.Controller)
            GameManager.Instance.Chairs[index].BroadcastMessage("ControllerHighlight", true, SendMessageOptions.DontRequireReceiver);
    }

    /// <summary>
    /// Reverses ShowAddHighlight for the same chair and input scheme.
    /// </summary>
    public void RemoveAddHighlight(int index)
    {
        // Remove the highlight effect
        if(UICamera.currentScheme == UICamera.ControlScheme.Mouse)
            GameManager.Instance.Chairs[index].BroadcastMessage("OnHover", false, SendMessageOptions.DontRequireReceiver);
        else if (UICamera.currentScheme == UICamera.ControlScheme.Controller)
            GameManager.Instance.Chairs[index].BroadcastMessage("ControllerHighlight", false, SendMessageOptions.DontRequireReceiver);
    }

    /// <summary>
    /// Leaves the tavern only when at least two players are in the group; otherwise it does
    /// nothing.
    /// </summary>
    public void Close()
    {
        if (GameManager.Instance.players.Count >= 2)
        {
            bool changedParty = false;

            for(int i = 0; i < 5; i++)
            {
                // A chair counts as changed when it became empty, or when it is occupied by a
                // class other than the snapshot.
                if(!GameManager.Instance.players.ContainsKey(i) && 
                    initialStateOfGroup[i] != string.Empty ||
                    GameManager.Instance.players.ContainsKey(i) && 
                    initialStateOfGroup[i] != GameManager.Instance.players[i].characterClass.name)
                {
                    changedParty = true;
                    break;
                }
            }
            if(changedParty)
            {
                List<Character> list = new List<Character>(GameManager.Instance.players.Values);
                // If any current member's class was absent from the snapshot, members changed;
                // otherwise only seats were swapped.
                if(list.Exists(delegate(Character obj) {
                    return ! initialStateOfGroup.Contains(obj.characterClass.name);
                }))
                {
                    //party was modified
                    SaveManager.Instance.CampaignSave.NumPartyChanges++;
                    ChatManager.Instance.RandomChat(ChatCategory.TablePlayersModified, 1.0f);
                }
                else
                {
                    ChatManager.Instance.RandomChat(ChatCategory.TableChangedPosition, 1.0f);
                }
            }
            // Music is restored and characters saved before switching panels.
            MediaLibrary.Instance.PlayMusicFromPlace(false);
            SaveManager.Instance.SaveCharacters ();
            ScreenHelper.Instance.Trigger (PanelStates.DungeonMasterMenu);
        }
    }
}
