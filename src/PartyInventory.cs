/*
 * Builds a fixed grid of inventory slot buttons and fills it from the game manager's item
 * inventory, one slot for each inventory entry, with a stack-count label. Init must run first: it
 * creates the slots and wires their click and hover callbacks, passing each slot's index.
 * UpdateInventory rebuilds currentInventory, and SelectedIndex, SelectedItem, HighlightItem and
 * the lookup methods all index into it, so it must have run at least once before they are used.
 * SelectedIndex moves one shared highlight sprite and swaps slot backgrounds, while HighlightItem
 * and RemoveHighlight pass hover events on to whichever of three screens is active.
 */
using System.Collections.Generic;
using UnityEngine;

public class PartyInventory : MonoBehaviour
{
    /// <summary>
    /// Grid capacity of 18 slots; also the upper bound the SelectedIndex setter accepts for an
    /// empty slot.
    /// </summary>
    public const int numSlots = 6 * 3;

    const string highlightSpriteName        = "inventory_active";

    public GameObject stashSlotPrefab;
    public Vector3 stashSlotStartingOffset;
    public Vector3 stashSlotOffset;
    /// <summary>
    /// Number of slots placed along x before the layout wraps to the next y step.
    /// </summary>
    public int stashSlotsPerLine;

    public UISprite itemHighlight;

    /// <summary>
    /// Filled in creation order by CreateInventorySlots, so list position equals the index passed
    /// to that slot's callbacks.
    /// </summary>
    public List<SlotRefHelper> inventorySlots = new List<SlotRefHelper>(numSlots);
    
    /// <summary>
    /// -1 means nothing is selected.
    /// </summary>
    private int selectedIndex = -1;
    
    public void Init(string callback, string doubleClickCallback, string onMouseOverEnterCallback, string onMouseOverLeftCallback, MonoBehaviour target, System.Action<SlotRefHelper, int> slotCustomization)
    {
        CreateInventorySlots(callback, doubleClickCallback, onMouseOverEnterCallback, onMouseOverLeftCallback, target, slotCustomization);
    }

    void CreateInventorySlots(string singleClickCallback, string doubleClickCallback, string onMouseOverEnterCallback, string onMouseOverLeftCallback, MonoBehaviour callbackTarget, System.Action<SlotRefHelper, int> slotCustomization)
    {
        // Despite the names, row counts the column (the x step) and index counts the line (the y
        // step). With stashSlotsPerLine 6, slot 7 gets row 1 and index 1, so it sits at the
        // starting offset plus one x step and one y step.
        int row = 0;
        int index = 0;
        
        for (int i = 0; i < numSlots; ++i)
        {
            GameObject newButton = NGUITools.AddChild(gameObject, stashSlotPrefab);
            newButton.transform.localPosition = stashSlotStartingOffset + new Vector3(stashSlotOffset.x * row, stashSlotOffset.y * index, 0);

            JalririaSimpleButton button = newButton.GetComponentInChildren<JalririaSimpleButton>();
            
            if (!string.IsNullOrEmpty(singleClickCallback))
            {
                // Each callback is wired only when its method name is given, and the argument
                // array carries i so the target knows which slot fired.
                button.SetClickDelegate(singleClickCallback, callbackTarget, new object[] { i });
            }

            if (!string.IsNullOrEmpty(doubleClickCallback))
            {
                button.SetDoubleClickDelegate(doubleClickCallback, callbackTarget, new object[] { i });
            }

            if (!string.IsNullOrEmpty(onMouseOverEnterCallback))
            {
                button.SetMouseOverEnterDelegate(onMouseOverEnterCallback, callbackTarget, new object[] { i });
            }

            if (!string.IsNullOrEmpty(onMouseOverLeftCallback))
            {
                button.SetMouseOverLeftDelegate(onMouseOverLeftCallback, callbackTarget, new object[] { i });
            }

            SlotRefHelper squareRef = newButton.GetComponent<SlotRefHelper>();
            squareRef.background.spriteName = Helper.EmptySprite;

            // Runs after the background is cleared, so a customization can override the default
            // look.
            if (slotCustomization != null)
            {
                slotCustomization(squareRef, i);
            }

            inventorySlots.Add(squareRef);

            row++;

            if (row > stashSlotsPerLine - 1)
            {
                row = 0;
                index++;
            }
        }

    }

    /// <summary>
    /// Null until UpdateInventory runs; its order defines which item sits in which slot.
    /// </summary>
    List<Item> currentInventory = null;

    public Item HighlightedItem = null;
    
