/*
 * Builds the town action menu for the current place when at least two players are seated and the
 * master is available. OnEnable hides every button, then adds the allowed ones to btns in a fixed
 * order, based on the place's features, quest progress, unlock quests and whether anyone is alive.
 * AlignButtons then lays them out in up to two centred rows. While fewer than two players are
 * seated, Update shows a tip over the chairs or jumps to the tavern panel. Controller navigation
 * goes through ControllerSelector, which is built on the first left-stick move from btns plus the
 * HUD chair buttons.
 */
using System.Linq;
using UnityEngine;
using System.Collections.Generic;

public class MasterMainMenu : MonoBehaviour, IInputListener, IInputKeyListener, IMovementAxisListener, IFullInputListener {
	/// <summary>
	/// Rebuilt on every OnEnable. Its order is both the on-screen order and the controller
	/// selection order.
	/// </summary>
	public List<SlotRefHelper> btns;

	public SlotRefHelper battleBtn;
	public SlotRefHelper mapBtn;
	public SlotRefHelper campBtn;
	public SlotRefHelper innBtn;
	public SlotRefHelper questBtn;
	public SlotRefHelper craftingBtn;
	public SlotRefHelper enchanterBtn;
	public SlotRefHelper stashBtn;
	public SlotRefHelper tavernBtn;
	public SlotRefHelper dungeonBtn;
	public SlotRefHelper searchBtn;
	public SlotRefHelper secretEncounterBtn;

	public Vector3 buttonOffset;

	public GameObject tapOnChairTip;

    /// <summary>
    /// Unlock gates for their buttons: null means no gate. Map, enchanter, stash and search ignore
    /// their gate in New Game Plus; the tavern gate is always checked.
    /// </summary>
    public Quest mapBtnQuest;
	public Quest enchanterBtnQuest;
	public Quest stashBtnQuest;
	public Quest searchBtnQuest;
	public Quest tavernBtnQuest;

    /// <summary>
    /// Selector index saved when the character sheet opens, so the next Init restores it; reset to
    /// -1 by Cancel and Accept.
    /// </summary>
    private int lastSelected = -1;

    void Update(){
		// Does nothing while the game is paused.
		if (Time.timeScale == 0)
			return;

		if (GameManager.Instance.IsInStartCutScene) {
			EnableTapOnChairsTip(false);
			return;
		}

		// Same condition under which OnEnable leaves every button hidden, so the chair tip appears
		// exactly when the menu is empty.
		bool show = GameManager.Instance.players.Count < 2 && MasterManager.Instance.IsAvailable;

		// Waiting tavern players take priority over the tip; the tavern panel is triggered
		// instead.
		if(show && GameManager.Instance.tavernPlayers.Count > 0){
			ScreenHelper.Instance.Trigger( PanelStates.Tavern );
			return;
		}
		
		EnableTapOnChairsTip(show);
	}

	void EnableTapOnChairsTip(bool enabled){
		// Update calls this every frame, so returning when nothing changed keeps the pop-in tween
		// from restarting.
		if(enabled == tapOnChairTip.activeSelf)
			return;
		tapOnChairTip.SetActive(enabled);
		if(enabled){
			// Starts from zero scale so the tip bounces in to full size.
			tapOnChairTip.transform.localScale = Vector3.zero;
			iTween.ScaleTo(tapOnChairTip, iTween.Hash("scale", Vector3.one, "time", 0.25f, "easetype", iTween.EaseType.easeInBounce, "ignoretimescale", false));
		} else {
			iTween.Stop(tapOnChairTip);
		}
	}

	void OnDisable(){
		// Undoes the horizontal centring shift from AlignButtons and keeps the vertical position.
		transform.localPosition = new Vector3(0, transform.localPosition.y, 0);

		if (GameManager.Instance.PlayersAlive() <= 0)
			ScreenHelper.Instance.GetScreen("Panel-HUD").GetComponent<HUD>().PunchPlayerHud();

		ResetHighlight(enchanterBtn);
		ResetHighlight(mapBtn);
		ResetHighlight(searchBtn);
		ResetHighlight(stashBtn);
		ResetHighlight(dungeonBtn);
		ResetHighlight(battleBtn);

		ControllerSelector.Instance.Close();
		JalririaInputManager.UnregisterListener(this);
	}

