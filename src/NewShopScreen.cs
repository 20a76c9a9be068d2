/*
 * Builds and runs a shop or stash screen whose behaviour comes from a ShopCustomization strategy
 * chosen in OnEnable from the current panel state. The grid of item slots is rebuilt by a
 * coroutine that spreads slot creation over frames; it fills currentItems and the pooled slot
 * buttons in currentItemsBtns in the same order. Selection is held in one of two places:
 * purchaseItemIndex for the item grid, or inventory.SelectedIndex for the party inventory.
 * Selecting in one clears the other, and the main button, keys and sticks act on whichever is set.
 * Input, orientation and slot callbacks all lead back to ShowInfo, ShowStashInfo, UpdateScreen and
 * BuyButtonPressed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

/// <summary>
/// "Manage" class that controls all of the parts of the "shop screen".
/// It's mostly connected to other scripts through <see cref="ShopCustomization"/>, not random calls.
/// </summary>
public class NewShopScreen : MonoBehaviour, IInputListener, IInputKeyListener, IMovementAxisListener, IFullInputListener, IShopScreen
{
    /// <summary> inventory panel position </summary>
    private const int statDisplayPosUp = -19;
    /// <summary> inventory panel position </summary>
    private const int statDisplayPosDown = -11;
    /// <summary> stats display faded anchor </summary>
    private const int statDisplayAnchorUp = 52;
    /// <summary> stats display normal anchor </summary>
    private const int statDisplayAnchorDown = 72;
    /// <summary>
    /// Two presets for the list panel's clip region, as centre Y and height.
    /// AlignScrollViewTopWithItem swaps between them when the inventory section is toggled.
    /// </summary>
    private const int scrollListYCenterLarge = 175;
    private const int scrollListYCenterSmall = 226;
    private const int scrollListYSizeLarge = 188;
    private const int scrollListYSizeSmall = 86;
    /// <summary> foreground </summary>
    private const int scrollBarFGLarge = 174;
    /// <summary> foreground </summary>
    private const int scrollBarFGSmall = 73;

    /// <summary> 0 - equipment, 1 - trinkets, 2 - crafting </summary>
    private int tab = 0;

    /// <summary> different screen when shop is opened from quest screen escape menu </summary>
    public GameObject subwindow;
    /// <summary> party inventory section </summary>
    public GameObject stashSection;
    /// <summary> dark background with.... </summary>
    public UISprite statsBackground;

    /// <summary> list panel </summary>
    public UIPanel listPanel;
    /// <summary> the thing that makes the list move </summary>
    public UIScrollView scrollView;
    /// <summary> gameobject that holds entire scroll view </summary>
    public GameObject nest;
    /// <summary> the handle that the user can drag around to scroll items </summary>
    public UISlider slider;
    /// <summary> prefab for inventory list element </summary>
    public GameObject listPrefab;
    /// <summary> slider background </summary>
    public UISprite scrollBg;
    /// <summary> slider thumb - drag handle </summary>
    public UISprite scrollThumb;
    /// <summary> item view background </summary>
    public UISprite itemViewBackground;

    /// <summary> background decorations prefab </summary>
    public GameObject bgDecoPrefab;
    /// <summary>
    /// Created from bgDecoPrefab in Awake; skinned in SkinInterface and revealed on enable and on
    /// orientation change.
    /// </summary>
    private BackgroundDecorations bgDeco;
    /// <summary>
    /// Passed through custom.AdjustBgDecoSettings before use, so each screen mode can change it
    /// without altering these serialized values.
    /// </summary>
    public BackgroundDecorations.Settings bgSettings;

    /// <summary> panel with item name / stats etc </summary>
    public GameObject itemStatsDisplayPrefab;
    /// <summary>
    /// Created once in Awake under statsBackground; its Y position switches between
    /// statDisplayPosUp and statDisplayPosDown as the inventory section opens and closes.
    /// </summary>
    private ItemStatsDisplay itemStatsDisplay;

    /// <summary> prefab with complete inventory for the player </summary>
    public GameObject inventoryPrefab;

    // Inspector lists for items
    [SerializeField]
    private JalririaSimpleTab _tabEquipment;
    [SerializeField]
    private JalririaSimpleTab _tabTrinkets;
    [SerializeField]
    private JalririaSimpleTab _tabConsumables;
    [SerializeField]
    private GameObject _stashTitle;
    [SerializeField]
    private GameObject _tabsParent;

    // Items accessible
    [HideInInspector]
    public List<Item> currentItems;
    /// <summary>
    /// Every slot spawned for the grid, real items first and then padding slots. Index i matches
    /// currentItems[i] only while i &lt; currentItems.Count; higher indexes are empty slots.
    /// </summary>
    private List<GameObject> currentItemsBtns;
    /// <summary>
    /// Index into currentItems of the selected grid item, or -1 for none. Set to -1 whenever a
    /// stash item is selected or the grid is rebuilt.
    /// </summary>
    private int purchaseItemIndex;

    // Parent for the items on the screen
    public Transform itemsParent;
    /// <summary> when you take items out of the backpack into a stash, this defines the row size </summary>
    public int stashSlotsPerLine;

    /// <summary> changes depending if you're bying or selling an item </summary>
    public UILabel buyButtonLabel;
    /// <summary> changes depending if you're bying or selling an item </summary>
    public UISpriteAnimation buyButtonIconAnim;

    /// <summary> highlight is part of the shop UI </summary>
    public UISpriteAnimation nestHighLight;

    /// <summary> sprite part of button graphics </summary>
    public UISprite inventoryButtonBg;
    /// <summary> sprite part of button graphics </summary>
    public UISprite inventoryButtonIcon;
    /// <summary> sprite part of button graphics </summary>
    public UISprite buyButtonBg;

    [HideInInspector]
    public PartyInventory inventory { get; set; }
    /// <summary>
    /// Reset in OnEnable and checked in Close to choose whether to play the exit chat line for
    /// buying.
    /// </summary>
    [HideInInspector]
    public bool somethingWasBought { get; set; }

    /// <summary>
    /// Chosen in OnEnable; skinning, slot layout, item lists and button text and state all read it,
    /// so it must be set before UpdateScreen runs.
    /// </summary>
    public ShopCustomization custom { get; set; }

    [HideInInspector]
    public ShopItemDrag tempShopItemDrag { get; set; }
    /// <summary>
    /// SlotCustomization overwrites this for each inventory slot, so it only holds the component
    /// added to the most recent slot.
    /// </summary>
    private ShopInventoryDrag tempShopInventoryItemDrag;

    public GameObject Closer;

    /// <summary>
    /// Per-tab saved state, keyed by the tab components. ChangeTab stores the selected index here
    /// and the rebuild coroutine restores it.
    /// </summary>
    private Dictionary<JalririaSimpleTab, JalririaTabHelper> _tabHelpers = new Dictionary<JalririaSimpleTab, JalririaTabHelper>();

    /// <summary>
    /// Creates the child objects only when they are missing and points inventory callbacks at this
    /// component.
    /// </summary>
    private void Awake()
    {
        if (inventory == null)
        {
            inventory = ((GameObject) Instantiate(inventoryPrefab)).GetComponent<PartyInventory>();
            inventory.transform.SetParentKeepingLocalScale(itemsParent);
            inventory.transform.localPosition = Vector3.zero;

            // The strings match method names on this component, so renaming ShowStashInfo,
            // BuyButtonPressed, HighlightItem or RemoveHighlight also means changing these
            // strings. SlotCustomization runs for each inventory slot.
            inventory.Init("ShowStashInfo", "BuyButtonPressed", "HighlightItem", "RemoveHighlight", this, SlotCustomization);
            // -1 means no stash item is selected; ShowInfo, ToggleInventory and BuyButtonPressed
            // all test for this value.
            inventory.SelectedIndex = -1;
        }

        if (itemStatsDisplay == null)
        {
            itemStatsDisplay = ((GameObject) Instantiate(itemStatsDisplayPrefab)).GetComponent<ItemStatsDisplay>();
            itemStatsDisplay.transform.SetParentKeepingLocalScale(statsBackground.transform);
            itemStatsDisplay.transform.localPosition = new Vector3(0, statDisplayPosDown);
        }

        if (bgDeco == null)
        {
            bgDeco = ((GameObject) Instantiate(bgDecoPrefab)).GetComponent<BackgroundDecorations>();
            bgDeco.transform.SetParentKeepingLocalScale(transform);
        }

        // Clearing first keeps Add from throwing on keys that are already present.
        _tabHelpers.Clear();
        _tabHelpers.Add(_tabConsumables, new JalririaTabHelper("TabHelper_Consumables"));
        _tabHelpers.Add(_tabEquipment, new JalririaTabHelper("TabHelper_Equipment"));
        _tabHelpers.Add(_tabTrinkets, new JalririaTabHelper("TabHelper_Trinkets"));

        // Pre-fills the pool that CreateSlot draws from with Spawn and that the rebuild empties
        // with RecycleAll.
        listPrefab.CreatePool(30);
    }

    /// <summary>
    /// Adds a drag handler to each inventory slot's foreground, linking it back to this screen and
    /// that slot.
    /// </summary>
    private void SlotCustomization(SlotRefHelper slot, int index)
    {
        tempShopInventoryItemDrag = slot.foreground.gameObject.AddComponent<ShopInventoryDrag>();
        tempShopInventoryItemDrag.SetValues(this, slot);
    }
    
    /// <summary>
    /// Any panel state other than Shop or Stash returns early. In that case the screen is not set
    /// up, the orientation listener is not added and input is not registered.
    /// </summary>
    private void OnEnable()
    {
        switch (ScreenHelper.Instance.CurrentPanelState)
        {
            case PanelStates.Shop:
                custom = new ShopSpecialization();

                _tabsParent.gameObject.SetActive(true);
                _stashTitle.gameObject.SetActive(false);
                break;
            case PanelStates.Stash:
                custom = new StashSpecialization();

                _tabsParent.gameObject.SetActive(false);
                _stashTitle.gameObject.SetActive(true);
                break;
            default:
                return;
        }

        // Init, the button reset, skinning and UpdateScreen all depend on custom, so it has to be
        // assigned before this point.
        custom.Init(this);

        UpdateBuyButton(null, ShopCustomization.ItemOrigin.ItemView, false);

        somethingWasBought = false;

        SkinInterface();

        // Only the equipment tab is reselected here. Close sets tab back to 0, so a screen closed
        // through Close reopens on equipment with the slider at the top.
        if (tab == 0)
        {
            _tabEquipment.IsSelected = true;
            slider.value = 0;
        }
        
        nestHighLight.gameObject.SetActive(false);

        UpdateScreen();

        JalririaResolutionChange.ScreenOrientationChanged.Listen(ScreenOrientationChanged);
        bgDeco.Reveal(JalririaResolutionChange.IsLandscape(), false);

        JalririaInputManager.RegisterListener(this);
    }

    /// <summary>
    /// Forgets every tab's scroll position and selection, so they do not carry over into the next
    /// time the screen opens.
    /// </summary>
    private void OnDisable()
    {
        JalririaResolutionChange.ScreenOrientationChanged.Unlisten(ScreenOrientationChanged);

        foreach (KeyValuePair<JalririaSimpleTab, JalririaTabHelper> pair in _tabHelpers)
        {
            pair.Value.ScrollPos = 0.0f;
            pair.Value.SelectedIndex = 0;
        }
        purchaseItemIndex = -1;

        ControllerSelector.Instance.Close(false);

        JalririaInputManager.UnregisterListener(this);
    }

    /// <summary>
    /// Applies the active customization's sprites, button placement and background settings. It
    /// must be called again after custom changes, as OnEnable does.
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
    /// Refreshes the inventory at once, then rebuilds the grid. StopAllCoroutines cancels a rebuild
    /// that is still running, so two rebuilds never add slots to the same lists.
    /// </summary>
    public void UpdateScreen()
    {
        inventory.UpdateInventory(null);

        StopAllCoroutines();
        StartCoroutine(UpdateScreenCoroutine());
    }

    /// <summary>
    /// Returns a new dictionary. Stash mode copies every entry; shop mode keeps only items whose
    /// tab matches the current one. For example, on tab 1 only trinkets remain.
    /// </summary>
    private Dictionary<Item, int> GetTabItems(Dictionary<Item, int> list)
    {
        Dictionary<Item, int> result = new Dictionary<Item, int>();
        if (ScreenHelper.Instance.CurrentPanelState == PanelStates.Stash)
        {
            foreach (Item item in list.Keys)
            {
                result.Add(item, list[item]);
            }
        }
        else
        {
            foreach (Item item in list.Keys)
            {
                if (ItemMatchesTab(item))
                    result.Add(item, list[item]);
            }
        }
        return result;
    }

    
    /// <summary>
    /// Clears the grid and selection, then spawns one slot per item and, in shop mode, empty
    /// padding slots. It can yield between slots, so other code may run while the lists are only
    /// partly filled.
    /// </summary>
    private IEnumerator UpdateScreenCoroutine()
    {
        listPrefab.RecycleAll();
        currentItems.Clear();
        currentItemsBtns = new List<GameObject>();
        purchaseItemIndex = -1;

        // The check below yields to the next frame once Time.time has moved more than 0.004
        // seconds past the last recorded time.
        const int frameTimeLimitInMillis = 4;
        float lastFrameTime = Time.time;

        Dictionary<Item, int> items = GetTabItems(custom.Items);

        int slotCount = 0;
        int index = 0;
        int itemsPerLine;

        if (ScreenHelper.Instance.CurrentPanelState == PanelStates.Shop)
        {
            itemsPerLine = custom.GoldScreenSlotsPerLine;
        }
        else
        {
            itemsPerLine = stashSlotsPerLine;
        }

        int x = 0;
        int y = 0;
        // Each item gets the next grid cell and a running index. IncrementXY wraps x at
        // stashSlotsPerLine; with 5 per line, the cells go (0,0) to (4,0) and then (0,1).
        foreach (KeyValuePair<Item, int> item in items)
        {
            if (Time.time - lastFrameTime > frameTimeLimitInMillis * 0.001)
            {
                yield return null;
                lastFrameTime = Time.time;
            }

            // Create New Item

            ItemEnchanterList element = CreateNewItem(item.Key, item.Value, x, y, scrollView);
            element.index = index;
            index++;

            IncrementXY(ref x, ref y);
            slotCount++;
        }

        if (ScreenHelper.Instance.CurrentPanelState == PanelStates.Shop)
        {
            int shopInventorySize = custom.GoldScreenMinimumSlotNumber;
            if (shopInventorySize > 0)
            {
                // Pads up to the minimum, or else to the end of the current row plus one more row.
                // With minimum 12 and 5 items, there are 12 slots. With 14 items and 6 per line,
                // there are 14+6-2=18. With 12 items and 6 per line, there are 12+6-0=18, a full
                // empty extra row.
                int maxNumSlots = items.Count < shopInventorySize ? shopInventorySize : items.Count + itemsPerLine - (items.Count % itemsPerLine);

                while (slotCount < maxNumSlots)
                {
                    if (Time.time - lastFrameTime > frameTimeLimitInMillis * 0.001)
                    {
                        yield return null;
                        lastFrameTime = Time.time;
                    }

                    CreateEmptySlot(x, y, index, scrollView);
                    index++;

                    IncrementXY(ref x, ref y);
                    slotCount++;
                }
            }
        }

        // Runs after all slots exist so the scroll view, the table layout and the scrollbar
        // measure the finished content.
        scrollView.ResetPosition();

        nest.GetComponent<UITable>().enabled = true;

        UIWidget scrollBarWidget = slider.foregroundWidget;
        // Uses the short scrollbar foreground when there are fewer than 22 slots and the tall one
        // otherwise.
        scrollBarWidget.height = slotCount < 22 ? scrollBarFGSmall : scrollBarFGLarge;
        scrollView.UpdateScrollbars();
        slider.ForceUpdate();

        // Select something
        if (ControllerSelector.Instance.Initialized)
        {
            // While a controller cursor is active, the view stays centred on the highlight rather
            // than restoring a saved selection.
            JalririaNGUITools.CenterScrollViewOnLocalPos(scrollView, nestHighLight.transform.localPosition);
        }
        else
        {
            // Restores the saved selection for the current tab, but only in shop mode and only
            // when it falls inside the rebuilt slot list.
            if (ScreenHelper.Instance.CurrentPanelState != PanelStates.Stash && _tabHelpers[CurrentTab].SelectedIndex >= 0 && _tabHelpers[CurrentTab].SelectedIndex < currentItemsBtns.Count)
            {
                ShowInfo(_tabHelpers[CurrentTab].SelectedIndex);
            }
        }
    }

    /// <summary>
    /// currentItems gets the item before CreateSlot adds its button, which keeps the two lists on
    /// the same index. custom.ModifyItem runs last, so its changes override the defaults set here.
    /// </summary>
    private ItemEnchanterList CreateNewItem(Item item, int count, int x, int y, UIScrollView parent)
    {
        currentItems.Add(item);
        int itemIndex = currentItems.Count - 1;

        ItemEnchanterList theItem = CreateSlot(x, y, itemIndex);
        theItem.gameObject.name = item.name;
        theItem.itemName = item.ItemName(1);
        theItem.itemGameLibraryName = item.name;
        theItem.itemDescription = item.Description;
        theItem.itemSprite.spriteName = item.SpriteName;
        theItem.itemSprite.enabled = true;
        theItem.itemPrice = "[icon_gold]" + Helper.NumberToHuman(item.PriceWithDiscounts);
        theItem.price.text = theItem.itemPrice;
        theItem.price.enabled = true;
        theItem.count.text = "x" + count;
        theItem.count.enabled = count > 1;
        theItem.SetScrollParent(parent);

        string primarySprite;
        List<ItemAttribute> stats = item.Attributes;
        // The primary effect icon comes from the first attribute, else from the first critical
        // condition, else it is empty.
        if (stats.Count > 0)
        {
            primarySprite = ItemAttribute.GetSprite(stats[0].type);
        }
        else if (item.CriticalConditions.Count > 0)
        {
            primarySprite = item.CriticalConditions[0].Sprite;
        }
        else
        {
            primarySprite = Helper.EmptySprite;
        }

        // This sprite name is a marker: the icon is taken from the first passive condition
        // instead, or left empty with a log message if there is none.
        if (primarySprite == "get_passive_condition")
        {
            var items = item.PassiveConditions;
            if (items.Count > 0)
            {
                primarySprite = items[0].condition.Sprite;
            }
            else
            {
                primarySprite = Helper.EmptySprite;
                Debug.Log("Error no item passive condition found!");
            }
        }

        theItem.primaryEffect.spriteName = primarySprite;
        theItem.primaryEffect.enabled = true;

        custom.ModifyItem(theItem);

        return theItem;
    }

    /// <summary>
    /// Creates a padding slot with delegates cleared, so it has no click handlers, and hides all of
    /// its content. Its background is set after ModifyItem, so it overrides any background the
    /// customization chose.
    /// </summary>
    private void CreateEmptySlot(int x, int y, int i, UIScrollView parent)
    {
        ItemEnchanterList e = CreateSlot(x, y, i, false);
        custom.ModifyItem(e);
        e.gameObject.name = "Empty Slot";
        e.itemName = "Green Apple";
        e.itemGameLibraryName = "Green Apple";
        e.itemSprite.enabled = false;
        e.primaryEffect.enabled = false;
        e.price.enabled = false;
        e.count.enabled = false;
        e.SetScrollParent(parent);
        e.background.spriteName = custom.Sprites.itemBg;
    }

    /// <summary>
    /// Finds the slot by GameObject name. If no slot matches, List.Find returns null and UICamera
    /// ends up with nothing selected.
    /// </summary>
    public void SelectItem(Item item)
    {
        if (item == null)
        {
            return;
        }

        UICamera.selectedObject = currentItemsBtns.Find((GameObject x) => x.name == item.name);
    }

    /// <summary>
    /// Moves one cell right and wraps to the start of the next row after stashSlotsPerLine cells.
    /// </summary>
    private void IncrementXY(ref int x, ref int y)
    {
        x++;
        if (x == stashSlotsPerLine)
        {
            y += 1;
            x = 0;
        }
    }

    private void DecrementXY(ref int x, ref int y)
    {
        x--;
        if (x == stashSlotsPerLine)
        {
            y -= 1;
            x = 0;
        }
    }

    /// <summary>
    /// Spawns a pooled slot under nest and places it on the grid. For example, with FirstSlotOffset
    /// (10,-10), SlotOffset (50,-60) and cell (2,1), it lands at (110,-70).
    /// </summary>
    private ItemEnchanterList CreateSlot(int x, int y, int index, bool setdelegates = true)
    {
        // Instantiate the list prefab
        GameObject instance = listPrefab.Spawn();

        currentItemsBtns.Add(instance);
        instance.transform.parent = nest.transform;
        instance.transform.localPosition = custom.FirstSlotOffset + new Vector3(custom.SlotOffset.x * x, custom.SlotOffset.y * y);
        instance.transform.localScale = Vector3.one;

        ItemEnchanterList item = instance.GetComponent<ItemEnchanterList>();
        item.background.spriteName = custom.Sprites.itemBg;
        item.background.MakePixelPerfect();

        //attach click and double click functionality for listitem
        JalririaSimpleButton button = item.GetComponent<JalririaSimpleButton>();
        // Slot handlers are found by method name on this component, with the slot index passed to
        // ShowInfo and HighlightItemLocal. While this object is active in the hierarchy, binding
        // is deferred through DelayedAction; otherwise it happens immediately.
        if (setdelegates)
        {
            if (gameObject.activeInHierarchy)
            {
                button.ClearClickDelegates();
                // Needed to improve performance
                this.DelayedAction(() =>
                {
                    button.SetClickDelegate("ShowInfo", this, index);
                    button.SetDoubleClickDelegate("BuyButtonPressed", this);
                    button.SetMouseOverEnterDelegate("HighlightItemLocal", this, index);
                    button.SetMouseOverLeftDelegate("RemoveHighlight", this);
                });
            }
            else
            {
                button.SetClickDelegate("ShowInfo", this, index);
                button.SetDoubleClickDelegate("BuyButtonPressed", this);
                button.SetMouseOverEnterDelegate("HighlightItemLocal", this, index);
                button.SetMouseOverLeftDelegate("RemoveHighlight", this);
            }
        }
        else
        {
            button.ClearClickDelegates();
        }
        // Lets NGUI widgets on the reparented slot find their new parent panel.
        NGUITools.MarkParentAsChanged(instance);
        return item;
    }

    public bool ItemMatchesTab(Item item)
    {
        return ItemBelongsToTab(item) == tab;
    }

    /// <summary>
    /// Maps item types to tab numbers: trinkets go to 1, usable items, craft scrolls, craft gems
    /// and ingredients go to 2, and every other type goes to 0.
    /// </summary>
    public int ItemBelongsToTab(Item item)
    {
        switch (item.ItemType)
        {
            case ItemType.Trinket:
                return 1;
            case ItemType.Usable:
            case ItemType.CraftScroll:
            case ItemType.CraftGem:
            case ItemType.Ingredient:
                return 2;
            default:
                return 0;
        }
    }

    /// <summary>
    /// Saves the old tab's scroll position and selection before tab changes, because CurrentTab is
    /// worked out from tab. Choosing the tab that is already active does nothing.
    /// </summary>
    public void ChangeTab(int i)
    {
        if (tab != i)
        {
            nestHighLight.gameObject.SetActive(false);

            // Save residuals to the dictionary
            _tabHelpers[CurrentTab].ScrollPos = slider.value;
            _tabHelpers[CurrentTab].SelectedIndex = purchaseItemIndex;

            tab = i;

            // Update for all tabs with residuals
            EnableTab(i);
            UpdateScreen();

            ControllerSelector.Instance.Close(false);
        }
    }

    /// <summary>
    /// Clamped rather than wrapped, so pressing next on the last tab does nothing.
    /// </summary>
    private void NextTab()
    {
        int newTab = Mathf.Clamp(tab + 1, 0, tabCount - 1);
        if (newTab != tab)
        {
            ChangeTab(newTab);
        }
    }

    private void PreviousTab()
    {
        int newTab = Mathf.Clamp(tab - 1, 0, tabCount - 1);
        if (newTab != tab)
        {
            ChangeTab(newTab);
        }
    }

    public void OnControllerChange()
    {
    }

    /// <summary>
    /// The tap sound plays only for the five events handled here; any other event returns before
    /// it.
    /// </summary>
    public void OnKeyPress(string evt, bool isPressed)
    {
        switch (evt)
        {
            case "Previous":
                PreviousTab();
                break;
            case "Next":
                NextTab();
                break;
            case "Accept / Confirm":
                BuyButtonPressed();
                break;
            case "Cancel / Close":
                Close();
                break;
            case "Action2":
                ToggleInventory();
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
            // The controller cursor is created on first use, starting at the current grid
            // selection and covering every slot button, padding slots included.
            case "leftstick":
                if (!ControllerSelector.Instance.Initialized)
                {
                    ControllerSelector.Instance.Init(false, false, purchaseItemIndex, currentItemsBtns.ConvertAll(x => x.GetComponent<JalririaSimpleButton>()).ToArray());
                }
                ControllerSelector.Instance.Move(movement);
                break;
            case "rightstick":
                // The right stick scrolls the list vertically only.
                Helper.ControllerScroll(scrollView, 0, movement.y);
                break;
            default:
                return;
        }
    }

    /// <summary>
    /// In stash mode all three tabs are shown as selected at once; in shop mode only tab i is.
    /// </summary>
    private void EnableTab(int i)
    {
        if (ScreenHelper.Instance.CurrentPanelState == PanelStates.Stash)
        {
            _tabEquipment.IsSelected = true;
            _tabTrinkets.IsSelected = true;
            _tabConsumables.IsSelected = true;
        }
        else
        {
            _tabEquipment.IsSelected = (i == 0);
            _tabTrinkets.IsSelected = (i == 1);
            _tabConsumables.IsSelected = (i == 2);
        }
    }

    /// <summary>
    /// Returns null when tab is outside 0 to 2. The _tabHelpers lookups that use it need one of the
    /// three tab components as the key.
    /// </summary>
    private JalririaSimpleTab CurrentTab
    {
        get
        {
            switch (tab)
            {
                case 0:
                    return _tabEquipment;
                case 1:
                    return _tabTrinkets;
                case 2:
                    return _tabConsumables;
            }

            return null;
        }
    }

    /// <summary>
    /// The section counts as closed when its Y scale is below 0.1; it is shown and hidden by
    /// setting that scale to 1 or 0. Each call switches the stats layout, the clip region and the
    /// scrollbar height between their two states.
    /// </summary>
    public void ToggleInventory()
    {
        bool isOpening = stashSection.transform.localScale.y < 0.1f;
        if (isOpening)
        {
            inventoryButtonIcon.spriteName = "inventory_box_open";
            stashSection.transform.localScale = new Vector3(1, 1, 1);
            statsBackground.topAnchor.absolute = statDisplayAnchorUp;
            itemStatsDisplay.transform.SetLocalY(statDisplayPosUp);
            // Reopening while a stash item is selected shows that item again in the stats panel
            // and the button.
            if (inventory.SelectedIndex != -1)
            {
                ShowStashInfo(inventory.SelectedIndex);
            }
        }
        else
        {
            inventoryButtonIcon.spriteName = "inventory_box_close";
            stashSection.transform.localScale = new Vector3(1, 0, 1);
            statsBackground.topAnchor.absolute = statDisplayAnchorDown;
            itemStatsDisplay.transform.SetLocalY(statDisplayPosDown);
            if (inventory.SelectedIndex != -1)
            {
                itemStatsDisplay.ShowItem(null);
                UpdateBuyButton(null, ShopCustomization.ItemOrigin.ItemView, false);
            }
        }

        // Clamping keeps the index valid when nothing is selected (-1 becomes 0). When there are
        // no slots the clip region is still switched, but the view is not moved.
        int itemIndex = Mathf.Clamp(purchaseItemIndex, 0, currentItemsBtns.Count - 1);
        AlignScrollViewTopWithItem(currentItemsBtns.Count > 0 ? currentItemsBtns[itemIndex] : null);
        scrollView.RestrictWithinBounds(true);
        UIWidget scrollBarWidget = slider.foregroundWidget;
        // Flips the scrollbar foreground between its small and large heights, in step with the
        // clip region change.
        scrollBarWidget.height = slider.foregroundWidget.height == scrollBarFGSmall ? scrollBarFGLarge : scrollBarFGSmall;
        scrollView.UpdateScrollbars();
        slider.ForceUpdate();
    }

    /// <summary>
    /// First switches the clip region between the two presets: a centre Y other than 175 becomes
    /// 175, and 175 becomes 226; the height switches between 188 and 86 in the same way. Then it
    /// scrolls vertically so the given slot sits just under the panel's top edge.
    /// </summary>
    private void AlignScrollViewTopWithItem(GameObject mCenteredObject)
    {
        Vector4 cr = scrollView.panel.baseClipRegion;
        cr.y = cr.y != scrollListYCenterLarge ? scrollListYCenterLarge : scrollListYCenterSmall;
        cr.w = cr.w != scrollListYSizeLarge ? scrollListYSizeLarge : scrollListYSizeSmall;
        scrollView.panel.baseClipRegion = cr;

        if (mCenteredObject == null)
        {
            return;
        }

        // Panel edges
        Vector3[] pos = scrollView.panel.worldCorners;

        // Panel top while respecting for pivot point
        Vector3 localBorderCorner = pos[1]; //Creates copy rather than assign

        Transform localTrans = scrollView.panel.cachedTransform;
        Vector3 localCenteredPoint = localTrans.InverseTransformPoint(mCenteredObject.transform.position);
        Vector3 localBorderCenter = localTrans.InverseTransformPoint(localBorderCorner);
        // Moves the target line down from the panel edge by the first slot's Y offset plus 2
        // units.
        localBorderCenter.y += custom.FirstSlotOffset.y + 2;

        // Where we need to jump
        Vector3 offset = localCenteredPoint - localBorderCenter;
        offset.x = 0;
        offset.z = 0;

        // Make it move there
        localTrans.localPosition -= offset;

        Vector4 v = scrollView.panel.clipOffset;
        v.x += offset.x;
        v.y += offset.y;
        scrollView.panel.clipOffset = v;
    }

    const int tabCount = 3;
    /// <summary>
    /// Deselects every tab and sets tab back to 0 before handing control to the dungeon master menu
    /// panel state.
    /// </summary>
    public void Close()
    {
        if (somethingWasBought)
        {
            ChatManager.Instance.RandomChat(ChatCategory.ExitEnchanterAfterBuying);
        }

        _tabEquipment.IsSelected = false;
        _tabTrinkets.IsSelected = false;
        _tabConsumables.IsSelected = false;

        // Reset the tabs to the beginning
        tab = 0;

        if (tempShopItemDrag != null)
        {
            Destroy(tempShopItemDrag);
        }
        ScreenHelper.Instance.Trigger(PanelStates.DungeonMasterMenu);
    }

    /// <summary>
    /// Selects grid item index. Any existing drag component is removed even when index is out of
    /// range, but in that case nothing else changes. A valid selection clears the stash selection,
    /// so only one side is ever selected.
    /// </summary>
    public void ShowInfo(int index)
    {
        bool itemSelected = currentItems.Count > index && index > -1;

        if (tempShopItemDrag != null)
        {
            Destroy(tempShopItemDrag);
        }

        if (!itemSelected)
        {
            return;
        }

        Item item = itemSelected ? currentItems[index] : null;
        itemStatsDisplay.ShowItem(item);

        // Puts the previously selected slot's background back: unique, crafted or the
        // customization's default, in that order of precedence.
        if (purchaseItemIndex > -1 && purchaseItemIndex < currentItemsBtns.Count)
        {
            if (currentItems.Count > purchaseItemIndex && currentItems[purchaseItemIndex].IsUnique)
            {
                currentItemsBtns[purchaseItemIndex].GetComponent<ItemEnchanterList>().background.spriteName = "inventory_unique";
            }
            else if (currentItems.Count > purchaseItemIndex && currentItems[purchaseItemIndex].IsCrafted)
            {
                currentItemsBtns[purchaseItemIndex].GetComponent<ItemEnchanterList>().background.spriteName = "inventory_crafted";
            }
            else
            {
                currentItemsBtns[purchaseItemIndex].GetComponent<ItemEnchanterList>().background.spriteName = custom.Sprites.itemBg;
            }
        }

        purchaseItemIndex = itemSelected ? index : -1;

        inventory.SelectedIndex = -1;

        // Unique and crafted items keep their special backgrounds while selected; only ordinary
        // items use the customization's selected background and highlight prefix.
        if (itemSelected)
        {
            if (currentItems[index].IsUnique)
            {
                nestHighLight.GetComponent<UISpriteAnimation>().namePrefix = "shop_slot_highlight_unique-";
                currentItemsBtns[index].GetComponent<ItemEnchanterList>().background.spriteName = "inventory_unique";
            }
            else if (currentItems[index].IsCrafted)
            {
                nestHighLight.GetComponent<UISpriteAnimation>().namePrefix = "shop_slot_highlight-";
                currentItemsBtns[index].GetComponent<ItemEnchanterList>().background.spriteName = "inventory_crafted";
            }
            else
            {
                nestHighLight.GetComponent<UISpriteAnimation>().namePrefix = custom.Sprites.itemHighlightPrefix;
                currentItemsBtns[index].GetComponent<ItemEnchanterList>().background.spriteName = custom.Sprites.itemBgSelected;
            }

            nestHighLight.transform.position = currentItemsBtns[index].transform.position;

            nestHighLight.gameObject.SetActive(true);
            nestHighLight.GetComponent<UISpriteAnimation>().ResetToBeginning();
            // A new drag handler is added to the selected slot each time, and the one on the
            // previous selection was destroyed above.
            tempShopItemDrag = currentItemsBtns[index].AddComponent<ShopItemDrag>();
            tempShopItemDrag.SetValues(this, currentItemsBtns[index].GetComponent<ItemEnchanterList>(), index);
        }
        else
        {
            nestHighLight.gameObject.SetActive(false);
        }

        UpdateBuyButton(item, ShopCustomization.ItemOrigin.ItemView, itemSelected);

        if (ControllerSelector.Instance.Initialized)
        {
            scrollView.CenterScrollViewOnLocalPos(nestHighLight.transform.localPosition);
        }
    }

    /// <summary>
    /// Selects stash item index and clears the grid selection. This mirrors ShowInfo, but the
    /// grid's drag component is removed only when a valid grid item was selected.
    /// </summary>
    public void ShowStashInfo(int index)
    {
        if (currentItemsBtns != null)
        {
            if (purchaseItemIndex > -1 && purchaseItemIndex < currentItemsBtns.Count)
            {
                if (currentItems.Count > purchaseItemIndex && currentItems[purchaseItemIndex].IsUnique)
                {
                    currentItemsBtns[purchaseItemIndex].GetComponent<ItemEnchanterList>().background.spriteName = "inventory_unique";
                }
                else if (currentItems.Count > purchaseItemIndex && currentItems[purchaseItemIndex].IsCrafted)
                {
                    currentItemsBtns[purchaseItemIndex].GetComponent<ItemEnchanterList>().background.spriteName = "inventory_crafted";
                }
                else
                {
                    currentItemsBtns[purchaseItemIndex].GetComponent<ItemEnchanterList>().background.spriteName = custom.Sprites.itemBg;
                }

                if (tempShopItemDrag != null)
                {
                    Destroy(tempShopItemDrag);
                }
            }
        }
        nestHighLight.gameObject.SetActive(false);

        inventory.SelectedIndex = index;

        purchaseItemIndex = -1;
        Item item = inventory.SelectedItem;
        UpdateBuyButton(item, ShopCustomization.ItemOrigin.Stash, item != null);

        itemStatsDisplay.ShowItem(item);
    }

    /// <summary>
    /// Called by name from the inventory when a stash slot is hovered; the stats panel shows the
    /// hovered item.
    /// </summary>
    private void HighlightItem(int i)
    {
        inventory.HighlightItem(i);
        itemStatsDisplay.ShowItem(inventory.HighlightedItem);
    }

    /// <summary>
    /// Out-of-range indexes, such as padding slots, leave the stats panel unchanged.
    /// </summary>
    private void HighlightItemLocal(int i)
    {
        // If we're mouse overing something, let it always override everything else
        if (i >= 0 && i < currentItems.Count)
        {
            itemStatsDisplay.ShowItem(currentItems[i]);
        }
    }

    /// <summary>
    /// When hovering ends, the stats panel goes back to the grid selection if there is one, and
    /// otherwise to the stash selection.
    /// </summary>
    private void RemoveHighlight(int i)
    {
        inventory.RemoveHighlight(i);
        if (purchaseItemIndex >= 0 && purchaseItemIndex < currentItems.Count)
        {
            itemStatsDisplay.ShowItem(currentItems[purchaseItemIndex]);
        }
        else
        {
            itemStatsDisplay.ShowItem(inventory.SelectedItem);
        }
    }

    /// <summary>
    /// The icon is shown only when the customization gives a non-empty prefix. The button is
    /// enabled only when both the caller and custom.IsButtonActive allow it, so a false active can
    /// never be turned on here.
    /// </summary>
    private void UpdateBuyButton(Item item, ShopCustomization.ItemOrigin selectedItemOrigin, bool active)
    {
        string iconPrefix = custom.ButtonIconPrefix(selectedItemOrigin);
        bool iconActive = !string.IsNullOrEmpty(iconPrefix);
        if (iconActive)
        {
            buyButtonIconAnim.namePrefix = iconPrefix;
        }
        buyButtonLabel.text = custom.ButtonLabel(item, selectedItemOrigin);
        buyButtonIconAnim.gameObject.SetActive(iconActive);

        active &= custom.IsButtonActive(selectedItemOrigin, item);
        SetBuyButtonState(active);

        buyButtonBg.width = custom.Sprites.mainButtonWidth;
    }

    private void SetBuyButtonState(bool enabled)
    {
        buyButtonBg.GetComponent<JalririaSimpleButton>().IsEnabled = enabled;
        buyButtonIconAnim.enabled = enabled;
    }

    /// <summary>
    /// A stash selection takes precedence over a grid selection. With neither selected, nothing
    /// happens.
    /// </summary>
    public void BuyButtonPressed()
    {
        if (inventory.SelectedIndex != -1)
        {
            if (inventory.SelectedItem != null)
            {
                custom.PressedButton(inventory.SelectedItem, ShopCustomization.ItemOrigin.Stash);
            }
        }
        else if (purchaseItemIndex >= 0 && purchaseItemIndex < currentItems.Count)
        {
            custom.PressedButton(currentItems[purchaseItemIndex], ShopCustomization.ItemOrigin.ItemView);
        }
    }

    /// <summary>
    /// Passes true for the second argument, where OnEnable passes false, and uses the new
    /// orientation rather than the current screen state.
    /// </summary>
    private void ScreenOrientationChanged(ScreenOrientation orientation)
    {
        bgDeco.Reveal(JalririaResolutionChangeExtension.IsLandscape(orientation), true);
    }
}
