/*
 * Drives an equipment screen for the selected party member, showing that character's hand, armor,
 * trinket and third-hand slots beside a shared party inventory grid. Awake creates the inventory
 * and records the original slot geometry, and OnEnable refreshes the inventory, redraws the
 * character through UpdatePlayer, picks a first selection and starts listening for input. A
 * selection is the pair selectedType and selectedIndex, and SelectedItem resolves that pair
 * through GetItem on every read, so it follows equipment changes. A second click on the selected
 * slot within half a second equips, unequips or uses the item, then the views are redrawn. Using
 * an item runs as a coroutine that waits on a confirmation popup.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PlayerStash : MonoBehaviour, IInputListener, IInputKeyListener, IStash {

	#region Sprite Names
	// Rarity
	private const string
	equipmentBgSpriteName_Normal = "inventory_slotfilled",
	equipmentBgSpriteName_Unique = "inventory_slotfilled_unique",
	equipmentBgSpriteName_Unique_3H = "inventory_slotfilled_3h_unique",
	equipmentBgSpriteName_Crafted = "inventory_slotfilled_crafted",
	// Handedness
	equipmentLhSpriteName = "inventory_icon_handl",
	equipmentRhSpriteName = "inventory_icon_handr",
	equipmentTwoHandedSpriteName = "inventory_icon_handlr",
	equipmentThreeHandedSpriteName = "inventory_icon_3hands",
	// Type
	equipmentArmorSpriteName = "inventory_icon_armor",
	equipmentTrinketSpriteName = "inventory_trinket";
	#endregion

	#region Variables
	#region Defining variables
	public CharacterTitlebar titlebar;

	/// <summary>
	/// Area a slot or selection belongs to, with None (-1) meaning nothing is selected. The index
	/// that goes with it is a hand index for Weapon, a trinket index for Trinket and a stash index
	/// for Stash, while Armor, OffHand and ThirdHand ignore it. GetItem has no case for Consumable
	/// or WATC, so those resolve to no item.
	/// </summary>
	public enum SlotType {
		None = -1,
		Weapon,
		Armor,
		OffHand,
		Trinket,
		Stash,
		Consumable,
		WATC,
		ThirdHand
	}
	#endregion
	#region Object references
	public SlotRefHelper weapon;
	public SlotRefHelper armor;
	public SlotRefHelper shield;
	public SlotRefHelper ThirdHandSlot;
	public List<SlotRefHelper> playerTrinkets;
	public Transform background;
	public UISprite itemHighlight;
	/// <summary>
	/// Captured in Awake and used as the base unit for both the width and the height of the
	/// selection frame.
	/// </summary>
	private int itemHighlightOrigWidth;
	public UISprite leftArrow;
	public UISprite rightArrow;
	#endregion
	#region Data
    public PartyInventory inventory { get; set; }

    public GameObject itemStatsDisplayPrefab;
	private ItemStatsDisplay itemStatsDisplay;

	public GameObject inventoryPrefab;
	public Transform inventoryParent;
	#endregion
	#region Misc objects
	public UISprite character;
	public UISprite mouth;
	public GameObject Closer;
	#endregion
	#region Other variables
	private SlotType selectedType = SlotType.None;
	private int selectedIndex = -1;
	private int highlightIndex = -1;
	private bool isDragging = false;
	/// <summary>
	/// Seconds left in which a second click on the same slot counts as a double click. ChooseItem
	/// sets it to 0.5 and Update counts it down to 0.
	/// </summary>
	private float doubleClickTimer = 0;

	private Item trashItem = null;

	/// <summary>
	/// Original slot positions recorded in Awake. The one-handed layout restores them, and the
	/// merged two- and three-handed positions are computed from them.
	/// </summary>
	private Vector3 weaponOrigPos;
	private Vector3 shieldOrigPos;
	private Vector3 armorOrigPos;

	private int slotOrigWidth;
	/// <summary>
	/// Depth of the weapon icon at startup, reused for all three hand slots when the normal layout
	/// is restored.
	/// </summary>
	private int weaponOrigDepth;

    /// <summary>
    /// Item under the pointer, shown in the stats panel in place of the selection while hovering.
    /// </summary>
    private Item HighlightItem = null;
	#endregion
	#endregion
	/// <summary>
	/// The inventory is built from the prefab only when none is assigned, and Init receives
	/// SlotCustomization so that every stash slot gets drag handling. The geometry below must be
	/// read before any UpdatePlayer call resizes the slots. Unity runs Awake before OnEnable, which
	/// guarantees that.
	/// </summary>
	void Awake()
	{
        if (inventory == null)
        {
            inventory = ((GameObject)Instantiate(inventoryPrefab)).GetComponent<PartyInventory>();
            inventory.transform.SetParentKeepingLocalScale(inventoryParent);
            inventory.transform.localPosition = Vector3.zero;
            inventory.Init(string.Empty, string.Empty, "HighlightItem", "RemoveHighlight", inventory, SlotCustomization);
        }


		weapon.StashSlotType = SlotType.Weapon;
		armor.StashSlotType = SlotType.Armor;
		shield.StashSlotType = SlotType.OffHand;

		weaponOrigPos = weapon.transform.localPosition;
		shieldOrigPos = shield.transform.localPosition;
		armorOrigPos = armor.transform.localPosition;

		slotOrigWidth = weapon.background.width;

		weaponOrigDepth = weapon.foreground.depth;

		itemHighlightOrigWidth = itemHighlight.width;
		// Kept hidden until SetSelected shows it for an equipment slot, because stash highlighting
		// goes through inventory.SelectedIndex instead.
		itemHighlight.gameObject.SetActive(false);
	}

    /// <summary>
    /// Called for each stash slot with its index. It attaches a StashItemDrag that points back to
    /// this screen with that index, and tags the slot as Stash so hover and sprite lookups treat it
    /// as inventory.
    /// </summary>
    private void SlotCustomization(SlotRefHelper slot, int index)
    {
        slot.foreground.gameObject.AddComponent<StashItemDrag>().playerStash = this;
        slot.foreground.gameObject.GetComponent<StashItemDrag>().stashIndex = index;

        slot.StashSlotType = SlotType.Stash;
    }

	/// <summary>
	/// Clears any stale selection first. It then refreshes the inventory before SelectFirstItem
	/// reads ItemCount, and draws the character before a slot is chosen, because the highlight
	/// position depends on the slot layout.
	/// </summary>
	void OnEnable()
	{
		doubleClickTimer = 0;
		DeselectItem();
        inventory.UpdateInventory();
		UpdatePlayer();
		SelectFirstItem();
		bool canCyclePlayer = Helper.CanCyclePlayer(MasterManager.Instance.lastSelectedChair);

		// The cycle arrows drop to 25% alpha when Helper reports that the chair cannot be cycled.
		Color arrowColor = canCyclePlayer ? Color.white : new Color(1, 1, 1, 0.25f);

		leftArrow.color = arrowColor;
		rightArrow.color = arrowColor;

		// Paired with the unregister in OnDisable, so input reaches this screen only while it is
		// enabled.
		JalririaInputManager.RegisterListener(this);
	}
	
	void OnDisable()
	{
		JalririaInputManager.UnregisterListener(this);
	}

	/// <summary>
	/// Each later check overrides the earlier one, so the order of preference is main hand, then
	/// off hand, then stash, always at index 0. For example, 3 stash items and only an off-hand
	/// item give (OffHand, 0), and with nothing anywhere the call is ChooseItem(None, -1).
	/// </summary>
	void SelectFirstItem()
	{
		// Select the first item in the party's inventory, starting at the stash. If the stash is empty, check the player's equipment
		SlotType type = SlotType.None;
		int index = -1;
		Character player = MasterManager.Instance.playerSelectedGO;
		if (inventory.ItemCount > 0)
			type = SlotType.Stash;
		if (player.offHand != null)
			type = SlotType.OffHand;
		if (player.mainHand != null)
			type = SlotType.Weapon;
		if (type != SlotType.None)
			index = 0;
		ChooseItem(type, index);
	}

	void Update()
	{
		// Clamped so the timer rests at 0 instead of going negative.
		doubleClickTimer = Mathf.Max (doubleClickTimer - Time.deltaTime, 0);
	}

	public void OnControllerChange ()
	{
	}

	/// <summary>
	/// Unknown events return before the tap sound, so only the four handled actions click.
	/// </summary>
	public void OnKeyPress (string evt, bool isPressed) {
		switch (evt) {
		case "Previous":
			PreviousPlayer ();
			break;
		case "Next":
			NextPlayer ();
			break;
		case "Accept / Confirm":
			ShowSheet ();
			break;
		case "Cancel / Close":
			Close ();
			break;
		default:
			return;
		}
		
		MediaLibrary.Instance.PlayTapSound();
	}
    private void HandleTap(int index)
    {

    }



	/// <summary>
	/// The first click on a slot selects it and arms the 0.5 s timer, and a second click within the
	/// window performs the action. Example: click stash slot 4 at t=0, the timer is 0.5, click
	/// again at t=0.3, the timer is 0.2 &gt; 0, and the item is equipped. A click on the selected
	/// slot after the window has run out only re-arms the timer.
	/// </summary>
	public void ChooseItem(SlotType type, int i)
	{
		if(IsSelected (type, i))
		{
			if(SelectedItem == null)
				return;

			if(doubleClickTimer > 0)
			{
				if (MasterManager.Instance.playerSelectedGO == null)
					return;
				
				Character thisChar = MasterManager.Instance.playerSelectedGO;
				// Every type other than Stash counts as equipment here. A successful unequip moves
				// the item to the stash and then reselects it there.
				if (IsEquipmentSlot(type))
				{
					Item toInventory = SelectedItem;
					if(thisChar.Unequip(SelectedItem, selectedIndex))
					{
						// The inventory has to be refreshed before GetItemIndex, so the unequipped
						// item already has a stash position.
						inventory.UpdateInventory();

						ChooseItem(SlotType.Stash, inventory.GetItemIndex (toInventory));
					}
				}
				else
				{
					// Finds the first empty trinket or hand slot. FindIndex returns -1 when every
					// slot is full, and the clamp below turns that into slot 0. Armor keeps index
					// 0, and Usable items are consumed and leave newSlotType at None, so no equip
					// follows.
					int toUseIndex = -1;
					SlotType newSlotType = SlotType.None;
					switch( SelectedItem.ItemType )
					{
                        case ItemType.Trinket:
                            toUseIndex = System.Array.FindIndex(thisChar.trinkets, X => X == null);
                            newSlotType = SlotType.Trinket;
                            break;
                        case ItemType.Weapon:
                        case ItemType.Shield:
                            toUseIndex = thisChar.Equipment.Weapons.FindIndex(X => X == null);
                            newSlotType = SlotType.Weapon;
                            break;
                        case ItemType.Armor:
                            newSlotType = SlotType.Armor;
                            break;
                        case ItemType.Usable:
                            ConsumeItem(SelectedItem);
                            break;
					}
					
					toUseIndex = Mathf.Max (toUseIndex, 0);
					if(newSlotType != SlotType.None)
					{
						thisChar.Equip(SelectedItem, toUseIndex);
						// The recursive call targets a slot that is not selected, so it takes the
						// plain selection branch and moves the highlight to the newly equipped
						// slot.
						ChooseItem(newSlotType, toUseIndex);
					}
				}
				
				// Runs after any double-click action, including a consume or an unhandled item
				// type, so the grid, paper doll and sheet stay in sync.
				inventory.UpdateInventory();

				UpdatePlayer();
				PlayerSheet.UpdateScreen();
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

			// An empty slot also closes the mouth preview that a previously selected usable item
			// may have opened.
			if (SelectedItem == null)
				HighlightPaperDoll (null);
		}
	}

    /// <summary>
    /// Shows the hovered item when there is one, and otherwise falls back to the current selection.
    /// For Stash, GetItemHighlight ignores the index and asks the inventory instead.
    /// </summary>
    public void HighlighMouseOver(PlayerStash.SlotType type, int i)
    {
        HighlightItem = GetItemHighlight(type, i);
        if(HighlightItem != null)
        {
            UpdateSelectedItemDescription(HighlightItem);
        }
        else
        {
            UpdateSelectedItemDescription(SelectedItem);
        }
    }

    public void HighlighMouseOverGo(GameObject go)
    {
        // Always passes index 0, so hovering a Weapon or Trinket slot through this path reads hand
        // 0 or trinket 0.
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
    

    private void CloseMouth()
    {
        mouth.gameObject.SetActive(false);
    }

	/// <summary>
	/// Opens the mouth only for items usable outside battle that fit the character's state: living
	/// characters take items without Resurrect, and dead characters take only items with it.
	/// ConsumeItem applies the same test. Otherwise a visible mouth gets its closed sprite and is
	/// hidden 0.1 s later.
	/// </summary>
	void HighlightPaperDoll (Item item)
	{
		//Updating new mouth and animation
		if (item != null && item.ItemType == ItemType.Usable && item.UsableOutsideBattle) {
			if ((!MasterManager.Instance.playerSelectedGO.isDead && item.Attributes.FindIndex(X => X.type == ItemAttributeType.Resurrect) < 0)
				|| (MasterManager.Instance.playerSelectedGO.isDead && item.Attributes.FindIndex(X => X.type == ItemAttributeType.Resurrect) > -1)) {
				mouth.gameObject.SetActive (true);
				mouth.GetComponent<UISpriteAnimation> ().ResetToBeginning ();	
			}
		} //Closing mouth
		else if (mouth.gameObject.activeSelf) {
			mouth.spriteName = "mouth01";
			// Invoke calls the method by name, so renaming CloseMouth would silently stop the
			// mouth from hiding.
			Invoke ("CloseMouth", 0.1f);
		}
	}

	/// <summary>
	/// Creates the stats panel lazily under background the first time it is needed, then reuses it.
	/// </summary>
	void UpdateSelectedItemDescription(Item selectedItem)
	{
		if (itemStatsDisplay == null)
		{
			itemStatsDisplay = ((GameObject)Instantiate(itemStatsDisplayPrefab)).GetComponent<ItemStatsDisplay>();
			itemStatsDisplay.transform.SetParentKeepingLocalScale(background);
			itemStatsDisplay.transform.localPosition = Vector3.zero;
		}
		
		itemStatsDisplay.ShowItem(selectedItem);
	}

	public void DeselectItem()
	{
		SetSelected(SlotType.None);
		UpdateSelectedItemDescription(null);
	}

    public void UpdateStash()
    {
        inventory.UpdateInventory();
    }

	/// <summary>
	/// Hides the frame first, so it stays hidden for empty or stash selections. The inventory's own
	/// selection mirrors this one only for Stash.
	/// </summary>
	void SetSelected(SlotType type, int index = -1)
	{
		itemHighlight.gameObject.SetActive(false);
		
		inventory.SelectedIndex = (type == SlotType.Stash) ? index : -1;
		
		selectedType = type;
		selectedIndex = index;
		if (SelectedItem != null)
		{
			if (SelectedItem != null && SelectedItem.IsUnique)
			{
				itemHighlight.spriteName = "shop_slot_highlight_unique-1";
				itemHighlight.GetComponent<UISpriteAnimation>().namePrefix = "shop_slot_highlight_unique-";
			}
			else
			{
				itemHighlight.spriteName = "shop_slot_highlight-1";
				itemHighlight.GetComponent<UISpriteAnimation>().namePrefix = "shop_slot_highlight-";
			}

			if (selectedType == SlotType.Stash) {
				inventory.SelectedIndex = selectedIndex;
				HighlightPaperDoll (SelectedItem);
			} else {
				HighlightPaperDoll	(null);
				// The frame grows with how many slots the item spans. With SlotRequirement 2 it is
				// twice as wide, and with 3 it is twice as wide and twice as tall. Height is based
				// on the original width, so the slots are treated as square.
				itemHighlight.width = SelectedItem.SlotRequirement > 1 ? itemHighlightOrigWidth * 2 : itemHighlightOrigWidth;
				itemHighlight.height = SelectedItem.SlotRequirement > 2 ? itemHighlightOrigWidth * 2 : itemHighlightOrigWidth;
				itemHighlight.transform.localPosition = GetSelectedItemSpritePosition();
				itemHighlight.GetComponent<UISpriteAnimation>().ResetToBeginning();
				itemHighlight.gameObject.SetActive(true);
			}
		}
	}
	
	public void Close()
	{
		HUD.UpdatePlayerHudVisibility();

		ScreenHelper.Instance.Trigger(PanelStates.Back);
		ScreenHelper.Instance.Trigger(PanelStates.Back);
	}

	public void ShowSheet()
	{
		ScreenHelper.Instance.Trigger(PanelStates.CharacterSheet);
	}

	/// <summary>
	/// Resizes only the background. The given depth lets a merged slot's icon be drawn above the
	/// neighbour it covers.
	/// </summary>
	void SetSlotSizeAndPos(SlotRefHelper slot, int width, int height, Vector3 pos, int depth)
	{
		slot.background.width = width;
		slot.background.height = height;
		slot.transform.localPosition = pos;

		slot.foreground.depth = depth;
	}

	public void UpdateTitleBar()
	{
		Character thisChar = MasterManager.Instance.playerSelectedGO;
		if(thisChar != null)
			titlebar.UpdateTitlebar(thisChar);
	}
	
	/// <summary>
	/// With no selected character the whole screen is deactivated and nothing else is drawn.
	/// </summary>
	public void UpdatePlayer()
	{
		Character thisChar = MasterManager.Instance.playerSelectedGO;
		if(thisChar == null)
		{
			gameObject.SetActive(false);
			return;
		}
		else
		{
			character.spriteName = thisChar.SpriteName;
			character.MakePixelPerfect();
		}
		titlebar.UpdateTitlebar(thisChar);

		for(int i = 0, max = playerTrinkets.Count; i < max; ++i)
		{
			// Shows only as many trinket slots as the character has and draws only the visible
			// ones.
			playerTrinkets[i].gameObject.SetActive(i < thisChar.Equipment.TrinketSlotCount );
			if (playerTrinkets[i].gameObject.activeSelf)
				SetEquipmentSprite(playerTrinkets[i], thisChar.Equipment.GetTrinket(i));
		}

		SetEquipmentSprite(weapon, thisChar.mainHand);
		SetEquipmentSprite(armor, thisChar.armor);
		SetEquipmentSprite(shield, thisChar.offHand);
		ThirdHandSlot.gameObject.SetActive((thisChar.Equipment.HandSlotCount > 2));
		if (ThirdHandSlot.gameObject.activeSelf)
			SetEquipmentSprite(ThirdHandSlot, thisChar.Equipment.GetWeapon(2));

		// The two-handed spot is midpoint of the weapon and shield slots, and the three-handed
		// spot keeps that x and moves halfway toward the armor's y. Example: weapon (-50,0),
		// shield (50,0), armor (0,100) give (0,0) and (0,50).
		Vector3 twoHandedPos = Vector3.Lerp(weaponOrigPos, shieldOrigPos, 0.5f);
		Vector3 threeHandedPos = new Vector3(twoHandedPos.x, Mathf.Lerp(twoHandedPos.y, armorOrigPos.y, 0.5f));

		bool isTwoHanded = (thisChar.mainHand != null && thisChar.mainHand.IsTwoHanded) || (thisChar.offHand != null && thisChar.offHand.IsTwoHanded);
		bool isThreeHanded = (thisChar.mainHand != null && thisChar.mainHand.SlotRequirement > 2)|| (thisChar.offHand != null && thisChar.offHand.SlotRequirement > 2);

		// For a three-handed item the weapon icon is raised by half its height, and otherwise it
		// sits at the slot origin.
		weapon.foreground.transform.localPosition = !isThreeHanded ? Vector3.zero : new Vector3(0, weapon.foreground.height * 0.5f);

		// Two-handed is tested first, so an item for which both flags hold takes the two-handed
		// layout.
		if(isTwoHanded)
		{
			// The slot holding the two-handed item is widened over its neighbour and the neighbour
			// is blanked. A two-handed main hand grows the weapon slot, and otherwise the shield
			// slot grows.
			bool rightHanded = thisChar.mainHand != null && thisChar.mainHand.IsTwoHanded;
			SlotRefHelper mainHand = !rightHanded ? shield : weapon;
			SlotRefHelper offHand = !rightHanded ? weapon : shield;
			
			SetSlotSizeAndPos(mainHand, slotOrigWidth * 2, slotOrigWidth, twoHandedPos, mainHand.foreground.depth + 1);
			offHand.foreground.spriteName = Helper.EmptySprite;
			offHand.background.spriteName = Helper.EmptySprite;
		}
		else if(isThreeHanded)
		{
			// A three-handed weapon takes a double-size square and blanks both the shield and the
			// third-hand slots.
			SetSlotSizeAndPos(weapon, slotOrigWidth * 2, slotOrigWidth * 2, threeHandedPos, weapon.foreground.depth + 1);
			shield.foreground.spriteName = Helper.EmptySprite;
			shield.background.spriteName = Helper.EmptySprite;
			ThirdHandSlot.foreground.spriteName = Helper.EmptySprite;
			ThirdHandSlot.background.spriteName = Helper.EmptySprite;
		}
		else
		{
			// Restores original sizes and depths. The third-hand slot keeps its current position.
			SetSlotSizeAndPos(weapon, slotOrigWidth, slotOrigWidth, weaponOrigPos, weaponOrigDepth);
			SetSlotSizeAndPos(shield, slotOrigWidth, slotOrigWidth, shieldOrigPos, weaponOrigDepth);
			SetSlotSizeAndPos(ThirdHandSlot, slotOrigWidth, slotOrigWidth, ThirdHandSlot.transform.localPosition , weaponOrigDepth);
		}

		// In the three-handed layout all three colliders are set to half the enlarged weapon
		// background. Otherwise the weapon and shield colliders match their backgrounds and the
		// third-hand collider is left as it is.
		if (isThreeHanded)
		{
			Vector3 boxColliderSize = weapon.background.localSize * 0.5f;
			weapon.foreground.GetComponent<BoxCollider>().size = boxColliderSize;
			shield.foreground.GetComponent<BoxCollider>().size = boxColliderSize;
			ThirdHandSlot.foreground.GetComponent<BoxCollider>().size = boxColliderSize;
		}
		else
		{
			weapon.foreground.GetComponent<BoxCollider>().size = weapon.background.localSize;
			shield.foreground.GetComponent<BoxCollider>().size = shield.background.localSize;
		} 

		// Repositions the frame because the layout above may have moved the selected slot.
		itemHighlight.transform.localPosition = GetSelectedItemSpritePosition();
	}
	
	/// <summary>
	/// A filled slot picks its background by rarity, and unique is checked before crafted. An empty
	/// slot shows the placeholder for its StashSlotType.
	/// </summary>
	void SetEquipmentSprite(SlotRefHelper slotHelper, Item item)
	{
		if(item != null)
		{
			slotHelper.foreground.spriteName = item.SpriteName;
			if (item.IsUnique)
			{
				slotHelper.background.spriteName = 
					item.SlotRequirement == 3 ? 
						equipmentBgSpriteName_Unique_3H : 
						equipmentBgSpriteName_Unique;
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
	
	public void NextPlayer()
	{
		MasterManager.Instance.lastSelectedChair = Helper.GetNextPlayer(MasterManager.Instance.lastSelectedChair, true);
		UpdatePlayerChange();
	}
	public void PreviousPlayer()
	{
		MasterManager.Instance.lastSelectedChair = Helper.GetNextPlayer(MasterManager.Instance.lastSelectedChair, false);
		UpdatePlayerChange();
	}
	/// <summary>
	/// A stash selection is kept across a character switch, because the same inventory instance is
	/// used for every character. It is re-applied so the mouth preview re-checks the new
	/// character's dead state. An equipment selection belonged to the previous character and is
	/// replaced.
	/// </summary>
	void UpdatePlayerChange()
	{
		inventory.UpdateInventory();
		UpdatePlayer();
		
		if (SelectedItem == null || selectedType != SlotType.Stash)
		{
			DeselectItem();
			SelectFirstItem();
		}
		else
		{
			SetSelected(selectedType, selectedIndex);
		}
	}
	/// <summary>
	/// Armor and OffHand are single slots, so their index is ignored. Example: after selecting
	/// (Armor, 0), IsSelected(Armor, 5) is true, while after selecting (Weapon, 1),
	/// IsSelected(Weapon, 0) is false.
	/// </summary>
	public bool IsSelected(SlotType type, int index)
	{
		if(type != selectedType)
			return false;
		return type == SlotType.Armor || type == SlotType.OffHand || index == selectedIndex;
	}
	bool IsEquipmentSlot(SlotType type)
	{
		return type != SlotType.Stash;
	}
	/// <summary>
	/// Recomputed on every read, so it reflects equips and unequips at once. It may be null.
	/// </summary>
	Item SelectedItem {
		get {
			return GetItem (selectedType, selectedIndex);
		}
	}
	/// <summary>
	/// Only the trinket index is bounds-checked here, and weapon and stash lookups leave range
	/// handling to GetWeapon and inventory.GetItem. ThirdHand always reads hand 2.
	/// </summary>
	public Item GetItem (SlotType slotType, int Index)
	{
		Character thisChar = MasterManager.Instance.playerSelectedGO;
		switch( slotType )
		{
		case SlotType.Weapon:
			return thisChar.Equipment.GetWeapon( Index );
		case SlotType.Armor:
			return thisChar.armor;
		case SlotType.OffHand:
			return thisChar.offHand;
		case SlotType.Trinket:
			return Index >= 0 && Index < thisChar.trinkets.Length ? thisChar.trinkets[Index] : null;
		case SlotType.Stash:
			return inventory.GetItem( Index );
        case SlotType.ThirdHand:
            return thisChar.Equipment.GetWeapon(2);
		}
		return null;
	}

    /// <summary>
    /// Same as GetItem except for Stash, which ignores Index and returns the inventory's hovered
    /// item, falling back to its selected item.
    /// </summary>
    internal Item GetItemHighlight(SlotType slotType, int Index)
    {
        Character thisChar = MasterManager.Instance.playerSelectedGO;
        switch (slotType)
        {
            case SlotType.Weapon:
                return thisChar.Equipment.GetWeapon(Index);
            case SlotType.Armor:
                return thisChar.armor;
            case SlotType.OffHand:
                return thisChar.offHand;
            case SlotType.Trinket:
                return Index >= 0 && Index < thisChar.trinkets.Length ? thisChar.trinkets[Index] : null;
            case SlotType.Stash:
                return inventory.HighlightedItem == null ? inventory.SelectedItem : inventory.HighlightedItem;
            case SlotType.ThirdHand:
                return thisChar.Equipment.GetWeapon(2);
        }
        return null;
    }

	/// <summary>
	/// Weapon and ThirdHand share the right-hand placeholder, and types without a placeholder get
	/// an empty string.
	/// </summary>
	public static string GetEquipmentBackgroundSpriteName(SlotType type)
	{
		switch (type)
		{
			case SlotType.Weapon:
			case SlotType.ThirdHand:
				return equipmentRhSpriteName;
			case SlotType.Armor:
				return equipmentArmorSpriteName;
			case SlotType.OffHand:
				return equipmentLhSpriteName;
			case SlotType.Trinket:
				return equipmentTrinketSpriteName;
		}
		return string.Empty;
	}
    /// <summary>
    /// Hand items are matched by slot count first and then by IsWeapon. Example: a shield with
    /// SlotRequirement 1 and IsWeapon false gets the left-hand icon. Items that are not held in
    /// hand are matched by type.
    /// </summary>
    public static string GetEquipmentBackgroundSpriteName(Item item)
    {
        if (item == null)
            return string.Empty;

        if(item.EquipsInHand)
        {
            if (item.SlotRequirement == 2)
			{
				return equipmentTwoHandedSpriteName;
			}
			else if(item.SlotRequirement == 3)
			{
                return equipmentThreeHandedSpriteName;
			}
			return GetEquipmentBackgroundSpriteName(item.IsWeapon ? SlotType.Weapon : SlotType.OffHand);
        }
		else
        {
	        switch (item.ItemType)
	        {
	            case ItemType.Trinket:
	                return GetEquipmentBackgroundSpriteName(SlotType.Trinket);
	            case ItemType.Armor:
	                return GetEquipmentBackgroundSpriteName(SlotType.Armor);
	        }
            return string.Empty;
        }
    }

	/// <summary>
	/// For hand index 1 or 2 and for OffHand and ThirdHand, an item spanning more than one slot is
	/// framed at the weapon slot's position, and a single-slot item at its own slot. Trinket
	/// indexes playerTrinkets directly, so selectedIndex must be in range. Stash and None give
	/// zero.
	/// </summary>
	Vector3 GetSelectedItemSpritePosition()
	{
		switch( selectedType )
		{
		case SlotType.Weapon:
			if(selectedIndex == 1)
				return SelectedItem != null && SelectedItem.SlotRequirement > 1 ? weapon.transform.localPosition : shield.transform.localPosition;

			if(selectedIndex == 2)
				return SelectedItem != null && SelectedItem.SlotRequirement > 1 ? weapon.transform.localPosition : ThirdHandSlot.transform.localPosition;

			return weapon.transform.localPosition;

        case SlotType.ThirdHand:
            return SelectedItem != null && SelectedItem.SlotRequirement > 1 ? weapon.transform.localPosition : ThirdHandSlot.transform.localPosition;

		case SlotType.Armor:
			return armor.transform.localPosition;

		case SlotType.OffHand:
			return SelectedItem != null && SelectedItem.SlotRequirement > 1 ? weapon.transform.localPosition : shield.transform.localPosition;
		case SlotType.Trinket:
			return playerTrinkets[selectedIndex].transform.localPosition;
		}
		return Vector3.zero;
	}

	/// <summary>
	/// Only one use runs at a time, so clicks made while a popup is open are ignored. Example: a
	/// dead character with a potion lacking Resurrect gets no prompt at all.
	/// </summary>
	public void ConsumeItem(Item item)
	{
		bool isDead = MasterManager.Instance.playerSelectedGO.isDead;
		int foundIndex = item.Attributes.FindIndex( X => X.type == ItemAttributeType.Resurrect );
		if((!isDead && foundIndex < 0) || (isDead && foundIndex > -1))
			if( _consumeCoroutine == null)
			{
				_consumeCoroutine = ConsumeItemCoroutine(item);
				StartCoroutine( _consumeCoroutine );
			}
	}
	/// <summary>
	/// Set while a use is in progress and cleared when the coroutine ends.
	/// </summary>
	IEnumerator _consumeCoroutine = null;
	/// <summary>
	/// Items usable outside battle ask for confirmation. On yes the item is used with the selected
	/// character as both user and target, then the grid is refreshed and the selection is cleared.
	/// Other items only show an alert, without waiting.
	/// </summary>
	IEnumerator ConsumeItemCoroutine(Item item)
	{
		if(item.UsableOutsideBattle)
		{
			string title;
	        string question;
	        LanguageHelper.QuestionUseItem(item, out title, out question);
	        Popup.QuestionOptions a = new Popup.QuestionOptions();
	        PopupQuestion popup = PopupQuestion.Show(a.Title(title).Message(question));
	        yield return StartCoroutine( popup.Result.Wait );

	        if (popup.Result.Value.data.yes)
	        {
				item.UseItem(MasterManager.Instance.playerSelectedGO, MasterManager.Instance.playerSelectedGO, true);

				inventory.UpdateInventory();
				ChooseItem (SlotType.None, -1);
			}
		}
		else
		{
			string title;
	        string warning;
	        LanguageHelper.AlertItemUseNotPossible(item, out title, out warning);
	        Popup.AlertOptions b = new Popup.AlertOptions();
	        PopupAlert.Show(b.Title(title).Message(warning)
	        	.ItemSpriteName(item.SpriteName));
		}
		_consumeCoroutine = null;
	}
}