	/// <summary>
	/// Clears the highlight and puts back the default background sprite.
	/// </summary>
	void ResetHighlight(SlotRefHelper button){
		button.Highlight = false;
		button.background.spriteName = "town_action_button";

	}

	void EnableAllButtons(bool enabled){
		battleBtn.gameObject.SetActive(enabled);
		mapBtn.gameObject.SetActive(enabled);
		campBtn.gameObject.SetActive(enabled);
		innBtn.gameObject.SetActive(enabled);
		questBtn.gameObject.SetActive(enabled);
		craftingBtn.gameObject.SetActive(enabled);
		enchanterBtn.gameObject.SetActive(enabled);
		stashBtn.gameObject.SetActive(enabled);
		tavernBtn.gameObject.SetActive(enabled);
		dungeonBtn.gameObject.SetActive(enabled);
		searchBtn.gameObject.SetActive(enabled);
		secretEncounterBtn.gameObject.SetActive(enabled);
	}

	/// <summary>
	/// Fills the first row with actualMax buttons and puts every remaining button on the second
	/// row, since row only advances while it is 0. The default is ceil(count/2), but at least 2.
	/// Example with 5 buttons: actualMax = 3, so the first row has columns 0–2 and the second row
	/// has columns 0–1. Those two are shifted right by half a button (0.5·x·1·1), which centres
	/// them under the three above.
	/// </summary>
	void AlignButtons(List<SlotRefHelper> buttons, int maxColumns = -1){
		int row = 0;
		int column = 0;
		
		int actualMax = 0;
		if (maxColumns == -1) {
			actualMax = Mathf.CeilToInt (buttons.Count / 2.0f);
			actualMax = Mathf.Max(actualMax, 2);
		} else {
			actualMax = maxColumns;
		}

		float maxX = 0;

		foreach(SlotRefHelper btn in buttons){
			// Nonzero only on the second row when the button count is odd.
			float offset = 0.5f * buttonOffset.x * row * (buttons.Count % 2);
			btn.transform.localPosition = new Vector3(buttonOffset.x * column + offset, -buttonOffset.y * row, 0);
			maxX = Mathf.Max(maxX, buttonOffset.x * column);
			column++;
			if(column % actualMax == 0 && row == 0){
				row++;
				column = 0;


			}
		}

		// Shifts the whole menu left by half the widest row. In the 5-button case maxX = 2x, so
		// the shift is -x.
		transform.localPosition = new Vector3(-Mathf.FloorToInt(maxX/2), transform.localPosition.y, 0);
	}

	/// <summary>
	/// Maps button object names to localized tooltips. Rest and Inn share one text; the secret
	/// encounter and unknown names show nothing.
	/// </summary>
	public void ShowToolTip(string buttonname){
		if (buttonname == "Button-Battle") { ToolTip.ShowToolTip("", Language.Get("Bubbles_Dm_Menu_Item_Fight"));
		} else if (buttonname == "Button-Dungeon") { ToolTip.ShowToolTip("", Language.Get("Quest_Type_Dungeon"));
		} else if (buttonname == "Button-Rest") { ToolTip.ShowToolTip("", Language.Get("Bubbles_Dm_Menu_Item_Rest"));
		} else if (buttonname == "Button-Inn") { ToolTip.ShowToolTip("",Language.Get("Bubbles_Dm_Menu_Item_Rest"));
		} else if (buttonname == "Button-Quests") { ToolTip.ShowToolTip("", Language.Get("Bubbles_Dm_Menu_Item_Quest"));
		} else if (buttonname == "Button-Crafting") { ToolTip.ShowToolTip("", Language.Get("Bubbles_Dm_Menu_Item_Crafting"));
		} else if (buttonname == "Button-Map") { ToolTip.ShowToolTip("", Language.Get("Bubbles_Dm_Menu_Item_Map"));
		} else if (buttonname == "Button-Enchanter") { ToolTip.ShowToolTip("",Language.Get("Bubbles_Dm_Menu_Item_Shop"));
		} else if (buttonname == "Button-Tavern") { ToolTip.ShowToolTip("",Language.Get("Bubbles_Dm_Menu_Item_Tavern"));
		} else if (buttonname == "Button-Stash") { ToolTip.ShowToolTip("",Language.Get("Bubbles_Dm_Menu_Item_Stash"));
		} else if (buttonname == "Button-SecretEncounter") { 
		} else if (buttonname == "Button-Search") { ToolTip.ShowToolTip("",Language.Get("Bubbles_Dm_Menu_Item_Investigate"));
		}
	}

