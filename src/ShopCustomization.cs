using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Per-screen behaviour for the shared shop layout: the item list, button labels and actions,
/// sprites and slot geometry.
/// </summary>
public abstract class ShopCustomization
{
    public class SpriteDefinition
    {
        public int mainButtonWidth;
        public int mainButtonX;

        public string
            scrollBarBg,
            scrollThumb,
            itemViewBg,
            itemHighlightPrefix,
            itemBg,
            itemBgSelected;

        public Vector2 itemBgOffset;
    }

    /// <summary>
    /// Maps each item to a count.
    /// </summary>
    public abstract Dictionary<Item, int> Items { get; }

    public enum ItemOrigin
    {
        Stash,
        ItemView
    }

    public abstract void PressedButton(Item item, ItemOrigin origin);

    public abstract SpriteDefinition Sprites { get; }

    public abstract string ButtonLabel(Item item, ItemOrigin origin);

    public abstract string ControllerButtonLabel(Item item, ItemOrigin selectedItemOrigin);

    public abstract string ButtonIconPrefix(ItemOrigin origin);

    public abstract Vector3 FirstSlotOffset { get; }

    public abstract Vector3 SlotOffset { get; }

    public abstract BackgroundDecorations.Settings AdjustBgDecoSettings(BackgroundDecorations.Settings bgSettings);

    protected IShopScreen shopRef;
    /// <summary>
    /// Must be called before any button action, since subclasses act through shopRef.
    /// </summary>
    public void Init(IShopScreen shopRef)
    {
        this.shopRef = shopRef;
    }

    public virtual void ModifyItem(ItemEnchanterList iel)
    {
    }

    /// <summary>
    /// Defaults of zero and false mean no padding slots, no extra rows and no background unless a
    /// subclass overrides them.
    /// </summary>
    public virtual int MinItemSlots
    {
        get { return 0; }
    }

    public virtual int ExtraItemLines
    {
        get { return 0; }
    }

    public virtual bool HasBackground
    {
        get { return false; }
    }

    /// <summary>
    /// Slots per row of the gold shop's grid (PanelStates.Shop), used to pad the last row. It must
    /// match the screen's stashSlotsPerLine, where the grid wraps.
    /// </summary>
    public virtual int GoldScreenSlotsPerLine
    {
        get { return 0; }
    }

    /// <summary>
    /// The fewest slots the gold shop's grid shows; 0 means no padding.
    /// </summary>
    public virtual int GoldScreenMinimumSlotNumber
    {
        get { return 0; }
    }

    public virtual bool IsButtonActive(ItemOrigin itemOrigin, Item item)
    {
        return true;
    }
}