    /// <summary>
    /// Items in excludeItems are hidden one stack unit at a time, and matched entries are removed
    /// from the caller's list. For example, potion x3 with potion listed twice shows potion x1
    /// without a label. If exclusions reach the full count, the item is skipped and takes no slot.
    /// </summary>
    public int UpdateInventory(List<Item> excludeItems = null)
    {
        if (excludeItems == null)
            excludeItems = new List<Item>();

        int c = 0;

        currentInventory = new List<Item>();

        foreach (var entry in GameManager.Instance.itemInventory)
        {
            Item item = entry.Key;
            int count = entry.Value;

            int excludeCount = 0;
            // Walks backwards so RemoveAt does not shift entries still to be visited. excludeCount
            // < count caps removals at the stack size.
            for (int i = excludeItems.Count - 1; i >= 0; i--)
            {
                if (item == excludeItems[i] && excludeCount < count)
                {
                    excludeItems.RemoveAt(i);
                    excludeCount++;
                }
            }
            if (count > excludeCount)
                count -= excludeCount;
            else
                continue;

            SlotRefHelper slot = inventorySlots[c];
            UISprite slotForeground = slot.foreground;
            slotForeground.spriteName = item.SpriteName;
            slot.unique.spriteName = item.IsUnique ? "inventory_unique" : "inventory_crafted";
            // The marker sprite is chosen first but is only visible for unique or crafted items.
            slot.unique.gameObject.SetActive(item.IsUnique || item.IsCrafted);

            // Occupied foregrounds sit at z -1; emptied slots are reset to zero.
            slotForeground.transform.localPosition = new Vector3(0, 0, -1);

            slot.foreground.collider.enabled = true;

            // A count of 3 shows "x3"; a single item shows no label.
            slot.label.text = count > 1 ? "x" + count.ToString() : string.Empty;

            currentInventory.Add(item);

            c++;
        }

        // Clears every slot after the last filled one, so items removed since the previous call
        // leave no stale icons.
        for (; c < numSlots; ++c)
        {
            SlotRefHelper slot = inventorySlots[c];
            slot.foreground.spriteName = Helper.EmptySprite;
            slot.background.spriteName = Helper.EmptySprite;

            slot.foreground.transform.localPosition = Vector3.zero;

            slot.label.text = string.Empty;

            slot.unique.gameObject.SetActive(false);
        }

        // Only an index outside the slot range is reset, and it goes through the setter, which
        // hides the highlight. An index on a slot that is now empty stays selected.
        if (SelectedIndex < 0 || SelectedIndex > inventorySlots.Count)
        {
            SelectedIndex = -1;
        }

        return SelectedIndex;
    }

    public int SelectedIndex
    {
        get
        {
            return selectedIndex;
        }
        set
        {
            // Restores the previously selected slot first: it clears its background and re-shows
            // its unique marker only if an item still occupies that slot.
            if (selectedIndex != -1)
            {
                inventorySlots[selectedIndex].background.spriteName = Helper.EmptySprite;

                if (selectedIndex > -1 && selectedIndex < currentInventory.Count)
                    inventorySlots[selectedIndex].unique.gameObject.SetActive(currentInventory[selectedIndex].IsUnique || currentInventory[selectedIndex].IsCrafted);
                else
                    inventorySlots[selectedIndex].unique.gameObject.SetActive(false);
            }
            
            // Three cases follow. With 4 items, a value of 2 highlights the item, 6 highlights an
            // empty slot, and 20 deselects. currentInventory must not be null here.
            if (value >= 0 && value < currentInventory.Count)
            {
                selectedIndex = value;

                itemHighlight.transform.position = inventorySlots[selectedIndex].transform.position;
                itemHighlight.enabled = true;

                // Unique takes precedence over crafted when choosing the highlight animation and
                // background.
                if (currentInventory[selectedIndex].IsUnique) 
                {
                    itemHighlight.GetComponent<UISpriteAnimation>().namePrefix = "shop_slot_highlight_unique-";
                    itemHighlight.spriteName = "shop_slot_highlight_unique-1";
                    inventorySlots[selectedIndex].background.spriteName = "inventory_active_unique";
                }
                else if(currentInventory[selectedIndex].IsCrafted)
                {
                    itemHighlight.GetComponent<UISpriteAnimation>().namePrefix = "shop_slot_highlight-";
                    itemHighlight.spriteName = "shop_slot_highlight-1";
                    inventorySlots[selectedIndex].background.spriteName = "inventory_active_crafted";
                }
                else
                {
                    itemHighlight.GetComponent<UISpriteAnimation>().namePrefix = "shop_slot_highlight-";
                    itemHighlight.spriteName = "shop_slot_highlight-1";
                    inventorySlots[selectedIndex].background.spriteName = highlightSpriteName;
                }

                inventorySlots[selectedIndex].background.enabled = true;
                // Moves NGUI's selected object to the slot's foreground so input focus follows the
                // selection.
                UICamera.selectedObject = inventorySlots[selectedIndex].foreground.gameObject;
            }
            else if(value >= 0 && value < numSlots) //else if an empty slot is selected
            {
                selectedIndex = value;

                itemHighlight.transform.position = inventorySlots[value].transform.position;
                itemHighlight.enabled = true;

                itemHighlight.GetComponent<UISpriteAnimation>().namePrefix = "shop_slot_highlight-";
                itemHighlight.spriteName = "shop_slot_highlight-1";
                inventorySlots[value].background.spriteName = highlightSpriteName;

                inventorySlots[value].background.enabled = true;

                UICamera.selectedObject = inventorySlots[value].foreground.gameObject;
            }
            else
            {
                selectedIndex = -1;

                itemHighlight.enabled = false;
            }
        }
    }

