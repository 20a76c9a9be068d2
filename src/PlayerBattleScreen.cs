/*
 * Runs the action bar shown during one player's battle turn. It lays out the attack, skill, item,
 * defend and flee buttons, turns keyboard and controller input into those actions, and drives a
 * confirmation window for skills. Setting PlayerIndex clears the per-turn flags and picks
 * ActivePlayer, which the layout and every action then read, so it should be set before the
 * component is enabled. Enabling subscribes to resolution changes, target-choice messages and
 * input, and disabling removes each of these and drops the pending skill. The actions share the
 * _attacking, running, usingItem and _rage flags and _skillToConfirm to refuse conflicting
 * commands, and the screen deactivates itself when a turn-ending action or a target choice
 * completes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PlayerBattleScreen : MonoBehaviour, IInputListener, IInputKeyListener, IMovementAxisListener, IFullInputListener
{
	/// <summary>the name says it all</summary>
	public enum SelectorMode : int
	{
		/// <summary>All buttons from this panel, all monster slots, the party buttons and the paryt slots from hud</summary>
		Default = 0,	
		/// <summary>All monsterslots </summary>
		Enemies = 1,
		/// <summary>Characterslots and characterbuttons </summary>
		Party = 2,
		/// <summary>No buttons</summary>
		Nothing = 3
	}

	/// <summary>
	/// Pooled skill buttons. UpdateSkillButton reuses entries by index and instantiates one only
	/// when the list is shorter than the number of activable skills. Surplus entries are
	/// deactivated, not destroyed.
	/// </summary>
	private List<PlayerBattle_Button> _skillButtons = new List<PlayerBattle_Button>();

	public GameObject buttonPrefab;
	public GameObject bar;

	public PlayerBattle_Button attackButton;
	public PlayerBattle_Button useItemsButton;
	public PlayerBattle_Button defendButton;
	public PlayerBattle_Button fleeButton;
	/// <summary>
	/// Horizontal step added to the running placement for each laid-out button. The width of the
	/// bar background is derived from the total.
	/// </summary>
	public int buttonSpacingX;
	
	public GameObject skillConfirmWindow;
	public UILabel skillName;
	public UILabel skillDescription;
	public JalririaSimpleButton skillConfirmActivateButton;
	public GameObject skillCostHolder;
	public UILabel skillCost;

	[SerializeField]
	private PlayerBattle_Button _supportActionButton;
	[SerializeField]
	private UISprite _supportActionPanel;

	/// <summary>
	/// Half-alpha tint for buttons whose action is unavailable; only the alpha differs from
	/// _activeColor.
	/// </summary>
	private Color _disabledColor = new Color(1f, 1f, 1f, 0.5f);
	private Color _activeColor = new Color(1f, 1f, 1f, 1f);

	/// <summary>
	/// A skill that has been chosen but not yet used. While this is non-null and the confirm window
	/// is hidden, attack, cover, item and skill actions return early.
	/// </summary>
	private Skill _skillToConfirm = null;

	private bool _supportMenuOpen = false;
	private bool _isPortrait = false;
	private bool _attacking = false;
	private bool _rage = false;
	public bool usingItem = false;

	private int _playerIndex = -1;
	public int PlayerIndex
	{
		get { return _playerIndex; }
		// The setter clears every per-turn flag so a new player's turn starts clean. The index
		// must be valid for GameManager.Instance.players, and the as-cast yields null for an entry
		// that is not a PlayerCharacter.
		set 
		{
			_playerIndex = value;

			_supportMenuOpen = false;
			_isPortrait = false;
			_attacking = false;
			_rage = false;
			usingItem = false;
			running = false;

			ActivePlayer = GameManager.Instance.players[_playerIndex] as PlayerCharacter;
		}
	}

	public PlayerCharacter ActivePlayer { get; private set; }

	private HUD _hud;

	public GameObject buttons;
	public GameObject controllerBG;

	public UILabel skillConfirmActivateLabel;

	/// <summary>
	/// Leaves attack targeting by showing the bar again. The selector mode is left as it is.
	/// </summary>
	public void CancelAttack()
	{
		_attacking = false;
		bar.SetActive(true);
	}

	private void OnEnable()
	{
		// Returns before anything is registered if the component itself is not enabled.
		if (!enabled)
			return;
		EnableStuff();
		JalririaInputManager.RegisterListener(this);

		// When the chat prompt is showing, it is unregistered and registered again right after
		// this screen registers, so its registration follows this screen's.
		if (ScreenHelper.Instance.GetScreen<GoToNextChat>("Panel-GoToNextChat").isActiveAndEnabled)
		{
			JalririaInputManager.UnregisterListener(ScreenHelper.Instance.GetScreen<GoToNextChat>("Panel-GoToNextChat"));
			JalririaInputManager.RegisterListener(ScreenHelper.Instance.GetScreen<GoToNextChat>("Panel-GoToNextChat"));
		}

		OnControllerChange();	
	}

	/// <summary>
	/// Public, so it can run again. Each call adds the resolution, chooseMonster and choosePlayer
	/// listeners once more and refreshes _hud, which OnDisable needs.
	/// </summary>
	public void EnableStuff()
	{
		_hud = FindObjectOfType<HUD>();

		JalririaResolutionChange.ResolutionChanged.Listen(UpdateButtonLayout);
		Messenger.Listen("chooseMonster", gameObject);
		Messenger.Listen("choosePlayer", gameObject);

		// If a skill was still pending, UseSkill runs with it again, and that method's guards
		// decide whether the window is rebuilt or the skill is cancelled.
		if (_skillToConfirm == null)
			HideSkillConfirmWindow();
		else
			UseSkill(_skillToConfirm);

		// The bar stays hidden while an attack target is being chosen or while the player sheet is
		// open.
		bar.SetActive(!_attacking && !ScreenHelper.Instance.GetScreen("Panel-PlayerSheet").activeSelf);

		UpdateButtonLayout();
	}

	private void OnDisable()
	{
		// Uses the _hud that EnableStuff looked up, so EnableStuff must have run before the first
		// disable.
		_hud.HideEnergyCostIndicators();

		JalririaResolutionChange.ResolutionChanged.Unlisten(UpdateButtonLayout);
		Messenger.StopListen("chooseMonster", gameObject);
		Messenger.StopListen("choosePlayer", gameObject);

		_skillToConfirm = null;
		_supportMenuOpen = false;
		ControllerSelector.Instance.Close(false);

		JalririaInputManager.UnregisterListener(this);
	}

	public void OnControllerChange()
	{
		// Unity's GetComponentsInChildren skips inactive children by default, so hidden pooled
		// skill buttons keep their old label state until UpdateButtonPosition sets it.
		List<PlayerBattle_Button> hotkeyLabels = new List<PlayerBattle_Button>(GetComponentsInChildren<PlayerBattle_Button>());
		hotkeyLabels.ForEach(X => X.hotkeyLabel.gameObject.SetActive(!MasterManager.Instance.controllerPanels && MasterManager.Instance.showHotkeys));
	}

    /// <summary>
    /// Acts on the event name alone. Every recognised key ends in the tap sound, except unknown
    /// events and a character sheet that fails to open.
    /// </summary>
    public void OnKeyPress(string evt, bool isPressed)
    {
        switch (evt)
        {
        	case "Attack":
	            Attack();
                break;
            case "Skill #1":
                UseSkill(0);
				break;
			case "Skill #2":
                UseSkill(1);
				break;
			case "Skill #3":
                UseSkill(2);
				break;
			case "Consumables":
				UseItem();
				break;
			case "Shield / Cover":
				Cover();
				break;
			case "Chicken":
				Run();
                break;
			case "Cancel / Close":
				// Cancel works in priority order: first an open target picker, then an open skill
				// confirm window, and otherwise the quit confirmation.
				PlayerChooseTarget playerTarget = ScreenHelper.Instance.GetScreen<PlayerChooseTarget>("Panel-PlayerChooseTarget");

				if (playerTarget != null && playerTarget.gameObject.activeInHierarchy)
					playerTarget.Cancel();
				else if (skillConfirmWindow.activeSelf)
					CancelUseSkill();
				else
					ScreenHelper.Instance.ShowQuitConfirmation(false);

				break;
			case "Accept / Confirm":
				// In Nothing mode with a pending skill, a non-targetable skill is waiting for its
				// Activate button, so Accept confirms it directly instead of selecting a button.
				if (currentSelectorMode == SelectorMode.Nothing && _skillToConfirm != null)
					ConfirmUseSkill();
				else
					ControllerSelector.Instance.Select();

				break;
			case "Character Sheet":
				if (!MasterManager.Instance.OpenSheet())	return;
				break;

            default:
				return;
        }
		MediaLibrary.Instance.PlayTapSound();
    }

	public void OnAxisMovement(string evt, Vector2 movement)
    {
        switch (evt)
        {
            case "leftstick":
				// The selector is built lazily. The first stick movement after a reset fills it
				// with the buttons for the stored mode.
				if (!ControllerSelector.Instance.Initialized)
					ChangeControllerSelectorPosition(currentSelectorMode, true);
				
				ControllerSelector.Instance.Move(movement);
                break;

            default:
                break;
        }
    }

	private SelectorMode currentSelectorMode;

	/// <summary>
	/// With initialize false, the method only records the mode and resets the selector, and
	/// OnAxisMovement builds the list later. For example, Attack stores Enemies, and the next stick
	/// push gathers the targetable monster slots.
	/// </summary>
	public void ChangeControllerSelectorPosition(SelectorMode mode, bool initialize)
	{
		currentSelectorMode = mode;

		if (!initialize)
		{
			ControllerSelector.Instance.Reset();
			return;
		}

		List<JalririaSimpleButton> buttons = new List<JalririaSimpleButton>();
		HUD hud = ScreenHelper.Instance.GetScreen("Panel-HUD").GetComponent<HUD>();

		switch (mode)
		{
			// Default gathers this panel's enabled buttons, then the targetable monster slots,
			// then the party buttons that are active and have enabled colliders, then the terrain
			// effect icons. Nothing passes an empty array.
			case SelectorMode.Default:
				buttons = new List<JalririaSimpleButton>(GetComponentsInChildren<JalririaSimpleButton>());
				buttons.RemoveAll(x => !x.IsEnabled);
				buttons.AddRange(GameManager.Instance.monsterManager.GetTargetableMonsterSlots().ConvertAll(x => x.monsterSlot.GetComponent<JalririaSimpleButton>()));
				buttons.AddRange(hud.PlayerButtons.FindAll(x => x.gameObject.activeInHierarchy && x.collider.enabled));
				buttons.AddRange(hud.terrainEffectHud.terrainEffectIcons);
				break;
			case SelectorMode.Enemies:
				buttons = GameManager.Instance.monsterManager.GetTargetableMonsterSlots().ConvertAll(x => x.monsterSlot.GetComponent<JalririaSimpleButton>());
				break;
			case SelectorMode.Party:
				buttons.AddRange(hud.PlayerButtons.FindAll(x => x.gameObject.activeInHierarchy && x.collider.enabled));
				break;
			case SelectorMode.Nothing:
				break;
		}

		ControllerSelector.Instance.Init(false, true, 0, buttons.ToArray());
		ControllerSelector.Instance.acquistionStrength = 1.2f;
	}

	/// <summary>
	/// The player chose a target
	/// </summary>
	/// <param name="msg"></param>
	public void _ChooseMonster(MessageChooseMonster msg)
	{
		// Monster clicks are ignored while a pending skill targets the party and not any target.
		if (_skillToConfirm != null && _skillToConfirm.TargetsParty && !_skillToConfirm.TargetsAny)
			return;

		TargetSelected(msg.index);
	}

	public void _ChoosePlayer(MessageChoosePlayer msg)
	{
		// Player clicks count only when no skill is pending, or when the pending skill can target
		// self, the party or any target.
		if (_skillToConfirm != null && !_skillToConfirm.TargetsSelf && !_skillToConfirm.TargetsParty && !_skillToConfirm.TargetsAny)
			return;

		TargetSelected(msg.index);
	}

	/// <summary>
	/// A negative index means nothing was chosen and is ignored. For a pending non-targetable
	/// skill, the click itself confirms it, unless the index is int.MaxValue. Either way a valid
	/// index closes the screen.
	/// </summary>
	private void TargetSelected(int index)
	{
		if (index > -1) {
			if (_skillToConfirm != null && !_skillToConfirm.IsTargetable && index != int.MaxValue)
				ConfirmUseSkill();
			
			StartCoroutine(Disable());
		}
	}

	/// <summary>
	/// Content: Wait for end of frame then disable player battle screen
	/// </summary>
	public void StartDisableCo()
	{
		StartCoroutine(Disable());
	}

	/// <summary>
	/// Waits until the end of the frame so the rest of this frame's input and message handling
	/// finishes before the pending skill is cleared and the panels are deactivated.
	/// </summary>
	IEnumerator Disable()
	{
		yield return new WaitForEndOfFrame();

		_hud.HideEnergyCostIndicators();
		_skillToConfirm = null;
		ScreenHelper.Instance.GetScreen("Panel-PlayerChooseTarget").SetActive(false);
		gameObject.SetActive(false);
	}
	
	private bool HaveItems { get { return GameManager.Instance.NumberOfUsableItems() > 0; } }

	/// <summary>
	/// Moves a placement rightwards from the attack button. Example in landscape with attack at x
	/// 0, spacing 100, attack width 80 and two skills: skills land at 100 and 200, then items,
	/// defend and flee at 300, 400 and 500, and placement ends at 600. The background width is
	/// 600-0-80=520, so the bar x is -260.
	/// </summary>
	private void UpdateButtonLayout()
	{
		//calculate all things needed for positioning
		_isPortrait = !JalririaResolutionChange.IsLandscape();
		_rage = ActivePlayer.HasCondition(Condition.ConditionType.Rage);

		if (ActivePlayer.HasWeapon || GameManager.Instance.IsInStartCutScene)
			attackButton.icon.spriteName = "battle_actions_attack";
		else
			attackButton.icon.spriteName = "battle_actions_barehand";

		attackButton.icon.MakePixelPerfect();

		//horizontal spacing between buttons
		Vector3 placement = attackButton.transform.localPosition;

		UpdateToNextButtonPosition(ref placement);

		//update skill buttons
		List<Skill> activeSkills = ActivePlayer.skills.FindAll(X => X.IsActivable);
		// i is declared outside the loop so the next loop continues from the first unused pooled
		// button.
		int i;
		for(i = 0; i < activeSkills.Count; i++)
			UpdateSkillButton(i, activeSkills[i], ref placement);

		for(; i < _skillButtons.Count; i++)
			_skillButtons[i].gameObject.SetActive(false);
		
		bool showTutorialButtons = !GameManager.Instance.IsInStartCutScene;
			
		//inactive unused hud buttons
		useItemsButton.gameObject.SetActive(showTutorialButtons);
		defendButton.gameObject.SetActive(showTutorialButtons);
		// Don't Show flee button in Tutorial
		fleeButton.gameObject.SetActive(showTutorialButtons && !GameManager.Instance.IsReallyInTutorial);
		//support button
		_supportActionButton.gameObject.SetActive(showTutorialButtons && _isPortrait);

		//layout
		if (_isPortrait)
		{

			// In portrait the support button takes the next bar slot, and items, defend and flee
			// move into the support panel with their own placement starting at (22,1).
			_supportActionPanel.width = 124;
			_supportActionButton.background.color = _activeColor;
			_supportActionButton.transform.localPosition = placement;
			_supportActionButton.hotkeyLabel.gameObject.SetActive(!MasterManager.Instance.controllerPanels && MasterManager.Instance.showHotkeys);
	
			//skip support button position
			UpdateToNextButtonPosition(ref placement);

			//move support action panel
			Vector3 supportActionPos = _supportActionButton.transform.localPosition + new Vector3(-_supportActionPanel.width * 0.5f, 35f, 0f);
			// The panel is anchored left of and above the support button, offset by half its
			// width, and then clamped to the screen.
			_supportActionPanel.SetPositionAndClampToScreen(supportActionPos, true);

			//set bubble thing to correct position
			Transform supportActionBubble = _supportActionPanel.transform.GetChild(0);
			// The panel's first child is aligned horizontally with the support button's world
			// position and keeps its own height.
			supportActionBubble.position = new Vector3(_supportActionButton.transform.position.x, supportActionBubble.position.y);

			//buttons goging down the panel
			Vector3 placement2 = new Vector3(22f, 1f, 0f);
			UpdateButtonPosition(useItemsButton, ref placement2, true);
			UpdateButtonPosition(defendButton, ref placement2, true);
			UpdateButtonPosition(fleeButton, ref placement2, true);

		}//layout for landscape
		else
		{
			UpdateButtonPosition(useItemsButton, ref placement, true);
			UpdateButtonPosition(defendButton, ref placement, true);
			UpdateButtonPosition(fleeButton, ref placement, true);

			// Landscape has no support panel, so the menu is forced closed and the panel is hidden
			// below.
			_supportMenuOpen = false;
		}
		
		//support action panel
		_supportActionPanel.gameObject.SetActive(_isPortrait && _supportMenuOpen);
		
		//update player action bar background
		float desiredBkgWidth = placement.x - attackButton.transform.localPosition.x - attackButton.background.width;
		bar.transform.localPosition = new Vector3(Mathf.Floor(-desiredBkgWidth/2f), bar.transform.localPosition.y, 0f);

		//set colors
		Color defColor = (!_rage ? _activeColor : _disabledColor);
		// The item button is dimmed when no usable item exists, even without rage. Rage dims
		// items, defend, flee and skills, but not attack.
		useItemsButton.background.color = (!HaveItems ? _disabledColor : defColor);
		defendButton.background.color = defColor;
		fleeButton.background.color = defColor;

		foreach (PlayerBattle_Button button in _skillButtons)
			button.background.color = !ActivePlayer.CanUseSkill(button.skill) ? _disabledColor : defColor;

		// Any relayout puts the selector back in Default mode without building it.
		ChangeControllerSelectorPosition(SelectorMode.Default, false);

		attackButton.hotkeyLabel.text = KeyboardSettingsScreen.ShortKeyCodes(JalririaInputManager.Instance.GetKey("Attack").Key.ToString());
		useItemsButton.hotkeyLabel.text = KeyboardSettingsScreen.ShortKeyCodes(JalririaInputManager.Instance.GetKey("Consumables").Key.ToString());
		fleeButton.hotkeyLabel.text = KeyboardSettingsScreen.ShortKeyCodes(JalririaInputManager.Instance.GetKey("Chicken").Key.ToString());
		defendButton.hotkeyLabel.text = KeyboardSettingsScreen.ShortKeyCodes(JalririaInputManager.Instance.GetKey("Shield / Cover").Key.ToString());
		_supportActionButton.hotkeyLabel.text = string.Empty;

		// Pooled button i shows the key bound to "Skill #" + (i+1), matching the hotkeys in
		// OnKeyPress.
		for (int i2 = 0; i2 < _skillButtons.Count; i2++)
			_skillButtons[i2].hotkeyLabel.text = KeyboardSettingsScreen.ShortKeyCodes(JalririaInputManager.Instance.GetKey("Skill #" + (i2+1)).Key.ToString());
	}

	private void UpdateSkillButton(int index, Skill skill, ref Vector3 placement)
	{
		PlayerBattle_Button button = null;

		//get button from list if it already exists
		if (_skillButtons.Count > index)
		{
			button = _skillButtons[index];
			// Unity keeps world scale when a parent is assigned this way, so localScale is reset
			// to one after reparenting.
			button.transform.parent = bar.transform;
			button.transform.localScale = Vector3.one;
			button.gameObject.SetActive(true);
		}
		else
		{
			GameObject buttonGO = Instantiate(buttonPrefab) as GameObject;
			buttonGO.transform.parent = bar.transform;
			buttonGO.transform.localScale = Vector3.one;
			button = buttonGO.GetComponent<PlayerBattle_Button>();
			_skillButtons.Add(button);
		}

		// Assigning onClick replaces the handler, so repeated layouts do not stack clicks. The
		// tooltip argument is the index string that ShowToolTip matches against "0" to "2".
		UIEventListener.Get(button.gameObject).onClick = UseSkill;
		button.GetComponent<JalririaSimpleButton>().SetMouseOverEnterDelegate("ShowToolTip", this, index.ToString());
		button.GetComponent<JalririaSimpleButton>().SetMouseOverLeftDelegate("RemoveToolTip", this);
		button.GetComponent<JalririaSimpleButton>().hoverAsToolTip = true;

		button.icon.spriteName = skill.image;
		button.skill = skill;

		UpdateButtonPosition(button, ref placement);
	}

	/// <summary>
	/// With updateDepth, the button is reparented into the support panel in portrait or the bar in
	/// landscape. Its widgets get depths 1 to 3 above the panel so they draw over it.
	/// </summary>
	private void UpdateButtonPosition(PlayerBattle_Button button, ref Vector3 placement, bool updateDepth = false)
	{
		button.hotkeyLabel.gameObject.SetActive(!MasterManager.Instance.controllerPanels && MasterManager.Instance.showHotkeys);
		if (updateDepth)
		{
			Transform parentTransform = _isPortrait ? _supportActionPanel.transform : bar.transform;
			button.transform.parent = parentTransform;
			button.transform.localScale = Vector3.one;

		
			button.background.depth = _supportActionPanel.depth + 1;
			button.icon.depth = _supportActionPanel.depth + 2;
			button.hotkeyLabel.depth = _supportActionPanel.depth + 3;
		}

		button.transform.localPosition = placement;

		UpdateToNextButtonPosition(ref placement);
	}

	private void UpdateToNextButtonPosition(ref Vector3 vec)
	{
		vec.x += buttonSpacingX;
	}

	public void Attack()
	{
		// Pressing Attack while an attack, run or item use is underway cancels the target picker
		// instead of starting anything.
		if (_attacking || running || usingItem)
		{
			ScreenHelper.Instance.GetScreen<PlayerChooseTarget>("Panel-PlayerChooseTarget").Cancel();
			return;
		}

		// This guard appears in each action: nothing starts while a pending skill is past its
		// confirm window, or while the bar is not shown.
		if ((_skillToConfirm != null && !IsSkillConfirmWindowActive) || !bar.activeInHierarchy)
			return;

		_attacking = true;

		if (IsSkillConfirmWindowActive)
			CancelUseSkill();
		
		ActivePlayer.StartAttack();
		bar.SetActive(false);
		// The mode is stored without building, so the next stick input selects among monsters.
		ChangeControllerSelectorPosition(SelectorMode.Enemies, false);
	}

	public void Cover()
	{
		// Unlike Attack, cover is refused under rage. It ends the screen at once by deactivating
		// it.
		if (_rage || _attacking || running || usingItem)
			return;

		if ((_skillToConfirm != null && !IsSkillConfirmWindowActive) || !bar.activeInHierarchy)
			return;
			
		if (IsSkillConfirmWindowActive)
			CancelUseSkill();
		
		ActivePlayer.StartCover(true);
		MediaLibrary.Instance.PlayCoverSound();

		gameObject.SetActive(false);
	}

	public void UseItem()
	{
		if (_rage || _attacking || running || usingItem)
			return;

		if ((_skillToConfirm != null && !IsSkillConfirmWindowActive) || !bar.activeInHierarchy)
			return;

		// The item action is flagged before the HaveItems check. StartUseItem is called only when
		// at least one usable item exists.
		usingItem = true;
			
		if (IsSkillConfirmWindowActive)
			CancelUseSkill();
		
		if (HaveItems)
			ActivePlayer.StartUseItem();
	}

	/// <summary>
	/// Toggles the portrait support panel. Any pending skill is cancelled first, and the relayout
	/// shows the panel only in portrait.
	/// </summary>
	public void SkillMenu()
	{
		CancelUseSkill();
		_supportMenuOpen = !_supportMenuOpen;
		UpdateButtonLayout();
	}

	/// <summary>
	/// Click handler set up in UpdateSkillButton. It closes the support panel before using the
	/// clicked button's skill.
	/// </summary>
	public void UseSkill(GameObject sender)
	{
		PlayerBattle_Button button = sender.GetComponent<PlayerBattle_Button>();

		_supportMenuOpen = false;
		_supportActionPanel.gameObject.SetActive(_isPortrait && _supportMenuOpen);

		UseSkill(button.skill);
	}

	private void UseSkill(Skill skill)
	{
		if (_attacking || running || usingItem)
			return;

		if ((_skillToConfirm != null && !IsSkillConfirmWindowActive) || !bar.activeInHierarchy)
			return;

		//cant use skill, or already selected skill
		if (!ActivePlayer.CanUseSkill(skill) || _skillToConfirm == skill) {
			CancelUseSkill();
			return;
		}

		
		// A different pending skill is cancelled first so its listeners, indicators and target
		// picker are reset.
		if (_skillToConfirm != null)
		{
			CancelUseSkill();
		}

		_skillToConfirm = skill;

		//update skill confirm window values
		skillName.text = _skillToConfirm.SkillName;
		skillDescription.text = _skillToConfirm.Description;
		skillCost.text = _skillToConfirm.ManaCost.ToString();
		skillCostHolder.SetActive(_skillToConfirm.ManaCost > 0);

		_hud.UpdateEnergyCostIndicator(ActivePlayer, _skillToConfirm.ManaCost);

		UpdateSkillWindowPosition();

		// Non-targetable skills wait for the Activate button. Targetable ones go straight to
		// targeting through HideActivateButtonAndStartTargetting.
		if (!_skillToConfirm.IsTargetable)
			EnableActivateButton();
		else
			HideActivateButtonAndStartTargetting();

		EnableSkillConfirmWindow(_skillToConfirm);
	}

	private void UseSkill(int index)
	{
		// Maps hotkey number index to the index-th activable skill. Indexes past the end are
		// ignored.
		List<Skill> activeSkills = ActivePlayer.skills.FindAll(X => X.IsActivable);
		if (activeSkills.Count > index)
			UseSkill(activeSkills[index]);
	}

	/// <summary>
	/// Enemy-targeting and non-targetable skills put the window at y -50, and party or
	/// other-targeting skills at y 40. Other target types leave both the position and the selector
	/// mode unchanged.
	/// </summary>
	private void UpdateSkillWindowPosition()
	{
		if (!_skillToConfirm.IsTargetable)
		{
			skillConfirmWindow.transform.localPosition = new Vector3(0f, -50f);
			ChangeControllerSelectorPosition(SelectorMode.Nothing, false);
			return;
		}

		switch (_skillToConfirm.TargetType)
		{
			case SkillTargetType.TargetEnemies:
				skillConfirmWindow.transform.localPosition = new Vector3(0f, -50f);
				ChangeControllerSelectorPosition(SelectorMode.Enemies, false);
				break;

			case SkillTargetType.TargetParty:
			case SkillTargetType.TargetOthers:
				skillConfirmWindow.transform.localPosition = new Vector3(0f, 40f);
				ChangeControllerSelectorPosition(SelectorMode.Party, false);
				break;
		}
	}
	
	/// <summary>
	/// ConfirmUseSkill hides the window and hands the skill to ActivePlayer at once. The target
	/// then arrives through the chooseMonster or choosePlayer messages, and UseSkill calls
	/// EnableSkillConfirmWindow afterwards.
	/// </summary>
	private void HideActivateButtonAndStartTargetting()
	{
		skillConfirmActivateButton.gameObject.SetActive(false);
		skillConfirmActivateLabel.gameObject.SetActive(false);

		ConfirmUseSkill();
	}

	private void EnableActivateButton()
	{
		// Drops the message listener for the side the skill does not act on.
		// HideSkillConfirmWindow adds the same one back, so these two must stay paired.
		if (_skillToConfirm.TargetsEnemies)
		{
			Messenger.StopListen("choosePlayer", gameObject);
		}
		else
		{
			Messenger.StopListen("chooseMonster", gameObject);
		}

		// Attacking stays blocked until CancelUseSkill allows it again.
		ActivePlayer.AllowAttacking(false);
		
		// The clickable Activate button is used with keyboard/mouse panels, and the label is used
		// with controller panels.
		skillConfirmActivateButton.gameObject.SetActive(true && !MasterManager.Instance.controllerPanels);
		skillConfirmActivateLabel.gameObject.SetActive(true && MasterManager.Instance.controllerPanels);
		skillConfirmActivateButton.IsEnabled = ActivePlayer.CanUseSkill(_skillToConfirm);
	}

	#region ToolTips
	
	/// <summary>
	/// buttonname is either a fixed button name or the skill index string from UpdateSkillButton.
	/// Only "0", "1" and "2" show skill tooltips, and the support button and any other name show
	/// nothing.
	/// </summary>
	public void ShowToolTip(string buttonname)
	{
		List<Skill> activeSkills = ActivePlayer.skills.FindAll(X => X.IsActivable);

		//basic actions
		if (buttonname == "Attack button") {
			ToolTip.ShowToolTip(string.Empty, Language.Get("Battle_ToolTip_Attack"));
			return;
		}

		if (buttonname == "Support button") {
			return;
		}

		if (buttonname == "UseItems button") {
			ToolTip.ShowToolTip(string.Empty, Language.Get("Battle_ToolTip_Consumables"));
			return;
		}

		if (buttonname == "Defend button") {
			ToolTip.ShowToolTip(string.Empty, Language.Get("Battle_ToolTip_Shield"));
			return;
		}

		if (buttonname == "Flee button") {
			ToolTip.ShowToolTip(string.Empty, Language.Get("Battle_ToolTip_Flee"));
			return;
		}

		//skills
		if (buttonname == "0") {
			int i = int.Parse(buttonname);
			if (activeSkills.Count > i) {
				ToolTip.ShowToolTip(activeSkills[i].SkillName, activeSkills[i].Description);
				return;
			}
		}

		if (buttonname == "1") {
			int i = int.Parse(buttonname);
			if (activeSkills.Count > i) {
				ToolTip.ShowToolTip(activeSkills[i].SkillName, activeSkills[i].Description);
				return;
			}
		}

		if (buttonname == "2") {
			int i = int.Parse(buttonname);
			if (activeSkills.Count > i) {
				ToolTip.ShowToolTip(activeSkills[i].SkillName, activeSkills[i].Description);
				return;
			}
		}
	}

	public void RemoveToolTip()
	{
		ToolTip.HideToolTip();
	}

	#endregion

	#region skill confirmation stuffs

	/// <summary>
	/// _skillToConfirm is kept after confirming. It is cleared later by Disable or CancelUseSkill.
	/// </summary>
	public void ConfirmUseSkill()
	{
		HideSkillConfirmWindow();

		ActivePlayer.StartUseSkill(_skillToConfirm);
	}

	public void CancelUseSkill()
	{
		// Passing null clears the player's skill selection before the target picker is closed.
		ActivePlayer.StartUseSkill(null);
		ScreenHelper.Instance.GetScreen("Panel-PlayerChooseTarget").SetActive(false);

		// The window is hidden while _skillToConfirm is still set, because HideSkillConfirmWindow
		// reads it to restore the message listener that EnableActivateButton dropped.
		HideSkillConfirmWindow();
		_skillToConfirm = null;

		ActivePlayer.AllowAttacking(true);
		_hud.HideEnergyCostIndicators();
		ChangeControllerSelectorPosition(SelectorMode.Default, false);
	}

	#endregion skill confirmation stuffs

	#region Running stuffs

	/// <summary>
	/// True from the moment the flee popup opens until ConfirmRun, so repeated flee presses and
	/// other actions are refused meanwhile.
	/// </summary>
	bool running = false;

	public void Run()
	{
		StartCoroutine(RunCoroutine());
	}

	public IEnumerator RunCoroutine()
	{
		if (_rage || running || _attacking || usingItem)
			yield break;

		running = true;

		if (IsSkillConfirmWindowActive)
			CancelUseSkill();
		
		// The flee icon animates while the question is open. ConfirmRun rewinds and stops it.
		fleeButton.icon.GetComponent<UISpriteAnimation>().enabled = true;

		string message;
		if (GameManager.Instance.placeGO.GetComponent<Dungeon>() == null)
			message = Language.Get("Character_Run", "Interface");
		else
			message = Language.Get("Character_Run_Dungeon", "Interface");

		//Quest Specific abandon logic
		if (BattleManager.Instance.currentBattleIsQuestBattle && GameManager.Instance.CurrentQuest != null) {
			// Waves, escort and battle quests use the quest-specific text, unless the lookup
			// result contains "#!#".
			if ((GameManager.Instance.CurrentQuest.questType == QuestType.Waves || GameManager.Instance.CurrentQuest.questType == QuestType.Escort || GameManager.Instance.CurrentQuest.questType == QuestType.Battle) && (!Language.Get("Character_Run_Quest", "Interface").Contains("#!#")))
				message = Language.Get("Character_Run_Quest", "Interface");
		}

		Popup.QuestionOptions options = new Popup.QuestionOptions();
		PopupQuestion popup = PopupQuestion.Show(options.Title(Language.Get("Character_Run_Title", "Interface")).Message(message));

		// Waits for the popup answer. ConfirmRun resets the flag either way, and only a yes starts
		// the run and closes the screen.
		yield return StartCoroutine(popup.Result.Wait);
		ConfirmRun(popup.Result.Value.data.yes);
	}

	void ConfirmRun(bool really)
	{
		running = false;

		UISpriteAnimation animation = fleeButton.icon.GetComponent<UISpriteAnimation>();
		animation.ResetToBeginning();
		animation.enabled = false;

		if (really)
		{
			ActivePlayer.StartRun();
			gameObject.SetActive(false);
		}
	}
	#endregion

	/// <summary>
	/// A null skill hides the window and both button styles. The activate buttons and controllerBG
	/// split on controller panels the same way as in EnableActivateButton.
	/// </summary>
	private void EnableSkillConfirmWindow(Skill skill)
	{
		bool show = false;

		if (skill != null)
		{
			bool haveAnyEnemies = false;

			show = !haveAnyEnemies || skill.TargetsSelf || skill.TargetsParty;
		}
		
		skillConfirmWindow.SetActive(show);
		buttons.SetActive(show && !MasterManager.Instance.controllerPanels);
		controllerBG.SetActive(show && MasterManager.Instance.controllerPanels);
	}

	/// <summary>
	/// Listens again for the message side that EnableActivateButton stopped for the pending skill,
	/// then hides the window.
	/// </summary>
	private void HideSkillConfirmWindow()
	{
		if ( _skillToConfirm != null ) 
		{
			if ( _skillToConfirm.TargetsEnemies )
			{
				Messenger.Listen("choosePlayer", gameObject);
			}
			else
			{
				Messenger.Listen("chooseMonster", gameObject);
			}
		}
		skillConfirmWindow.SetActive(false);
	}

	/// <summary>
	/// Uses activeSelf, so this reads the window's own flag even when a parent is inactive.
	/// </summary>
	private bool IsSkillConfirmWindowActive
	{
		get { return skillConfirmWindow.activeSelf; }
	}
}
