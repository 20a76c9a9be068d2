/*
 * Runs the wide character sheet: it shows the selected party member's stats, an equipment paper
 * doll and the shared party inventory, and lets the player select, equip, unequip and consume
 * items by mouse double-click or controller buttons. The selection is stored only as a
 * (selectedType, selectedIndex) pair. SelectedItem turns that pair into an item on every read, and
 * SetSelected redraws the highlight and the controller equip label from it. After any change to
 * equipment, the code refreshes the inventory, the paper doll (UpdatePlayer) and the stats, then
 * selects the same slot again so the highlight and description show what the slot holds now. Awake
 * creates the inventory before OnEnable uses it, and OnEnable and OnDisable register and
 * unregister the sheet as an input listener.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class PlayerSheetWide : MonoBehaviour , IInputListener , IInputKeyListener , IMovementAxisListener , IFullInputListener , IStash
{
	/// <summary>
	/// Background sprites for filled equipment slots, picked in SetEquipmentSprite: unique, crafted
	/// or normal, with the 3H unique variant used only for unique items whose SlotRequirement is 3.
	/// </summary>
	private const string equipmentBgSpriteName_Normal = "inventory_slotfilled";
	private const string equipmentBgSpriteName_Unique = "inventory_slotfilled_unique";
	private const string equipmentBgSpriteName_Unique_3H = "inventory_slotfilled_3h_unique";
	private const string equipmentBgSpriteName_Crafted = "inventory_slotfilled_crafted";
	/// <summary>
	/// Backgrounds for empty slots, returned by GetEquipmentBackgroundSpriteName; the weapon slot
	/// and the third-hand slot share the right-hand icon.
	/// </summary>
	private const string equipmentLhSpriteName = "inventory_icon_handl";
	private const string equipmentRhSpriteName = "inventory_icon_handr";
	private const string equipmentTwoHandedSpriteName = "inventory_icon_handlr";
	private const string equipmentThreeHandedSpriteName = "inventory_icon_3hands";
	private const string equipmentArmorSpriteName = "inventory_icon_armor";
	private const string equipmentTrinketSpriteName = "inventory_trinket";

	#region shared UI references
	public CharacterTitlebar titlebar;
	public GameObject statsPrefab;
	public Transform sheetBackground;
	public GameObject editCharButton;
	public UISprite leftArrow;
	public UISprite rightArrow;
	/// <summary>
	/// Created from statsPrefab the first time OnEnable runs and kept for later enable cycles.
	/// </summary>
	PlayerStats stats;
	int lastLevel = 0;
	#endregion
	#region controller support
	
	/// <summary>
	/// Controller-only widgets; OnControllerChange always sets buttons and controllerBG to opposite
	/// states.
	/// </summary>
	[SerializeField] private GameObject buttons = null, controllerBG = null, levelupControllerLabel = null, editControllerLabel = null, browseLabel = null;
	[SerializeField] private UILabel equipLabel = null;

	/// <summary>
	/// Remembers the controller cursor when no item is selected or before a skill upgrade, so that
	/// reinitialising the ControllerSelector on left-stick input can restore it.
	/// </summary>
	JalririaSimpleButton lastSelectedItem = null;

	/// <summary>
	/// Null when the selected character is not a PlayerCharacter.
	/// </summary>
	private PlayerCharacter SelectedPlayer { get { return MasterManager.Instance.playerSelectedGO as PlayerCharacter; } }

	#endregion
	#region equipment slots


	/// <summary>
	/// UpdatePlayer resizes and moves weapon, shield and ThirdHandSlot for multi-handed items;
	/// Awake records the original layout so the one-handed layout can restore it.
	/// </summary>
	public SlotRefHelper weapon, armor, shield, ThirdHandSlot;
	/// <summary>
	/// Only the first TrinketSlotCount entries are activated for the current character.
	/// </summary>
	public List<SlotRefHelper> playerTrinkets;


	#endregion
	public Transform stashBackground;

	#region Highlight Var

	public UISprite itemHighlight;
	/// <summary>
	/// Base size of the highlight; SetSelected doubles the width for items needing more than one
	/// slot and the height for more than two.
	/// </summary>
	int itemHighlightOrigWidth;
	
	#endregion

	public GameObject itemStatsDisplayPrefab;
	ItemStatsDisplay itemStatsDisplay;

	public GameObject inventoryPrefab;
	public Transform inventoryParent;

	public UISprite character;
	public UISprite mouth;
	public GameObject Closer;

	#region MonoBehaviour Callbacks

	void OnEnable()
	{
		OnControllerChange();

		if(stats == null)
		{
			GameObject go = Instantiate(statsPrefab) as GameObject;
			go.transform.SetParentKeepingLocalScale(sheetBackground);
			go.transform.localPosition = Vector3.zero;
			stats = go.GetComponent<PlayerStats>();
		}

		// The same condition gates the Action3 (edit character) handler in OnKeyPress.
		bool editCharViewable = MasterManager.Instance.lastSelectedChair >= 5 || GameManager.Instance.FormingInitialParty;
		editCharButton.SetActive(editCharViewable);
		editControllerLabel.SetActive(editCharViewable);

		bool characterCyclable = Helper.CanCyclePlayer(MasterManager.Instance.lastSelectedChair);
		browseLabel.SetActive(characterCyclable);

		// Arrows drop to quarter alpha when the seat cannot be cycled.
		var arrowColor = characterCyclable ? Color.white : new Color(1f, 1f, 1f, 0.25f);
		leftArrow.color = rightArrow.color = arrowColor;

		UpdateStats();

		// Resets the timer so a click from before the sheet was closed cannot complete a double
		// click.
		doubleClickTimer = 0;

		// The old selection is cleared before the inventory and doll are refreshed, then
		// SelectFirstItem picks a fresh one for the current character.
		DeselectItem();
		inventory.UpdateInventory();
		UpdatePlayer();

		SelectFirstItem();

		JalririaInputManager.RegisterListener(this);
	}

	void OnDisable()
	{
		ControllerSelector.Instance.Close();
		JalririaInputManager.UnregisterListener(this);
	}

	/// <summary>
	/// Static entry point that refreshes the stats only when the sheet exists and is visible in the
	/// hierarchy.
	/// </summary>
	public static void UpdateScreen()
	{
		PlayerSheetWide sheet = ScreenHelper.Instance.GetScreen<PlayerSheetWide>("Panel-PlayerSheetWide");

		if(sheet != null && sheet.gameObject.activeInHierarchy)
		{
			sheet.UpdateStats();
		}
	}

	public void UpdateTitleBar()
	{
		Character character = MasterManager.Instance.playerSelectedGO;

		if(character != null)
		{
			titlebar.UpdateTitlebar(character);
		}
	}

	void UpdateStats()
	{
		Character character = MasterManager.Instance.playerSelectedGO;

		if(character == null)
		{
			return;
		}

		stats.SetCharacter(character);
		titlebar.UpdateTitlebar(character);
	}

	public void Close()
	{
		HUD.UpdatePlayerHudVisibility();
		ScreenHelper.Instance.Trigger(PanelStates.Back);
	}

	public void NextPlayer()
	{
		ChangePlayer(true);
	}

	public void PreviousPlayer()
	{
		ChangePlayer(false);
	}

	/// <summary>
	/// Moves to the next or previous seat, clears the new character's level-up notice, then
	/// UpdatePlayerChange refreshes the view and clamps the selection to the new character's slot
	/// counts.
	/// </summary>
	void ChangePlayer(bool next)
	{
		MasterManager.Instance.lastSelectedChair = Helper.GetNextPlayer(MasterManager.Instance.lastSelectedChair, next);
		UpdateStats();
		SelectedPlayer.levelUpNotice = false;
		UpdatePlayerChange();
	}

	#endregion


	/// <summary>
	/// Runs before OnEnable. It builds the inventory once and passes the hover callback names and
	/// SlotCustomization to Init. It captures the original slot positions, width and depth before
	/// UpdatePlayer can resize anything.
	/// </summary>
	void Awake()
	{
		if(inventory == null)
		{
			inventory = (Instantiate(inventoryPrefab) as GameObject).GetComponent<PartyInventory>();
			inventory.transform.SetParentKeepingLocalScale(inventoryParent);
			inventory.transform.localPosition = Vector3.zero;
			inventory.Init(string.Empty, string.Empty, "HighlightItem", "RemoveHighlight", inventory, SlotCustomization);
		}
		weapon.StashSlotType = PlayerStash.SlotType.Weapon;
		armor.StashSlotType = PlayerStash.SlotType.Armor;
		shield.StashSlotType = PlayerStash.SlotType.OffHand;

		weaponOrigPos = weapon.transform.localPosition;
		shieldOrigPos = shield.transform.localPosition;
		armorOrigPos = armor.transform.localPosition;
		slotOrigWidth = weapon.background.width;
		weaponOrigDepth = weapon.foreground.depth;

		itemHighlightOrigWidth = itemHighlight.width;
		itemHighlight.gameObject.SetActive(false);
	}

	/// <summary>
	/// Applied to each inventory slot: it adds a drag handler that points back to this sheet with
	/// the slot index, and marks the slot as Stash so clicks and highlights route as inventory.
	/// </summary>
	void SlotCustomization(SlotRefHelper slot, int index)
	{
		StashItemDrag drag = slot.foreground.gameObject.AddMissingComponent<StashItemDrag>();
		drag.playerStash = this;
		drag.stashIndex = index;
		slot.StashSlotType = PlayerStash.SlotType.Stash;
	}

	#region common Player Sheet methods

	/// <summary>
	/// Later checks override earlier ones, so main hand beats off hand, which beats stash; the
	/// index is 0 of that type, or (None, -1) when nothing exists. Example: empty hands and 3 stash
	/// items give (Stash, 0).
	/// </summary>
	void SelectFirstItem()
	{
		PlayerStash.SlotType type = PlayerStash.SlotType.None;
		int i = -1;
		Character character = MasterManager.Instance.playerSelectedGO;

		if(inventory.ItemCount > 0)
		{
			type = PlayerStash.SlotType.Stash;
		}
		if(character.offHand != null)
		{
			type = PlayerStash.SlotType.OffHand;
		}
		if(character.mainHand != null)
		{
			type = PlayerStash.SlotType.Weapon;
		}
		if(type != PlayerStash.SlotType.None)
		{
			i = 0;
		}

		ChooseItem(type, i);
	}

	/// <summary>
	/// Counts the double-click window down to zero, never below.
	/// </summary>
	void Update()
	{
		doubleClickTimer = Mathf.Max(doubleClickTimer - Time.deltaTime, 0);
	}

	/// <summary>
	/// Click handler. A click on a different slot selects it and opens a 0.5 s window. A second
	/// click on the same slot within that window acts, but only when the controller selector is not
	/// initialised: an equipment slot unequips, and a stash item is equipped into the first free
	/// slot or consumed. A repeat click after the window only reopens it.
	/// </summary>
	public void ChooseItem(PlayerStash.SlotType type, int i)
	{
		if(IsSelected(type, i))
		{
			if(SelectedItem == null)
			{
				return;
			}

			if(doubleClickTimer > 0 && !ControllerSelector.Instance.Initialized)
			{
				if(MasterManager.Instance.playerSelectedGO == null)
				{
					return;
				}

				doubleClickTimer = 0;
				Character c = MasterManager.Instance.playerSelectedGO;

				if(IsEquipmentSlot(type))
				{
					if(c.Unequip(SelectedItem, selectedIndex))
					{
						inventory.UpdateInventory();
					}
				}
				else
				{
					// FindIndex gives -1 when no slot is empty; the clamp at 273 turns that into
					// slot 0. Shields look up the weapons list and use the Weapon slot type.
					// Usable items are consumed and leave t as None, so Equip is skipped.
					int index = -1;
					PlayerStash.SlotType t = PlayerStash.SlotType.None;
					switch(SelectedItem.ItemType)
					{
						case ItemType.Trinket : index = Array.FindIndex(c.trinkets, X => X == null);	t = PlayerStash.SlotType.Trinket;	break;
						case ItemType.Weapon : index = c.Equipment.Weapons.FindIndex(X => X == null); t = PlayerStash.SlotType.Weapon;	break;
						case ItemType.Shield : index = c.Equipment.Weapons.FindIndex(X => X == null); t = PlayerStash.SlotType.Weapon;	break;
                        case ItemType.Armor: t = PlayerStash.SlotType.Armor;	break;
						case ItemType.Usable : 	ConsumeItem(SelectedItem);	break;
					}						

					index = Mathf.Max(index, 0);
					if(t != PlayerStash.SlotType.None)
					{
						c.Equip(SelectedItem, index);
					}

				}
				inventory.UpdateInventory();
				UpdatePlayer();
				UpdateScreen();

				// Selects the same slot again after the refresh so the highlight follows the slot,
				// which may now hold another item or none.
				PlayerStash.SlotType temptype = selectedType;
				int tempi = selectedIndex;
				DeselectItem();
				SetSelected(temptype, tempi);
				UpdateSelectedItemDescription(SelectedItem);
                if (SelectedItem == null) HighlightPaperDoll(null);
			}
			else
			{
				doubleClickTimer = 0.5f;
			}
		}
		else
		{
			doubleClickTimer = 0.5f;
			DeselectItem();
			SetSelected(type, i);
			UpdateSelectedItemDescription(SelectedItem);
            if (SelectedItem == null) HighlightPaperDoll(null);
        }
	}

	Item trashItem;

	/// <summary>
	/// Mouse buttons and controller background are never visible together.
	/// </summary>
	public void OnControllerChange()
	{
		buttons.SetActive(!MasterManager.Instance.controllerPanels);
		controllerBG.SetActive(MasterManager.Instance.controllerPanels);
	}
	
	#region Controller Input
	
	/// <summary>
	/// Fires on any event regardless of isPressed. Every handled event ends with a tap sound; an
	/// unusable upgrade button and unknown events return early, without sound.
	/// </summary>
	public void OnKeyPress(string evt, bool isPressed)
	{
		switch(evt)
		{
			case "Previous" : PreviousPlayer(); break;
			case "Next" : NextPlayer(); break;
			
			// Skills 1-6
			case "a1" : stats.SelectSkill(0); break;
            case "a2": stats.SelectSkill(1); break;
            case "a3": stats.SelectSkill(2); break;
            case "a4": stats.SelectSkill(3); break;
            case "a5": stats.SelectSkill(4); break;
			case "a6" : stats.SelectSkill(5); break;
              // level up
			case "Accept / Confirm" :
				// Saves the controller cursor before the upgrade so the next selector init can
				// return to it.
				if (stats._upgradeSkillButton.IsEnabled && stats._upgradeSkillButton.gameObject.activeInHierarchy)
				{
					lastSelectedItem = ControllerSelector.Instance.CurrentSelection;
					stats.UpgradeSkill();
				}
				else
					return;
				break;
			case "Cancel / Close" : case "Character Sheet" : Close(); break;
            case "Action2":
                StashUseItem();
                break;
            case "Action3":
				if (MasterManager.Instance.lastSelectedChair >= 5 || GameManager.Instance.FormingInitialParty)
					EditCharacter();
				break;

			default : return;
		}
		
		MediaLibrary.Instance.PlayTapSound();
	}
	
	/// <summary>
	/// On the first stick input the selector list is built: stat buttons, then active inventory
	/// slots, weapon, armor, shield, third hand and trinkets. The start index is the selected
	/// slot's button, or else lastSelectedItem, and FindIndex gives -1 when neither is in the list.
	/// If the move would change the cursor, the item selection is cleared first.
	/// </summary>
	public void OnAxisMovement(string evt, Vector2 movement)
	{
		switch(evt)
		{
			case "leftstick" :
				if(ControllerSelector.Instance.Initialized == false)
				{
					List<JalririaSimpleButton> selectables = new List<JalririaSimpleButton>(stats.GetComponentsInChildren<JalririaSimpleButton>());					
					List<SlotRefHelper> items = new List<SlotRefHelper>(inventory.inventorySlots);
					items.Add(weapon);
					items.Add(armor);
					items.Add(shield);
					items.Add(ThirdHandSlot);
					items.AddRange(playerTrinkets);
					items = items.FindAll(x => x.gameObject.activeInHierarchy);
					selectables.AddRange(items.ConvertAll(x => x.foreground.GetComponent<JalririaSimpleButton>()));
					int index = GetSelectedItem() == null ? selectables.FindIndex(x => x == lastSelectedItem) : selectables.FindIndex(x => x == GetSelectedItem().foreground.GetComponent<JalririaSimpleButton>());
					ControllerSelector.Instance.Init(false, false, index, selectables.ToArray());
				}
				if (movement != Vector2.zero)
				{
					int i;
					if (ControllerSelector.Instance.SampleMove(movement, out i))
					{
						ClearSelection();
					}
				}
				ControllerSelector.Instance.Move(movement);
				levelupControllerLabel.SetActive(stats._upgradeSkillButton.IsEnabled && stats._upgradeSkillButton.gameObject.activeInHierarchy);
				break;
			default : return;
		}
	}
	
	/// <summary>
	/// Clears both the item selection and the stats panel description.
	/// </summary>
	void ClearSelection()
	{
        DeselectItem();
		// clear out character description and highlight, too,
		stats.ShowDescription(null);
	}
	
	#endregion
	
	public void EditCharacter()
	{
		ScreenHelper.Instance.Trigger(PanelStates.ResetPlayer);
	}

	#endregion

	#region IStash

	/// <summary>
	/// Assigned once in Awake and shared by every stash operation.
	/// </summary>
	public PartyInventory inventory { get; set; }
	
	/// <summary>
	/// Controller equivalent of a double click, without the timer. Consuming returns right after
	/// ConsumeItem, leaving the refresh to its coroutine. The result of Unequip is ignored, so the
	/// refresh runs whether or not it succeeded.
	/// </summary>
	public void StashUseItem()
	{
        if (MasterManager.Instance.playerSelectedGO == null || SelectedItem == null)
            return;
        Character c = MasterManager.Instance.playerSelectedGO;

		if(IsEquipmentSlot(selectedType))
		{
			if(c.Unequip(SelectedItem, selectedIndex))
			{
			}
		}
		else
		{
			int index = -1;
			PlayerStash.SlotType t = PlayerStash.SlotType.None;
			switch(SelectedItem.ItemType)
			{
			case ItemType.Trinket : index = Array.FindIndex(c.trinkets, X => X == null);	t = PlayerStash.SlotType.Trinket;	break;
			case ItemType.Weapon : index = c.Equipment.Weapons.FindIndex(X => X == null); t = PlayerStash.SlotType.Weapon;	break;
			case ItemType.Shield : index = c.Equipment.Weapons.FindIndex(X => X == null); t = PlayerStash.SlotType.Weapon;	break;
			case ItemType.Armor : t = PlayerStash.SlotType.Armor;	break;
			case ItemType.Usable : 	ConsumeItem(SelectedItem);	return;
			}
			
			index = Mathf.Max(index, 0);
			if(t != PlayerStash.SlotType.None)
			{
				c.Equip(SelectedItem, index);
			}
		}
		inventory.UpdateInventory();
        UpdatePlayer();
        UpdateScreen();

        PlayerStash.SlotType temptype = selectedType;
        int tempi = selectedIndex;
        DeselectItem();
        SetSelected(temptype, tempi);
		UpdateSelectedItemDescription(SelectedItem);
        if (SelectedItem == null) HighlightPaperDoll(null);
	}

	/// <summary>
	/// A hovered item's description takes precedence; over an empty slot the selected item's
	/// description is shown again.
	/// </summary>
	public void HighlighMouseOver(PlayerStash.SlotType type, int i)
	{
		HighlightItem = GetItemHighlight(type, i);
		if(HighlightItem != null) {
			UpdateSelectedItemDescription(HighlightItem);
		}
		else {
			UpdateSelectedItemDescription(SelectedItem);
		}
    }

	/// <summary>
	/// Reads the slot's StashSlotType with index 0, so for weapon slots it always looks at weapon
	/// 0, and for stash it takes the inventory's hovered or selected item.
	/// </summary>
	public void HighlighMouseOverGo(GameObject go)
	{
		HighlightItem = GetItemHighlight(go.GetComponent<SlotRefHelper>().StashSlotType, 0);
		if (HighlightItem != null)
		{
			UpdateSelectedItemDescription(HighlightItem);
		}
		else
		{
			UpdateSelectedItemDescription(SelectedItem);
		}
	}

    public void RemoveHighlight()
	{
		HighlightItem = null;
		UpdateSelectedItemDescription(SelectedItem);
    }

    /// <summary>
    /// Called 0.1 s after the closing frame is set; the flag lets a reopening within that delay
    /// keep the mouth visible.
    /// </summary>
    void CloseMouth()
    {
        if (shouldCloseMouth) mouth.gameObject.SetActive(false);
    }
    /// <summary>
    /// Opens the mouth only for a usable item allowed outside battle that fits the character:
    /// non-resurrect items on the living, resurrect items on the dead, the same rule ConsumeItem
    /// applies. Otherwise an open mouth shows its closed frame and hides shortly after.
    /// </summary>
    void HighlightPaperDoll(Item item)
    {
        if (item != null && item.ItemType == ItemType.Usable && item.UsableOutsideBattle && (
			      (!MasterManager.Instance.playerSelectedGO.isDead && item.Attributes.FindIndex(X => X.type == ItemAttributeType.Resurrect) < 0) ||
			      (MasterManager.Instance.playerSelectedGO.isDead && item.Attributes.FindIndex(X => X.type == ItemAttributeType.Resurrect) > -1)))
        {
            shouldCloseMouth = false;
            mouth.gameObject.SetActive(true);
            // when we open the mouth, play the opening animation explicitly
            mouth.GetComponent<UISpriteAnimation>().ResetToBeginning();
        }
        else if (mouth.gameObject.activeSelf)
        {
            mouth.spriteName = "mouth01";
            shouldCloseMouth = true;
            Invoke("CloseMouth", 0.1f);
        }
    }
    
	bool shouldCloseMouth = false;

	/// <summary>
	/// The display panel is created on first use and reused afterwards; a null item is passed
	/// straight to ShowItem.
	/// </summary>
	void UpdateSelectedItemDescription(Item selectedItem)
	{
		if(itemStatsDisplay == null)
		{
			itemStatsDisplay= (Instantiate(itemStatsDisplayPrefab) as GameObject).GetComponent<ItemStatsDisplay>();
			itemStatsDisplay.transform.SetParentKeepingLocalScale(stashBackground);
			itemStatsDisplay.transform.localPosition = Vector3.zero;
		}

		itemStatsDisplay.ShowItem(selectedItem);
	}

	public void DeselectItem()
	{
		SetSelected(PlayerStash.SlotType.None);
		UpdateSelectedItemDescription(null);
        HighlightPaperDoll(null);
	}

	public void UpdateStash()
	{
		inventory.UpdateInventory();
	}

	/// <summary>
	/// State is written before anything reads SelectedItem, because that property resolves from
	/// selectedType and selectedIndex. The label reads Consume for usable items, Equip for stash
	/// items and Unequip for other equipment except WATC; in any other case its text is left
	/// unchanged.
	/// </summary>
	void SetSelected(PlayerStash.SlotType type, int index = -1)
	{
		itemHighlight.gameObject.SetActive(false);
		inventory.SelectedIndex = (type == PlayerStash.SlotType.Stash) ? index : -1;
		selectedType = type;
		selectedIndex = index;

		if(SelectedItem == null)
		{
			equipLabel.gameObject.SetActive(false);
		}
		else
		{
			equipLabel.gameObject.SetActive(true);

			if (SelectedItem.ItemType == ItemType.Usable)
			{
                equipLabel.text = "[icon_gamepad_x] " + Language.Get("System_Consume");
            }
			else if(inventory.SelectedIndex > -1)
			{
				equipLabel.text = "[icon_gamepad_x] " + Language.Get("System_Equip");
            }
			else if(selectedType != PlayerStash.SlotType.None && selectedType != PlayerStash.SlotType.WATC)
			{
				equipLabel.text = "[icon_gamepad_x] " + Language.Get("System_Unequip");
            }
        }

		// An empty equipment slot also gets the highlight, because the selected type alone
		// qualifies.
		if(SelectedItem != null || (selectedType != PlayerStash.SlotType.None && selectedType != PlayerStash.SlotType.WATC))
		{
            // Highlights the Selected Item
            if (SelectedItem != null && SelectedItem.IsUnique) {
				itemHighlight.spriteName = "shop_slot_highlight_unique-1";
				itemHighlight.GetComponent<UISpriteAnimation>().namePrefix = "shop_slot_highlight_unique";
			}
			else {
				itemHighlight.spriteName = "shop_slot_highlight-1";
				itemHighlight.GetComponent<UISpriteAnimation>().namePrefix = "shop_slot_highlight-";
			}

            // Stash items use the inventory's own highlight; equipment uses itemHighlight, sized
            // and placed over the slot.
            if(selectedType == PlayerStash.SlotType.Stash)
			{
				inventory.SelectedIndex = selectedIndex;
                HighlightPaperDoll( SelectedItem );
            }
			else
			{
				HighlightPaperDoll( null );
                itemHighlight.width = (SelectedItem != null && SelectedItem.SlotRequirement > 1) ? (itemHighlightOrigWidth * 2) : itemHighlightOrigWidth;
				itemHighlight.height = (SelectedItem != null && SelectedItem.SlotRequirement > 2) ? (itemHighlightOrigWidth * 2) : itemHighlightOrigWidth;
				itemHighlight.transform.localPosition = GetSelectedItemSpritePosition();
				itemHighlight.GetComponent<UISpriteAnimation>().ResetToBeginning();
				itemHighlight.gameObject.SetActive(true);
			}
		}
	}
	#endregion

	#region Player Paper Doll

	Vector3 weaponOrigPos;
	Vector3 shieldOrigPos;
	Vector3 armorOrigPos;
	int slotOrigWidth;
	int weaponOrigDepth;
	/// <summary>
	/// Sets a slot's background size, position and foreground draw depth in one call.
	/// </summary>
	void SetSlotSizeAndPos(SlotRefHelper slot, int width, int height, Vector3 pos, int depth) {
		slot.background.width = width;
		slot.background.height = height;
		slot.transform.localPosition = pos;
		slot.foreground.depth = depth;
	}

	/// <summary>
	/// Redraws the paper doll. With no selected character the whole sheet is deactivated.
	/// Two-handed items widen the filled slot to 2× and centre it between the hands. Three-handed
	/// items make the weapon slot 2×2 and move it halfway down toward the armor. If an item reports
	/// both, the two-handed layout wins.
	/// </summary>
	public void UpdatePlayer()
	{
		Character c = MasterManager.Instance.playerSelectedGO;
		if (c == null)
		{
			gameObject.SetActive(false);
			return;
		}
		else
		{
			character.spriteName = c.SpriteName;
			character.MakePixelPerfect();
		}

		// Populate equipment slots
		for (int i = playerTrinkets.Count, n = 0; n < i; n++)
		{
			playerTrinkets[n].gameObject.SetActive(n < c.Equipment.TrinketSlotCount);
			if (playerTrinkets[n].gameObject.activeSelf)
			{
				SetEquipmentSprite(playerTrinkets[n], c.Equipment.GetTrinket(n));
			}
		}

        SetEquipmentSprite(weapon, c.mainHand);
        SetEquipmentSprite(armor, c.armor);
        SetEquipmentSprite(shield, c.offHand);
		ThirdHandSlot.gameObject.SetActive(c.Equipment.HandSlotCount > 2);
		if(ThirdHandSlot.gameObject.activeSelf)
		{
			SetEquipmentSprite(ThirdHandSlot, c.Equipment.GetWeapon(2));
		}
		
		// Manage Hand Sprites for one-handed & two-handed weapons or shields
		Vector3 singleHandPos = Vector3.Lerp(weaponOrigPos, shieldOrigPos, 0.5f);
		Vector3 armPos = new Vector3(singleHandPos.x, Mathf.Lerp(singleHandPos.y, armorOrigPos.y, 0.5f));
		bool isItemTwoHanded = (c.mainHand != null && c.mainHand.IsTwoHanded) || (c.offHand != null && c.offHand.IsTwoHanded);
		bool isItemThreeHanded = (c.mainHand != null && c.mainHand.SlotRequirement > 2) || (c.offHand != null && c.offHand.SlotRequirement > 2);
		// A three-handed icon is lifted by half its height to sit inside the taller slot.
		weapon.foreground.transform.localPosition = !isItemThreeHanded ? Vector3.zero : new Vector3(0, weapon.foreground.height * 0.5f);
		if(isItemTwoHanded)
		{
			//layout sprites for two-handed weapons
			bool mainHandIsTwoHanded = c.mainHand != null && c.mainHand.IsTwoHanded;
			SlotRefHelper filledSlot = mainHandIsTwoHanded ? weapon : shield;
			SlotRefHelper emptySlot = mainHandIsTwoHanded ? shield : weapon;

			// The depth rises by one over its current value on each call; the one-handed branch
			// restores the value captured in Awake.
			SetSlotSizeAndPos(filledSlot, slotOrigWidth*2, slotOrigWidth, singleHandPos, filledSlot.foreground.depth + 1);

			emptySlot.foreground.spriteName = Helper.EmptySprite;
			emptySlot.background.spriteName = Helper.EmptySprite;
		}
		else if(isItemThreeHanded)
		{
			SetSlotSizeAndPos(weapon, slotOrigWidth*2, slotOrigWidth*2, armPos, weapon.foreground.depth + 1);

			shield.foreground.spriteName = Helper.EmptySprite;
			shield.background.spriteName = Helper.EmptySprite;
			ThirdHandSlot.foreground.spriteName = Helper.EmptySprite;
			ThirdHandSlot.background.spriteName = Helper.EmptySprite;
		}
		else //layout sprites for one-handed weapons
		{
			SetSlotSizeAndPos(weapon, slotOrigWidth, slotOrigWidth, weaponOrigPos, weaponOrigDepth);
			SetSlotSizeAndPos(shield, slotOrigWidth, slotOrigWidth, shieldOrigPos, weaponOrigDepth);
			// ThirdHandSlot keeps its current position and only gets the original size and depth
			// back.
			SetSlotSizeAndPos(ThirdHandSlot, slotOrigWidth, slotOrigWidth, ThirdHandSlot.transform.localPosition, weaponOrigDepth);
		}

		// In three-handed layout the three hand colliders take half the enlarged weapon
		// background; otherwise the weapon and shield colliders match their backgrounds.
		if(isItemThreeHanded)
		{
			Vector3 size = (Vector3)(weapon.background.localSize * 0.5f);
			weapon.foreground.GetComponent<BoxCollider>().size = size;
			shield.foreground.GetComponent<BoxCollider>().size = size;
			ThirdHandSlot.foreground.GetComponent<BoxCollider>().size = size;
		}
		else
		{
			weapon.foreground.GetComponent<BoxCollider>().size = weapon.background.localSize;
			shield.foreground.GetComponent<BoxCollider>().size = shield.background.localSize;
		}

		// Slot positions may have moved, so the highlight is placed again.
		itemHighlight.transform.localPosition = GetSelectedItemSpritePosition();
	}

	/// <summary>
	/// A filled slot shows the item's icon on a rarity background; an empty slot shows the empty
	/// sprite over the icon for the slot's type.
	/// </summary>
	void SetEquipmentSprite(SlotRefHelper slotHelper, Item item)
	{
		if(item != null)
		{
			slotHelper.foreground.spriteName = item.SpriteName;
			if (item.IsUnique)
			{
				if (item.SlotRequirement == 3)
				{
					slotHelper.background.spriteName = equipmentBgSpriteName_Unique_3H;
				}
				else
				{
					slotHelper.background.spriteName = equipmentBgSpriteName_Unique;
				}
			}
			else if (item.IsCrafted)
			{
				slotHelper.background.spriteName = equipmentBgSpriteName_Crafted;
			}
			else
			{
				slotHelper.background.spriteName = equipmentBgSpriteName_Normal;
			}
		}
		else
		{
			slotHelper.foreground.spriteName = Helper.EmptySprite;
			slotHelper.background.spriteName = GetEquipmentBackgroundSpriteName(slotHelper.StashSlotType);
		}
	}

	/// <summary>
	/// Called after the seat changes. An index beyond the new character's counts is reset to 0; for
	/// example, trinket 3 becomes 0 when the new character has 2 trinket slots.
	/// </summary>
	void UpdatePlayerChange()
	{
		inventory.UpdateInventory();
		UpdatePlayer();
		Character c = MasterManager.Instance.playerSelectedGO;

		// make sure a valid slot is selected
		if(selectedType == PlayerStash.SlotType.Weapon && selectedIndex >= c.Equipment.HandSlotCount)
		{
			selectedIndex = 0;
		}
		else if(selectedType == PlayerStash.SlotType.Trinket && selectedIndex >= c.Equipment.TrinketSlotCount)
		{
			selectedIndex = 0;
		}
		
		SetSelected(selectedType, selectedIndex);
		UpdateSelectedItemDescription(SelectedItem);
		// The controller cursor is recorded before Reset is called, so it can be restored later.
		if(selectedType == PlayerStash.SlotType.None)
		{
			lastSelectedItem = ControllerSelector.Instance.CurrentSelection;
		}
		ControllerSelector.Instance.Reset();
	}

	#endregion

	#region Helper Methods

	/// <summary>
	/// Armor and OffHand are single slots, so only the type is compared for them.
	/// </summary>
	public bool IsSelected(PlayerStash.SlotType type, int index)
	{
		if(type != selectedType)
		{
			return false;
		}
		
		return type == PlayerStash.SlotType.Armor || type == PlayerStash.SlotType.OffHand || index == selectedIndex;
	}

	/// <summary>
	/// Every type except Stash counts as equipment, including None and WATC.
	/// </summary>
	bool IsEquipmentSlot(PlayerStash.SlotType type)
	{
		return type != PlayerStash.SlotType.Stash;
	}

	int selectedIndex = -1;
	PlayerStash.SlotType selectedType = PlayerStash.SlotType.None;
	int highlightIndex = -1;
    Item HighlightItem {  get; set;  }
    bool isDragging = false;
	float doubleClickTimer = 0;

	/// <summary>
	/// Resolved on every read and never cached, so it always shows the slot's current contents.
	/// </summary>
	Item SelectedItem
	{
		get { return GetItem(selectedType, selectedIndex);  }
	}

	/// <summary>
	/// Trinket indexes are bounds-checked and return null when out of range; None and unlisted
	/// types return null.
	/// </summary>
	public Item GetItem(PlayerStash.SlotType slotType, int Index)
	{
		Character c = MasterManager.Instance.playerSelectedGO;

		switch(slotType)
		{
		case PlayerStash.SlotType.Weapon : return c.Equipment.GetWeapon(Index);
		case PlayerStash.SlotType.Armor : return c.armor;
		case PlayerStash.SlotType.OffHand : return c.offHand;
		case PlayerStash.SlotType.Trinket : return (Index >= 0 && Index < c.trinkets.Length) ? c.trinkets[Index] : null;
		case PlayerStash.SlotType.Stash : return inventory.GetItem(Index);
		case PlayerStash.SlotType.ThirdHand : return c.Equipment.GetWeapon(2);
		}
		
		return null;
	}

	/// <summary>
	/// Matches GetItem except for Stash, which ignores the index and prefers the inventory's
	/// hovered item over its selected one.
	/// </summary>
	internal Item GetItemHighlight(PlayerStash.SlotType slotType, int Index)
	{
		Character c = MasterManager.Instance.playerSelectedGO;

		switch (slotType)
		{
			case PlayerStash.SlotType.Weapon: return c.Equipment.GetWeapon(Index);
			case PlayerStash.SlotType.Armor: return c.armor;
			case PlayerStash.SlotType.OffHand: return c.offHand;
			case PlayerStash.SlotType.Trinket: return (Index >= 0 && Index < c.trinkets.Length) ? c.trinkets[Index] : null;		
			case PlayerStash.SlotType.Stash: return (inventory.HighlightedItem == null) ? inventory.SelectedItem : inventory.HighlightedItem;
			case PlayerStash.SlotType.ThirdHand: return c.Equipment.GetWeapon(2);
		}

		return null;
	}

	/// <summary>
	/// Types without an icon, such as Stash or None, give an empty string.
	/// </summary>
	public static string GetEquipmentBackgroundSpriteName(PlayerStash.SlotType type)
	{
		switch(type)
		{
            case PlayerStash.SlotType.Weapon: 
			case PlayerStash.SlotType.ThirdHand: return equipmentRhSpriteName;
            case PlayerStash.SlotType.Armor: return equipmentArmorSpriteName;
            case PlayerStash.SlotType.OffHand: return equipmentLhSpriteName;
            case PlayerStash.SlotType.Trinket: return equipmentTrinketSpriteName;
		}
		return string.Empty;
	}
	
	/// <summary>
	/// Hand items needing 2 or 3 slots get the two- or three-hand icon; a one-slot weapon maps to
	/// the right hand and any other one-slot hand item to the left hand.
	/// </summary>
	public static string GetEquipmentBackgroundSpriteName(Item item)
	{
		if(item == null)
		{
			return string.Empty;
		}

		if(item.EquipsInHand)
		{
			if(item.SlotRequirement == 2)
			{
				return equipmentTwoHandedSpriteName;
			}
			else if(item.SlotRequirement == 3)
			{
				return equipmentThreeHandedSpriteName;
			}
			
			return GetEquipmentBackgroundSpriteName(item.IsWeapon ? PlayerStash.SlotType.Weapon : PlayerStash.SlotType.OffHand);
        }

		switch(item.ItemType)
        {
            case ItemType.Trinket: return GetEquipmentBackgroundSpriteName(PlayerStash.SlotType.Trinket);
            case ItemType.Armor: return GetEquipmentBackgroundSpriteName(PlayerStash.SlotType.Armor);
		}

		return string.Empty;
	}
	
	/// <summary>
	/// A multi-slot item selected through hand index 1 or 2, ThirdHand or OffHand is drawn on the
	/// enlarged weapon slot, so the highlight moves there.
	/// </summary>
	Vector3 GetSelectedItemSpritePosition()
	{
		switch(selectedType)
		{
        case PlayerStash.SlotType.Weapon: 
			int i = selectedIndex;
			switch(i)
			{ 
			case 0 : return weapon.transform.localPosition;
			case 1 : return (SelectedItem != null && SelectedItem.SlotRequirement > 1) ? weapon.transform.localPosition : shield.transform.localPosition;
			case 2 : return (SelectedItem != null && SelectedItem.SlotRequirement > 1) ? weapon.transform.localPosition : ThirdHandSlot.transform.localPosition;
			default : return weapon.transform.localPosition;
			}
		case PlayerStash.SlotType.ThirdHand : return (SelectedItem != null && SelectedItem.SlotRequirement > 1) ? weapon.transform.localPosition : ThirdHandSlot.transform.localPosition;
        case PlayerStash.SlotType.Armor : return armor.transform.localPosition;
		case PlayerStash.SlotType.OffHand : return (SelectedItem != null && SelectedItem.SlotRequirement > 1) ? weapon.transform.localPosition : shield.transform.localPosition;
		case PlayerStash.SlotType.Trinket : return playerTrinkets[selectedIndex].transform.localPosition;
		default : return Vector3.zero;
		}
				
	}
	/// <summary>
	/// Same slot mapping as GetSelectedItemSpritePosition, returning the slot itself; Stash returns
	/// the inventory slot and None returns null.
	/// </summary>
	SlotRefHelper GetSelectedItem()
	{
		switch(selectedType)
		{
		case PlayerStash.SlotType.Weapon :
			int i = selectedIndex;
			switch(i)
			{ 
			case 0 : return weapon;
			case 1 : return (SelectedItem != null && SelectedItem.SlotRequirement > 1) ? weapon : shield;
			case 2 : return (SelectedItem != null && SelectedItem.SlotRequirement > 1) ? weapon : ThirdHandSlot;
			default : return weapon;
			}
		case PlayerStash.SlotType.Armor : return armor;
		case PlayerStash.SlotType.OffHand : return (SelectedItem != null && SelectedItem.SlotRequirement > 1) ? weapon : shield;
		case PlayerStash.SlotType.Trinket : return playerTrinkets[selectedIndex];
		case PlayerStash.SlotType.Stash : return inventory.inventorySlots[selectedIndex];
		case PlayerStash.SlotType.ThirdHand : return (SelectedItem != null && SelectedItem.SlotRequirement > 1) ? weapon : ThirdHandSlot;
		}
		
		return null;
	}
	
	
	/// <summary>
	/// Non-null while a consume prompt is running, which blocks starting a second one.
	/// </summary>
	IEnumerator _consumeCoroutine;
	/// <summary>
	/// Starts the prompt only for a non-resurrect item on a living character or a resurrect item on
	/// a dead one; any other pairing does nothing.
	/// </summary>
	public void ConsumeItem(Item item)
	{
		bool dead = MasterManager.Instance.playerSelectedGO.isDead;
		int deadCheck = item.Attributes.FindIndex(X => X.type == ItemAttributeType.Resurrect);
		if(!dead && deadCheck < 0)
		{
			if(_consumeCoroutine == null)
			{
				_consumeCoroutine = ConsumeItemCoroutine(item);
				StartCoroutine(_consumeCoroutine);
			}
		}
		else if(dead && deadCheck > -1)
		{
			if(_consumeCoroutine == null)
			{
				_consumeCoroutine = ConsumeItemCoroutine(item);
				StartCoroutine(_consumeCoroutine);
			}
		}
	}
	
	/// <summary>
	/// For items usable outside battle it waits for a yes/no popup, and on yes uses the item with
	/// the selected character as both user and target. It then refreshes the view and selects the
	/// same slot again. Other items get an alert instead. The guard field is cleared at the end so
	/// the next consume can start.
	/// </summary>
	IEnumerator ConsumeItemCoroutine(Item item)
	{
		if(item.UsableOutsideBattle)
		{
			string title, question;
			LanguageHelper.QuestionUseItem(item, out title, out question);

            Popup.QuestionOptions opt = new Popup.QuestionOptions();
			PopupQuestion popup = PopupQuestion.Show( opt.Title(title).Message(question) );
			yield return StartCoroutine(popup.Result.Wait);

			if(popup.Result.Value.data.yes)
			{
				item.UseItem(MasterManager.Instance.playerSelectedGO, MasterManager.Instance.playerSelectedGO, true);
                inventory.UpdateInventory();
                UpdateStats();
                
                PlayerStash.SlotType temptype = selectedType;
                int tempi = selectedIndex;
                DeselectItem();
                SetSelected(temptype, tempi);
				UpdateSelectedItemDescription(SelectedItem);
            }
		}
		else
		{
			string title, warning;
			LanguageHelper.AlertItemUseNotPossible(item, out title, out warning);
            
            Popup.AlertOptions opt = new Popup.AlertOptions();
            PopupAlert.Show( opt.Title(title).Message(warning).ItemSpriteName(item.SpriteName));
		}
		_consumeCoroutine = null;
	}

	#endregion
}
