/*
 * Gold-shop behaviour for the shared shop screen. It builds the item list from the game library,
 * filtered by the current place's seller, and turns button presses into two flows confirmed
 * through question popups: buying from the item view and selling from the stash. Purchases are
 * guarded against re-entry by _purchaseInProgress and check inventory space and gold first. On
 * confirmation they spend gold, add the item and refresh shopRef and, when it is active, the wide
 * shop panel. Sales pay SellPrice, remove the item and refresh the inventory selection; a
 * temporarily unequipped item is put back when the sale is declined or not allowed. Init must have
 * run so that shopRef is set.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class ShopSpecialization : ShopCustomization
{
    /// <summary>
    /// This single static definition is shared by every instance. Its itemBgOffset Y of -6 is the
    /// same value ModifyItem gives item backgrounds.
    /// </summary>
    private static SpriteDefinition spriteDef = new SpriteDefinition()
    {
        mainButtonWidth = 58,
        mainButtonX = 69,
        itemHighlightPrefix = "shop_slot_highlight-",
        itemViewBg = "shop_bg",
        scrollBarBg = "shop_scroll_bg",
        scrollThumb = "shop_scroll",
        itemBg = "shop_slot",
        itemBgSelected = "shop_slot_selected",
        itemBgOffset = new Vector2(0f, -6f)
    };

    /// <summary>
    /// A new dictionary is built on every read, with a count of 1 for each item. Items not flagged
    /// HideOnStore appear when their soldAt matches the place's sellerType; items with soldAt
    /// Location.Hidden appear in every shop.
    /// </summary>
    public override Dictionary<Item, int> Items
    {
        get
        {
            Dictionary<Item, int> items = new Dictionary<Item, int>();
            foreach (Item item in GameLibrary.Instance.items) {
                if (!item.HideOnStore)
                {
                    if (GameManager.Instance.placeGO.elements.sellerType == item.soldAt || item.soldAt == Location.Hidden)
                    {
                        items.Add(item, 1);
                    }
                }
            }
            return items;
        }
    }

    /// <summary>
    /// Stash is the player's own item, which gets sold; ItemView is shop stock, which gets bought.
    /// Any other origin does nothing.
    /// </summary>
    public override void PressedButton(Item item, ItemOrigin origin)
    {
        switch (origin)
        {
            case ItemOrigin.Stash:
                SellItem(item);
                break;
            case ItemOrigin.ItemView:
                PurchaseItem(item);
                break;
        }
    }

    public override SpriteDefinition Sprites
    {
        get { return spriteDef; }
    }

    public override string ButtonLabel(Item item, ItemOrigin origin)
    {
        switch (origin)
        {
            case ItemOrigin.Stash:
                // For a null or unsellable item, the label keeps the sell text but passes an empty
                // parameter and strips the "[icon_gold]" tag, so no amount or coin is shown.
                return item != null && item.CanBeSold
                    ? Language.GetWithParams("Shop_BuyButton_Sell", item.SellPrice)
                    : Language.GetWithParams("Shop_BuyButton_Sell", "Interface", string.Empty).Replace("[icon_gold]", string.Empty);
            case ItemOrigin.ItemView:
                return item != null
                    ? Language.GetWithParams("Shop_BuyButton_Buy", item.PriceWithDiscounts)
                    : Language.GetWithParams("Shop_BuyButton_Buy", "Interface", string.Empty).Replace("[icon_gold]", string.Empty);
        }
        return string.Empty;
    }

    public override string ControllerButtonLabel(Item item, ItemOrigin origin)
    {
        return "[icon_gamepad_a] " + ButtonLabel(item, origin);
    }

    public override string ButtonIconPrefix(ItemOrigin origin)
    {
        return null;
    }

    public override void ModifyItem(ItemEnchanterList iel)
    {
        iel.background.transform.SetLocalY(-6f);
    }

    private bool _purchaseInProgress;

    private void PurchaseItem(Item item)
    {
        // A second press while a confirmation popup is open is ignored. The flag is cleared by
        // CancelBuyItem, by ConfirmPurchaseItem, or on the not-enough-gold path.
        if(_purchaseInProgress) return;

        // The discounted price is rounded to an int, and Mathf.RoundToInt rounds halves to even.
        // For example, 12.5 costs 12 and 13.5 costs 14. ConfirmPurchaseItem repeats this same
        // rounding.
        int price = Mathf.RoundToInt(item.PriceWithDiscounts);

        // This check runs before the guard is set, so the full-inventory alert never leaves
        // purchasing locked.
        if(!GameManager.Instance.CanAddItemToInventory(item))
        {
            var _Options = new Popup.AlertOptions();

            PopupAlert.Show(_Options
                .Title(Language.Get("Inventory_Full_Blocked_Title", "Interface"))
                .Message(Language.Get("Inventory_Full_Blocked_Text", "Interface")));
            return;
        }

        _purchaseInProgress = true;
        if (GameManager.Instance.CanAfford(price))
        {
            String _Message = Language.Get("Enchanter_BuyItem", "Interface");

            _Message = _Message.Replace("[item]", "[22AA22]" + item.ItemName() + "[-]");
            _Message = _Message.Replace("[X]", "[F0D209][icon_gold][000000]" + Helper.NumberToHuman(price) + "[-]");

            var _Options = new Popup.QuestionOptions();
            PopupQuestion.Show(_Options
                .Title(Language.Get("Enchanter_BuyItem_Title", "Interface"))
                .Message(_Message)
                .SetDelegate( (bool X) =>
                {
                    if (X)
                        ConfirmPurchaseItem(item);
                    else
                        CancelBuyItem(item);
                }));
        }
        else
        {
            // No popup callback will run on this path, so the guard is released here.
            Helper.ShowGetMoreGoldQuestion(Language.Get("Enchanter_OutOfGold", "Interface"));
            _purchaseInProgress = false;
        }
    }

    private void CancelBuyItem(Item item)
    {
        _purchaseInProgress = false;
        shopRef.SelectItem(item);
    }

    private void ConfirmPurchaseItem(Item item)
    {
        // The price is recomputed from the item at confirmation time rather than carried over from
        // PurchaseItem.
        int price = Mathf.RoundToInt(item.PriceWithDiscounts);

        // If SpendGold returns false, nothing is added. The guard is still released and the item
        // reselected below.
        if (GameManager.Instance.SpendGold(price))
        {
            shopRef.somethingWasBought = true;
            GameManager.Instance.AddItemToInventory(item);
            StatsCenter.PartyGainedNewItem(item);
            shopRef.inventory.UpdateInventory();

            StatsCenter.BoughtItem(item);
        }
        
        _purchaseInProgress = false;
        shopRef.SelectItem(item);

        // The wide shop panel only refreshes its stash and player views while it is active in the
        // hierarchy.
        if (ScreenHelper.Instance.GetScreen<NewShopScreenWide>("Panel-NewShopWide").gameObject.activeInHierarchy)
        {
            NewShopScreenWide newshop = ScreenHelper.Instance.GetScreen<NewShopScreenWide>("Panel-NewShopWide");
            newshop.UpdateStash();
            newshop.UpdatePlayer();
        }

        ControllerSelector.Instance.Reset();
    }

    private void SellItem(Item item)
    {
        // An unsellable item shows no popup and only goes through ReEquipTemp.
        if (item.CanBeSold)
        {
            string colItem = "[22AA22]" + item.ItemName() + "[-]";
            string colGold = "[F0D209][icon_gold][000000]" + Helper.NumberToHuman(item.SellPrice) + "[-]";


            // The localized message receives the coloured item name as {0} and the coloured price
            // as {1}.
            String _Message = string.Format(Language.Get("Shop_Sell_Message", "Interface"), colItem, colGold);

            var _Options = new Popup.QuestionOptions();
            PopupQuestion.Show(_Options
                .Title(Language.Get("Shop_Sell_Title", "Interface"))
                .Message(_Message)
                .SetDelegate( (bool X) =>
                {
                    if (X)
                        ConfirmSellItem(item);
                    else
                        ReEquipTemp(item);
                }));
        }
        else
        {
            ReEquipTemp(item);
        }
    }

    private void ReEquipTemp(Item item)
    {
        // This acts only when the selected player's TempUnequippedItem is this item; otherwise
        // ReEquipTemp does nothing.
        if (MasterManager.Instance.playerSelectedGO != null && MasterManager.Instance.playerSelectedGO.Equipment.TempUnequippedItem == item)
        {
            MasterManager.Instance.playerSelectedGO.Equipment.TempEquipItem();

            if (ScreenHelper.Instance.GetScreen<NewShopScreenWide>("Panel-NewShopWide").gameObject.activeInHierarchy)
            {
                NewShopScreenWide newshop = ScreenHelper.Instance.GetScreen<NewShopScreenWide>("Panel-NewShopWide");
                newshop.UpdateStash();
                newshop.UpdatePlayer();
            }

            ControllerSelector.Instance.Reset();
        }
    }

    private void ConfirmSellItem(Item item)
    {
        bool wasUnequipped = false;
        // This is captured before gold and inventory change. A temporarily unequipped item skips
        // the inventory refresh and reselection below.
        if (MasterManager.Instance.playerSelectedGO != null && MasterManager.Instance.playerSelectedGO.Equipment.TempUnequippedItem == item)
        {
            wasUnequipped = true;
        }

        GameManager.Instance.GainGold(item.SellPrice, false);
        GameManager.Instance.RemoveItemFromInventory(item);
        StatsCenter.SoldItem(item);

        if (!wasUnequipped)
        {
            shopRef.ShowStashInfo(shopRef.inventory.UpdateInventory());
            UICamera.selectedObject = shopRef.inventory.GetItemObject(item);

            // When CheckIfLastAndSelect returns true, the inventory is refreshed and the selection
            // set a second time.
            if (shopRef.inventory.CheckIfLastAndSelect())
            {
                shopRef.ShowStashInfo(shopRef.inventory.UpdateInventory());
                UICamera.selectedObject = shopRef.inventory.GetItemObject(item);
            }
        }

        if (ScreenHelper.Instance.GetScreen<NewShopScreenWide>("Panel-NewShopWide").gameObject.activeInHierarchy)
        {
            NewShopScreenWide newshop = ScreenHelper.Instance.GetScreen<NewShopScreenWide>("Panel-NewShopWide");
            newshop.UpdateStash();
            newshop.UpdatePlayer();

            newshop.RefreshSelection();
        }
    }

    public override bool HasBackground
    {
        get { return true; }
    }

    public override int GoldScreenSlotsPerLine
    {
        get { return 6; }
    }

    public override int GoldScreenMinimumSlotNumber
    {
        // Three full rows of six, the rows the list shows without scrolling.
        get { return 3 * GoldScreenSlotsPerLine; }
    }

    public override Vector3 FirstSlotOffset
    {
        get { return new Vector3(-61, -22); }
    }

    public override Vector3 SlotOffset
    {
        get { return new Vector3(45, -54); }
    }

    public override BackgroundDecorations.Settings AdjustBgDecoSettings(BackgroundDecorations.Settings bgSettings)
    {
        return bgSettings;
    }

    public override bool IsButtonActive(ItemOrigin selectedItemOrigin, Item item)
    {
        // The buy button is always active. The sell button is active only for a non-null item that
        // CanBeSold.
        return selectedItemOrigin != ItemOrigin.Stash || (item != null && item.CanBeSold);
    }
}
