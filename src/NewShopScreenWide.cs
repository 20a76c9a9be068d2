/*
 * Runs a shop or stash screen for the selected party member, chosen by the panel state in
 * OnEnable. In the shop, a ShopSpecialization supplies the items, sprites, slot layout and
 * main-button behaviour; in the stash, a StashSpecialization does. UpdateScreen refreshes the
 * party inventory and the paper doll, then rebuilds the current tab's grid from pooled slots in a
 * coroutine. Each grid slot's button calls back into ShowInfo and BuyButtonPressed. Selection is
 * held in two places: purchaseItemIndex for the grid, and selectedType with selectedIndex for
 * stash and equipment slots. ShowInfo, ShowStashInfo and ChooseItem each clear the other side when
 * they select. The main button, double clicks and controller keys all end in BuyButtonPressed,
 * StashUseItem or custom.PressedButton, and the screen is rebuilt afterwards.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Facebook.MiniJSON;
using System;
using System.Linq;


public partial class NewShopScreenWide : MonoBehaviour, IInputListener, IInputKeyListener, IMovementAxisListener, IFullInputListener, IShopScreen, IStash {
	// ------------------------------------------------------------------------
	// Constants
    // ------------------------------------------------------------------------

    private const int statDisplayPosUp = -19;
    private const int statDisplayPosDown = -11;
    private const int statDisplayAnchorUp = 52;
    private const int statDisplayAnchorDown = 72;

    /// <summary>
    /// Clip-region centres that AlignScrollViewTopWithItem swaps between: when the current value
    /// equals one of the pair, it is replaced by the other.
    /// </summary>
    private const int scrollListYCenterLarge = 175;
    private const int scrollListYCenterSmall = 226;

    /// <summary>
    /// Clip-region heights that are swapped the same way as the centres above, so that a large list
    /// shrinks to the small one and back.
    /// </summary>
    private const int scrollListYSizeLarge = 188;
    private const int scrollListYSizeSmall = 86;

    /// <summary>
    /// Scroll-bar thumb heights. The rebuild uses the small one when the grid has fewer than 22
    /// slots.
    /// </summary>
    private const int scrollBarFGLarge = 175;
    private const int scrollBarFGSmall = 73;

    /// <summary>
    /// Background sprites for a filled paper-doll slot. SetEquipmentSprite picks one by whether the
    /// item is unique (with a three-slot variant) or crafted.
    /// </summary>
    private const string equipmentBgSpriteName_Normal = "inventory_slotfilled";
    private const string equipmentBgSpriteName_Unique = "inventory_slotfilled_unique";
    private const string equipmentBgSpriteName_Unique_3H = "inventory_slotfilled_3h_unique";
    private const string equipmentBgSpriteName_Crafted = "inventory_slotfilled_crafted";
    /// <summary>
    /// Placeholder icons for empty paper-doll slots, returned by the
    /// GetEquipmentBackgroundSpriteName overloads.
    /// </summary>
    private const string equipmentLhSpriteName = "inventory_icon_handl";
    private const string equipmentRhSpriteName = "inventory_icon_handr";
    private const string equipmentTwoHandedSpriteName = "inventory_icon_handlr";
    private const string equipmentThreeHandedSpriteName = "inventory_icon_3hands";
    private const string equipmentArmorSpriteName = "inventory_icon_armor";
    private const string equipmentTrinketSpriteName = "inventory_trinket";

    // ------------------------------------------------------------------------
    // Serialized variables
    // ------------------------------------------------------------------------

    private int tab = 0; // Default tab 0
    /// <summary>
    /// Scene references that SkinInterface and the grid rebuild work on. Grid slots are parented
    /// under nest and scrolled by scrollView.
    /// </summary>
    public GameObject subwindow;
	public UIPanel listPanel;
	public UIScrollView scrollView;
	public GameObject nest;
	public UISlider slider;
	public GameObject listPrefab;
	public UISprite scrollBg;
	public UISprite scrollThumb;
	public UISprite itemViewBackground;
	public GameObject bgDecoPrefab;

    // ------------------------------------------------------------------------
    // Extra visual settings
    // ------------------------------------------------------------------------

    private BackgroundDecorations bgDeco = null;
    /// <summary>
    /// Base decoration settings. OnEnable passes them through custom.AdjustBgDecoSettings before
    /// bgDeco.Init, so the shop and the stash can each change them.
    /// </summary>
    public BackgroundDecorations.Settings bgSettings;

    // ------------------------------------------------------------------------
    // Serialized variables for controller navigation
    // ------------------------------------------------------------------------

    [SerializeField]
    private JalririaSimpleTab _tabEquipment = null;
    [SerializeField]
    private JalririaSimpleTab _tabTrinkets = null;
    [SerializeField]
    private JalririaSimpleTab _tabConsumables = null;

    [SerializeField]
    private GameObject _stashTitle = null;

    [SerializeField]
    private GameObject _tabsParent = null;

    /// <summary>
    /// Saved scroll position and grid selection for each tab, keyed by the tab object. ChangeTab
    /// writes into it, the rebuild reads from it, and OnDisable resets every entry to 0.
    /// </summary>
    private Dictionary<JalririaSimpleTab, JalririaTabHelper> _tabHelpers = new Dictionary<JalririaSimpleTab, JalririaTabHelper>();

    /// <summary>
    /// Reset to false in OnEnable. Close checks it to choose whether to trigger the
    /// exit-after-buying chat.
    /// </summary>
    [HideInInspector]
    public bool somethingWasBought
    {
        get;
        set;
    }
    /// <summary>
    /// Set in OnEnable to a shop or a stash customization. Nearly every method here reads its
    /// Sprites, Items, slot layout or button logic, so it must be set before SkinInterface or
    /// UpdateScreen runs.
    /// </summary>
    public ShopCustomization custom
    {
        get;
        set;
    }
    /// <summary>
    /// Set by ShowInfo to the drag component of the highlighted grid slot, and cleared by Close.
    /// </summary>
    [HideInInspector]
    public ShopItemDrag tempShopItemDrag
    {
        get;
        set;
    }
    /// <summary>
    /// currentItems holds the grid's items in slot order. Entry i has its button at
    /// currentItemsBtns[i], and the empty slots after the items have buttons but no entries here.
    /// </summary>
    [HideInInspector]
    public List<Item> currentItems;
    private List<GameObject> currentItemsBtns;
    /// <summary>
    /// Index of the highlighted grid slot, or -1 when nothing in the grid is selected. OnKeyPress
    /// uses it to decide whether Previous and Next change tab or change player.
    /// </summary>
    private int purchaseItemIndex;
    public Transform itemsParent;
    /// <summary>
    /// Number of grid columns. IncrementXY wraps x to a new row when x reaches it, and the rebuild
    /// rounds the slot count up to whole rows of this size.
    /// </summary>
    public int stashSlotsPerLine;

    public UILabel buyButtonLabel;
    public UISpriteAnimation buyButtonIconAnim;
    public UISpriteAnimation nestHighLight;
    public UISprite buyButtonBg;
    public GameObject Closer;
    [SerializeField]
    private GameObject buttons;
    [SerializeField]
    private GameObject controllerBG;
    [SerializeField]
    private UILabel equipLabel;
    [SerializeField]
    private UILabel buyControllerLabel;
    [SerializeField]
    private UILabel browseControllerLabel;

    // Character stuff
    public CharacterTitlebar titlebar;
    public SlotRefHelper weapon;
    public SlotRefHelper armor;
    public SlotRefHelper shield;
    public SlotRefHelper ThirdHandSlot;
    public List<SlotRefHelper> playerTrinkets;

    // Stash stuff
    public Transform stashBackground;
    /// <summary>
    /// Paper-doll selection frame. SetSelected and UpdatePlayer size it from
    /// itemHighlightOrigWidth, doubling it for items that need more than one slot.
    /// </summary>
    public UISprite itemHighlight;
    private int itemHighlightOrigWidth;
    public UISprite leftArrow;
    public UISprite rightArrow;
    public GameObject itemStatsDisplayPrefab = null;
    private ItemStatsDisplay itemStatsDisplay = null;

    // Inventory
    public GameObject inventoryPrefab;
    public Transform inventoryParent;
    /// <summary>
    /// Stash or paper-doll selection. SelectedItem resolves this pair through GetItem, and None
    /// means nothing is selected on that side.
    /// </summary>
    private PlayerStash.SlotType selectedType = PlayerStash.SlotType.None;
    private int selectedIndex;
    public UISprite character;
    public UISprite mouth;

    // Misc vars
    private int highlightIndex;
	private bool isDragging = false;
    /// <summary>
    /// Seconds left in which a second click on the same slot counts as a double click. ChooseItem
    /// sets it to 0.5 and Update counts it down to 0.
    /// </summary>
    private float doubleClickTimer = 0;
    private Item trashItem = null;

    /// <summary>
    /// Layout of the paper-doll slots as captured in Awake. UpdatePlayer uses it to put the slots
    /// back after enlarging them for two- or three-handed items.
    /// </summary>
    private Vector3 weaponOrigPos;
    private Vector3 shieldOrigPos;
    private Vector3 armorOrigPos;
    private int slotOrigWidth;
    private int weaponOrigDepth;

    private Item HighlightItem;

    /// <summary>
    /// Guards the delayed CloseMouth call. If the mouth is opened again within the 0.1 s delay, the
    /// flag is false and the mouth stays visible.
    /// </summary>
    private bool shouldCloseMouth = false;

    /// <summary>
    /// Non-null while a consume confirmation is running, so that ConsumeItem does not start a
    /// second popup.
    /// </summary>
    private IEnumerator _consumeCoroutine = null;

    // ------------------------------------------------------------------------
    // System methods
    // ------------------------------------------------------------------------

    void Awake()
    {
        // Initialize inventory
        if (inventory == null) {
            // The inventory grid is built once and kept. It receives the hover callback names and
            // SlotCustomization, and starts with no stash slot selected (-1).
            inventory = (Instantiate(inventoryPrefab) as GameObject).GetComponent<PartyInventory>();
            inventory.transform.SetParentKeepingLocalScale(itemsParent);
            inventory.transform.localPosition = Vector3.zero;
            inventory.Init(string.Empty, string.Empty, "HighlightItem", "RemoveHighlight", inventory, SlotCustomization);
            inventory.SelectedIndex = -1;

        }

        // Initialize itemStatsDisplay
        if (itemStatsDisplay == null) {
            // UpdateSelectedItemDescription creates the stats panel the same way if it is still
            // missing when first needed.
            itemStatsDisplay = (Instantiate(itemStatsDisplayPrefab) as GameObject).GetComponent<ItemStatsDisplay>();
            itemStatsDisplay.transform.SetParentKeepingLocalScale(stashBackground);
            itemStatsDisplay.transform.localPosition = Vector3.zero;
        }

        // Do this only once
        if (bgDeco == null) {
            // The decorations are created once and reused. SkinInterface re-initialises them on
            // every enable with the current customization's settings.
            bgDeco = ((GameObject)Instantiate(bgDecoPrefab)).GetComponent<BackgroundDecorations>();
            bgDeco.transform.SetParentKeepingLocalScale(transform);
        }

        // Cleared first because Dictionary.Add throws on a key that is already present. Each
        // helper starts with its default scroll position and selection.
        _tabHelpers.Clear();
        _tabHelpers.Add(_tabConsumables, new JalririaTabHelper("TabHelper_Consumables"));
        _tabHelpers.Add(_tabEquipment, new JalririaTabHelper("TabHelper_Equipment"));
        _tabHelpers.Add(_tabTrinkets, new JalririaTabHelper("TabHelper_Trinkets"));

        // Grid slots come from this prefab's pool: CreateSlot spawns them and the rebuild returns
        // them all with RecycleAll.
        listPrefab.CreatePool(30);

        // Gives the three hand and armour slots their slot types. The empty-slot placeholder
        // sprites are then looked up from these types.
        weapon.StashSlotType = PlayerStash.SlotType.Weapon;
        armor.StashSlotType = PlayerStash.SlotType.Armor;
        shield.StashSlotType = PlayerStash.SlotType.OffHand;
        // The original positions, width and depth are captured here, before UpdatePlayer first
        // resizes anything.
        weaponOrigPos = weapon.transform.localPosition;
        shieldOrigPos = shield.transform.localPosition;
        armorOrigPos = armor.transform.localPosition;
        slotOrigWidth = weapon.background.width;
        weaponOrigDepth = weapon.foreground.depth;
        itemHighlightOrigWidth = itemHighlight.width;
    }

    /// <summary>
    /// Called for each inventory slot with its index. It adds a StashItemDrag that knows this
    /// screen and that stash index, and marks the slot as a stash slot.
    /// </summary>
    private void SlotCustomization(SlotRefHelper slot, int index)
    {
        StashItemDrag instance = slot.foreground.gameObject.AddComponent<StashItemDrag>();
        instance.playerStash = this;
        instance.stashIndex = index;
        slot.StashSlotType = PlayerStash.SlotType.Stash;
    }
    void OnEnable()
    {
        // Shows the clickable buttons or the controller background, depending on the current input
        // mode.
        OnControllerChange();

        // The customization is chosen by the panel that opened the screen. The shop shows the
        // category tabs and the stash shows its title instead.
        switch (ScreenHelper.Instance.CurrentPanelState) {
            case PanelStates.ShopWide:
                custom = new ShopSpecialization();
                _tabsParent.gameObject.SetActive(true);
                _stashTitle.gameObject.SetActive(false);

                break;

            case PanelStates.StashWide:
                custom = new StashSpecialization();
                _tabsParent.gameObject.SetActive(false);
                _stashTitle.gameObject.SetActive(true);
                break;

            default:
                // For any other panel state the method returns here, so custom, the listeners and
                // the grid are left as they were.
                return;
        }

        // Init has to run before UpdateBuyButton, SkinInterface and UpdateScreen, because all
        // three read from custom.
        custom.Init(this);
        UpdateBuyButton(null, ShopCustomization.ItemOrigin.ItemView, false);
        somethingWasBought = false;
        SkinInterface();

        // Close resets tab to 0, so a fresh open selects the equipment tab and scrolls to the top.
        if (tab == 0) {
            _tabEquipment.IsSelected = true;
            slider.value = 0;
        }

        // Both highlights start hidden. The rebuild may show the grid highlight again through
        // ShowInfo.
        nestHighLight.gameObject.SetActive(false);
        itemHighlight.gameObject.SetActive(false);
        inventory.SelectedIndex = -1;
        UpdateScreen();
        

        // This subscription is matched by the Unlisten in OnDisable. The first reveal is not
        // animated (false); later orientation changes are (true).
        JalririaResolutionChange.ScreenOrientationChanged.Listen(ScreenOrientationChanged);
        bgDeco.Reveal(JalririaResolutionChange.IsLandscape(), false);

        // Registers for key, axis and controller callbacks. OnDisable unregisters.
        JalririaInputManager.RegisterListener(this);
    }

    void OnDisable()
    {
        JalririaResolutionChange.ScreenOrientationChanged.Unlisten(ScreenOrientationChanged);

        // Every tab starts at scroll 0 with slot 0 selected on the next open. In the shop, the
        // rebuild then calls ShowInfo(0) on the first slot.
        foreach (var kvp in _tabHelpers) {
            kvp.Value.ScrollPos = 0;
            kvp.Value.SelectedIndex = 0;
        }

        // Clears both selections and the controller cursor, so nothing is highlighted on reopen.
        purchaseItemIndex = -1;
        selectedType = PlayerStash.SlotType.None;
        selectedIndex = -1;
        ControllerSelector.Instance.Close(false);

        JalririaInputManager.UnregisterListener(this);
    }

	/// <summary>
	/// Applies the current customization's sprites, main button position and width, and decoration
	/// settings to the shared widgets.
	/// </summary>
	private void SkinInterface()
    {
        bgDeco.Init(custom.AdjustBgDecoSettings(bgSettings));
        nestHighLight.namePrefix = custom.Sprites.itemHighlightPrefix;
        itemViewBackground.spriteName = custom.Sprites.itemViewBg;
        scrollBg.spriteName = custom.Sprites.scrollBarBg;
        scrollThumb.spriteName = custom.Sprites.scrollThumb;
        buyButtonBg.transform.SetLocalX(custom.Sprites.mainButtonX);
        buyButtonBg.width = custom.Sprites.mainButtonWidth;
    }

    /// <summary>
    /// Updates both the screen as well as the player paper doll
    /// </summary>
    public void UpdateScreen()
    {
        // The inventory and the paper doll are refreshed at once; only the grid is rebuilt over
        // several frames.
        inventory.UpdateInventory();
        UpdatePlayer();
        // Stops every coroutine this component started, including any rebuild still in progress,
        // so two rebuilds never fill the shared lists at the same time.
        StopAllCoroutines();
        StartCoroutine(UpdateScreenCoroutine());
    }

    /// <summary>
    /// Rebuilds the item grid of the current tab a few slots a frame: the items first, then empty
    /// slots up to the customization's minimum and extra lines, then restores the tab's scroll
    /// position and selection.
    /// </summary>
    private IEnumerator UpdateScreenCoroutine()
    {
        // The old slots go back to the pool. currentItems and currentItemsBtns are filled in the
        // same order, items first and empty slots after.
        listPrefab.RecycleAll();
        currentItems.Clear();
        currentItemsBtns = new List<GameObject>();
        purchaseItemIndex = -1;

        // The budget is 4 ms, compared against Time.time in seconds as 0.004.
        const int frameTimeLimitInMillis = 4;
        float lastFrameTime = Time.time;

        // Only this tab's items are placed. In the stash, every item is placed.
        Dictionary<Item, int> items = GetTabItems(custom.Items);

        int slotCount = 0;
        int x = 0;
        int y = 0;
        foreach (KeyValuePair<Item, int> item in items) {
            // Once the frame budget is used up, the rest of the grid is built on the next frame.
            if (Time.time - lastFrameTime > frameTimeLimitInMillis * 0.001) {
                yield return null;
                lastFrameTime = Time.time;
            }
            // Each item slot is created before any empty slot, so item index i and button index i
            // point to the same slot.
            CreateNewItem(item.Key, item.Value, x, y, scrollView);
            IncrementXY(ref x, ref y);
            slotCount++;
        }

        // With extra lines, the last row is completed and the extra rows added; the grid never
        // has fewer than MinItemSlots. Example: stash (16 minimum, 1 extra line, 8 per line) with
        // 20 items gives 24 + 8 = 32 slots, with no items 16.
        int numSlots = slotCount;
        if (custom.ExtraItemLines > 0 && stashSlotsPerLine > 0) {
            int lines = (slotCount + stashSlotsPerLine - 1) / stashSlotsPerLine + custom.ExtraItemLines;
            numSlots = lines * stashSlotsPerLine;
        }
        // Worked example for the shop, with no extra lines, a minimum of 16 and 5 items: numSlots
        // becomes 16, so 11 empty slots follow.
        numSlots = Mathf.Max(numSlots, custom.MinItemSlots);
        while (slotCount < numSlots) {
            if (Time.time - lastFrameTime > frameTimeLimitInMillis * 0.001) {
                yield return null;
                lastFrameTime = Time.time;
            }
            // Empty slots are numbered after the items, continuing from slotCount.
            CreateEmptySlot(x, y, slotCount, scrollView);
            IncrementXY(ref x, ref y);
            slotCount++;
        }

        // The scroll view is reset once all slots exist, so it measures the full grid.
        scrollView.ResetPosition();
        UITable table = nest.GetComponent<UITable>();
        if (table != null) {
            table.enabled = true;
        }

        UIWidget scrollBarWidget = slider.foregroundWidget;
        // Example: 16 slots get the 73-pixel thumb, 32 slots the 175-pixel one.
        scrollBarWidget.height = slotCount < 22 ? scrollBarFGSmall : scrollBarFGLarge;
        scrollView.UpdateScrollbars();
        // Restores the scroll position saved for this tab. Forcing the update makes the view
        // follow the slider immediately.
        slider.value = _tabHelpers[CurrentTab].ScrollPos;
        slider.ForceUpdate();

        if (ControllerSelector.Instance.Initialized) {
            JalririaNGUITools.CenterScrollViewOnLocalPos(scrollView, nestHighLight.transform.localPosition);
        } else if (ScreenHelper.Instance.CurrentPanelState != PanelStates.StashWide && _tabHelpers[CurrentTab].SelectedIndex >= 0 && _tabHelpers[CurrentTab].SelectedIndex < currentItemsBtns.Count) {
            // Outside controller mode, the shop re-highlights the tab's saved slot. A saved -1
            // (nothing selected when the tab was left) or an out-of-range index shows nothing.
            ShowInfo(_tabHelpers[CurrentTab].SelectedIndex);
        }
    }

    /// <summary>
    /// Returns a new dictionary, so the rebuild never iterates the customization's own collection.
    /// Counts are copied unchanged.
    /// </summary>
    private Dictionary<Item, int> GetTabItems(Dictionary<Item, int> list)
    {
        Dictionary<Item, int> filteredList = new Dictionary<Item, int>();

        if (ScreenHelper.Instance.CurrentPanelState == PanelStates.StashWide) {
            foreach (var item in list.Keys) {
                filteredList.Add(item, list[item]);
            }
        } else {
            foreach (var item in list.Keys) {
                if (ItemMatchesTab(item)) {
                    filteredList.Add(item, list[item]);
                }
            }
        }
        return filteredList;
    }

    /// <summary>
    /// Fills a pooled slot with the item's name, sprite, discounted price and stack count. The item
    /// and its button get the same index.
    /// </summary>
    ItemEnchanterList CreateNewItem(Item item, int count, int x, int y, UIScrollView parent)
    {
        currentItems.Add(item);
        int index = currentItems.Count - 1;

        ItemEnchanterList list = CreateSlot(x, y, index);
        list.gameObject.name = item.name;
        list.itemName = item.ItemName(1);
        list.itemGameLibraryName = item.name;
        list.itemDescription = item.Description;
        list.itemSprite.spriteName = item.SpriteName;
        
        list.itemSprite.enabled = true;
        // The price uses the discounted value in human-readable form, behind a gold icon tag.
        list.itemPrice = "[icon_gold]" + Helper.NumberToHuman(item.PriceWithDiscounts);
        list.price.text = list.itemPrice;
        list.price.enabled = true;
        // The count label is hidden for a single item and shown as, for example, "x3" for three.
        list.count.text = "x" + count.ToString();
        list.count.enabled = count > 1;
        list.SetScrollParent(parent);
        string criticalSprite;
        // The effect icon comes from the first attribute; failing that, from the first critical
        // condition; failing both, the empty sprite.
        var attributes = item.Attributes;
        if (attributes.Count > 0) {
            criticalSprite = ItemAttribute.GetSprite(attributes[0].type);
        } else if (item.CriticalConditions.Count > 0) {
            criticalSprite = item.CriticalConditions[0].Sprite;
        } else {
            criticalSprite = Helper.EmptySprite;
        }

        // This sprite name stands for the first passive condition's sprite. It falls back to the
        // empty sprite and logs if the item has none.
        if (criticalSprite == "get_passive_condition") {
            if (item.PassiveConditions.Count > 0) {
                criticalSprite = item.PassiveConditions[0].condition.Sprite;
            } else {
                criticalSprite = Helper.EmptySprite;
                Debug.Log("Error no item passive condition found!");
            }
        }

        list.primaryEffect.spriteName = criticalSprite;
        list.primaryEffect.enabled = true;

        // Runs after the base fields are filled in, so the customization can override any of them.
        custom.ModifyItem(list);

        // A pooled slot may already have a drag component from earlier use, so it is reused and
        // then given this item's index.
        ShopItemDrag drag = list.gameObject.AddMissingComponent<ShopItemDrag>();
        drag.SetValues(this, list, index);

        return list;
    }

    /// <summary>
    /// Empty slots are spawned without click, hover or double-click delegates, so they do not react
    /// to the mouse.
    /// </summary>
    void CreateEmptySlot(int x, int y, int i, UIScrollView parent)
    {
        ItemEnchanterList list = CreateSlot(x, y, i, false);

        // ModifyItem runs before the fields below are set, so for empty slots these values win
        // over any change the customization makes.
        custom.ModifyItem(list);

        list.gameObject.name = "Empty Slot";
        list.itemName = "Green Apple";
        list.itemGameLibraryName = "Green Apple";
        list.itemSprite.enabled = false;
        list.primaryEffect.enabled = false;
        list.price.enabled = false;
        list.count.enabled = false;
        list.SetScrollParent(parent);

        // Set again because ModifyItem may have changed it.
        list.background.spriteName = custom.Sprites.itemBg;

        // A recycled slot may still carry the drag component from its time as an item slot.
        // Removing it stops an empty slot from being dragged.
        if (list.gameObject.GetComponent<ShopItemDrag>() != null) {
            Destroy(list.gameObject.GetComponent<ShopItemDrag>());
        }
    }

    /// <summary>
    /// Selects the first grid button whose GameObject name matches the item's name. CreateNewItem
    /// names the slots that way. With no match, selectedObject becomes null.
    /// </summary>
    public void SelectItem(Item item)
    {
        if (item == null)
            return;

        UICamera.selectedObject =
            currentItemsBtns.Find(x => x.name == item.name);

    }

    /// <summary>
    /// Increments the x and y.
    /// </summary>
    /// <param name="x">The x coordinate.</param>
    /// <param name="y">The y coordinate.</param>
    private void IncrementXY (ref int x, ref int y)
    {
        // Example with 8 columns: (7,0) becomes (0,1).
        x += 1;
        if (x == stashSlotsPerLine) {
            y += 1;
            x = 0;
        }
    }

    /// <summary>
    /// Decrements the x and y.
    /// </summary>
    /// <param name="x">The x coordinate.</param>
    /// <param name="y">The y coordinate.</param>
    private void DecrementXY(ref int x, ref int y)
    {
        x -= 1;
        if (x == stashSlotsPerLine) {
            y -= 1;
            x = 0;
        }
    }

    /// <summary>
    /// Creates the slot.
    /// </summary>
    /// <returns>The slot.</returns>
    /// <param name="x">UICoord.</param>
    /// <param name="y">UICoord.</param>
    /// <param name="index">The index.</param>
    private ItemEnchanterList CreateSlot(int x, int y, int index, bool setdelegates = true)
    {
        // Each spawned slot is added to currentItemsBtns, so its list index equals its index.
        GameObject slot = listPrefab.Spawn();
        currentItemsBtns.Add(slot);

        // Position is FirstSlotOffset plus SlotOffset scaled by column and row. Slot (2,1) sits
        // two horizontal steps and one vertical step from the first slot.
        slot.transform.parent = nest.transform;
        slot.transform.localPosition =
            custom.FirstSlotOffset +
            new Vector3(custom.SlotOffset.x * x, custom.SlotOffset.y * y, 0);
        slot.transform.localScale = Vector3.one;

        ItemEnchanterList list = slot.GetComponent<ItemEnchanterList>();
        list.background.spriteName = custom.Sprites.itemBg;
        list.background.MakePixelPerfect();

        var button = list.GetComponent<JalririaSimpleButton>();
        // The captured index is what ShowInfo and HighlightItemLocal receive. When the screen is
        // active, old delegates are cleared at once and the new ones are attached one
        // DelayedAction later.
        if (setdelegates) {
            if (gameObject.activeInHierarchy) {
                button.ClearClickDelegates();
                this.DelayedAction(() =>
                {
                    button.SetClickDelegate("ShowInfo", this, index);
                    button.SetDoubleClickDelegate("BuyButtonPressed", this);
                    button.SetMouseOverEnterDelegate("HighlightItemLocal", this, index);
                    button.SetMouseOverLeftDelegate("RemoveHighlight", this);
                });
            } else {
                button.SetClickDelegate("ShowInfo", this, index);
                button.SetDoubleClickDelegate("BuyButtonPressed", this);
                button.SetMouseOverEnterDelegate("HighlightItemLocal", this, index);
                button.SetMouseOverLeftDelegate("RemoveHighlight", this);
            }
        } else {
            button.ClearClickDelegates();
        }

        // The slot was reparented, so NGUI widgets under it are told their parent changed.
        NGUITools.MarkParentAsChanged(slot);
        return list;
    }

    /// <summary>
    /// Tab numbers match CurrentTab: 0 equipment, 1 trinkets, 2 consumables.
    /// </summary>
    public bool ItemMatchesTab(Item item)
    {
        return ItemBelongsToTab(item) == tab;
    }

    /// <summary>
    /// Every item type not listed here, such as weapons and armour, falls to tab 0.
    /// </summary>
    public int ItemBelongsToTab(Item item)
    {
        switch (item.ItemType) {
            case ItemType.Trinket: return 1;
            case ItemType.Usable:
            case ItemType.CraftScroll:
            case ItemType.CraftGem:
            case ItemType.Ingredient: return 2;
            default: return 0;
        }
    }

    /// <summary>
    /// Nothing happens when the tab is already selected, so re-clicking a tab keeps its scroll and
    /// selection.
    /// </summary>
    public void ChangeTab(int i)
    {
        if (tab != i) {
            nestHighLight.gameObject.SetActive(false);
            // The old tab's scroll position and selection are saved before tab changes, because
            // CurrentTab is read from tab.
            _tabHelpers[CurrentTab].ScrollPos = slider.value;
            _tabHelpers[CurrentTab].SelectedIndex = purchaseItemIndex;
            tab = i;
            EnableTab(i);
            UpdateScreen();
            ControllerSelector.Instance.Reset();
        }
    }

    private void NextTab()
    {
        // Clamped to 0–2. At the last tab, "Next" gives the same tab and does nothing.
        int next = Mathf.Clamp(tab + 1, 0, 2);
        if (next != tab) {
            ChangeTab(next);
        }
    }

    private void PreviousTab()
    {
        int prev = Mathf.Clamp(tab - 1, 0, 2);
        if (prev != tab) {
            ChangeTab(prev);
        }
    }

    // ------------------------------------------------------------------------
    // Controller stuff
    // ------------------------------------------------------------------------

    public void OnControllerChange()
    {
        // Shows the on-screen buttons in pointer mode and the controller background in controller
        // mode.
        if(!MasterManager.Instance.controllerPanels)
        {           
            buttons.SetActive(true);
            controllerBG.SetActive(false);
        }
        else
        {
            buttons.SetActive(false);
            controllerBG.SetActive(true);
        }
    }

    public void OnKeyPress(string evt, bool isPressed)
    {
        switch (evt) {
            // With a grid item selected, the shoulder keys switch tabs; otherwise they switch the
            // player whose gear is shown.
            case "Previous":
                if (purchaseItemIndex >= 0) {
                    PreviousTab();
                } else {
                    PreviousPlayer();
                }
                break;
            case "Next":
                if (purchaseItemIndex >= 0) {
                    NextTab();
                } else {
                    NextPlayer();
                }
                break;
            case "Accept / Confirm":
                BuyButtonPressed();
                break;
            case "Cancel / Close":
                Close();
                break;
            case "Action2":
                if (GetSelectedStashItem() != null) {
                    StashUseItem();
                }
                break;
            // Unknown events return early, so only handled keys play the tap sound.
            default:
                return;
        }
        MediaLibrary.Instance.PlayTapSound();
    }

    public void OnAxisMovement(string evt, Vector2 movement)
    {
        switch (evt) {
            case "leftstick":
                // The controller's list is built on the first stick move after each Reset (tab or
                // player change).
                if (!ControllerSelector.Instance.Initialized) {
                    // With no highlight visible, the first push only places the cursor and does
                    // not move it.
                    if (!nestHighLight.gameObject.activeInHierarchy && !itemHighlight.gameObject.activeInHierarchy && !inventory.itemHighlight.isActiveAndEnabled) {
                        movement = Vector2.zero;
                    }

                    // The navigation order is grid buttons in slot order, then inventory slots,
                    // then the weapon, armour, shield, third-hand and trinket slots. Inactive
                    // slots are skipped.
                    var list = new List<JalririaSimpleButton>(currentItemsBtns.ConvertAll(x => x.GetComponent<JalririaSimpleButton>()));
                    var items = new List<SlotRefHelper>(inventory.inventorySlots);

                    items.Add(weapon);
                    items.Add(armor);
                    items.Add(shield);
                    items.Add(ThirdHandSlot);

                    items.AddRange(playerTrinkets);

                    items = items.FindAll(x => x.gameObject.activeInHierarchy);

                    list.AddRange(items.ConvertAll(x => x.foreground.GetComponent<JalririaSimpleButton>()));

                    // The cursor starts on the current selection. It starts at 0 when nothing is
                    // selected, and at -1 when the selected button is not in the list.
                    int index = 
                        GetSelectedItem() != null ? 
                        list.FindIndex(x => x == GetSelectedItem()) : 
                        0;

                    ControllerSelector.Instance.Init(false, false, index, list.ToArray());
                }
                ControllerSelector.Instance.Move(movement);
                break;
            
            // The right stick scrolls the grid vertically only.
            case "rightstick":
                Helper.ControllerScroll(scrollView, 0, movement.y);
                break;
        }
    }

    /// <summary>
    /// A stash or paper-doll selection wins over a grid selection. Null means neither is set.
    /// </summary>
    private JalririaSimpleButton GetSelectedItem()
    {
        if (GetSelectedStashItem() != null) {
            var unitySelectedItem = GetSelectedStashItem();
            return unitySelectedItem == null ? null : GetSelectedStashItem().foreground.GetComponent<JalririaSimpleButton>();
        } else if (purchaseItemIndex >= 0 && purchaseItemIndex < currentItemsBtns.Count) {
            return currentItemsBtns[purchaseItemIndex].GetComponent<JalririaSimpleButton>();
        }

        return null;
    }

    private void EnableTab(int i)
    {
        // In the stash, all tabs are marked selected. OnEnable hides the tabs parent there anyway.
        if (ScreenHelper.Instance.CurrentPanelState == PanelStates.StashWide) {
            _tabEquipment.IsSelected = true;
            _tabTrinkets.IsSelected = true;
            _tabConsumables.IsSelected = true;
        } else {
            _tabEquipment.IsSelected = i == 0;
            _tabTrinkets.IsSelected = i == 1;
            _tabConsumables.IsSelected = i == 2;
        }
    }

    /// <summary>
    /// Maps tab to its tab object, the key into _tabHelpers. Values outside 0–2 give null.
    /// </summary>
    private JalririaSimpleTab CurrentTab {
        get {
            switch (tab) {
                case 0: return _tabEquipment;
                case 1: return _tabTrinkets;
                case 2: return _tabConsumables;
                default: return null;
            }
        }
    }

    /// <summary>
    /// Toggles the list between its large and small clip region, then moves the panel so the given
    /// object sits at the panel's top edge, offset by FirstSlotOffset.y + 2.
    /// </summary>
    private void AlignScrollViewTopWithItem(GameObject mCenteredObject)
    {
        // Adujst scroll list size
        var clipRegion = scrollView.panel.baseClipRegion;
        clipRegion.y = clipRegion.y == scrollListYCenterLarge ? scrollListYCenterSmall : scrollListYCenterLarge;
        clipRegion.w = clipRegion.w == scrollListYSizeLarge ? scrollListYSizeSmall : scrollListYSizeLarge;
        scrollView.panel.baseClipRegion = clipRegion;

        // First adjust the scroll list position
        var corners = scrollView.panel.worldCorners;
        // NGUI lists a panel's world corners as bottom-left, top-left, top-right, bottom-right, so
        // index 1 is the top-left corner.
        Vector3 topCorner = corners[1];

        var t = scrollView.panel.cachedTransform;
        Vector3 worldPos = t.InverseTransformPoint(mCenteredObject.transform.position);
        Vector3 selectedCenterOnLocal = t.InverseTransformPoint(topCorner);
        selectedCenterOnLocal.y += (custom.FirstSlotOffset.y + 2);
        Vector3 offset = (worldPos - selectedCenterOnLocal);
        // Only the vertical difference is used, so the panel moves up or down but never sideways.
        offset.x = 0;
        offset.z = 0;
        t.localPosition -= offset;

        // Then adjust the clip offset
        var clipOffset = scrollView.panel.clipOffset;
        // The clip offset is moved by the same amount as the panel, so the visible content moves
        // with it and stays visible.
        clipOffset.x += offset.x;
        clipOffset.y += offset.y;
        scrollView.panel.clipOffset = clipOffset;
    }

    /// <summary>
    /// Deselects all tabs and sets tab to 0, so the next OnEnable starts on the equipment tab. Then
    /// it hands control to the dungeon master menu panel.
    /// </summary>
    public void Close() {
        if (somethingWasBought) {
            ChatManager.Instance.RandomChat(ChatCategory.ExitEnchanterAfterBuying, 1f);
        }

        _tabEquipment.IsSelected = false;
        _tabTrinkets.IsSelected = false;
        _tabConsumables.IsSelected = false;
        tab = 0;
        tempShopItemDrag = null;
        ScreenHelper.Instance.Trigger(PanelStates.DungeonMasterMenu);
    }

    /// <summary>
    /// Turns the controller cursor back into a grid index. A cursor on a stash or paper-doll slot
    /// gives -1, which clears the grid highlight.
    /// </summary>
    public void SelectControllerPosition()
    {
        ShowInfo(currentItemsBtns.FindIndex(x => x.GetComponent<JalririaSimpleButton>() == ControllerSelector.Instance.CurrentSelection));
    }

    public void ShowInfo(int index)
    {
        // The two checks differ because empty slots have buttons but no items. With 20 items and
        // 32 slots, index 25 highlights an empty slot while selectedItem stays null and the button
        // stays disabled.
        bool indexIsInsideBounds = currentItemsBtns.Count > index && index > -1;
        bool itemIsItemInsideList = currentItems.Count > index && index > -1;

        Item selectedItem = itemIsItemInsideList ? currentItems[index] : null;
        itemStatsDisplay.ShowItem(selectedItem);
        // DeselectItem clears the stash side and sets purchaseItemIndex to -1, so the new index
        // must be assigned after it.
        DeselectItem();

        purchaseItemIndex = indexIsInsideBounds ? index : -1;
        inventory.SelectedIndex = -1;

        if (indexIsInsideBounds) {
            // Unique and crafted items keep their own selected background and highlight animation.
            // Other slots, including empty ones, use the customization's selected sprites.
            if (itemIsItemInsideList && currentItems[index].IsUnique) {
                nestHighLight.GetComponent<UISpriteAnimation>().namePrefix = "shop_slot_highlight_unique-";
                currentItemsBtns[index].GetComponent<ItemEnchanterList>().background.spriteName = "inventory_unique";
            } else if (itemIsItemInsideList && currentItems[index].IsCrafted) {
                nestHighLight.GetComponent<UISpriteAnimation>().namePrefix = "shop_slot_highlight-";
                currentItemsBtns[index].GetComponent<ItemEnchanterList>().background.spriteName = "inventory_crafted";
            } else {
                nestHighLight.GetComponent<UISpriteAnimation>().namePrefix = custom.Sprites.itemHighlightPrefix;
                currentItemsBtns[index].GetComponent<ItemEnchanterList>().background.spriteName = custom.Sprites.itemBgSelected;
            }
            // The grid highlight is moved onto the slot and its animation restarted, so every new
            // selection starts from the first frame.
            nestHighLight.transform.position = currentItemsBtns[index].transform.position;
            nestHighLight.gameObject.SetActive(true);
            nestHighLight.GetComponent<UISpriteAnimation>().ResetToBeginning();
			// Empty slots have had their drag component removed, so this can be null for them.
			tempShopItemDrag = currentItemsBtns[index].GetComponent<ShopItemDrag>();
        }
        else {
            nestHighLight.gameObject.SetActive(false);
        }

        // The stats panel was already given this item above. The main button then shows the
        // grid-origin label and state.
        UpdateSelectedItemDescription(selectedItem);
        UpdateBuyButton(selectedItem, ShopCustomization.ItemOrigin.ItemView, itemIsItemInsideList);

		if (ControllerSelector.Instance.Initialized) {
			JalririaNGUITools.CenterScrollViewOnLocalPos (scrollView, nestHighLight.transform.localPosition);
		}
    }

    /// <summary>
    /// Shows the stash info.
    /// </summary>
    /// <param name="index">It is the Party.Instance.Inventory.inventorySlots[X] (you can call it "Slot") </param>
    public void ShowStashInfo(int index)
    {
        // Puts the previously highlighted grid slot back to its plain, unique or crafted
        // background before selection moves to the stash.
        if(currentItemsBtns!=null){
            if (purchaseItemIndex>-1 && purchaseItemIndex < currentItemsBtns.Count)
            {
                
                if (currentItems.Count>purchaseItemIndex && currentItems[purchaseItemIndex].IsUnique)
                {
                    currentItemsBtns[purchaseItemIndex].GetComponent<ItemEnchanterList>().background.spriteName = "inventory_unique";
                }
                else if (currentItems.Count > purchaseItemIndex && currentItems[purchaseItemIndex].IsCrafted) {
                    currentItemsBtns[purchaseItemIndex].GetComponent<ItemEnchanterList>().background.spriteName = "inventory_crafted";
                }
                else {
                    currentItemsBtns[purchaseItemIndex].GetComponent<ItemEnchanterList>().background.spriteName = custom.Sprites.itemBg;
                }
            }
        }
        nestHighLight.gameObject.SetActive(false);
        // The stash selection is set directly here. SetSelected is not called, so the paper-doll
        // frame and the equip label are left as they are.
        inventory.SelectedIndex = index;
        purchaseItemIndex = -1;

        selectedIndex = index;
        selectedType = PlayerStash.SlotType.Stash;
        Item selectedItem = inventory.SelectedItem;
        UpdateBuyButton(selectedItem, ShopCustomization.ItemOrigin.Stash, selectedItem != null);
          
        itemStatsDisplay.ShowItem(selectedItem);
    }

    /// <summary>
    /// On hover, the item's stats are shown without changing the selection. Empty slots have no
    /// item and are ignored.
    /// </summary>
    private void HighlightItemLocal(int i) {
        if (i >= 0 && i < currentItems.Count) {
            itemStatsDisplay.ShowItem(currentItems[i]);
        }
    }

    /// <summary>
    /// The index is passed straight to the inventory so it can clear its own hover state.
    /// </summary>
    private void RemoveHighlight(int i) {
        inventory.RemoveHighlight(i);
    }

    /// <summary>
    /// Asks the customization for the button's label, controller label, icon and whether it is
    /// enabled for this item and origin. The caller's active flag can only be narrowed further.
    /// </summary>
    private void UpdateBuyButton(Item item, ShopCustomization.ItemOrigin selectedItemOrigin, bool active)
    {

        // The icon is shown only when the customization returns a non-empty prefix. Otherwise the
        // previous prefix stays set but the icon object is hidden.
        string icon = custom.ButtonIconPrefix(selectedItemOrigin);
        bool hasIconInfo = !string.IsNullOrEmpty(icon);
        if (hasIconInfo) {
            buyButtonIconAnim.namePrefix = icon;
        }
        buyButtonLabel.text = custom.ButtonLabel(item, selectedItemOrigin);
        buyControllerLabel.text = custom.ControllerButtonLabel(item, selectedItemOrigin);

        buyButtonIconAnim.gameObject.SetActive(hasIconInfo);
        
        active = active & custom.IsButtonActive(selectedItemOrigin, item);
        // The browse hint is visible in the shop for any selection, and in the stash only when the
        // selection came from stash slots.
        browseControllerLabel.gameObject.SetActive(
            custom is ShopSpecialization || 
            selectedItemOrigin == ShopCustomization.ItemOrigin.Stash
        );
        SetBuyButtonState(active);
        buyButtonBg.width = custom.Sprites.mainButtonWidth;
    }

    /// <summary>
    /// A disabled button also shows its icon in grayscale and stops the icon animation.
    /// </summary>
    private void SetBuyButtonState(bool enabled)
    {
        buyButtonBg.GetComponent<JalririaSimpleButton>().IsEnabled = enabled;
        SpriteGrayscaler.SetGrayState(buyButtonIconAnim.GetComponent<UISprite>(), !enabled);
        buyButtonIconAnim.enabled = enabled;
    }

    public void BuyButtonPressed()
    {
        if (SelectedItem != null) {
            var item = SelectedItem;
            // Items in equipment slots are unequipped temporarily before the customization acts on
            // them. Any selection on the stash or paper doll is reported with the Stash origin.
            if (IsEquipmentSlot(selectedType)) {
                //Equipment.UnequipItem causes slot selection to adjust if it unequips item that used 3 slots. Moved inside conditional to whelm this change
                MasterManager.Instance.playerSelectedGO.Equipment.TempUnequipItem(SelectedItem, selectedIndex);
            }

            custom.PressedButton(item, ShopCustomization.ItemOrigin.Stash);
        } else if (purchaseItemIndex >= 0 && purchaseItemIndex < currentItems.Count) {
            // Runs only when no stash or paper-doll item is selected and a grid slot with an item
            // is highlighted.
            custom.PressedButton(currentItems[purchaseItemIndex], ShopCustomization.ItemOrigin.ItemView);
        }
    }

    /// <summary>
    /// Orientation changes reveal the decorations with animation, for the new landscape or portrait
    /// layout.
    /// </summary>
    private void ScreenOrientationChanged(ScreenOrientation orientation)
    {
        bgDeco.Reveal(orientation.IsLandscape(), true);
    }

    // Stash Code
    public PartyInventory inventory
    {
        get;
        set;
    }

    /// <summary>
    /// Priority is main hand, then off hand, then the first stash slot. Example: a stash of 3 items
    /// and a main-hand weapon gives (Weapon, 0); an empty stash with a weapon gives (Weapon, -1).
    /// </summary>
    private void SelectFirstItem()
    {
        var type = PlayerStash.SlotType.None;
        int index = -1;
        var player = MasterManager.Instance.playerSelectedGO;

        if (inventory.ItemCount > 0) {
            type = PlayerStash.SlotType.Stash;
            index = 0;
        }

        if (player.offHand != null) {
            type = PlayerStash.SlotType.OffHand;
        }

        if (player.mainHand != null) {
            type = PlayerStash.SlotType.Weapon;
        }

        ChooseItem(type, index);
    }

    /// <summary>
    /// Counts the double-click window down to zero, never below.
    /// </summary>
    void Update()
    {
        doubleClickTimer = Mathf.Max(doubleClickTimer - Time.deltaTime, 0);
    }

    /// <summary>
    /// Chooses the item.
    /// </summary>
    /// <param name="type">Stash.</param>
    /// <param name="index">Slot.</param>
    public void ChooseItem(PlayerStash.SlotType type, int i)
    {
        // A click on the slot that is already selected is either the second half of a double click
        // or re-arms the window. Clicking an already selected empty slot does nothing.
        if (IsSelected(type, i)) {
            if (SelectedItem == null) {
                return;
            }
            // The second click counts only within 0.5 s and only in pointer mode. With a
            // controller, each press just re-arms the window.
            if (doubleClickTimer > 0 && !ControllerSelector.Instance.Initialized) {
                if (MasterManager.Instance.playerSelectedGO == null) {
                    return;
                }

                doubleClickTimer = 0;
                BuyButtonPressed();
            } else {
                // A first click selects the slot and arms the 0.5 s window. A second click within
                // it, on the same slot, presses the main button.
                doubleClickTimer = 0.5f;
            }
        } else {
            doubleClickTimer = 0.5f;
            DeselectItem();
            SetSelected(type, i);
            UpdateSelectedItemDescription(SelectedItem);
        }
    }

    /// <summary>
    /// Stashes the use item.
    /// </summary>
    /// <remarks> Handle Equipping /using Item.</remarks>
    public void StashUseItem()
    {
        // Needs both a selected player and a selected item. Otherwise nothing changes.
        if (MasterManager.Instance.playerSelectedGO == null || SelectedItem == null) {
            return;
        }

        var player = MasterManager.Instance.playerSelectedGO;

        // Unequip items
        if (IsEquipmentSlot(selectedType)) {
            // Any selection that is not a stash slot is an equipped item, so "use" means take it
            // off.
            if (player.Unequip(SelectedItem, selectedIndex)) {
            }
        } else {
            int index = -1;
            var type = PlayerStash.SlotType.None;
            switch (SelectedItem.ItemType) {
                case ItemType.Trinket:
                    // Trinkets go into the first empty trinket slot, and weapons or shields into
                    // the first empty hand slot.
                    index = Array.FindIndex(player.trinkets, X => X == null);
                    type = PlayerStash.SlotType.Trinket;
                    break;
                case ItemType.Weapon:
                case ItemType.Shield:
                    index = player.Equipment.Weapons.FindIndex(X => X == null);
                    type = PlayerStash.SlotType.Weapon;
                    break;
                case ItemType.Armor:
                    type = PlayerStash.SlotType.Armor;
                    break;
                case ItemType.Usable:
                    ConsumeItem(SelectedItem);
                    return; // We need to break the default functionality, since we want to confirm first
            }
            // When no free slot is found, FindIndex gives -1 and this clamps it to 0, so the item
            // goes into the first slot. Armour always uses 0.
            index = Mathf.Max(index, 0);

            // Types with no case here keep None and are not equipped, but the refresh below still
            // runs.
            if (type != PlayerStash.SlotType.None) {
                player.Equip(SelectedItem, index);
            }
        }

        // The same slot is selected again after the change, so the selection follows whatever now
        // occupies it.
        inventory.UpdateInventory();
        UpdatePlayer();
        RefreshSelection();

        // If the reselected slot is now empty, the consume-mouth cue is closed.
        if (SelectedItem == null) {
            HighlightPaperDoll(null);
        }
    }

    /// <summary>
    /// DeselectItem clears the selected type and index, so they are copied first and then restored.
    /// </summary>
    public void RefreshSelection()
    {
        var type = selectedType;
        var i = selectedIndex;
        DeselectItem();
        SetSelected(type, i);
        UpdateSelectedItemDescription(SelectedItem);
    }


    /// <summary>
    /// If the hovered slot is empty, the description stays on whatever was last shown.
    /// </summary>
    public void HighlighMouseOver(PlayerStash.SlotType type, int i)
    {
        HighlightItem = GetItemHighlight(type, i);

        if (HighlightItem != null) {
            UpdateSelectedItemDescription(HighlightItem);
        }

    }
    /// <summary>
    /// The slot type comes from the hovered object, but index 0 is always used, so weapon and
    /// trinket lookups read their first slot.
    /// </summary>
    public void HighlighMouseOverGo(GameObject go)
    {
        HighlightItem = GetItemHighlight(go.GetComponent<SlotRefHelper>().StashSlotType, 0);

        if (HighlightItem != null) {
            UpdateSelectedItemDescription(HighlightItem);
        }
    }

    /// <summary>
    /// After hovering ends, the description goes back to the highlighted grid item if there is one,
    /// or else to the stash or paper-doll selection.
    /// </summary>
    public void RemoveStashHighlight()
    {
        HighlightItem = null;
        var selItem = purchaseItemIndex < 0 || purchaseItemIndex >= currentItems.Count ? SelectedItem : currentItems[purchaseItemIndex];
        UpdateSelectedItemDescription(selItem);
    }
    /// <summary>
    /// Invoked 0.1 s after the closed-mouth frame is shown. It hides the mouth only if no new open
    /// request came in meanwhile.
    /// </summary>
    private void CloseMouth()
    {
        if (shouldCloseMouth)
            mouth.gameObject.SetActive(false);
    }

    private void HighlightPaperDoll(Item item)
    {
        if (item != null && item.ItemType == ItemType.Usable && item.UsableOutsideBattle) {
            Boolean playerDead = MasterManager.Instance.playerSelectedGO.isDead;
            Boolean itemHasReviville = item.Attributes.FindIndex(X => X.type == ItemAttributeType.Resurrect) > -1;

            // This is the same rule ConsumeItem enforces: a living player with a non-resurrect
            // item, or a dead player with a resurrect item. Only then is the mouth opened and its
            // animation restarted.
            if (!playerDead && !itemHasReviville || playerDead && itemHasReviville) {
                shouldCloseMouth = false;
                mouth.gameObject.SetActive(true);
                mouth.GetComponent<UISpriteAnimation>().ResetToBeginning();
                return;
            }
        }

        // Any other case closes a visible mouth: it switches to the closed frame, then hides it
        // 0.1 s later.
        if (mouth.gameObject.activeSelf) {
            mouth.spriteName = "mouth01";
            shouldCloseMouth = true;
            Invoke("CloseMouth", 0.1f);
        }
    }

    /// <summary>
    /// Creates the stats panel on demand, the same way Awake does, then shows the given item. Null
    /// is passed on to ShowItem as is.
    /// </summary>
    private void UpdateSelectedItemDescription(Item selectedItem)
    {
        if (itemStatsDisplay == null) {
            itemStatsDisplay = (Instantiate(itemStatsDisplayPrefab) as GameObject).GetComponent<ItemStatsDisplay>();
            itemStatsDisplay.transform.SetParentKeepingLocalScale(stashBackground);
            itemStatsDisplay.transform.localPosition = Vector3.zero;
        }
        itemStatsDisplay.ShowItem(selectedItem);
    }

    /// <summary>
    /// Restores the highlighted grid slot's unselected background, then clears the grid selection,
    /// the stash and paper-doll selection, the description and the mouth cue.
    /// </summary>
    public void DeselectItem()
    {
        if (currentItemsBtns != null){
            if (purchaseItemIndex > -1 && purchaseItemIndex < currentItemsBtns.Count)
            {
                if (currentItems.Count > purchaseItemIndex && currentItems[purchaseItemIndex].IsUnique) {
                    currentItemsBtns[purchaseItemIndex].GetComponent<ItemEnchanterList>().background.spriteName = "inventory_unique";
                } else if (currentItems.Count > purchaseItemIndex && currentItems[purchaseItemIndex].IsCrafted) {
                    currentItemsBtns[purchaseItemIndex].GetComponent<ItemEnchanterList>().background.spriteName = "inventory_crafted";
                } else {
                    currentItemsBtns[purchaseItemIndex].GetComponent<ItemEnchanterList>().background.spriteName = custom.Sprites.itemBg;
                }
            }
        }
        nestHighLight.gameObject.SetActive(false);
        purchaseItemIndex = -1;

        // SetSelected with None also hides the paper-doll frame and the equip and browse labels.
        SetSelected(PlayerStash.SlotType.None);
        UpdateSelectedItemDescription(null);
        HighlightPaperDoll(null);
    }

    /// <summary>
    /// Refreshes only the inventory grid, without rebuilding the shop grid or the paper doll.
    /// </summary>
    public void UpdateStash()
    {
        inventory.UpdateInventory();
    }

    /// <summary>
    /// Stores the stash or paper-doll selection and updates the inventory highlight, equip label,
    /// main button and paper-doll frame to match. Index -1 means no slot.
    /// </summary>
    private void SetSelected(PlayerStash.SlotType type, int index = -1)
    {
        itemHighlight.gameObject.SetActive(false);
        // Only a stash selection is passed to the inventory. Paper-doll selections clear its
        // highlight.
        inventory.SelectedIndex = type == PlayerStash.SlotType.Stash ? index : -1;
        selectedType = type;
        selectedIndex = index;

        if (SelectedItem == null) {
            browseControllerLabel.gameObject.SetActive(false);
            equipLabel.gameObject.SetActive(false);
        } else {
            browseControllerLabel.gameObject.SetActive(true);
            equipLabel.gameObject.SetActive(true);
            // The label reads Consume for usables, Equip for a selected stash slot, and Unequip
            // for an equipment slot. For None and WATC the earlier text stays.
            if (SelectedItem.ItemType == ItemType.Usable) {
                equipLabel.text = "[icon_gamepad_x] " + Language.Get("System_Consume");
            } else if (inventory.SelectedIndex > -1) {
                equipLabel.text = "[icon_gamepad_x] " + Language.Get("System_Equip");
            } else if (selectedType != PlayerStash.SlotType.None && selectedType != PlayerStash.SlotType.WATC) {
                equipLabel.text = "[icon_gamepad_x] " + Language.Get("System_Unequip");
            }
        }

        // && binds tighter than ||, so this runs for any selected item, and for an empty slot of
        // any type except None and WATC.
        if (SelectedItem != null || selectedType != PlayerStash.SlotType.None && selectedType != PlayerStash.SlotType.WATC) {
            if (custom != null) {
                UpdateBuyButton(SelectedItem, ShopCustomization.ItemOrigin.Stash, SelectedItem != null);
            }
            
            itemHighlight.spriteName = SelectedItem != null && SelectedItem.IsUnique ? "shop_slot_highlight_unique-1" : "shop_slot_highlight-1";
            itemHighlight.GetComponent<UISpriteAnimation>().namePrefix = SelectedItem != null && SelectedItem.IsUnique ? "shop_slot_highlight_unique-" : "shop_slot_highlight-";

            // Stash selections use the inventory's own highlight and may open the mouth. Equipment
            // selections use the paper-doll frame instead.
            if (selectedType == PlayerStash.SlotType.Stash) {
                inventory.SelectedIndex = selectedIndex;
                HighlightPaperDoll(SelectedItem);
            } else {
                HighlightPaperDoll(null);
                // Example with a 40-pixel frame: a one-slot item gets 40×40, a two-slot item
                // 80×40, and a three-slot item 80×80.
                itemHighlight.width = SelectedItem != null && SelectedItem.SlotRequirement > 1 ? itemHighlightOrigWidth * 2 : itemHighlightOrigWidth;
                itemHighlight.height = SelectedItem != null && SelectedItem.SlotRequirement > 2 ? itemHighlightOrigWidth * 2 : itemHighlightOrigWidth;
                itemHighlight.transform.localPosition = GetSelectedItemSpritePosition();
                itemHighlight.GetComponent<UISpriteAnimation>().ResetToBeginning();
                itemHighlight.gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Sets a paper-doll slot's background size, position and foreground draw depth in one call.
    /// </summary>
    private void SetSlotSizeAndPos(SlotRefHelper slot, int width, int height, Vector3 pos, int depth)
    {
        slot.background.width = width;
        slot.background.height = height;
        slot.transform.localPosition = pos;
        slot.foreground.depth = depth;
    }

    /// <summary>
    /// Redraws the title bar for the selected player, if there is one.
    /// </summary>
    public void UpdateTitleBar()
    {
        var player = MasterManager.Instance.playerSelectedGO;
        if (player != null) {
            titlebar.UpdateTitlebar(player);
        }
    }

    /// <summary>
    /// Redraws the paper doll for the selected player. It shows trinket and third-hand slots only
    /// as far as the player's equipment allows, and reshapes the hand slots for two- or
    /// three-handed gear.
    /// </summary>
    public void UpdatePlayer()
    {
        var player = MasterManager.Instance.playerSelectedGO;

        // With no selected player, the whole screen is deactivated instead of drawn.
        if (player == null) {
            gameObject.SetActive(false);
            return;
        } else {
            character.spriteName = player.SpriteName;
            character.MakePixelPerfect();
        }

        titlebar.UpdateTitlebar(player);

        // Trinket slots beyond the player's TrinketSlotCount are hidden and not filled.
        int max = playerTrinkets.Count;
        for (int i = 0; i < max; i++) {
            playerTrinkets[i].gameObject.SetActive(i < player.Equipment.TrinketSlotCount);
            if (playerTrinkets[i].gameObject.activeSelf) {
                SetEquipmentSprite(playerTrinkets[i], player.Equipment.GetTrinket(i));
            }
        }

        SetEquipmentSprite(weapon, player.mainHand);
        SetEquipmentSprite(armor, player.armor);
        SetEquipmentSprite(shield, player.offHand);

        // The third-hand slot is shown only for characters with more than two hand slots.
        ThirdHandSlot.gameObject.SetActive(player.Equipment.HandSlotCount > 2);
        if (ThirdHandSlot.gameObject.activeSelf) {
            SetEquipmentSprite(ThirdHandSlot, player.Equipment.GetWeapon(2));
        }

        //----------> Adjusting Height for ThreeHanded...
        Vector3 twoHandedCombosPos = Vector3.Lerp(weaponOrigPos, shieldOrigPos, 0.5f);
        // Example with weapon at (0,0), shield at (60,0) and armour at (30,60): a two-handed item
        // sits at (30,0) and a three-handed one at (30,30).
        Vector3 threeHandedPos = new Vector3(twoHandedCombosPos.x, Mathf.Lerp(twoHandedCombosPos.y, armorOrigPos.y, 0.5f));

        // Two-handed is tested before three-handed below, so an item counted as both gets the
        // two-handed layout.
        bool isTwoHanded = (player.mainHand != null && player.mainHand.IsTwoHanded || player.offHand != null && player.offHand.IsTwoHanded);
        bool isThreeHanded = (player.mainHand != null && player.mainHand.SlotRequirement > 2 || player.offHand != null && player.offHand.SlotRequirement > 2);
        // A three-handed item's icon is raised by half its height inside the enlarged weapon slot.
        weapon.foreground.transform.localPosition = isThreeHanded ? new Vector3(0, weapon.foreground.height * 0.5f) : Vector3.zero;

        // The slot that holds the item is widened to two slots, centred between both hands, and
        // drawn one level above its current depth. The other hand's slot is blanked.
        if (isTwoHanded) {
            bool isMainTwoHanded = player.mainHand != null && player.mainHand.IsTwoHanded;
            // If the main hand holds the two-handed item, the weapon slot is enlarged and the
            // shield slot is blanked; otherwise the reverse happens.
            SlotRefHelper mainSlot = isMainTwoHanded ? weapon : shield;
            SlotRefHelper offSlot = isMainTwoHanded ? shield : weapon;

            SetSlotSizeAndPos(mainSlot, slotOrigWidth * 2, slotOrigWidth, twoHandedCombosPos, mainSlot.foreground.depth + 1);
            offSlot.foreground.spriteName = Helper.EmptySprite;
            offSlot.background.spriteName = Helper.EmptySprite;
        } else if (isThreeHanded){
            SetSlotSizeAndPos(weapon, slotOrigWidth * 2, slotOrigWidth * 2, threeHandedPos, weapon.foreground.depth + 1);
            shield.foreground.spriteName = Helper.EmptySprite;
            shield.background.spriteName = Helper.EmptySprite;
            ThirdHandSlot.foreground.spriteName = Helper.EmptySprite;
            ThirdHandSlot.background.spriteName = Helper.EmptySprite;
        } else {
            // Without multi-handed gear, all hand slots go back to the size, position and depth
            // captured in Awake. The third-hand slot keeps its current position.
            SetSlotSizeAndPos(weapon, slotOrigWidth, slotOrigWidth, weaponOrigPos, weaponOrigDepth);
            SetSlotSizeAndPos(shield, slotOrigWidth, slotOrigWidth, shieldOrigPos, weaponOrigDepth);
            SetSlotSizeAndPos(ThirdHandSlot, slotOrigWidth, slotOrigWidth, ThirdHandSlot.transform.localPosition, weaponOrigDepth);
        }

        // With a three-handed item, all three hand colliders take half the enlarged background's
        // size. Otherwise the weapon and shield colliders match their backgrounds.
        if (isThreeHanded) {
            var size = (Vector3)(weapon.background.localSize * 0.5f);
            weapon.foreground.GetComponent<BoxCollider>().size = size;
            shield.foreground.GetComponent<BoxCollider>().size = size;
            ThirdHandSlot.foreground.GetComponent<BoxCollider>().size = size;
        } else {
            weapon.foreground.GetComponent<BoxCollider>().size = weapon.background.localSize;
            shield.foreground.GetComponent<BoxCollider>().size = shield.background.localSize;
        }
        // The paper-doll frame is resized and moved again because the slot it tracks may have just
        // changed size or position.
        itemHighlight.width = SelectedItem != null && SelectedItem.SlotRequirement > 1 ? itemHighlightOrigWidth * 2 : itemHighlightOrigWidth;
        itemHighlight.height = SelectedItem != null && SelectedItem.SlotRequirement > 2 ? itemHighlightOrigWidth * 2 : itemHighlightOrigWidth;
        itemHighlight.transform.localPosition = GetSelectedItemSpritePosition();
    }

    /// <summary>
    /// A filled slot shows the item icon on a unique (with a three-slot variant), crafted or normal
    /// background. An empty slot shows its type's placeholder.
    /// </summary>
    private void SetEquipmentSprite(SlotRefHelper slotHelper, Item item)
    {
        if (item != null) {
            slotHelper.foreground.spriteName = item.SpriteName;
            if (item.IsUnique) {
                if (item.SlotRequirement == 3) {
                    slotHelper.background.spriteName = equipmentBgSpriteName_Unique_3H;
                } else {
                    slotHelper.background.spriteName = equipmentBgSpriteName_Unique;
                }
            } else if (item.IsCrafted) {
                slotHelper.background.spriteName = equipmentBgSpriteName_Crafted;
            } else {
                slotHelper.background.spriteName = equipmentBgSpriteName_Normal;
            }
        } else {
            slotHelper.foreground.spriteName = Helper.EmptySprite;
            slotHelper.background.spriteName = GetEquipmentBackgroundSpriteName(slotHelper.StashSlotType);
        }
    }

    /// <summary>
    /// Moves to the next chair, then refreshes through UpdatePlayerChange, which reads
    /// MasterManager.Instance.playerSelectedGO.
    /// </summary>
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
    /// Keeps the selected slot type across players. If the index is beyond the new player's slot
    /// count, it falls back to 0: weapon index 2 becomes 0 for a player with two hand slots.
    /// </summary>
    private void UpdatePlayerChange()
    {
        inventory.UpdateInventory();
        UpdatePlayer();

        Character player = MasterManager.Instance.playerSelectedGO;
        // Only weapon and trinket selections are index-checked. Armour and off hand have a single
        // slot.
        if (selectedType == PlayerStash.SlotType.Weapon && selectedIndex >= player.Equipment.HandSlotCount) {
            selectedIndex = 0;
        } else if (selectedType == PlayerStash.SlotType.Trinket && selectedIndex >= player.Equipment.TrinketSlotCount) {
            selectedIndex = 0;
        }

        SetSelected(selectedType, selectedIndex);

        if (selectedType != PlayerStash.SlotType.None) {
            UpdateSelectedItemDescription(SelectedItem);
        }

        ControllerSelector.Instance.Reset();
    }

    /// <summary>
    /// Armour and off hand are single slots, so a matching type counts as selected whatever the
    /// index.
    /// </summary>
    public bool IsSelected(PlayerStash.SlotType type, int index)
    {
        if (type != selectedType) {
            return false;
        }

        return type == PlayerStash.SlotType.Armor || type == PlayerStash.SlotType.OffHand || index == selectedIndex;
    }

    /// <summary>
    /// Every type except Stash counts as equipment, None included.
    /// </summary>
    private bool IsEquipmentSlot(PlayerStash.SlotType type)
    {
        return type != PlayerStash.SlotType.Stash;
    }

    /// <summary>
    /// Read fresh each time, so after equipping or consuming it reflects what the slot now holds.
    /// </summary>
    private Item SelectedItem {
        get {
            return GetItem(selectedType, selectedIndex);
        }
    }
    /// <summary>
    /// Turns a slot type and index into the item currently there. Out-of-range trinket indexes and
    /// unknown types give null.
    /// </summary>
    public Item GetItem(PlayerStash.SlotType slotType, int index)
    {
        Character player = MasterManager.Instance.playerSelectedGO;
        switch (slotType) {
            case PlayerStash.SlotType.Weapon:
                return player.Equipment.GetWeapon(index);
            case PlayerStash.SlotType.Armor:
                return player.armor;
            case PlayerStash.SlotType.OffHand:
                return player.offHand;
            case PlayerStash.SlotType.Trinket:
                return (index >= 0 && index < player.trinkets.Length) ? player.trinkets[index] : null;
            case PlayerStash.SlotType.Stash:
                return inventory.GetItem(index);
            case PlayerStash.SlotType.ThirdHand:
                return player.Equipment.GetWeapon(2);
        }

        return null;
    }

    /// <summary>
    /// Same lookup as GetItem, except for stash slots: it prefers the inventory's hovered item and
    /// falls back to its selected item, ignoring Index.
    /// </summary>
    internal Item GetItemHighlight(PlayerStash.SlotType slotType, int Index)
    {
        Character player = MasterManager.Instance.playerSelectedGO;
        switch (slotType) {
            case PlayerStash.SlotType.Weapon:
                return player.Equipment.GetWeapon(Index);
            case PlayerStash.SlotType.Armor:
                return player.armor;
            case PlayerStash.SlotType.OffHand:
                return player.offHand;
            case PlayerStash.SlotType.Trinket:
                return (Index >= 0 && Index < player.trinkets.Length) ? player.trinkets[Index] : null;
            case PlayerStash.SlotType.Stash:
                return inventory.HighlightedItem == null ? inventory.SelectedItem : inventory.HighlightedItem;
            case PlayerStash.SlotType.ThirdHand:
                return player.Equipment.GetWeapon(2);
        }
        return null;
    }

    /// <summary>
    /// Placeholder icon for an empty slot of the given type. Weapon and third hand share the
    /// right-hand icon, and unlisted types give an empty string.
    /// </summary>
    public static string GetEquipmentBackgroundSpriteName(PlayerStash.SlotType type)
    {
        switch (type) {
            case PlayerStash.SlotType.Weapon:
            case PlayerStash.SlotType.ThirdHand:
                return equipmentRhSpriteName;
            case PlayerStash.SlotType.Armor:
                return equipmentArmorSpriteName;
            case PlayerStash.SlotType.OffHand:
                return equipmentLhSpriteName;
            case PlayerStash.SlotType.Trinket:
                return equipmentTrinketSpriteName;
            default:
                return string.Empty;
        }
    }

    /// <summary>
    /// Placeholder icon matching where an item would go. Hand items pick the two- or three-handed
    /// icon by slot requirement, otherwise the weapon or off-hand icon.
    /// </summary>
    public static string GetEquipmentBackgroundSpriteName(Item item)
    {
        if (item == null) {
            return string.Empty;
        }

        // Items that are not held in hand get an icon only if they are trinkets or armour.
        // Anything else gives an empty string.
        if (item.EquipsInHand) {
            if (item.SlotRequirement == 2) {
                return equipmentTwoHandedSpriteName;
            } else if (item.SlotRequirement == 3) {
                return equipmentThreeHandedSpriteName;
            } else {
                return GetEquipmentBackgroundSpriteName(item.IsWeapon ? PlayerStash.SlotType.Weapon : PlayerStash.SlotType.OffHand);
            }
        } else {
            switch (item.ItemType) {
                case ItemType.Trinket:
                    return GetEquipmentBackgroundSpriteName(PlayerStash.SlotType.Trinket);
                case ItemType.Armor:
                    return GetEquipmentBackgroundSpriteName(PlayerStash.SlotType.Armor);
            }
        }

        return string.Empty;
    }

    /// <summary>
    /// Where the paper-doll frame goes. Multi-slot items selected through hand index 1 or 2, the
    /// off hand or the third hand point at the weapon slot, which UpdatePlayer enlarges to cover
    /// them.
    /// </summary>
    private Vector3 GetSelectedItemSpritePosition()
    {
        switch (selectedType) {
            case PlayerStash.SlotType.Weapon:
                switch (selectedIndex) {
                    // Hand index 0, and any index other than 1 or 2, uses the weapon slot.
                    case 1:
                        if (SelectedItem != null && SelectedItem.SlotRequirement > 1) {
                            return weapon.transform.localPosition;
                        }
                        return shield.transform.localPosition;
                    case 2:
                        if (SelectedItem != null && SelectedItem.SlotRequirement > 1) {
                            return weapon.transform.localPosition;
                        }
                        return ThirdHandSlot.transform.localPosition;
                }

                return weapon.transform.localPosition;

            case PlayerStash.SlotType.ThirdHand:
                if (SelectedItem != null && SelectedItem.SlotRequirement > 1) {
                    return weapon.transform.localPosition;
                }
                return ThirdHandSlot.transform.localPosition;

            case PlayerStash.SlotType.Armor:
                return armor.transform.localPosition;

            case PlayerStash.SlotType.OffHand:
                if (SelectedItem != null && SelectedItem.SlotRequirement > 1) {
                    return weapon.transform.localPosition;
                }
                return shield.transform.localPosition;

            case PlayerStash.SlotType.Trinket:
                return playerTrinkets[selectedIndex].transform.localPosition;
        }

        return Vector3.zero;
    }

    /// <summary>
    /// The slot widget behind the current stash or paper-doll selection, chosen the same way as
    /// GetSelectedItemSpritePosition. OnKeyPress and GetSelectedItem use it to test for a
    /// selection.
    /// </summary>
    private SlotRefHelper GetSelectedStashItem()
    {
        // A negative index means no selection only for None and Stash. For None with any other
        // index, the switch finds no case and returns null too.
        if (selectedType == PlayerStash.SlotType.None || selectedType == PlayerStash.SlotType.Stash) {
            if (selectedIndex < 0) {
                return null;
            }
        }

        switch (selectedType) {
            case PlayerStash.SlotType.Weapon:
                switch (selectedIndex) {
                    case 1:
                        if (SelectedItem != null && SelectedItem.SlotRequirement > 1) {
                            return weapon;
                        }
                        return shield;
                    case 2:
                        if (SelectedItem != null && SelectedItem.SlotRequirement > 1) {
                            return weapon;
                        }
                        return ThirdHandSlot;
                }

                return weapon;

            case PlayerStash.SlotType.Armor:
                return armor;

            case PlayerStash.SlotType.OffHand:
                if (SelectedItem != null && SelectedItem.SlotRequirement > 1) {
                    return weapon;
                }
                return shield;

            case PlayerStash.SlotType.Trinket:
                return playerTrinkets[selectedIndex];

            case PlayerStash.SlotType.Stash:
                return inventory.inventorySlots[selectedIndex];

            case PlayerStash.SlotType.ThirdHand:
                if (SelectedItem != null && SelectedItem.SlotRequirement > 1) {
                    return weapon;
                }
                return ThirdHandSlot;

        }

        return null;
    }

    /// <summary>
    /// Opens the use confirmation only if the item/player rule holds: a living player with a
    /// non-resurrect item, or a dead player with a resurrect item. Other cases do nothing.
    /// </summary>
    public void ConsumeItem(Item item)
    {
        //Prevents players from using non-resurevicction items on knocked out, pre-battle, player
        Boolean playerDead = MasterManager.Instance.playerSelectedGO.isDead;
        Boolean itemHasReviville = item.Attributes.FindIndex(X => X.type == ItemAttributeType.Resurrect) > -1;
        // Only one confirmation runs at a time. Repeated presses while the popup is open are
        // ignored.
        if (!playerDead && !itemHasReviville || playerDead && itemHasReviville) {
            if (_consumeCoroutine == null)
            {
                _consumeCoroutine = ConsumeItemCoroutine(item);
                StartCoroutine(_consumeCoroutine);
            }
        }
    }
    /// <summary>
    /// Items usable outside battle ask for confirmation and are used on confirm. Other items only
    /// show an alert explaining they cannot be used here.
    /// </summary>
    private IEnumerator ConsumeItemCoroutine(Item item)
    {
        if (item.UsableOutsideBattle)
        {
            string title, question;
            LanguageHelper.QuestionUseItem(item, out title, out question);
            var options = new Popup.QuestionOptions();
            PopupQuestion popup = PopupQuestion.Show(options.Title(title).Message(question));
            // Waits for the player to answer the popup before anything changes.
            yield return StartCoroutine(popup.Result.Wait);
            if (popup.Result.Value.data.yes)
            {
                // The selected player is passed as both user and target.
                item.UseItem(MasterManager.Instance.playerSelectedGO, MasterManager.Instance.playerSelectedGO, true);
                inventory.UpdateInventory();

                // Reselects the same stash slot after use, so the description shows what is left,
                // or nothing once the stack is gone.
                var temptype = selectedType;
                var tempi = selectedIndex;
                DeselectItem();
                SetSelected(temptype, tempi);
                UpdateSelectedItemDescription(SelectedItem);

            }
        }
        else
        {
            // The alert shows the item's sprite with the text built by the language helper. No
            // answer is waited for.
            string title, warning;
            LanguageHelper.AlertItemUseNotPossible(item, out title, out warning);
            var options = new Popup.AlertOptions();
            PopupAlert.Show(options.Title(title).Message(warning).ItemSpriteName(item.SpriteName));
        }
        // Cleared on every path through the coroutine, which lets ConsumeItem start a new one.
        _consumeCoroutine = null;
    }
}