	public void RemoveToolTip(){
		ToolTip.HideToolTip();
	}

	void OnEnable(){
		// Hides everything first so buttons from the previous place don't stay visible.
		EnableAllButtons(false);

		btns = new List<SlotRefHelper>();

		bool isNG = SaveManager.Instance.CampaignSave.NewGamePlus > 0;

		// Registered before the early returns, so input still arrives when no buttons are shown;
		// OnDisable unregisters.
		JalririaInputManager.RegisterListener(this);
		
		if(GameManager.Instance.players.Count < 2)
			return;

		// Deactivating here also runs OnDisable.
		if (!MasterManager.Instance.IsAvailable) {
			gameObject.SetActive(false);
			return;
		}
		
		Quest q = GameManager.Instance.CurrentQuest;
		// With no active quest, a pending secret encounter sends the UI to the background panel
		// instead of building the menu.
		if (q != null) {
			q.justgot = true;
		} else if (GameManager.Instance.HasSecretEncounter()) {
			ScreenHelper.Instance.Trigger(PanelStates.Background);
			return;
		}
		
		if (NPCscreen.Instance.gameObject.activeSelf) {
			NPCscreen.Instance.gameObject.SetActive (false);
		}
		
		gameObject.transform.localScale = Vector3.one;
		iTween.PunchScale (gameObject, transform.localScale * 0.1f, 0.6f);
		
		Place place = GameManager.Instance.placeGO;
		bool anyAlive = GameManager.Instance.PlayersAlive() > 0;

		// During a secret encounter only the encounter and camp buttons are offered. btns holds at
		// most two here, so it always gets 4 columns and one row.
		if (MasterManager.Instance.inSecretEncounter) {
			if (anyAlive) {
				secretEncounterBtn.gameObject.SetActive(true);
				campBtn.gameObject.SetActive(true);
				btns.Add(secretEncounterBtn);
				btns.Add(campBtn);
			}
			AlignButtons(btns, btns.Count == 5 ? 3 : 4);
			return;
		}
		

		bool hasQuests = place.GetQuests().Count() > 0;
		bool hasCurrentQuest = q != null;
		bool isInitialQuestCompleted = GameManager.Instance.isInitialQuestCompleted();

		// The quest button appears if someone is alive and the place has quests, a quest is
		// active, or the initial quest is still unfinished.
		bool canHaveQuests = anyAlive && (hasQuests || hasCurrentQuest || !isInitialQuestCompleted);
		questBtn.gameObject.SetActive(canHaveQuests);
		
		if (canHaveQuests) {
			UISpriteAnimation bkg = questBtn.background.GetComponent<UISpriteAnimation>();
			UISpriteAnimation fg = questBtn.foreground.GetComponent<UISpriteAnimation>();
			// These Highlight flags are read further down only to switch on each button's
			// background animation, and are cleared right after.
			mapBtn.Highlight =  hasCurrentQuest &&  q.ShouldTravel && !q.questAlert;
			battleBtn.Highlight = hasCurrentQuest && q.NeedsMoreSlaying && !q.questAlert 
				&& q.IsAtDestination && place.monsters.Find(x => x.ToLower().Contains(q.what.ToLower())) != null;
			dungeonBtn.Highlight = place as Dungeon != null && (place as Dungeon).IsQuestDungeon && !q.questAlert;
			
			// && binds tighter than ||, so the quest button animates whenever the initial quest is
			// unfinished, or when a quest alert is up and no other button is highlighted.
			bool animate = !mapBtn.Highlight && !battleBtn.Highlight && !dungeonBtn.Highlight && hasCurrentQuest == true && q.questAlert || !isInitialQuestCompleted;
			bkg.enabled = animate;
			fg.enabled = animate;
			if (animate){
				bkg.ResetToBeginning();
				// Restarts the foreground at frame "1"; when not animating, both sprites go back
				// to their first frame names.
				fg.GetComponent<UISprite>().spriteName = fg.namePrefix + "1";
				fg.ResetToBeginning();
			} else {
				bkg.GetComponent<UISprite>().spriteName = bkg.backToFirst;
				fg.GetComponent<UISprite>().spriteName = fg.backToFirst;
			}
			btns.Add (questBtn);
		}
		
		if (place is Dungeon) {
			if (anyAlive && (place as Dungeon).ShowDungeonIcon) {
				dungeonBtn.gameObject.SetActive (true);
				dungeonBtn.background.GetComponent<UISpriteAnimation>().enabled = dungeonBtn.Highlight;
				dungeonBtn.Highlight = false;
				btns.Add (dungeonBtn);
			}
		}
		
		if (place.elements.canBattle) {
			if (anyAlive) {
				battleBtn.gameObject.SetActive (true);
				battleBtn.background.GetComponent<UISpriteAnimation>().enabled = battleBtn.Highlight;
				battleBtn.Highlight = false;
				btns.Add (battleBtn);
			}
		}
		
		// Besides the normal unlock, the map also appears at the campaign's starting place once
		// the initial quest is done and no quest is active. That path does not need canTravel or a
		// living player.
		bool mapCanBeBought = isNG || mapBtnQuest == null || GameManager.Instance.IsQuestCompleted(mapBtnQuest.name);
		bool canGoToMap = (place.elements.canTravel && anyAlive && mapCanBeBought) || 
			(GameManager.Instance.currentCampaign.initialPlace == place.name) && GameManager.Instance.CurrentQuest == null && GameManager.Instance.isInitialQuestCompleted();
		mapBtn.gameObject.SetActive(canGoToMap);
		if (canGoToMap) {
			mapBtn.background.GetComponent<UISpriteAnimation>().enabled = mapBtn.Highlight;
			mapBtn.Highlight = false;
			btns.Add(mapBtn);
		}
		
		if (place.elements.haveTavern) {
			if(anyAlive){
				if(tavernBtnQuest == null || GameManager.Instance.IsQuestCompleted(tavernBtnQuest.name)){
					tavernBtn.gameObject.SetActive (true);
					btns.Add (tavernBtn);
				}
			}
		}
		
		if (place.elements.haveCrafting) {
			if(anyAlive){
				craftingBtn.gameObject.SetActive (true);
				btns.Add (craftingBtn);
			}
		}
		
		bool enchanterCanBeBought = isNG || enchanterBtnQuest == null || GameManager.Instance.IsQuestCompleted(enchanterBtnQuest.name);
		bool canUseEnchanter = place.elements.haveEnchanter && anyAlive && enchanterCanBeBought;
		enchanterBtn.gameObject.SetActive (canUseEnchanter);
		if (canUseEnchanter) {
			enchanterBtn.background.GetComponent<UISpriteAnimation>().enabled = enchanterBtn.Highlight;
			enchanterBtn.Highlight = false;
			btns.Add (enchanterBtn);
		}
		
		bool stashCanBeBougthedWith = isNG || stashBtnQuest == null || GameManager.Instance.IsQuestCompleted(stashBtnQuest.name);
		bool canUseStash = anyAlive && place.elements.haveInn && stashCanBeBougthedWith;
		stashBtn.gameObject.SetActive (canUseStash);
		if (canUseStash) {
			stashBtn.background.GetComponent<UISpriteAnimation> ().enabled = stashBtn.Highlight;
			stashBtn.Highlight = false;
			btns.Add (stashBtn);
		}

		bool searchCanBeBought = isNG || searchBtnQuest == null || GameManager.Instance.IsQuestCompleted(searchBtnQuest.name);
		bool canSearch = place.elements.canSearch && anyAlive && searchCanBeBought;
		searchBtn.gameObject.SetActive (canSearch);
		if (canSearch) {
			searchBtn.background.GetComponent<UISpriteAnimation>().enabled = searchBtn.Highlight;
			searchBtn.Highlight = false;
			btns.Add(searchBtn);
		}
		
		// Places with an inn offer the inn; any other rest spot offers the camp.
		if (place.elements.canRest) {
			if(anyAlive){
				if (place.elements.haveInn) {
					innBtn.gameObject.SetActive (true);
					btns.Add (innBtn);
				} else {
					campBtn.gameObject.SetActive (true);
					btns.Add (campBtn);
				}
			}
		}
		
		// Default layout is used; for example, 4 buttons become two rows of 2.
		AlignButtons(btns);
		
		// With everyone dead, only the quest, map or starting-place buttons can remain, so the
		// player HUD is punched to draw attention.
		if(!anyAlive){
			ScreenHelper.Instance.GetScreen("Panel-HUD").GetComponent<HUD>().PunchPlayerHud();
		}
	}