    public void HighlightItem(int i)
    {
        // Records the hovered item and notifies only the first active screen, checked in the order
        // player sheet, stash, shop. An out-of-range index clears HighlightedItem without
        // notifying any screen.
        if (i >= 0 && i < currentInventory.Count)
        {
            HighlightedItem = currentInventory[i];

            PlayerSheetWide partySheet = ScreenHelper.Instance.GetScreen<PlayerSheetWide>("Panel-PlayerSheetWide");
            PlayerStash stash = ScreenHelper.Instance.GetScreen<PlayerStash>("Panel-PlayerStash");
            NewShopScreenWide shop = ScreenHelper.Instance.GetScreen<NewShopScreenWide>("Panel-NewShopWide");
            if (partySheet != null && partySheet.gameObject.activeInHierarchy)
                partySheet.HighlighMouseOver(inventorySlots[i].StashSlotType, i);
            else if (stash != null && stash.gameObject.activeInHierarchy)
                stash.HighlighMouseOver(inventorySlots[i].StashSlotType, i);
            else if (shop != null && shop.gameObject.activeInHierarchy)
                shop.HighlighMouseOver(inventorySlots[i].StashSlotType, i);
        }
        else
        {
            HighlightedItem = null;
        }
    }

     public void RemoveHighlight(int i)
    {
        // Clears the hover item and tells the first active screen, in the same order as
        // HighlightItem; the shop uses its own stash-specific removal.
        HighlightedItem = null;

        PlayerSheetWide partySheet = ScreenHelper.Instance.GetScreen<PlayerSheetWide>("Panel-PlayerSheetWide");
            PlayerStash stash = ScreenHelper.Instance.GetScreen<PlayerStash>("Panel-PlayerStash");
            NewShopScreenWide shop = ScreenHelper.Instance.GetScreen<NewShopScreenWide>("Panel-NewShopWide");
            if (partySheet != null && partySheet.gameObject.activeInHierarchy)
                partySheet.RemoveHighlight();
            else if (stash != null && stash.gameObject.activeInHierarchy)
                stash.RemoveHighlight();
            else if (shop != null && shop.gameObject.activeInHierarchy)
                shop.RemoveStashHighlight();
    }

    /// <summary>
    /// When the selection does not point at an item, for example after the list shrank, this
    /// selects the last item and returns true. With an empty inventory Count - 1 is -1, so the
    /// selection is cleared.
    /// </summary>
    public bool CheckIfLastAndSelect()
    {
        if (SelectedItem == null)
        {
            SelectedIndex = currentInventory.Count - 1;
            return true;
        }
        return false;
    }

    public Item SelectedItem
    {
        get
        {
            if (SelectedIndex >= 0 && SelectedIndex < currentInventory.Count)
                return currentInventory[SelectedIndex];
            else
                return null;
        }
        set
        {
            // Items are matched with == in GetItemIndex. An unknown item reassigns the current
            // index, which re-runs the setter and refreshes the highlight.
            int val = GetItemIndex(value);

            if (val != -1)
                SelectedIndex = val;
            else
                SelectedIndex = SelectedIndex;
        }
    }

    public int GetItemIndex(Item item)
    {
        return currentInventory.FindIndex((X) => { return X == item; });
    }

    public Item GetItem(int index)
    {
        if (index >= 0 && index < currentInventory.Count)
            return currentInventory[index];
        else
            return null;
    }

    public GameObject GetItemObject(Item item)
    {
        if (item == null)
        {
            return null;
        }

        // Selects the item as a side effect. If the item is not in the list, the current selection
        // is kept, so the returned object belongs to the already selected slot.
        SelectedItem = item;

        if (selectedIndex < inventorySlots.Count && SelectedIndex > -1)
        {
            GameObject slot = inventorySlots[selectedIndex].gameObject;

            if (slot != null)
            {
                return slot.GetComponentInChildren<JalririaSimpleButton>().gameObject;
            }
        }
        return null;
    }

    /// <summary>
    /// Counts displayed entries, not the sum of stack counts. It throws NullReferenceException
    /// before the first UpdateInventory.
    /// </summary>
    public int ItemCount
    {
        get
        {
            return currentInventory.Count;
        }
    }
}
