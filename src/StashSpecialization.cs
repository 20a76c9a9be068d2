/*
 * Stash behaviour for the shared shop screen. Items returns GameManager's itemStash. Button
 * presses move an item from the inventory into the stash (StoreItem) or back out (WithdrawItem),
 * then refresh through shopRef, with no prices or confirmation popups. Buttons are icon-based:
 * ButtonIconPrefix picks deposit or withdraw sprites, ButtonLabel returns only spaces, and
 * controller labels use localized stash and take words. ModifyItem hides price and effect text,
 * and AdjustBgDecoSettings strips the side and name-top textures from a clone of the settings.
 */
using UnityEngine;
using System.Collections.Generic;

public class StashSpecialization : ShopCustomization
{
    private static SpriteDefinition spriteDef = new SpriteDefinition()
    {
        mainButtonWidth = 40,
        mainButtonX = 79,
        itemHighlightPrefix = "stash_slot_highlight-",
        itemViewBg = "stash_bg",
        scrollBarBg = "stash_scroll_bg",
        scrollThumb = "stash_scroll",
        itemBg = "stash_slot",
        itemBgSelected = "stash_slot_selected",
        itemBgOffset = new Vector2(0f, -6f)
    };

    public override Dictionary<Item, int> Items
    {
        get { return GameManager.Instance.itemStash; } 
    }

    public override void PressedButton(Item item, ItemOrigin origin)
    {
        switch (origin)
        {
            case ItemOrigin.Stash:
                StoreItem(item);
                break;
            case ItemOrigin.ItemView:
                WithdrawItem(item);
                break;
        }
    }

    private void StoreItem(Item item)
    {
        bool wasUnequipped = false;
        // A temporarily unequipped item skips the inventory refresh below; UpdateScreen still runs
        // in both cases.
        if (MasterManager.Instance.playerSelectedGO != null && MasterManager.Instance.playerSelectedGO.Equipment.TempUnequippedItem == item)
        {
            wasUnequipped = true;
        }

        GameManager.Instance.AddItemToStash(item);
        GameManager.Instance.RemoveItemFromInventory(item);

        if (!wasUnequipped)
        {
            shopRef.ShowStashInfo(shopRef.inventory.UpdateInventory());

            // If CheckIfLastAndSelect returns true, the stash info is refreshed again with the
            // updated inventory.
            if (shopRef.inventory.CheckIfLastAndSelect())
            {
                shopRef.ShowStashInfo(shopRef.inventory.UpdateInventory());
            }
        }

        shopRef.UpdateScreen();
    }

    private void WithdrawItem(Item item)
    {
        // Only withdrawal is blocked by a full inventory; StoreItem makes no capacity check on the
        // stash.
        if (!GameManager.Instance.CanAddItemToInventory(item))
        {
            var _Options =  new Popup.AlertOptions();

            PopupAlert.Show( _Options
                .Title(Language.Get("Inventory_Full_Blocked_Title", "Interface"))
                .Message(Language.Get("Inventory_Full_Blocked_Text", "Interface")));
            return;
        }
        
        GameManager.Instance.AddItemToInventory(item);
        GameManager.Instance.RemoveItemFromStash(item);
        
        shopRef.UpdateScreen();
    }

    public override SpriteDefinition Sprites
    {
        get { return spriteDef; }
    }

    public override string ButtonIconPrefix(ItemOrigin origin)
    {
        switch (origin)
        {
            case ItemOrigin.Stash:
                return "stash_deposit-";
            case ItemOrigin.ItemView:
                return "stash_withdraw-";
        }
        // An origin outside the two cases gets the empty sprite.
        return Helper.EmptySprite;
    }

    public override string ButtonLabel(Item item, ItemOrigin origin)
    {
        // Spaces replace text, leaving the icon from ButtonIconPrefix to show the action.
        return "        ";
    }

    public override string ControllerButtonLabel(Item item, ItemOrigin origin)
    {
        string action = string.Empty;

        switch (origin)
        {
            case ItemOrigin.Stash:
                action = Language.Get("System_Stash","Interface");
                break;
            case ItemOrigin.ItemView:
                action = Language.Get("System_Take","Interface");
                break;
            // An unknown origin returns an empty label, without the gamepad icon.
            default:
                return string.Empty;
        }

        return "[icon_gamepad_a] " + action;
    }
    public override void ModifyItem(ItemEnchanterList iel)
    {
        iel.price.enabled = false;
        iel.primaryEffect.enabled = false;
        iel.background.transform.SetLocalY(0f);
    }

    public override int MinItemSlots
    {
        // This gives a minimum of 16 slots.
        get { return 2 * 8; }
    }

    public override int ExtraItemLines
    {
        get { return 1; }
    }

    public override Vector3 FirstSlotOffset
    {
        get { return new Vector3(-61, -22); }
    }

    public override Vector3 SlotOffset
    {
        get { return new Vector3(45, -45); }
    }

    public override BackgroundDecorations.Settings AdjustBgDecoSettings(BackgroundDecorations.Settings bgSettings)
    {
        // The changes are made on the clone, so the caller's bgSettings object is not written to.
        BackgroundDecorations.Settings settings = bgSettings.Clone();
        settings.texLeft = null;
        settings.texRight = null;
        settings.texNameTop = null;
        return settings;
    }
}
