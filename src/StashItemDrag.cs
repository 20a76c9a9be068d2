/*
 * Makes one slot of a stash or equipment screen clickable and draggable. The slot finds its item
 * through its slot type and an index, and it hands item lookups and selection to an IStash screen.
 * When the slot is dropped on another slot, it checks that the target slot type accepts the item.
 * It then unequips, equips, consumes or moves the item on the currently selected Character. After
 * that it refreshes the stash and player views and selects a slot based on the move. Dropping onto
 * the shop's left window buys the item instead.
 */
using UnityEngine;

[RequireComponent (typeof (BoxCollider))]
public class StashItemDrag : JalririaDraggableItem
{
	IStash _playerStash;

    public PlayerStash.SlotType slotType = PlayerStash.SlotType.Stash;
    public int trinketIndex = -1;
    public int stashIndex = -1;

	/// <summary>
	/// Resolved lazily and cached once non-null. When not on PC it is the PlayerStash panel. On PC
	/// it is whichever of the wide player sheet or the wide shop is active, checked in that order.
	/// If neither is active it stays null and is looked up again on the next access.
	/// </summary>
	public IStash playerStash {
		get {
			if (_playerStash == null) {
                if (!GameManager.Instance.IsPC)
                    _playerStash = ScreenHelper.Instance.GetScreen<PlayerStash>("Panel-PlayerStash");
                else if (ScreenHelper.Instance.GetScreen<PlayerSheetWide>("Panel-PlayerSheetWide").gameObject.activeInHierarchy)
                    _playerStash = ScreenHelper.Instance.GetScreen<PlayerSheetWide>("Panel-PlayerSheetWide");
                else if (ScreenHelper.Instance.GetScreen<NewShopScreenWide>("Panel-NewShopWide").gameObject.activeInHierarchy)
                    _playerStash = ScreenHelper.Instance.GetScreen<NewShopScreenWide>("Panel-NewShopWide");

			}
			return _playerStash;
		}
		set {
			_playerStash = value;
		}
	}
    public Item item
    {
        get
        {
            return playerStash.GetItem(slotType, Index);
        }
    }
    /// <summary>
    /// Stash slots use stashIndex; every other slot type, Armor and Weapon included, uses
    /// trinketIndex.
    /// </summary>
    int Index
    {
        get
        {
            return slotType == PlayerStash.SlotType.Stash ? stashIndex : trinketIndex;
        }
    }
    void OnEnable()
    {
        collider.enabled = true;
    }
    public void OnClick()
    {
        // Clicks during a drag or on an empty slot are ignored; ControllerClick below also selects
        // empty slots.
        if (!_isDragging && item != null)
        {
            ChooseItem();
        }
    }
    public void ControllerClick()
    {
        if (!_isDragging)
        {
            ChooseItem();
        }
    }
    protected override void OnDragDropMove(Vector2 delta)
    {
        if (item != null)
        {
            base.OnDragDropMove(delta);
            // Selects the dragged item once during the drag, so the item being moved is also the
            // selected one; empty slots never start a drag move.
            if (!playerStash.IsSelected(slotType, Index))
            {
                Debug.Log("Stash: Selecting dragged item");
                ChooseItem();
            }
        }
    }
    void ChooseItem()
    {
        playerStash.ChooseItem(slotType, Index);
    }
    protected override void OnDragDropRelease(GameObject surface)
    {
        base.OnDragDropRelease(surface);
    }
    protected override void DroppedOn(GameObject surface)
    {
        StashItemDrag targetSlot = surface.GetComponent<StashItemDrag>();

		Character player = MasterManager.Instance.playerSelectedGO;
		if (player == null) return;

		// Checked before the targetSlot test, so a purchase happens even when the drop surface is
		// not a slot.
		if (playerStash is NewShopScreenWide && Helper.CheckParentRecursively(surface.transform, "LeftWindow"))
		{
			((NewShopScreenWide)playerStash).BuyButtonPressed();
            playerStash.UpdateStash();
            playerStash.UpdatePlayer();
			return;
		}

        if (targetSlot == null)
            return;

        if (item == null) {
            Debug.Log("Item some how null");
            return;
        }

        //The selected item is not usable in that slot
        if (!IsDropOk(targetSlot.slotType)){
            Debug.Log("Stash: Drop is not valid");
            return;
        }

        // Kept as a delegate and only called at the end, after UpdateStash and UpdatePlayer, so
        // index lookups reflect the stash after the move.
        System.Func<int> indexGetter = () => targetSlot.Index; //default to slot index

        //Moving an item out of the party stash
        if (slotType != PlayerStash.SlotType.Stash && targetSlot.slotType == PlayerStash.SlotType.Stash) {
            Item storedItem = item;
            indexGetter = () => playerStash.inventory.GetItemIndex(storedItem);
            // If the character refuses to unequip, nothing else happens and no view is refreshed.
            if (!player.Unequip(item, Index))
                return;
        }

        ItemType movedItemType = ItemType.Unknown;

        //Movinng an item into a character slot from the party stash
        if (slotType == PlayerStash.SlotType.Stash && targetSlot.slotType != PlayerStash.SlotType.Stash) {
            movedItemType = item.ItemType;
			// Items needing more than one slot always go to index 0; for example, an item with
			// SlotRequirement 2 dropped on index 1 is equipped at 0.
			if(item.SlotRequirement <= 1) player.Equip(item, targetSlot.Index);
			else player.Equip(item, 0);
        }

        //Attempt to consume an item
        if (targetSlot.slotType == PlayerStash.SlotType.WATC && slotType == PlayerStash.SlotType.Stash && item.ItemType == ItemType.Usable && item.TargetType != ItemTargetType.TargetEnemies) {
            playerStash.ConsumeItem(item);
        }

        //Moving an item between two character slots
        if (IsOkToMoveItemBetween(slotType, targetSlot.slotType)) {
            player.MoveEquipment(item, Index, targetSlot.Index);
        }

        //Moving an item between the party stash
        if (slotType == PlayerStash.SlotType.Stash && targetSlot.slotType == PlayerStash.SlotType.Stash) {
            if (targetSlot.item == null)
                indexGetter = () => Index; //override if a stash slot was empty
        }

        playerStash.UpdateStash();
        playerStash.UpdatePlayer();

        //Update controller screen items
        var wideScreen = ScreenHelper.Instance.GetScreen<PlayerSheetWide>("Panel-PlayerSheetWide");
        if (wideScreen != null && wideScreen.gameObject.activeInHierarchy)
            PlayerSheetWide.UpdateScreen();

		// Support for dragging and dropping on the middle of the character sheet.  Chooses the appropriate slot when dropped without targeting a specific slot.
		if (targetSlot.slotType == PlayerStash.SlotType.WATC) {
			if(movedItemType == ItemType.Armor) {
				playerStash.ChooseItem(PlayerStash.SlotType.Armor,0);
			}
			else if(movedItemType == ItemType.Shield) {
				playerStash.ChooseItem(PlayerStash.SlotType.Weapon,0);
			}
			else if(movedItemType == ItemType.Weapon) {
				playerStash.ChooseItem(PlayerStash.SlotType.Weapon,0);
			}
			else if(movedItemType == ItemType.Trinket) {
				playerStash.ChooseItem(PlayerStash.SlotType.Trinket,0);
			}
			else if(movedItemType == ItemType.Usable) { 
				// Don't need to do anything. Item is consumed.
			}
			else {
				// No movedItemType has been set, so this is an in-place drag and drop. Select item in the right column.
				playerStash.ChooseItem(slotType, Index);
			}
		} else {
			playerStash.ChooseItem(targetSlot.slotType, indexGetter());
		}
	}
    /// <summary>
    /// The parameter hides the slotType field and holds the target's slot type. Weapon and OffHand
    /// accept any item with EquipsInHand, the stash accepts anything, and unlisted slot types
    /// reject everything.
    /// </summary>
    bool IsDropOk(PlayerStash.SlotType slotType)
    {
        ItemType it = item.ItemType;
        switch (slotType)
        {
            case PlayerStash.SlotType.Armor:
                return it == ItemType.Armor;

            case PlayerStash.SlotType.OffHand:
			case PlayerStash.SlotType.Weapon:
                return item.EquipsInHand;
            case PlayerStash.SlotType.Stash:
                return true;

			case PlayerStash.SlotType.Trinket:
				return it == ItemType.Trinket;

            case PlayerStash.SlotType.WATC:
                return it == ItemType.Armor || it == ItemType.Shield || it == ItemType.Trinket || it == ItemType.Weapon || it == ItemType.Usable;

            case PlayerStash.SlotType.Consumable:
                return it == ItemType.Usable;

            default:
                return false;
        }
    }
    /// <summary>
    /// True for two equal non-stash types, or for Weapon with OffHand in either order. For example,
    /// Weapon to OffHand is allowed, Armor to Trinket is not, and Stash to Stash is not because the
    /// first test fails.
    /// </summary>
    bool IsOkToMoveItemBetween(PlayerStash.SlotType a, PlayerStash.SlotType b)
    {
        if (a == PlayerStash.SlotType.Stash)
            return false;
        if (a == b)
            return true;
        if ((a == PlayerStash.SlotType.Weapon && b == PlayerStash.SlotType.OffHand || a == PlayerStash.SlotType.OffHand && b == PlayerStash.SlotType.Weapon))
            return true;
        return false;
    }
}
