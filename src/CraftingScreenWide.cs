/*
 * Runs a two-tab crafting screen. On the Crafting tab the player moves inventory items into
 * ingredient slots, the screen looks up a matching recipe, and the player pays gold to craft. On
 * the Recipes tab the screen lists unlocked recipes, sorted by owned ingredients or by result
 * name, and can copy one into the slots. Awake builds the inventory, stats panel and background
 * once; OnEnable resets both tabs and registers for input and orientation events, and OnDisable
 * undoes this. Both tabs share selection state, and the stats panel falls back through it in a
 * fixed order. Crafting runs in order: a confirm popup, then ConfirmCrafting updates the game
 * inventory, then CraftingAnimation fills the result slot.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public partial class CraftingScreenWide : MonoBehaviour, IInputListener, IInputKeyListener, IMovementAxisListener, IFullInputListener, ICraftingScreen
{
	/// <summary>
	/// NotSet exists so OnEnable can force ChangeTab to run both of its branches, because ChangeTab
	/// returns at once when the tab does not change.
	/// </summary>
	private enum Tab
	{
		NotSet = -1,
		Crafting = 0,
		Recipes = 1,
	}

    /// <summary>
    /// Pairs the slot graphics set in the inspector with the item the screen has placed there at
    /// runtime; the item is hidden from the inspector because only code sets it.
    /// </summary>
    [System.Serializable]
    private class Slot
    {
        public SlotRefHelper gfx;
        [HideInInspector]
        public Item item;
    }

    private const int __craftCost = 5;
	private const int __craftCostUnknown = 5;
    
    /// <summary>
    /// Gold charged for one craft. KnownRecipeSelected picks between the two constants, and both
    /// are 5, so the price is 5 either way.
    /// </summary>
    public int CraftCost { get { return KnownRecipeSelected ? __craftCost : __craftCostUnknown;} }


    
    //crafting screen sorting options
    private GenericIngType _selectedGenericIngredient = GenericIngType.Result;
    /// <summary>
    /// Pressing the header of the active sort column flips _ascendingOrder; pressing the other
    /// header switches the column and keeps the current order.
    /// </summary>
    private bool _sortByIngredients = true;
    private bool _ascendingOrder = true;

    #region recipe invokes
    /// <summary>
    /// Puts the last highlighted recipe row's background back to the normal row sprite.
    /// SelectListItemBg replaces it on each selection, and it runs before a new row is highlighted
    /// or the list is rebuilt.
    /// </summary>
    private System.Action _disablePrevRecipeHightlight = null;
    /// <summary>
    /// Null means no recipe. _dummyRecipe means an inventory item is being viewed with no recipe.
    /// While the Crafting tab is open, UpdateCraftTab overwrites this with the recipe matching the
    /// slot contents.
    /// </summary>
    private ICraftRecipe _selectedRecipe = null;
    /// <summary>
    /// Kept so UpdateRecipeTab can stop a rebuild that is still running before it starts a new one.
    /// </summary>
    private System.Collections.IEnumerator _recipeUpdateEnumerator;
    public UIScrollView recipeScrollView;
    public Transform recipeScrollViewNest;
    public GameObject recipeListPrefab;
    /// <summary>
    /// Added to y after each row is placed. With an offset of 40, rows sit at 0, 40, 80 and so on.
    /// </summary>
    public float recipeOffsetY;
    public UISprite recipeScrollHighlight;
    public UISprite ingredientsSortArrow;
    public UISprite resultSortArrow;
    /// <summary>
    /// The recipe-list sprite clicked last. If it is set while _selectedIngredient is null, a
    /// generic ingredient type is selected, and _selectedGenericIngredient holds which one.
    /// </summary>
    private GameObject _selectedGameObject = null;
    private Item _selectedIngredient = null;
    #endregion
    //item info panel
    public Transform itemStatsHolderCraft;
    public Transform itemStatsHolderRecipes;
	public GameObject itemStatsDisplayPrefab;
	/// <summary>
	/// Created in Awake under itemStatsHolderCraft; every ShowItem and ShowSpecialInfo call in this
	/// class goes through it.
	/// </summary>
	private ItemStatsDisplay itemStats;
    
    //inventory
    public Transform itemsParent;
    public GameObject inventoryPrefab;
    [HideInInspector]
    public PartyInventory inventory;
    //crafting
    [SerializeField]
    private List<Slot> craftSlots;
    [SerializeField]
    private Slot resultSlot;
    [SerializeField]
    private UISpriteAnimation resultAnim;
    [SerializeField]
    private UISprite slotCover;
    [SerializeField]
    private UISpriteAnimation resultExplosion;

    [SerializeField]
    private JalririaSimpleButton _craftButton;

	[SerializeField]
	private GameObject buttons;

    [SerializeField]
    private GameObject controllerBG;

    [SerializeField]
    private UILabel _craftLabel;
    [SerializeField]
    private GameObject _addLabel;
    [SerializeField]
    private GameObject _removeLabel;


    //bg decoration
    public GameObject bgDecoPrefab;
    /// <summary>
    /// Created and initialised once in Awake. OnEnable and orientation changes only call Reveal on
    /// it.
    /// </summary>
    private BackgroundDecorations bgDeco;
    public BackgroundDecorations.Settings bgSettings;

    //recipe tab save state
    private JalririaTabHelper _recipesHelper;
    #region Controller
    /// <summary>
    /// -2 means no craft slot is selected, -1 means the result slot, and 0 or more is an ingredient
    /// slot index. The controller's Action2 key reads this value.
    /// </summary>
    private int selectedCraftSlot = -2;
    #endregion
    /// <summary>
    /// Starts as NotSet so the first ChangeTab call always runs.
    /// </summary>
    private Tab tab = Tab.NotSet;

    /// <summary>
    /// Non-null while the crafting animation runs. HandleInventoryDoubleTap ignores taps during it,
    /// and switching to the Crafting tab stops it.
    /// </summary>
    private IEnumerator craftingAnimation;

    /// <summary>
    /// Which content the stats panel follows when UpdateCraftTab refreshes it: 1 is the inventory
    /// selection, 2 is a result item and 3 is a selected craft slot. Case 2 leaves the panel as it
    /// is.
    /// </summary>
    private int shownItemPanel;
    /// <summary>
    /// The slot last picked through SetSelectedSlot, or -1 for the result slot after a craft. The
    /// highlight-restore methods and GetSelectedItem use it as a fallback.
    /// </summary>
    private int currentSlot = -1;

    /// <summary>
    /// Each null check lets Awake keep objects that were assigned beforehand. Init receives the
    /// names of this class's callback methods as strings, with this screen as target, plus
    /// SlotCustomization to run per slot.
    /// </summary>
    void Awake ()
    {
        if (inventory == null)
		{
			inventory = inventoryPrefab.Instantiate<PartyInventory>(itemsParent);
			inventory.Init ("ShowInventoryInfo", "HandleInventoryDoubleTap", "HighlightItem", "RemoveHighlight", this, SlotCustomization);
        }
        if (itemStats == null)
        {
			itemStats = itemStatsDisplayPrefab.Instantiate<ItemStatsDisplay>(itemStatsHolderCraft);
        }
        if (bgDeco == null)
        {
            bgDeco = bgDecoPrefab.Instantiate<BackgroundDecorations>(transform);
            bgDeco.Init(bgSettings);
        }

        if (_recipesHelper == null)
        {
            _recipesHelper = new JalririaTabHelper("RecipesTabHelper");
        }
		// Starts with empty ingredient and result slots and the slot cover hidden.
		ResetSlots();
    }

    // Use this for initialization
    void OnEnable ()
	{
        // The recipe scroll bar goes back to the top before the tabs are rebuilt.
        recipeScrollView.verticalScrollBar.value = 0f;
		
        resultAnim.gameObject.SetActive (false);
        resultExplosion.gameObject.SetActive (false);

        // Setting NotSet and then switching to Recipes and then to Crafting makes both ChangeTab
        // branches run. The Recipes branch starts the list rebuild, and the Crafting branch stops
        // any animation, snaps slot sprites back and refreshes the craft tab.
        tab = Tab.NotSet;
        ChangeTab (Tab.Recipes);
        ChangeTab (Tab.Crafting);

		JalririaResolutionChange.ScreenOrientationChanged.Listen(ScreenOrientationChanged);
        bgDeco.Reveal(JalririaResolutionChange.IsLandscape(), false);

        JalririaInputManager.RegisterListener(this);

		// After the slots are cleared, the first inventory entry becomes the selection shown in
		// the stats panel.
		ResetSlots ();
        ShowInventoryInfo (0);

        // Shows either the touch buttons or the controller background to match the current input
        // panels.
        OnControllerChange();
    }

    /// <summary>
    /// Undoes OnEnable. Resetting ScrollPos to 0 makes the next list rebuild, which restores
    /// ScrollPos, open at the top. Closing the selector makes the next stick move rebuild its
    /// button list.
    /// </summary>
    void OnDisable ()
	{
        JalririaResolutionChange.ScreenOrientationChanged.Unlisten(ScreenOrientationChanged);
		ResetSlots ();

        _recipesHelper.ScrollPos = 0f;

        JalririaInputManager.UnregisterListener(this);
        ControllerSelector.Instance.Close(false);
    }

    /// <summary>
    /// Runs for each inventory slot. It gives the slot's sprite a CraftingDragItem that holds the
    /// slot's inventory index and a reference to this screen.
    /// </summary>
    private void SlotCustomization(SlotRefHelper slot, int index)
    {
        CraftingDragItem drag = slot.foreground.gameObject.AddComponent<CraftingDragItem>();
        drag.inventoryIndex = index;
        drag.craftingScreen = this;
    }

    /// <summary>
    /// Index -1 shows the current recipe's result instead of an inventory item. This method clears
    /// slot highlights and craft-slot selection. If no recipe is selected it sets _dummyRecipe, so
    /// CurrentResultingItem yields null. The add label only shows for items that are neither
    /// crafted nor unique, the same rule double tap uses.
    /// </summary>
    private void ShowInventoryInfo (int index)
	{
		if (tab != Tab.Crafting) {
			ChangeTab (Tab.Crafting);
		}

		UpdateIngredientSlotGraphics (-1);
		resultSlot.gfx.background.enabled = false;

		selectedCraftSlot = -2;

		inventory.SelectedIndex = index;

        if (_selectedRecipe == null)
        {
            RemoveRecipeSelection();
            _selectedRecipe = _dummyRecipe;
        }

		Item item = index == -1 ? CurrentResultingItem : inventory.SelectedItem;
		itemStats.ShowItem (item);

		shownItemPanel = 1;
        _addLabel.SetActive(item != null && !item.IsCrafted && !item.IsUnique);
	}

	/// <summary>
	/// Hover over an inventory slot. If no item is highlighted, the panel keeps its current
	/// content.
	/// </summary>
	private void HighlightItem (int i)
	{
		inventory.HighlightItem (i);
		if (inventory.HighlightedItem != null) {
			itemStats.ShowItem(inventory.HighlightedItem);
		}
	}

	/// <summary>
	/// An index inside the craft slots shows that slot's item, if any. Any other index, including
	/// -1, shows the result slot's item or, failing that, the selected recipe's result.
	/// </summary>
	public void HighlightItemLocal (int i)
	{
		if (i >= 0 && i < craftSlots.Count)
        {
            if (craftSlots[i].item != null)
            {
                itemStats.ShowItem(craftSlots[i].item);
            }
		}
        else
        {
			bool hasItem = resultSlot.item;
            if (!hasItem)
			    hasItem = CurrentResultingItem != null;
		
            if (hasItem)
            {
                itemStats.ShowItem(resultSlot.item ?? CurrentResultingItem);
            }
		}
	}

	/// <summary>
	/// When hover ends, the panel goes back to the selected recipe ingredient, then a selected
	/// generic type, then the inventory selection, then the current slot, and otherwise shows
	/// nothing.
	/// </summary>
	public void RemoveHighlight (int i)
	{
		inventory.RemoveHighlight (i);
        if (_selectedIngredient != null)
        {
            itemStats.ShowItem(_selectedIngredient);
        }
        else if (_selectedGameObject != null)
        {
            string sprite, title, text;
            GetGenericDescription(_selectedGenericIngredient, out sprite, out title, out text);
            itemStats.ShowSpecialInfo(sprite, title, text);
        }
        else if (inventory.SelectedItem != null)
        {
            itemStats.ShowItem(inventory.SelectedItem);
        }
        else if (currentSlot >= -1)
        {
            HighlightItemLocal(currentSlot);
        }
        else
        {
            itemStats.ShowItem(null);
        }
	}

	/// <summary>
	/// Selects the tapped item and puts it into the first empty ingredient slot. When every slot is
	/// full, GetNextEmptyIngredientSlot returns 0, so the item in slot 0 is replaced.
	/// </summary>
	private void HandleInventoryDoubleTap (int index)
    {
        if (craftingAnimation == null)
        {
            inventory.SelectedIndex = index;
            if (inventory.SelectedItem != null && !inventory.SelectedItem.IsUnique && !inventory.SelectedItem.IsCrafted)
            {
                SetIngredientSlotItem(inventory.SelectedItem, GetNextEmptyIngredientSlot());
            }
        }
	}
	

	#region Update handling
    /// <summary>
    /// Only saves the list state through StoreRecipes; it does not rebuild the list.
    /// </summary>
    private void ResetRecipeTab()
    {
        StoreRecipes();
    }

    /// <summary>
    /// Exactly one of the two objects is active, depending on MasterManager's controllerPanels
    /// flag.
    /// </summary>
    public void OnControllerChange()
    {
		buttons.SetActive (!MasterManager.Instance.controllerPanels);
        controllerBG.SetActive(MasterManager.Instance.controllerPanels);
    }

    /// <summary>
    /// Saves the scroll position, then hands every row to _recipesHelper. The loop always takes
    /// child 0, so it ends only when StoreItem has taken each row out of recipeScrollViewNest.
    /// </summary>
    private void StoreRecipes()
    {
        _recipesHelper.ScrollPos = recipeScrollView.verticalScrollBar.value;
        while (recipeScrollViewNest.childCount > 0)
        {
            _recipesHelper.StoreItem(recipeScrollViewNest.GetChild(0));
        }
    }

    /// <summary>
    /// Restarting the coroutine keeps two rebuilds from adding rows to the same nest at once.
    /// </summary>
    void UpdateRecipeTab ()
    {
        if (_recipeUpdateEnumerator != null)
        {
            StopCoroutine(_recipeUpdateEnumerator);
        }

        _recipeUpdateEnumerator = UpdateRecipeCoroutine();
        StartCoroutine(_recipeUpdateEnumerator);
    }

    /// <summary>
    /// Rebuilds the recipe list from the recipes the party knows (CampaignSave.UnlockedRecipes),
    /// sorted by the current sorter, a few rows a frame. Generic recipes show their kinds' sprites.
    /// </summary>
    private IEnumerator UpdateRecipeCoroutine()
    {
        UpdateSortArrows();
        // The old rows are removed first, so the new ones are not mixed with them.
        if (_disablePrevRecipeHightlight != null)
        {
            _disablePrevRecipeHightlight();
        }
        // Cleared after use, so a later selection does not restyle a row that has been destroyed.
        _disablePrevRecipeHightlight = null;
        recipeScrollHighlight.enabled = false;
        ControllerSelector.Instance.Close(false);
        recipeScrollViewNest.DestroyAllChildren();

        // Distinct drops duplicate unlock entries, and ids with no stored recipe are dropped, so
        // the sorter and the loop below never get a null recipe. If there is no save, the list
        // stays empty.
        List<string> ids = new List<string>();
        if (SaveManager.Instance != null && SaveManager.Instance.CampaignSave != null && SaveManager.Instance.CampaignSave.UnlockedRecipes != null)
        {
            ids = SaveManager.Instance.CampaignSave.UnlockedRecipes.Distinct().Where(X => CraftRecipeStorage.Instance.GetRecipeWithId(X) != null).ToList();
        }
        ids.Sort(GetCurrentSorter());

        // Running vertical position; each SetRecipeListItemGfx call advances it by recipeOffsetY.
        float y = 0f;
        for (int i = 0; i < ids.Count; ++i)
        {
            ICraftRecipe recipe = CraftRecipeStorage.Instance.GetRecipeWithId(ids[i]);
            // Generic recipes have no fixed items. Each ingredient shows its type's sprite and the
            // result shows the enchanted sprite. Click and hover handlers are wired for as many
            // ingredients as both the recipe and the row have.
            if (recipe is GenericRecipe)
            {
                List<GenericIngType> types = (recipe as GenericRecipe).GenericIngredients;
                RecipeListItem clone = recipeListPrefab.Instantiate<RecipeListItem>(recipeScrollViewNest, new Vector3(0, y));
                clone.recipe = recipe;
                List<string> sprites = types.ConvertAll<string>(X =>
                {
                    string sprite, title, text;
                    GetGenericDescription(X, out sprite, out title, out text);
                    return sprite;
                });
                SetRecipeListItemGfx(clone, ref y, sprites, "enchant_recipes_general_enchanted");
                for (int t = 0; t < types.Count && t < clone.ingredients.Count; ++t)
                {
                    SetGenericRecipeListItemInput(clone.ingredients[t].gameObject, types[t]);
                }
                SetGenericRecipeListItemInput(clone.result.gameObject, GenericIngType.Result);
            }
            else
            {
                CreateRecipe(recipe, ref y);
            }
            // A few rows a frame keep the screen responsive while a long list is built.
            if (i % 10 == 9)
            {
                yield return null;
            }
        }

        // The saved scroll position is applied only after every row exists, so the scroll view can
        // measure the full list.
        recipeScrollView.ResetPosition();
        recipeScrollView.verticalScrollBar.value = _recipesHelper.ScrollPos;
        _recipeUpdateEnumerator = null;
    }

    /// <summary>
    /// Multi-result recipes show the random charm sprite instead of their ResultingItem's sprite.
    /// </summary>
    private void CreateRecipe(ICraftRecipe recipe, ref float y)
    {
        List<Item> ingredients = recipe.Ingredients;
        RecipeListItem clone = recipeListPrefab.Instantiate<RecipeListItem>(recipeScrollViewNest, new Vector3(0, y));
        clone.recipe = recipe;
        if (recipe.MultiResult)
        {
            SetRecipeListItemGfx(clone, ref y, recipe.Ingredients, recipe.ResultingItem, Item.RandomCharm.SpriteName);
        }
        else
        {
            SetRecipeListItemGfx(clone, ref y, ingredients, recipe.ResultingItem, string.Empty);
        }
        SetRecipeListItemInput(clone);
    }
    
    /// <summary>
    /// Sets the sprites first, which also advances y. Each repeat of an ingredient uses up one
    /// owned copy. For example, if a recipe needs the same item twice and the party owns 1, the
    /// first sprite gets 1-0=1 and full alpha, and the second gets 1-1=0 and alpha 0.5.
    /// </summary>
    private void SetRecipeListItemGfx(RecipeListItem listItem, ref float y, List<Item> ingredients, Item result, string multiresultsprite = "")
    {
        SetRecipeListItemGfx(listItem, ref y, ingredients.ConvertAll<string>(X => X.SpriteName), !string.IsNullOrEmpty(multiresultsprite) ? multiresultsprite : result.SpriteName);
        List<Item> checkedItems = new List<Item>();
        for (int i = 0; i < listItem.ingredients.Count; ++i)
        {
            int num = 0;
            if (i < ingredients.Count)
            {
                Item ingre = ingredients[i];
                GameManager.Instance.itemInventory.TryGetValue(ingre, out num);
                num -= checkedItems.Count(X => X == ingre);
                listItem.ingredients[i].alpha = num >= 1 ? 1 : 0.5f;
                checkedItems.Add(ingre);
            }
        }
    }

    /// <summary>
    /// Row sprites beyond the end of the list get the empty sprite, so a row with three sprites and
    /// a two-ingredient recipe leaves the third blank.
    /// </summary>
    private void SetRecipeListItemGfx(RecipeListItem listItem, ref float y, List<string> ingredientSprites, string resultSprite)
    {
        y += recipeOffsetY;
        
        for (int i = 0; i < listItem.ingredients.Count; ++i)
        {
            string sprite = Helper.EmptySprite;
            if (i < ingredientSprites.Count)
            {
                sprite = ingredientSprites[i];
            }
            var item = listItem.ingredients[i];
            item.spriteName = sprite;
        }

        listItem.result.spriteName = resultSprite;
    }

    /// <summary>
    /// Indexes the row's sprites by the recipe's ingredient count, so the row must have at least as
    /// many sprites as the recipe has ingredients. Hover delegates are bound by method name and
    /// pass the item's name.
    /// </summary>
    private void SetRecipeListItemInput(RecipeListItem listItem)
    {
        List<Item> ingredients = listItem.recipe.Ingredients;
        for (int i = 0; i < ingredients.Count; ++i)
        {
            Item ingredient = ingredients[i];
            UISprite ingredientGo = listItem.ingredients[i];
            UIEventListener.Get(ingredientGo.gameObject).onClick += (X) => ListItemIngredientClicked(X, ingredient);

            ingredientGo.gameObject.GetComponent<JalririaSimpleButton>().SetMouseOverEnterDelegate("HighlightRecipeItem", this, ingredient.name);
            ingredientGo.gameObject.GetComponent<JalririaSimpleButton>().SetMouseOverLeftDelegate("RemoveRecipeHighlight", this);
        }
        // MultiResult is checked when the click happens. "mysteryitem" is the key that
        // HighlightRecipeItem maps to the random charm.
        UIEventListener.Get(listItem.result.gameObject).onClick += (X) => { if (listItem.recipe.MultiResult) { ListItemIngredientClicked(X, Item.RandomCharm); } else { ListItemIngredientClicked(X, listItem.recipe.ResultingItem); }; };
        if (listItem.recipe.MultiResult)
        {
            listItem.result.gameObject.GetComponent<JalririaSimpleButton>().SetMouseOverEnterDelegate("HighlightRecipeItem", this, "mysteryitem");
        }
        else
        {
            listItem.result.gameObject.GetComponent<JalririaSimpleButton>().SetMouseOverEnterDelegate("HighlightRecipeItem", this, listItem.recipe.ResultingItem.name);
        }
        listItem.result.gameObject.GetComponent<JalririaSimpleButton>().SetMouseOverLeftDelegate("RemoveRecipeHighlight", this);
    }

    /// <summary>
    /// Hover passes the type as an int because the delegate is bound by method name;
    /// HighlightRecipeType casts it back.
    /// </summary>
    private void SetGenericRecipeListItemInput(GameObject go, GenericIngType type)
    {   
        UIEventListener.Get(go).onClick += (X) => ListItemGenericIngredientClicked(X, type);

        go.GetComponent<JalririaSimpleButton>().SetMouseOverEnterDelegate("HighlightRecipeType", this, (int)type);
        go.GetComponent<JalririaSimpleButton>().SetMouseOverLeftDelegate("RemoveRecipeHighlight", this);
    }

    /// <summary>
    /// The sender is the row. The dummy check comes first because DummyRecipe.Ingredients throws,
    /// and the short-circuit keeps the count from running on it. The craft button is enabled only
    /// when every ingredient is owned.
    /// </summary>
    private void SelectListItemBg(GameObject sender)
    {
        RecipeListItem listItem = sender.GetComponent<RecipeListItem>();
        _selectedRecipe = listItem.recipe;
        bool canCraft = _selectedRecipe != _dummyRecipe && CountNumberOfUnOwnedIngredients(_selectedRecipe) == 0;
        _craftButton.IsEnabled = canCraft;
        if (_disablePrevRecipeHightlight != null)
        {
            _disablePrevRecipeHightlight();
        }
        // Captures this row so the next selection or rebuild can put its background back to
        // normal.
        _disablePrevRecipeHightlight = () => { listItem.bgHighlight.spriteName = "enchant_recipes_row"; };
        listItem.bgHighlight.spriteName = "enchant_recipes_rowselection";
    }

    /// <summary>
    /// Clears ingredient highlights, the result highlight, the inventory index and the craft-slot
    /// selection, so the recipe-list choice is the only selection left. The clicked sprite's parent
    /// is the row.
    /// </summary>
    private void ListItemIngredientClicked(GameObject sender, Item item)
    {
        if (tab != Tab.Recipes)
        {
            ChangeTab(Tab.Recipes);
        }

		UpdateIngredientSlotGraphics(-1);
		resultSlot.gfx.background.enabled = false;
		inventory.SelectedIndex = -1;

		selectedCraftSlot = -2;


        GameObject parent = sender.transform.parent.gameObject;
        
        SelectListItemBg(parent);

        _selectedIngredient = item;
        _selectedGameObject = sender;
        recipeScrollHighlight.transform.position =  sender.transform.position;
        recipeScrollHighlight.enabled = true;

        itemStats.ShowItem(item);

        // Centering only happens while the controller selector is active, so mouse and touch users
        // keep their scroll position.
        if (ControllerSelector.Instance.Initialized)
        {
            JalririaNGUITools.CenterScrollViewOnLocalPos(recipeScrollView, sender.transform.parent.localPosition);
        }

        _addLabel.SetActive(false);
    }

    /// <summary>
    /// Reuses the item path with a null item to get the tab switch and row selection, then sets the
    /// generic-type state and replaces the panel content.
    /// </summary>
    private void ListItemGenericIngredientClicked(GameObject sender, GenericIngType type)
    {
        ListItemIngredientClicked(sender, null);
        _selectedIngredient = null;
        _selectedGameObject = sender;
        _selectedGenericIngredient = type;

        string sprite, title, text;
        GetGenericDescription(type, out sprite, out title, out text);

        itemStats.ShowSpecialInfo(sprite, title, text);

        if (ControllerSelector.Instance.Initialized)
        {
            JalririaNGUITools.CenterScrollViewOnLocalPos(recipeScrollView, sender.transform.localPosition);
        }
    }

    private void HighlightRecipeType(int type)
    {
        string sprite, title, text;
        GetGenericDescription((GenericIngType)type, out sprite, out title, out text);

        itemStats.ShowSpecialInfo(sprite, title, text);

    }

    /// <summary>
    /// Recipe items are looked up by name, except for the "mysteryitem" key.
    /// </summary>
    private void HighlightRecipeItem(string itemname)
    {
        itemStats.ShowItem(
            itemname != "mysteryitem" ? GameLibrary.Instance.GetItem(itemname) : Item.RandomCharm
        );
    }

    /// <summary>
    /// Clears recipe-list selection, puts the last row's background back, and refreshes the panel,
    /// which now falls through to the inventory or slot content.
    /// </summary>
    private void RemoveRecipeSelection()
    {
        _selectedIngredient = null;
        _selectedGameObject = null;
        recipeScrollHighlight.enabled = false;
        if (_disablePrevRecipeHightlight != null)
        {
            _disablePrevRecipeHightlight();
        }
        RemoveRecipeHighlight();
    }

    /// <summary>
    /// Same fallback order as RemoveHighlight, but the current-slot fallback needs currentSlot to
    /// be 0 or more.
    /// </summary>
    private void RemoveRecipeHighlight()
    {
        if (_selectedIngredient != null)
        {
            itemStats.ShowItem(_selectedIngredient);
        }
        else if (_selectedGameObject != null)
        {
            string sprite, title, text;
            GetGenericDescription(_selectedGenericIngredient, out sprite, out title, out text);

            itemStats.ShowSpecialInfo(sprite, title, text);
        }
        else if (inventory.SelectedItem != null)
        {
            itemStats.ShowItem(inventory.SelectedItem);
        }
        else if (currentSlot >= 0)
        {
            HighlightItemLocal(currentSlot);
        }
        else
        {
            itemStats.ShowItem(null);
        }
    }

    /// <summary>
    /// Unknown types get the empty sprite and empty strings.
    /// </summary>
    private void GetGenericDescription(GenericIngType type, out string itemSpriteName, out string title, out string text)
    {
        switch (type)
        {
            case GenericIngType.Equipment:
                itemSpriteName = "enchant_recipes_general_equipment";
                title = Language.Get("Crafting_Generic_Equipment_Title");
                text = Language.Get("Crafting_Generic_Equipment_Text");
                break;
            case GenericIngType.Scroll:
                itemSpriteName = "enchant_recipes_general_scroll";
                title = Language.Get("Crafting_Generic_Scroll_Title");
                text = Language.Get("Crafting_Generic_Scroll_Text");
                break;
            case GenericIngType.Charm:
                itemSpriteName = "enchant_recipes_general_charm";
                title = Language.Get("Crafting_Generic_CharmStone_Title");
                text = Language.Get("Crafting_Generic_CharmStone_Text");
                break;
            case GenericIngType.Result:
                itemSpriteName = "enchant_recipes_general_enchanted";
                title = Language.Get("Crafting_Generic_Result_Title");
                text = Language.Get("Crafting_Generic_Result_Text");
                break;
            default:
                itemSpriteName = Helper.EmptySprite;
                title = string.Empty;
                text = string.Empty;
                break;
        }
    }

    /// <summary>
    /// Groups repeated ingredients and caps owned copies at the number needed. For example, a
    /// recipe needing A, A and B, with 5 A and 0 B owned, gives min(5,2)+min(0,1)=2 owned, so 3-2=1
    /// is missing. A null recipe returns 0.
    /// </summary>
    private int CountNumberOfUnOwnedIngredients(ICraftRecipe recipe)
    {
        if (recipe == null) return 0;

        var ingredientLookup =
            from ingredient in recipe.Ingredients
            group ingredient by ingredient
            into g select new { Ingredient = g.Key, Count = g.Count() };

        int ingredientsInInventory = 0;

        foreach (var value in ingredientLookup)
        {
            int inventoryCount;
            GameManager.Instance.itemInventory.TryGetValue(value.Ingredient, out inventoryCount);
            ingredientsInInventory += Mathf.Min(inventoryCount, value.Count);
        }

        int notOwned = recipe.Ingredients.Count - ingredientsInInventory;
        return notOwned;
    }

    /// <summary>
    /// A press always rebuilds the list, which also redraws the sort arrows.
    /// </summary>
    public void SortByIngredientsPress()
    {
        if (_sortByIngredients)
        {
            _ascendingOrder = !_ascendingOrder;
        }
        else
        {
            _sortByIngredients = true;
        }
        UpdateRecipeTab();
    }

    public void SortByResultPress()
    {
        if (!_sortByIngredients)
        {
            _ascendingOrder = !_ascendingOrder;
        }
        else
        {
            _sortByIngredients = false;
        }
        UpdateRecipeTab();
    }

    /// <summary>
    /// The sign is captured when the comparison is created, so a later order change needs a new
    /// sorter.
    /// </summary>
    private System.Comparison<string> GetCurrentSorter()
    {
        System.Comparison<string> result;
        int sign = _ascendingOrder ? 1 : -1;
        if (_sortByIngredients)
        {
            result = (X, Y) => SortByIngredients(X, Y, sign);
        }
        else
        {
            result = (X, Y) => SortByResult(X, Y, sign);
        }

        return result;
    }

    /// <summary>
    /// Ids with no recipe go last, and generic recipes go first whatever the sign. Then, in
    /// ascending order, fewer missing ingredients come first, then more ingredients (the comparison
    /// is negated), then the result name. For example, with 0 missing each, 3 ingredients against 2
    /// gives -1, so the 3-ingredient recipe comes first.
    /// </summary>
    private int SortByIngredients(string r1, string r2, int sign)
    {
        ICraftRecipe x = CraftRecipeStorage.Instance.GetRecipeWithId(r1);
        ICraftRecipe y = CraftRecipeStorage.Instance.GetRecipeWithId(r2);
        if (x == null)
        {
            return 1;
        }
        if (y == null)
        {
            return -1;
        }

        int notOwnedX = CountNumberOfUnOwnedIngredients(x);
        int notOwnedY = CountNumberOfUnOwnedIngredients(y);
        if ((x is GenericRecipe) ^ (y is GenericRecipe))
        {
            return x is GenericRecipe ? -1 : 1;
        }
        int notOwnedItemSort = notOwnedX.CompareTo(notOwnedY);
        if (notOwnedItemSort != 0)
        {
            return sign * notOwnedItemSort;
        }

        int numIngredientsSort = -x.Ingredients.Count.CompareTo(y.Ingredients.Count);
        if (numIngredientsSort != 0)
        {
            return sign * numIngredientsSort;
        }
        return SortByResult(r1, r2, sign);
    }

    /// <summary>
    /// Ids with no recipe go last, and generic recipes go first. A null result sorts after a named
    /// one in ascending order because the sign is returned. Otherwise recipes compare by ItemName.
    /// </summary>
    private int SortByResult(string r1, string r2, int sign)
    {
        ICraftRecipe x = CraftRecipeStorage.Instance.GetRecipeWithId(r1);
        ICraftRecipe y = CraftRecipeStorage.Instance.GetRecipeWithId(r2);
        if (x == null)
        {
            return 1;
        }
        if (y == null)
        {
            return -1;
        }
        if ((x is GenericRecipe) ^ (y is GenericRecipe))
        {
            return x is GenericRecipe ? -1 : 1;
        }
        if (x.ResultingItem == null)
        {
            return sign;
        }
        if (y.ResultingItem == null)
        {
            return -sign;
        }
        return sign * x.ResultingItem.ItemName().CompareTo(y.ResultingItem.ItemName());
    }

    /// <summary>
    /// The selected column gets the selected sprite. Both arrows turn 180 degrees for descending
    /// order.
    /// </summary>
    private void UpdateSortArrows()
    {
        ingredientsSortArrow.spriteName = _sortByIngredients ? "enchant_recipes_sort_selected" : "enchant_recipes_sort_unselected";
        resultSortArrow.spriteName = _sortByIngredients ? "enchant_recipes_sort_unselected" : "enchant_recipes_sort_selected";
        float angle = (_ascendingOrder ? 0 : 180);
        ingredientsSortArrow.transform.localRotation = Quaternion.Euler(0, 0, angle);
        resultSortArrow.transform.localRotation = Quaternion.Euler(0, 0, angle);
    }
    #endregion

    /// <summary>
    /// Generic recipes always count as known. Otherwise the recipe's result must have been revealed
    /// in CraftRecipeStorage.
    /// </summary>
    private bool KnownRecipeSelected
    {
        get
        {
            if (_selectedRecipe == null)
                return false;
            return CraftRecipeStorage.Instance.HasBeenRevealed(_selectedRecipe.ResultingItem) || (_selectedRecipe is GenericRecipe);
        }
    }

	/// <summary>
	/// Multi-result recipes yield the random charm. The dummy recipe and no recipe yield null.
	/// </summary>
	public Item CurrentResultingItem { get { return _selectedRecipe != null ? _selectedRecipe.MultiResult ? Item.RandomCharm : _selectedRecipe.ResultingItem : null; } }

    /// <summary>
    /// Switching to Crafting stops the crafting animation and snaps the tweened slot sprites back
    /// before refreshing. Passing -1 when a recipe is selected makes the panel show that recipe's
    /// result.
    /// </summary>
    private void ChangeTab (Tab newTab)
    {
        if (tab == newTab)
            return;

        tab = newTab;

        bool crafting = tab == Tab.Crafting;
        bool recipes = tab == Tab.Recipes;

        if (crafting)
        {
            if (craftingAnimation != null)
            {
                StopCoroutine(craftingAnimation);
                craftingAnimation = null;
            }
            RestoreSlotPositions();
            UpdateCraftTab();

            ShowInventoryInfo(_selectedRecipe != null ? -1 : inventory.SelectedIndex);
        }
        else if (recipes)
        {
            UpdateRecipeTab();
            // Clears the UI camera's focused object when the recipe list opens.
            UICamera.selectedObject = null;
        }
    }

    /// <summary>
    /// One shared instance, compared by reference to tell "no recipe chosen" apart from a real
    /// recipe.
    /// </summary>
    private static DummyRecipe _dummyRecipe = new DummyRecipe();

    /// <summary>
    /// Passes every slotted item, the result included, to the inventory view. Only on the Crafting
    /// tab does it re-match the recipe and refresh the button, labels and panel. Two filled slots
    /// enable the button even when no recipe matches, and ConfirmCrafting handles that case as a
    /// failed craft.
    /// </summary>
    public void UpdateCraftTab()
    {
        List<Item> items = GetItemsInAllSlots();

        inventory.UpdateInventory(items);

        if (tab == Tab.Crafting)
        {
            _selectedRecipe = GetRecipeForCurrentIngredients();

            bool canCraft = NumItemsInSlots() >= 2;

            _craftButton.IsEnabled = canCraft;
            _craftButton.Text = Language.GetWithParams("Crafting_CraftButtonLabel_Crafting", CraftCost);
            // The controller label reuses the button text behind a gamepad icon tag.
            _craftLabel.text = "[icon_gamepad_a] " + _craftButton.Text;

            var resultingItem = CurrentResultingItem;
            UpdateResultSlotGraphics(selectedCraftSlot == -1, resultingItem);

            _removeLabel.SetActive(craftSlots.FindIndex(x => x.item != null) > -1);
            if (inventory.SelectedIndex > -1)
            {
                _addLabel.SetActive(inventory.SelectedItem != null && !inventory.SelectedItem.IsCrafted && !inventory.SelectedItem.IsUnique); 
            }
            else if (selectedCraftSlot > -2)
            {
                if (selectedCraftSlot == -1)
                {
                    _addLabel.SetActive(resultSlot.item != null);
                }
                else
                {
                    _addLabel.SetActive(craftSlots[selectedCraftSlot].item != null);
                }
            }

			if (shownItemPanel == 1)
            {
				craftSlots.ForEach(X => X.gfx.background.enabled = false);
				resultSlot.gfx.background.enabled = false;
				itemStats.ShowItem (inventory.SelectedItem);
            }
			else if (shownItemPanel == 2)
            {

			}
			else if (shownItemPanel == 3)
            {
				// Shows the first slot with both an item and a highlighted background. The return
				// ends UpdateCraftTab at that point.
				using (var x = craftSlots.GetEnumerator ()) {
					while (x.MoveNext ()) {
						Slot i = x.Current;
						if (i.item != null && i.gfx.background.enabled) {
							itemStats.ShowItem (i.item);
							return;
						}
					}
				}
			}

        }
    }
	#region Recipe
    /// <summary>
    /// The lookup includes the result slot's item. A generic recipe receives only the ingredient
    /// slots' items.
    /// </summary>
    private ICraftRecipe GetRecipeForCurrentIngredients()
    {
        ICraftRecipe foundRecipe = CraftRecipeStorage.Instance.GetRecipeWithIngredients(GetItemsInAllSlots());
        if (foundRecipe == null)
        {
            return null;
        }

        if (foundRecipe is GenericRecipe)
        {
            (foundRecipe as GenericRecipe).SetIngredients(GetSelectedIngredients());
        }

        return foundRecipe;
    }

    

    /// <summary>
    /// On the Recipes tab the button copies the selected recipe into the slots instead of crafting.
    /// </summary>
    public void CraftButtonPress()
    {
		if (tab == Tab.Crafting && _craftButton.IsEnabled)
        {
			StartCoroutine (StartCrafting ());
        }
        else if (tab == Tab.Recipes)
        {
            UseRecipe();
        }
    }

	/// <summary>
	/// Steps, in order: at least two ingredients, room for the result, enough gold, then a yes/no
	/// popup. The coroutine waits for the answer before ConfirmCrafting. When gold is short, the
	/// player is offered a way to get more.
	/// </summary>
	private IEnumerator StartCrafting(){
		List<Item> ingredients = GetSelectedIngredients ();
		if (ingredients.Count < 2) {
			yield break;
		}

		bool hasRoom = CheckRoomForResultingItem (ingredients);
		if (!hasRoom) {
            var options = new Popup.AlertOptions();
            PopupAlert.Show(options
                .Title(Language.Get("Crafting_NoRoomForItem_Title"))
                .Message(Language.GetWithParams("Crafting_NoRoomForItem_Text", CraftCost))
            );
			yield break;
		}

		if (GameManager.Instance.CanAfford (CraftCost)) {
            var options = new Popup.QuestionOptions();
            var popup = PopupQuestion.Show(options
                .Title(Language.Get("Crafting_PayForCraft_Title"))
                .Message(Language.GetWithParams("Crafting_PayForCraft_Text", CraftCost))
            );
			yield return StartCoroutine(popup.Result.Wait);

			if (popup.Result.Value.data.yes) {
				yield return StartCoroutine(ConfirmCrafting (ingredients));
			}

		} else {
			Helper.ShowGetMoreGoldQuestion(Language.Get("Blacksmith_NotEnoughGold", "Interface"));
		}

	}

    /// <summary>
    /// Needs a real recipe with every ingredient owned. It fills slots 0 to n-1 in recipe order;
    /// SetIngredientSlotItem skips indices past the last slot. Switching to Crafting then
    /// re-matches the recipe from the slots.
    /// </summary>
    private void UseRecipe()
    {
        if(_selectedRecipe == null || _selectedRecipe == _dummyRecipe)
        {
            return;
        }
        if (CountNumberOfUnOwnedIngredients(_selectedRecipe) > 0)
        {
            return;
        }
        ResetSlots();
        List<Item> ingredients = _selectedRecipe.Ingredients;
        itemStats.ShowItem(CurrentResultingItem);
        shownItemPanel = 2;
        for (int i = 0; i < ingredients.Count; i++)
        {
            SetIngredientSlotItem(ingredients[i], i);
        }
        inventory.SelectedIndex = -1;
        UpdateResultSlotGraphics(true, CurrentResultingItem);
        ChangeTab(Tab.Crafting);
    }

    /// <summary>
    /// Gold is spent before the recipe is looked up again from the ingredients. With no recipe, the
    /// gold is still spent and the animation shows the failure popup, and the ingredients stay in
    /// the game inventory. A generic recipe whose result comes back null follows the same failure
    /// path after its ingredients are cleared.
    /// </summary>
    private IEnumerator ConfirmCrafting(List<Item> ingredients)
    {
        int cost = CraftCost;
        if (!GameManager.Instance.SpendGold(cost))
        {
            yield break;
        }
        ICraftRecipe recipe = CraftRecipeStorage.Instance.GetRecipeWithIngredients(ingredients);
        StatsCenter.CraftedItem((recipe != null) ? recipe.ResultingItem : null, KnownRecipeSelected, cost);
        Item resultingItem = null;
        if (recipe != null)
        {
            if (recipe is GenericRecipe)
            {
                (recipe as GenericRecipe).SetIngredients(ingredients);
                if (recipe.ResultingItem == null)
                {
                    (recipe as GenericRecipe).SetIngredients(null);
                    craftingAnimation = CraftingAnimation(null, null);
                    StartCoroutine(craftingAnimation);
                    yield break;
                }
            }

            using (var x = ingredients.GetEnumerator())
            {
                while (x.MoveNext())
                {
                    Item item = x.Current;
                    GameManager.Instance.RemoveItemFromInventory(item);
                }
            }

            // Only successful crafts take the ingredients, add the result and record the recipe id
            // as unlocked.
            resultingItem = recipe.ResultingItem;
			StatsCenter.PartyGainedNewItem(resultingItem,1);
            GameManager.Instance.AddItemToInventory(resultingItem);
            GameManager.Instance.AddRecipeUnlocked(recipe.Id);
        }

        craftingAnimation = CraftingAnimation(recipe, resultingItem);
        StartCoroutine(craftingAnimation);
    }

    /// <summary>
    /// Slot i tweens to the result position over 0.5-0.1*i seconds, so three slots take 0.5, 0.4
    /// and 0.3 s. The coroutine then waits 0.5 s plus a third of the explosion's length, which is
    /// frames divided by framesPerSecond.
    /// </summary>
    private IEnumerator CraftingAnimation(ICraftRecipe recipe, Item resultingItem)
    {
        MediaLibrary.Instance.PlayAudio("craft-item", 0);
        _craftButton.IsEnabled = false;
        slotCover.gameObject.SetActive(true);

        Vector3 resultPos = resultSlot.gfx.foreground.transform.position;
        float time = 0.5f; // start at 500 ms
        float delay = 0.1f;
        for (int i = 0; i < craftSlots.Count; i++)
        {
            float moveTime = time - (delay * i); // lower by 100 ms each time
            var sprite = craftSlots[i].gfx.foreground;

            TweenPosition tween = TweenPosition.Begin(sprite.gameObject, moveTime, resultPos, true);
            tween.method = UITweener.Method.EaseOut;
        }

        resultExplosion.gameObject.SetActive(true);

        yield return new WaitForSeconds(time);

        resultExplosion.ResetToBeginning();
        float explosionLength_s = resultExplosion.frames / resultExplosion.framesPerSecond;
        yield return new WaitForSeconds(explosionLength_s / 3); // Start the fade away                

        // Clears the slots on screen; the items were already taken out of the game inventory in
        // ConfirmCrafting.
        ResetSlots();

        if (recipe != null)
        {
            UpdateResultSlotGraphics(true, resultingItem);
            // currentSlot is set to -1 so the panel and the controller selection follow the new
            // item.
            PutItemToSlot(resultingItem, resultSlot);
            currentSlot = -1;
            if (recipe is GenericRecipe)
            {
                (recipe as GenericRecipe).SetIngredients(null);
            }
            resultAnim.gameObject.SetActive(true);
        }
        else
        {
            var options = new Popup.AlertOptions();
            var popup = PopupAlert.Show(options
                .Title(Language.Get("Crafting_Failed_Title", "Interface"))
                .Message(Language.Get("Crafting_Failed_Text", "Interface"))
                .ItemSpriteName("crafting_failed_icon")
            );
            yield return StartCoroutine(popup.Result.Wait);
            UpdateResultSlotGraphics(false, null);
        }
        
        // Snaps the tweened sprites back to their slot centres so the slots are usable again.
        RestoreSlotPositions();

        UpdateCraftTab();
        craftingAnimation = null;
    }

    /// <summary>
    /// Room is assumed when the inventory is not full. It is also assumed when a known,
    /// single-result recipe is selected whose result is already in the game inventory. Otherwise
    /// there is room only if some ingredient uses up every owned copy. For example, using A, A, B
    /// while owning exactly 2 A returns true.
    /// </summary>
    private bool CheckRoomForResultingItem(List<Item> ingredients)
    {
        if (GameManager.Instance.InventoryFull && !(KnownRecipeSelected && GameManager.Instance.itemInventory.ContainsKey(_selectedRecipe.ResultingItem) && !_selectedRecipe.MultiResult))
        {
            var ingredientLookup =
                from ingredient in ingredients
                group ingredient by ingredient
                into g select new { Ingredient = g.Key, Count = g.Count() };

            foreach (var value in ingredientLookup)
            {
                int inventoryCount;
                GameManager.Instance.itemInventory.TryGetValue(value.Ingredient, out inventoryCount);
                if (inventoryCount == value.Count)
                {
                    return true;
                }
            }
            return false;
        }
        else
        {
            return true;
        }
    }
    #endregion
    #region Slots

    /// <summary>
    /// Returns 0 when every slot is full, so callers then overwrite slot 0.
    /// </summary>
    private int GetNextEmptyIngredientSlot() {
		for (int i = 0; i < craftSlots.Count; ++i) {
			if(craftSlots[i].item == null) {
				return i;
			}
		}
		return 0;
	}

	/// <summary>
	/// Returns 0 when every slot is empty. Action3 then resets the already-empty slot 0 and
	/// refreshes.
	/// </summary>
	private int GetLastFullIngedientSlot() {
		for (int i = craftSlots.Count-1; i >= 0; --i) {
			if(craftSlots[i].item != null) {
				return i;
			}
		}
		return 0;
	}

    /// <summary>
    /// A null item falls back to the inventory selection. A filled result slot is emptied first,
    /// without moving the selection. An out-of-range index places nothing but the tab is still
    /// refreshed. This method does not check unique or crafted items; both callers shown do.
    /// </summary>
    internal void SetIngredientSlotItem(Item item, int ingredientSlotIndex)
    {
        if (item == null)
        {
            item = inventory.SelectedItem;
        }
        if (item == null)
        {
            return;
        }

        if (ingredientSlotIndex >= 0 && ingredientSlotIndex < craftSlots.Count)
        {
            if (resultSlot.item != null)
            {
                ReturnToInventoryWithParam(-1, false);
            }

            Slot slot = craftSlots[ingredientSlotIndex];
            PutItemToSlot(item, slot);
        }

        UpdateCraftTab();
    }

    /// <summary>
    /// Used with an inventory index. Unique and crafted items are rejected, and an accepted item
    /// also selects its slot.
    /// </summary>
    public void SetIngredientSlotItem(int inventoryIndex, int ingredientSlotIndex) {
        var item = inventory.GetItem(inventoryIndex);
        if (item != null && !item.IsUnique && !item.IsCrafted)
        {
            SetIngredientSlotItem(item, ingredientSlotIndex);
            SetSelectedSlot(ingredientSlotIndex);
        }
    }

    /// <summary>
    /// A null item leaves the slot unchanged.
    /// </summary>
    static private void PutItemToSlot(Item item, Slot slot)
    {
        if (item != null)
        {
            slot.item = item;
            slot.gfx.foreground.spriteName = item.SpriteName;
        }
    }

    private int NumItemsInSlots()
    {
        return craftSlots.Count(X => X.item != null);
    }

    /// <summary>
    /// Returns the ingredients in slot order with the result slot's item added last.
    /// </summary>
    private List<Item> GetItemsInAllSlots()
    {
        List<Item> result = GetSelectedIngredients();
        if (resultSlot.item != null)
        {
            result.Add(resultSlot.item);
        }
        return result;
    }
    
    private List<Item> GetSelectedIngredients()
    {
        List<Item> result = new List<Item>();
        using (var x = craftSlots.GetEnumerator())
        {
            while (x.MoveNext())
            {
                Slot item = x.Current;
                if (item.item != null)
                {
                    result.Add(item.item);
                }
            }
        }
        return result;
    }

	/// <summary>
	/// Removes any leftover TweenPosition so it cannot move the sprite again, then puts the sprite
	/// back at the slot's centre.
	/// </summary>
	private void RestoreSlotPositions()
    {
		var x = craftSlots.GetEnumerator ();
        while (x.MoveNext())
        {
			Slot item = x.Current;
			var sprite = item.gfx.foreground;
			var tweener = sprite.GetComponent<TweenPosition> ();
			if (tweener != null) {
				Destroy (tweener);
			}
			sprite.transform.localPosition = Vector3.zero;
        }
    }
    #endregion
    #region  Items
    /// <summary>
    /// Also hides the cover that CraftingAnimation shows over the slots.
    /// </summary>
    private void ResetSlots()
    {
        slotCover.gameObject.SetActive(false);
		using (var x = craftSlots.GetEnumerator ()) {
			while (x.MoveNext ()) {
				Slot item = x.Current;
				ResetSlot(item);
			}
		}
        ResetSlot(resultSlot);
    }

    private void ResetSlot(int index)
    {
        Slot slot = craftSlots[index];
        ResetSlot(slot);
    }

    /// <summary>
    /// Clears the item and shows the empty sprite; the sprite's alpha and enabled state are left as
    /// they are.
    /// </summary>
    private void ResetSlot(Slot slot)
    {
        slot.item = null;
        slot.gfx.foreground.spriteName = Helper.EmptySprite;
    }

    /// <summary>
    /// Sends the slot's item back and makes it the inventory selection.
    /// </summary>
    public void ReturnToInventory(int slotIndex)
    {
		ReturnToInventoryWithParam (slotIndex,true);
	}

	/// <summary>
	/// -1 means the result slot; if it is empty the method returns without refreshing, and the
	/// result animations are hidden. Only when moveSelection is true does the returned item become
	/// the inventory selection.
	/// </summary>
	private void ReturnToInventoryWithParam(int slotIndex, bool moveSelection)
	{
		Item o;
        if (slotIndex == -1)
        {
            o = resultSlot.item;
			if (o == null) {
				return;
			}
            ResetSlot(resultSlot);
			resultAnim.gameObject.SetActive(false);
			resultExplosion.gameObject.SetActive(false);
        }
        else
        {
			o = craftSlots[slotIndex].item;
            ResetSlot(slotIndex);
        }

		if (moveSelection) {
        inventory.SelectedItem = o;
		shownItemPanel = 1;
        }
        
        UpdateCraftTab();
    }

	/// <summary>
	/// With no item given and the slot selected, the recipe's result is used first, then the slot's
	/// item. If neither exists, the slot is drawn empty with its background set to selected.
	/// </summary>
	internal void UpdateResultSlotGraphics (bool selected, Item resultingItem = null)
    {
        bool hasItem = resultSlot.item != null;
        if (resultingItem == null)
        {
            if (selected)
            {
                if (_selectedRecipe != null)
                {
                    resultingItem = CurrentResultingItem;
                }
                else if (hasItem)
                {
                    resultingItem = resultSlot.item;
                }
                else
                {
                    resultSlot.gfx.foreground.spriteName = string.Empty;
                    resultSlot.gfx.foreground.enabled = false;
                    resultSlot.gfx.background.enabled = selected;
                    return;
                }
            }
        }

        // Items with an enchantment level count as seen even if their recipe has not been
        // revealed.
        bool haveSeenRecipe = resultingItem != null && (resultingItem.EnchantmentLevel > 0 || CraftRecipeStorage.Instance.HasBeenRevealed(resultingItem));
        bool showItem = hasItem ? true : haveSeenRecipe;
        // Non-generic multi-result recipes show the random charm at half alpha. An item in the
        // slot shows at full alpha, and a seen result shows at half alpha as a preview.
        bool isMulti = !(_selectedRecipe is GenericRecipe) && _selectedRecipe != null && _selectedRecipe.MultiResult;
        resultSlot.gfx.background.enabled = selected;
        if (!showItem && !isMulti)
        {
            SetupResultItem(null, 1);
        }
        else if(isMulti)
        {
            SetupResultItem(Item.RandomCharm, 0.5f);
        }
        else if (hasItem)
        {
            SetupResultItem(resultSlot.item, 1);
        }
        else if (haveSeenRecipe)
        {
            SetupResultItem(resultingItem, 0.5f);
        }
    }

    /// <summary>
    /// Dragging is enabled only at alpha 1, which is used for real slotted items, so half-alpha
    /// previews cannot be dragged out.
    /// </summary>
    private void SetupResultItem(Item item, float alpha)
    {
        bool hasItem = item != null;
        itemStats.ShowItem(item);
        if (item != null)
        {
            shownItemPanel = 2;
        }
        resultSlot.gfx.foreground.enabled = hasItem;
        resultSlot.gfx.foreground.spriteName = hasItem ? item.SpriteName : string.Empty;
        resultSlot.gfx.foreground.alpha = alpha;
        resultSlot.gfx.foreground.GetComponent<UIDragDropItem>().enabled = alpha == 1;
    }

    /// <summary>
    /// -1 selects the result slot and 0 or more an ingredient slot. The inventory and recipe-list
    /// selections are cleared first, so the slot becomes the panel's source.
    /// </summary>
    public void SetSelectedSlot (int slotIndex)
    {
        if (tab != Tab.Crafting)
        {
            ChangeTab(Tab.Crafting);
        }

        RemoveRecipeSelection();

        inventory.SelectedIndex = -1;

        selectedCraftSlot = slotIndex;

        UpdateIngredientSlotGraphics(slotIndex);
        Item item = resultSlot.item ?? CurrentResultingItem;

        if (slotIndex == -1)
        {
            _addLabel.SetActive(resultSlot.item != null);
            if (item != null)
            {
                shownItemPanel = 3;
                currentSlot = slotIndex;
                itemStats.ShowItem(item);
                resultSlot.gfx.background.enabled = true;
            }
        }

        UpdateResultSlotGraphics(slotIndex == -1, item);

        if (slotIndex >= 0)
        {
            Slot slot = craftSlots[slotIndex];
            shownItemPanel = 3;
            currentSlot = slotIndex;
            itemStats.ShowItem(slot.item);
            _addLabel.SetActive(slot.item != null);
        }
    }

    /// <summary>
    /// -1 turns off every ingredient highlight.
    /// </summary>
    private void UpdateIngredientSlotGraphics (int selectedSlot)
    {
        for (int i = 0; i < craftSlots.Count; ++i)
        {
            craftSlots [i].gfx.background.enabled = selectedSlot == i;
        }
    }
    #endregion

	/// <summary>
	/// The argument only picks which sort description the tooltip shows.
	/// </summary>
	public void ShowToolTip(bool alphabetical) {

		if (alphabetical) {
			ToolTip.ShowToolTip(string.Empty, Language.Get ("Crafting_SortBy_Alphabetical"));
		}
		else {
			ToolTip.ShowToolTip(string.Empty, Language.Get ("Crafting_SortBy_Ingredients"));
		}
	}

	public void RemoveToolTip()
	{
		ToolTip.HideToolTip();
	}

	public void Close()
	{
        ScreenHelper.Instance.Trigger(PanelStates.Back);
	}

	#region ControllerFunctions
	/// <summary>
	/// Unknown events return before the tap sound. Accept crafts on the Crafting tab and copies the
	/// recipe on the Recipes tab. Action2 adds the selected inventory item or returns the selected
	/// slot's item. Action3 returns the last filled slot's item.
	/// </summary>
	public void OnKeyPress(string evt,bool isPressed){
		switch(evt){
		case "Accept / Confirm":
				if (tab == Tab.Crafting) {
					CraftButtonPress ();
				} else if (tab == Tab.Recipes) {
					UseRecipe ();
				}
			break;
		case "Action2":
				if (inventory.SelectedIndex > -1) {
					HandleInventoryDoubleTap (inventory.SelectedIndex);
				} else if (selectedCraftSlot > -2) {
					ReturnToInventoryWithParam (selectedCraftSlot,false);
				}
			break;
		case "Action3":
			ReturnToInventoryWithParam(GetLastFullIngedientSlot(),false);
			break;
		case "Cancel / Close":
			Close ();
			break;
		default:
				return;
		}

		MediaLibrary.Instance.PlayTapSound ();
	}


	public void OnAxisMovement(string evt, Vector2 movement)
	{
		switch (evt)
	    {
            case "leftstick":
                // The button list is built only when the selector is not set up, and other code
                // closes the selector so the list gets rebuilt. Recipe buttons with the empty
                // sprite are left out, and inventory, ingredient and result slots are added if
                // active. The current selection's index is the starting point, or 0 when nothing
                // is selected.
                if (!ControllerSelector.Instance.Initialized)
                {
                    List<JalririaSimpleButton> list = new List<JalririaSimpleButton>(this.recipeScrollView.GetComponentsInChildren<JalririaSimpleButton>());
                    list.RemoveAll((x) => x.GetComponent<UISprite>().spriteName == Helper.EmptySprite);

                    List<SlotRefHelper> slots = new List<SlotRefHelper>(this.inventory.inventorySlots);
                    slots.AddRange(this.craftSlots.ConvertAll<SlotRefHelper>(x => x.gfx));
                    slots.Add(this.resultSlot.gfx);
                    slots = slots.FindAll((x) => x.gameObject.activeInHierarchy);
                    
                    list.AddRange(slots.ConvertAll<JalririaSimpleButton>(x => x.foreground.GetComponent<JalririaSimpleButton>()));

                    int i = this.GetSelectedItem() ? list.FindIndex((x) => x == this.GetSelectedItem()) : 0;
				    ControllerSelector.Instance.Init (false, false, i, list.ToArray());
                }
                ControllerSelector.Instance.Move(movement);
                break;
		    // The right stick scrolls the recipe list vertically only.
		    case "rightstick":
				Helper.ControllerScroll (this.recipeScrollView, 0f, movement.y);
                break;
		    default:
                return;
        }
    }
    /// <summary>
    /// Checks, in order: the recipe-list sprite, the inventory slot, ingredient slots 0 to 2, then
    /// the result slot if it holds or previews an item. It returns null otherwise.
    /// </summary>
    private JalririaSimpleButton GetSelectedItem()
    {
        if (_selectedGameObject != null)
        {
            return _selectedGameObject.GetComponent<JalririaSimpleButton>();
        }
        else if (inventory.SelectedIndex >= 0)
        {
            return inventory.inventorySlots[inventory.SelectedIndex].foreground.GetComponent<JalririaSimpleButton>();
        }
        else if (currentSlot >= 0 && currentSlot < 3)
        {
            return craftSlots[currentSlot].gfx.foreground.GetComponent<JalririaSimpleButton>();
        }
        else if (currentSlot == -1 && resultSlot != null)
        {
            if(resultSlot.item != null || CurrentResultingItem != null){
                return resultSlot.gfx.foreground.GetComponent<JalririaSimpleButton>();
            }
        }

        return null;
    }

    #endregion


    /// <summary>
    /// Replays the background reveal for the new orientation.
    /// </summary>
    private void ScreenOrientationChanged(ScreenOrientation orientation)
    {
        bgDeco.Reveal(orientation.IsLandscape(), true);
    }

    /// <summary>
    /// Stands for "no recipe" without being null. It gives a null result, is not multi-result and
    /// does not start unlocked. Id, Ingredients and Level throw NotSupportedException, so callers
    /// compare against _dummyRecipe before using them.
    /// </summary>
    private class DummyRecipe : ICraftRecipe
    {

        public DummyRecipe()
        { }

        public string Id
        {
            get { throw new System.NotSupportedException(); }
        }

        public Item ResultingItem
        {
            get { return null; }
        }

        public List<Item> Ingredients
        {
            get { throw new System.NotSupportedException(); }
        }

        public bool StartUnlocked
        {
            get { return false; }
        }

        public int Level
        {
            get { throw new System.NotSupportedException(); }
        }

        public bool MultiResult
        {
            get { return false; }
        }
    }
}