	public void OnControllerChange(){

	}

    public void OnKeyPress(string evt, bool isPressed){
        switch(evt){
            case "Cancel / Close":
				lastSelected = -1;
				// Before the initial quest is done, Cancel asks about quitting instead of closing
				// the menu.
				if (GameManager.Instance.isInitialQuestCompleted()) {
					MasterManager.Instance.ToggleMenu();
				} else {
					ScreenHelper.Instance.ShowQuitConfirmation(false, false);
				}

                break;
            case "Accept / Confirm":
				lastSelected = -1;
				ControllerSelector.Instance.Select();
                break;
            case "Character Sheet":
                lastSelected = ControllerSelector.Instance.CurrentIndex;
                // If the sheet doesn't open, this returns early and no tap sound plays.
                if(!MasterManager.Instance.OpenSheet())
                    return;
                break;
            // Unhandled keys return early, so the tap sound plays only for handled actions.
            default:
                return;
        }
		MediaLibrary.Instance.PlayTapSound();
    }

    public void OnAxisMovement(string evt, Vector2 movement){
        if(GameManager.Instance.IsInCutScene)
            return;
		
		if (evt == "leftstick") {
			// The selector is built once, on the first stick move after it is uninitialized: menu
			// buttons first, then chair buttons.
			if (!ControllerSelector.Instance.Initialized) {
				var list = btns.ConvertAll(x => x.GetComponent<JalririaSimpleButton>());
				
				var chairButtons = ScreenHelper.Instance.GetScreen("Panel-HUD").GetComponent<HUD>().PlayerButtons;
				// Expects at least five chair entries. An inactive HUD button is swapped for the
				// button found on that chair's first child.
				for(int i = 0; i < 5; i++){
                    if(!chairButtons[i].gameObject.activeInHierarchy)
                        chairButtons[i] = GameManager.Instance.Chairs[i].GetChild(0).GetComponent<JalririaSimpleButton>();
				}
				
				// Only chairs that are active with an enabled collider can be selected.
				list.AddRange(chairButtons.FindAll(x => x.gameObject.activeInHierarchy && x.collider.enabled));
				ControllerSelector.Instance.Init(false, true, lastSelected, list.ToArray());
			}
			ControllerSelector.Instance.Move(movement);
		}
	}
}
