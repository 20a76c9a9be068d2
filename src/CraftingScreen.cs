/*
 * Runs a two-tab crafting screen. On the crafting tab the player puts inventory items into
 * ingredient slots, and the screen finds a recipe for what the slots hold and previews the result.
 * After checks for room, gold and a confirmation, it spends the gold, swaps the ingredients for
 * the result and plays an animation. On the recipes tab it builds a sortable list of unlocked
 * recipes whose rows can be inspected and loaded into the crafting slots. Most slot changes end in
 * UpdateCraftTab, which re-reads every slot, refreshes the inventory view, picks the recipe again
 * and redraws the result slot, while shared fields such as _selectedRecipe, shownItemPanel and
 * craftingAnimation carry state between these flows.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;

/// <summary>
/// Crafting screen.
/// </summary>
public partial class CraftingScreen : MonoBehaviour , IInputListener , IInputKeyListener , IMovementAxisListener , IFullInputListener , ICraftingScreen {
    /// <summary>
    /// Both costs are 5, so CraftCost gives the same price whether or not the selected recipe is
    /// known; the two constants keep known and unknown pricing separate.
    /// </summary>
    const int __craftCost = 5;
    const int __craftCostUnknown = 5;

	/// <summary>
	/// Holds a closure that resets the last selected row's background sprite; it is called and then
	/// replaced on each new selection, so only one row shows as selected.
	/// </summary>
	private Action _disablePrevRecipeHightlight;
	private ICraftRecipe _selectedRecipe;
	/// <summary>
	/// The running list-build coroutine, kept so that a new rebuild can stop an older one before
	/// both add rows to the same nest; it is set back to null when a build finishes.
	/// </summary>
	private IEnumerator _recipeUpdateEnumerator;

	public UIScrollView recipeScrollView;
	public Transform recipeScrollViewNest;
	public GameObject recipeListPrefab;
	/// <summary>
	/// The first row is placed at y 0, and each later row sits recipeOffsetY further along, because
	/// the graphics helper adds this offset after the row is placed.
	/// </summary>
	public float recipeOffsetY;
	public UISprite recipeScrollHighlight;

    public UISprite ingredientsSortArrow;
    public UISprite resultSortArrow;
	
	public Transform itemStatsHolderCraft;
	public Transform itemStatsHolderRecipes;
	public GameObject itemStatsDisplayPrefab;
	private ItemStatsDisplay itemStatsCraft;
	private ItemStatsDisplay itemStatsRecipes;
	
	public Transform itemsParent;
	public GameObject inventoryPrefab;
	[HideInInspector] public PartyInventory inventory;
    
    /// <summary>
    /// The generic ingredient kind last clicked on a recipe row; RemoveRecipeHighlight falls back
    /// to this kind's description when the pointer leaves another cell.
    /// </summary>
    private GenericIngType _selectedGenericIngredient = GenericIngType.Result;

	[SerializeField] private JalririaSimpleTab _tabCrafting;
	[SerializeField] private JalririaSimpleTab _tabIngredients;
	[SerializeField] public GameObject tab0Content;
	[SerializeField] public GameObject tab1Content;
	
	[SerializeField] private List<Slot> craftSlots;

	[SerializeField] private Slot resultSlot;
	[SerializeField] private UISpriteAnimation resultAnim;

    [SerializeField] UISprite slotCover;
	[SerializeField] private UISpriteAnimation resultExplosion;

	[SerializeField] private JalririaSimpleButton _craftButton;
    public GameObject bgDecoPrefab;
    BackgroundDecorations bgDeco;
    public BackgroundDecorations.Settings bgSettings;

    JalririaTabHelper _recipesHelper;

    IEnumerator craftingAnimation = null;

    /// <summary>
    /// Picks what a refresh shows in the stats panel: 1 is the inventory selection, 2 is the result
    /// slot and 3 is a filled ingredient slot. Any other value leaves the panel and the slot
    /// backgrounds as they are.
    /// </summary>
    int shownItemPanel = 0;
    private bool _sortByIngredients = true;
    private bool _ascendingOrder = true;
    /// <summary>
    /// Starts as NotSet so that the first ChangeTab call always does its work, because ChangeTab
    /// returns early when the tab does not change.
    /// </summary>
    private Tab tab = Tab.NotSet;
    /// <summary>
    /// The last slot whose item the stats panel showed, with -1 for the result slot;
    /// RemoveHighlight goes back to it when no inventory item is selected.
    /// </summary>
    private int currentSlot = -1;

	private enum Tab { NotSet = -1, Crafting, Recipes}
    [Serializable] class Slot {
        public SlotRefHelper gfx;
        [HideInInspector] public Item item;
    }

    /// <summary>
    /// A placeholder recipe with no id, no result and no ingredients. ShowInventoryInfo assigns it
    /// when nothing is selected, and SelectListItemBg and UseRecipe both check for it so it can
    /// never be crafted or loaded.
    /// </summary>
    class DummyRecipe : ICraftRecipe 
    {
        public string Id { get { return null; } }
        public Item ResultingItem { get { return null; } }
        public List<Item> Ingredients { get { return new List<Item>(); } }

        public bool StartUnlocked { get { return false; } }

        public int Level { get { return 0; } }

        public bool MultiResult { get { return false; } }
    }

    static DummyRecipe _dummyRecipe = new DummyRecipe();

	/// <summary>
	/// Saves the scroll position and parks every recipe row in the tab helper when the crafting tab
	/// is shown.
	/// </summary>
	private void ResetRecipeTab()
	{
		StoreRecipes();
	}
	/// <summary>
	/// Takes child 0 again and again until the nest is empty, so the loop ends only because
	/// StoreItem moves each child out of the nest.
	/// </summary>
	private void StoreRecipes()
	{
		_recipesHelper.ScrollPos = recipeScrollView.verticalScrollBar.value;
		while( recipeScrollViewNest.childCount > 0 )
		{
			_recipesHelper.StoreItem( recipeScrollViewNest.GetChild( 0 ) );
		}
	}

    /// <summary>
    /// Gets the cost of a crafting process
    /// </summary>
    public int CraftCost { get { return KnownRecipeSelected ? __craftCost : __craftCostUnknown; } }
    /// <summary>
    /// True only when a recipe is selected and either its result has been revealed before or it is
    /// a generic recipe. This decides the craft cost and lets CheckRoomForResultingItem accept a
    /// full inventory.
    /// </summary>
    private bool KnownRecipeSelected
    {
        get
        {
            if ( _selectedRecipe == null ) { return false; }
            return CraftRecipeStorage.Instance.HasBeenRevealed( _selectedRecipe.ResultingItem ) || _selectedRecipe is GenericRecipe;
        }
    }

	/// <summary>
	/// A multi-result recipe shows the random charm placeholder instead of its own result, and no
	/// selection gives null. For example, a selected MultiResult recipe returns Item.RandomCharm
	/// even when its ResultingItem is set.
	/// </summary>
	public Item CurrentResultingItem {
		get {
			return _selectedRecipe != null ? _selectedRecipe.MultiResult ? Item.RandomCharm : _selectedRecipe.ResultingItem : null;
		}
	}

	/// <summary>
	/// Because every rebuild goes through one stored enumerator, pressing a sort button twice
	/// quickly ends with a single list built from the latest sort settings.
	/// </summary>
	private void UpdateRecipeTab()
	{
		if( _recipeUpdateEnumerator != null )
			StopCoroutine( _recipeUpdateEnumerator );
		_recipeUpdateEnumerator = UpdateRecipeCoroutine();
		StartCoroutine( _recipeUpdateEnumerator );
	}

	/// <summary>
	/// Rebuilds the recipe list from the recipes the party knows (CampaignSave.UnlockedRecipes),
	/// sorted by the current sorter, a few rows a frame. Generic recipes show their kinds' sprites.
	/// </summary>
	private IEnumerator UpdateRecipeCoroutine()
	{
		UpdateSortArrows();
		// The old rows are removed first, so the new ones are not mixed with them.
		if( _disablePrevRecipeHightlight != null )
			_disablePrevRecipeHightlight();
		_disablePrevRecipeHightlight = null;
		recipeScrollHighlight.enabled = false;
		// Closes the controller selector because the buttons it moves between are about to be
		// destroyed; OnAxisMovement builds it again from the new rows on the next left-stick move.
		ControllerSelector.Instance.Close( false );
		recipeScrollViewNest.DestroyAllChildren();

		// Starts empty, so a missing save gives an empty list. Duplicate ids are removed and ids
		// with no recipe in storage are dropped before sorting.
		var ids = new List<string>();
		if( SaveManager.Instance != null && SaveManager.Instance.CampaignSave != null && SaveManager.Instance.CampaignSave.UnlockedRecipes != null )
			ids = SaveManager.Instance.CampaignSave.UnlockedRecipes.Distinct().Where( X => CraftRecipeStorage.Instance.GetRecipeWithId( X ) != null ).ToList();
		ids.Sort( GetCurrentSorter() );

		// The running vertical position, passed by ref into the graphics helpers, which add
		// recipeOffsetY to it for each row.
		float y = 0f;
		for( int i = 0; i < ids.Count; i++ )
		{
			var recipe = CraftRecipeStorage.Instance.GetRecipeWithId( ids[ i ] );
			if( recipe is GenericRecipe )
			{
				// A generic row shows sprites for ingredient kinds rather than items. Each cell
				// gets a kind-based click handler instead of SetRecipeListItemInput, and the loop
				// stops when either the kinds or the cells run out.
				var types = ( recipe as GenericRecipe ).GenericIngredients;
				var listItem = JalririaExtensions.Instantiate<RecipeListItem>( recipeListPrefab, recipeScrollViewNest, new Vector3( 0f, y ) );
				listItem.recipe = recipe;
				// The lambda throws away the title and text from GetGenericDescription and keeps
				// only each kind's sprite.
				SetRecipeListItemGfx( listItem, ref y, types.ConvertAll<string>( X => { GetGenericDescription( X, out string sprite, out string title, out string text ); return sprite; } ), "enchant_recipes_general_enchanted" );
				for( int t = 0; t < types.Count && t < listItem.ingredients.Count; t++ )
					SetGenericRecipeListItemInput( listItem.ingredients[ t ].gameObject, types[ t ] );
				SetGenericRecipeListItemInput( listItem.result.gameObject, GenericIngType.Result );
			}
			else
			{
				CreateRecipe( recipe, ref y );
			}
			// A few rows a frame keep the screen responsive while a long list is built.
			if( i % 10 == 9 )
				yield return null;
		}

		// After the last row, the view is reset and the scroll position saved by StoreRecipes is
		// restored; OnDisable sets that position to zero. The enumerator is then cleared so
		// UpdateRecipeTab does not try to stop a coroutine that has finished.
		recipeScrollView.ResetPosition();
		recipeScrollView.verticalScrollBar.value = _recipesHelper.ScrollPos;
		_recipeUpdateEnumerator = null;
	}

	/// <summary>
	/// Builds one row for a non-generic recipe at the current y; a multi-result recipe shows the
	/// random charm sprite in its result cell.
	/// </summary>
	private void CreateRecipe( ICraftRecipe recipe, ref float y )
	{
		var listItem = JalririaExtensions.Instantiate<RecipeListItem>( recipeListPrefab, recipeScrollViewNest, new Vector3( 0f, y ) );
		listItem.recipe = recipe;
		if( recipe.MultiResult )
			SetRecipeListItemGfx( listItem, ref y, recipe.Ingredients, recipe.ResultingItem, Item.RandomCharm.SpriteName );
		else
			SetRecipeListItemGfx( listItem, ref y, recipe.Ingredients, recipe.ResultingItem );

		SetRecipeListItemInput( listItem );
	}

	/// <summary>
	/// Besides setting sprites, this dims an ingredient cell to alpha 0.5 when the party has no
	/// spare copy of that item. Copies already counted for earlier cells are subtracted, so
	/// repeated ingredients are checked one at a time. For example, a recipe needing two of an
	/// item, with one owned, shows the first cell at 1 and the second at 0.5, because 1 owned minus
	/// 1 counted leaves 0.
	/// </summary>
	private void SetRecipeListItemGfx(RecipeListItem listItem, ref float y, List<Item> ingredients, Item result, string multiresultsprite = "")
	{
		// result.SpriteName is read only when no multi-result sprite is given.
		SetRecipeListItemGfx(listItem, ref y, ingredients.ConvertAll<string>( X => X.SpriteName ), !string.IsNullOrEmpty(multiresultsprite)?multiresultsprite:result.SpriteName );
		List<Item> ownedItems = new List<Item>();
		for( int i=0; i<listItem.ingredients.Count;i++)
		{
			int num = 0;
			if( i < ingredients.Count )
			{
				Item item = ingredients[ i ];
				GameManager.Instance.itemInventory.TryGetValue( item, out num );
				num -= ownedItems.Count( X => X == item );
				listItem.ingredients[ i ].alpha = num >= 1 ? 1f : 0.5f;
				ownedItems.Add( item );
			}
		}
	}

	/// <summary>
	/// Cells past the end of the sprite list get the empty sprite, and y is raised by recipeOffsetY
	/// so the next row sits below this one.
	/// </summary>
	private void SetRecipeListItemGfx(RecipeListItem listItem, ref float y, List<string> ingredientSprites, string resultSprite)
	{		
		y += recipeOffsetY;
		for(int i=0; i < listItem.ingredients.Count; i++)
		{			
			string sprite = Helper.EmptySprite;
			if( i < ingredientSprites.Count )
			{
				sprite = ingredientSprites[ i ];
			}
            UISprite curSprite = listItem.ingredients[ i ];
            curSprite.spriteName = sprite;
		}
		listItem.result.spriteName = resultSprite;
    }

    /// <summary>
    /// Gives each ingredient cell a click handler that selects the row and shows that item, and
    /// sets the hover handlers by method name. It indexes listItem.ingredients with the recipe's
    /// ingredient count, so the row prefab needs at least as many cells as the largest recipe has
    /// ingredients.
    /// </summary>
    void SetRecipeListItemInput(RecipeListItem listItem)
    {
        List<Item> ingredients = listItem.recipe.Ingredients;
        for ( int i = 0; i < ingredients.Count; i++)
        {
            var item = ingredients[ i ];
            var child = listItem.ingredients[ i ];
            // The lambda captures the loop-local item, so each cell reports its own ingredient and
            // not the last one.
            UIEventListener.Get( child.gameObject ).onClick += X => ListItemIngredientClicked( X, item );
            child.gameObject.GetComponent<JalririaSimpleButton>().SetMouseOverEnterDelegate( "HighlightRecipeItem", this, item.name );
            child.gameObject.GetComponent<JalririaSimpleButton>().SetMouseOverLeftDelegate( "RemoveRecipeHighlight", this );
        }

        // A multi-result row reports the random charm instead of the recipe's result, which
        // matches CurrentResultingItem.
        UIEventListener.Get( listItem.result.gameObject ).onClick += X =>
        {
            if( listItem.recipe.MultiResult )
                ListItemIngredientClicked( X, Item.RandomCharm );
            else
                ListItemIngredientClicked( X, listItem.recipe.ResultingItem );
        };

        if( listItem.recipe.MultiResult )
            listItem.result.gameObject.GetComponent<JalririaSimpleButton>().SetMouseOverEnterDelegate( "HighlightRecipeItem", this, "mysteryitem" );
        else
            listItem.result.gameObject.GetComponent<JalririaSimpleButton>().SetMouseOverEnterDelegate( "HighlightRecipeItem", this, listItem.recipe.ResultingItem.name );

        listItem.result.gameObject.GetComponent<JalririaSimpleButton>().SetMouseOverLeftDelegate( "RemoveRecipeHighlight", this);
    }

	/// <summary>
	/// The kind is passed to the hover delegate as an int, and HighlightRecipeType casts it back.
	/// </summary>
	void SetGenericRecipeListItemInput(GameObject go, GenericIngType type)
	{
		UIEventListener.Get( go ).onClick += X => ListItemGenericIngredientClicked( X, type );
		go.GetComponent<JalririaSimpleButton>().SetMouseOverEnterDelegate( "HighlightRecipeType", this, (int)type );
		go.GetComponent<JalririaSimpleButton>().SetMouseOverLeftDelegate( "RemoveRecipeHighlight", this  );
	}
	/// <summary>
	/// Selects the row's recipe and turns on the craft button only for a real recipe whose
	/// ingredients are all owned. The previous row's background is reset through the stored closure
	/// before this row is marked.
	/// </summary>
	private void SelectListItemBg(GameObject sender)
	{
		var listItem = sender.GetComponent<RecipeListItem>();
		_selectedRecipe = listItem.recipe;
        var ingredientCount = CountNumberOfUnOwnedIngredients( _selectedRecipe );
        _craftButton.IsEnabled = _selectedRecipe != _dummyRecipe && ingredientCount == 0;
		if( _disablePrevRecipeHightlight != null )
			_disablePrevRecipeHightlight();
		_disablePrevRecipeHightlight = () => listItem.bgHighlight.spriteName = "enchant_recipes_row";
		listItem.bgHighlight.spriteName = "enchant_recipes_rowselection";
	}

	private Item _selectedIngredient;
	private GameObject _selectedGameObject;

    /// <summary>
    /// The sender is a cell, so its parent is the row that holds the RecipeListItem. The highlight
    /// sprite moves to the clicked cell, and when a controller is active the view centers on the
    /// row.
    /// </summary>
    private void ListItemIngredientClicked( GameObject sender, Item item)
	{
        var recipeItem = sender.transform.parent.gameObject;
		SelectListItemBg( recipeItem );

        _selectedIngredient = item;
		_selectedGameObject = sender;

		recipeScrollHighlight.transform.position = sender.transform.position;
        recipeScrollHighlight.enabled = true;
        itemStatsRecipes.ShowItem( item );
        if ( ControllerSelector.Instance.Initialized )
            JalririaNGUITools.CenterScrollViewOnLocalPos( recipeScrollView, sender.transform.parent.localPosition );
    }

	/// <summary>
	/// Runs the item click path with a null item to select the row and move the highlight, then
	/// changes the state so RemoveRecipeHighlight falls back to the kind description: the object is
	/// set and the ingredient is null. Centering here uses the cell's own local position.
	/// </summary>
	void ListItemGenericIngredientClicked(GameObject sender, GenericIngType type)
	{
		ListItemIngredientClicked( sender, null );
		_selectedIngredient = null;
		_selectedGameObject = sender;
		_selectedGenericIngredient = type;
		GetGenericDescription( type, out string itemSpriteName, out string title, out string text );
		itemStatsRecipes.ShowSpecialInfo( itemSpriteName, title, text );

        if ( ControllerSelector.Instance.Initialized )
            JalririaNGUITools.CenterScrollViewOnLocalPos( recipeScrollView, sender.transform.localPosition );
	}

	private void HighlightRecipeType( int type )
	{
		GetGenericDescription( (GenericIngType)type, out string itemSpriteName, out string title, out string text );
		itemStatsRecipes.ShowSpecialInfo( itemSpriteName, title, text );
    }

	/// <summary>
	/// Looks up a normal item by name in GameLibrary; the "mysteryitem" value shows the random
	/// charm instead.
	/// </summary>
	void HighlightRecipeItem(string itemname)
	{
		if( itemname != "mysteryitem" )
			itemStatsRecipes.ShowItem( GameLibrary.Instance.GetItem( itemname, false ) );
		else
			itemStatsRecipes.ShowItem( Item.RandomCharm );
    }

	/// <summary>
	/// When hovering ends, the stats panel goes back to the clicked selection: a clicked item, a
	/// clicked generic kind (object set, no item), or an empty panel if nothing was clicked.
	/// </summary>
	void RemoveRecipeHighlight()
	{
		if( _selectedIngredient != null )
		{
			itemStatsRecipes.ShowItem( _selectedIngredient );
		}
		else if( _selectedGameObject == null )
		{
			itemStatsRecipes.ShowItem( null );
		}
		else
		{
			GetGenericDescription( _selectedGenericIngredient, out string itemSpriteName, out string title, out string text );
			itemStatsRecipes.ShowSpecialInfo( itemSpriteName, title, text );
        }
    }

    /// <summary>
    /// Maps each kind to a sprite and a localized title and text. An unknown value gives the empty
    /// sprite and empty strings, so every out parameter is always set.
    /// </summary>
    void GetGenericDescription( GenericIngType type, out string itemSpriteName, out string title, out string text )
	{
		switch( type )
		{
			case GenericIngType.Equipment:
				itemSpriteName = "enchant_recipes_general_equipment";
				title = Language.Get( "Crafting_Generic_Equipment_Title" );
				text = Language.Get( "Crafting_Generic_Equipment_Text" );
				break;
			case GenericIngType.Scroll:
				itemSpriteName = "enchant_recipes_general_scroll";
				title = Language.Get( "Crafting_Generic_Scroll_Title" );
				text = Language.Get( "Crafting_Generic_Scroll_Text" );
				break;
			case GenericIngType.Charm:
				itemSpriteName = "enchant_recipes_general_charm";
				title = Language.Get( "Crafting_Generic_CharmStone_Title" );
				text = Language.Get( "Crafting_Generic_CharmStone_Text" );
				break;
			case GenericIngType.Result:
				itemSpriteName = "enchant_recipes_general_enchanted";
				title = Language.Get( "Crafting_Generic_Result_Title" );
				text = Language.Get( "Crafting_Generic_Result_Text" );
				break;
			default:
				itemSpriteName = Helper.EmptySprite;
				title = string.Empty;
				text = string.Empty;
				break;
		}
	}

	/// <summary>
	/// Counts the number of unowned ingredients requried for the selected recipe
	/// </summary>
	/// <returns>The number of unowned ingredients.</returns>
	private int CountNumberOfUnOwnedIngredients(ICraftRecipe recipe)
	{
		// A null recipe counts as nothing missing.
		if( recipe == null )
			return 0;

		// Grouping repeated ingredients means each owned copy is counted at most once for each
		// required copy. For example, with ingredients A, A, B and 1 A and 3 B owned, the owned
		// count is min(1,2)+min(3,1)=2, so 3-2 gives 1 missing.
		var ingredientCounts = recipe.Ingredients.GroupBy( x => x ).Select( g => new IngredientCount<Item,int>( g.Key, g.Count()));
		int numOwnedItems = 0;
		foreach( var iCount in ingredientCounts )
		{
			var num = 0;
			GameManager.Instance.itemInventory.TryGetValue( iCount.Ingredient, out num );
			numOwnedItems += Mathf.Min( num, iCount.Count );
		}

		return recipe.Ingredients.Count - numOwnedItems;
	}

	/// <summary>
	/// Pressing the sort key already in use flips the direction; pressing the other key switches to
	/// it and keeps the current direction. Either way the list is rebuilt.
	/// </summary>
	public void SortByIngredientsPress()
	{
		if( _sortByIngredients )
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
		if( !_sortByIngredients )
		{
			_ascendingOrder = !_ascendingOrder;
		}
		else
		{
			_sortByIngredients = false;
		}
		UpdateRecipeTab();
	}

	Comparison<string> GetCurrentSorter()
	{
		// The sign is fixed when the comparison is created, and ids.Sort uses it straight away.
		var sign = _ascendingOrder ? 1 : -1;
		if ( _sortByIngredients )
		{
			return (X, Y) => SortByIngredients( X, Y, sign );
		}
		else
		{
			return (X, Y) => SortByResult( X, Y, sign );
		}
	}

	/// <summary>
	/// Sorts by fewest missing ingredients, then by more ingredients first, then by result name,
	/// each multiplied by the sign. Generic recipes come first and ids with no recipe come last,
	/// whatever the direction. For example, in ascending order a recipe missing 0 comes before one
	/// missing 2; if both miss 0, a 3-ingredient recipe comes before a 2-ingredient one.
	/// </summary>
	private int SortByIngredients(string r1, string r2, int sign)
	{
		ICraftRecipe recipe1 = CraftRecipeStorage.Instance.GetRecipeWithId( r1 );
		ICraftRecipe recipe2 = CraftRecipeStorage.Instance.GetRecipeWithId( r2 );

		//Check which recipes are null and return accordingly
		if( recipe1 == null )
			return 1;
		if( recipe2 == null )
			return -1;

		var num1 = CountNumberOfUnOwnedIngredients( recipe1 );
		var num2 = CountNumberOfUnOwnedIngredients( recipe2 );
		// generic recipes always sort first
		if( ( recipe1 is GenericRecipe ) ^ ( recipe2 is GenericRecipe ) )
		{
			return recipe1 is GenericRecipe ? -1 : 1;
		}
		var result = num1.CompareTo( num2 );
		if( result != 0 )
			return sign * result;

        // The minus sign puts recipes with more ingredients first in ascending order.
        result = -recipe1.Ingredients.Count.CompareTo( recipe2.Ingredients.Count );
        if( result != 0 )
            return sign * result;
        return SortByResult( r1, r2, sign );
	}
	/// <summary>
	/// Compares result names using ItemName(1). The generic-first and missing-recipe-last rules
	/// ignore the sign, while a null result sorts last in ascending order and first in descending
	/// order.
	/// </summary>
	private int SortByResult(string r1, string r2, int sign)
	{
		ICraftRecipe recipe1 = CraftRecipeStorage.Instance.GetRecipeWithId( r1 );
		ICraftRecipe recipe2 = CraftRecipeStorage.Instance.GetRecipeWithId( r2 );

		//Check which recipes are null and return accordingly
		if( recipe1 == null )
			return 1;
		if( recipe2 == null )
			return -1;
		// generic recipes always sort first
		if( ( recipe1 is GenericRecipe ) ^ ( recipe2 is GenericRecipe ) )
		{
			return recipe1 is GenericRecipe ? -1 : 1;
		}
		if( recipe1.ResultingItem == null )
			return sign;
		if( recipe2.ResultingItem == null )
			return -sign;

		return sign * recipe1.ResultingItem.ItemName( 1 ).CompareTo( recipe2.ResultingItem.ItemName( 1 ) );
	}

    /// <summary>
    /// The active sort key gets the selected sprite, and both arrows turn 180 degrees for
    /// descending order.
    /// </summary>
    void UpdateSortArrows()
    {
        ingredientsSortArrow.spriteName = _sortByIngredients ? "enchant_recipes_sort_selected" : "enchant_recipes_sort_unselected";
        resultSortArrow.spriteName = _sortByIngredients ? "enchant_recipes_sort_unselected" : "enchant_recipes_sort_selected";
        var z = _ascendingOrder ? 0 : 180;
        ingredientsSortArrow.transform.localRotation = Quaternion.Euler( 0, 0, z );
        resultSortArrow.transform.localRotation = Quaternion.Euler( 0, 0, z );
    }

    /// <summary>
    /// Creates the inventory, the two stats panels, the background and the tab helper, skipping any
    /// that are already assigned. The inventory callbacks are given by method name with this screen
    /// as the target, together with SlotCustomization for each slot.
    /// </summary>
    private void Awake()
    {
        if ( inventory == null )
        {
            inventory = JalririaExtensions.Instantiate<PartyInventory>( inventoryPrefab, itemsParent, new Vector3( 0, 0 ) );
            inventory.Init( "ShowInventoryInfo", "HandleInventoryDoubleTap", "HighlightItem", "RemoveHighlight", this, SlotCustomization);
        }
        
        if (itemStatsCraft == null)
        {
            itemStatsCraft = JalririaExtensions.Instantiate<ItemStatsDisplay>(itemStatsDisplayPrefab, itemStatsHolderCraft, new Vector3(0, 0));
        }

        if (itemStatsRecipes == null)
        {
            itemStatsRecipes = JalririaExtensions.Instantiate<ItemStatsDisplay>(itemStatsDisplayPrefab, itemStatsHolderRecipes, new Vector3(0,0));
        }
        if (bgDeco == null)
        {
            bgDeco = JalririaExtensions.Instantiate<BackgroundDecorations>(bgDecoPrefab, transform, new Vector3(0, 0));
            bgDeco.Init(bgSettings);
        }

        if (_recipesHelper == null)
        {
            _recipesHelper = new JalririaTabHelper( "RecipesTabHelper" );
        }
        ResetSlots();
	}

    /// <summary>
    /// Every enable starts on the crafting tab with empty slots and the list scrolled to the top.
    /// Resetting tab to NotSet makes ChangeTab run its crafting branch even if the screen was last
    /// left on that tab. The listeners added here are removed in OnDisable.
    /// </summary>
    private void OnEnable()
    {

        recipeScrollView.verticalScrollBar.value = 0f;
        resultAnim.gameObject.SetActive(false);
        resultExplosion.gameObject.SetActive(false);
		tab = Tab.NotSet;
		ChangeTab( Tab.Crafting );
		ResetSlots();
		JalririaResolutionChange.ScreenOrientationChanged.Listen( ScreenOrientationChanged );
        bgDeco.Reveal(JalririaResolutionChange.IsLandscape(), false);
        JalririaInputManager.RegisterListener( this );
    }

    private void OnDisable()
    {
        JalririaResolutionChange.ScreenOrientationChanged.Unlisten( ScreenOrientationChanged );
        ResetSlots();
		// Setting the saved position to zero makes the next list build start at the top.
		_recipesHelper.ScrollPos = 0f;
        ControllerSelector.Instance.Close(false);
        JalririaInputManager.UnregisterListener( this );
    }
	
	/// <summary>
	/// Adds a CraftingDragItem to each inventory slot's foreground and gives it the slot's index
	/// and this screen.
	/// </summary>
	void SlotCustomization(SlotRefHelper slot, int index)
	{
		var script = slot.foreground.gameObject.AddComponent<CraftingDragItem>();
		script.inventoryIndex = index;
		script.craftingScreen = this;
	}
	void ShowInventoryInfo(int index)
	{
		// Clears the ingredient highlights and the result background before the new inventory
		// selection is shown.
		UpdateIngredientSlotGraphics(-1);
        resultSlot.gfx.background.enabled = false;
		inventory.SelectedIndex = index;
		// If no recipe is selected, the dummy recipe is put in its place.
		if(_selectedRecipe == null)
			_selectedRecipe = _dummyRecipe;

        // -1 is passed when a recipe is selected, as ChangeTab does; the panel then shows the
        // current result instead of an inventory item.
        var item = index != -1 ? inventory.SelectedItem : CurrentResultingItem;
        itemStatsCraft.ShowItem(item);
		shownItemPanel = 1;
	}
	
	void HighlightItem(int i)
	{
		inventory.HighlightItem( i );
		itemStatsCraft.ShowItem( inventory.HighlightedItem );
    }

    /// <summary>
    /// An index outside the slot range, such as -1, shows the result slot's item, or the recipe's
    /// result if that slot is empty.
    /// </summary>
    public void HighlightItemLocal(int i)
    {
        if (i >= 0 && i < craftSlots.Count)
            itemStatsCraft.ShowItem(craftSlots[i].item);
        else
            itemStatsCraft.ShowItem(resultSlot.item ?? CurrentResultingItem);
    }

    /// <summary>
    /// After hovering, the panel goes back to the inventory selection, or to the last selected slot
    /// when no inventory item is selected.
    /// </summary>
    public void RemoveHighlight(int i)
	{
		inventory.RemoveHighlight( i );
		if ( inventory.SelectedItem == null)
            HighlightItemLocal( currentSlot );
        else
            itemStatsCraft.ShowItem( inventory.SelectedItem );
    }
	
	/// <summary>
	/// Does nothing while the crafting animation runs. Unique and crafted items cannot be
	/// ingredients. The item goes into the first empty slot, or into slot 0 when all slots are
	/// full.
	/// </summary>
	void HandleInventoryDoubleTap(int index)
	{
		if(craftingAnimation == null)
		{
			inventory.SelectedIndex = index;
			var item = inventory.SelectedItem;
            if ( item != null && !item.IsUnique && !item.IsCrafted )
            {
                SetIngredientSlotItem( item, GetNextEmptyIngredientSlot() );
            }
		}
	}

    public void ChangeTabPress(int i)
	{
		ChangeTab((Tab)i);
	}

    #region input
    public void OnControllerChange()
    {
    }

    /// <summary>
    /// Only the four named events play the tap sound, and any other event returns early. Accept
    /// crafts on the crafting tab and loads the selected recipe on the recipes tab.
    /// </summary>
    public void OnKeyPress( string evt, bool isPressed )
    {
		switch( evt )
		{
			case "Previous":
				ChangeTabPress( 0 );
				break;
			case "Next":
				ChangeTabPress( 1 );
				break;
			case "Accept / Confirm":
				if( tab == Tab.Crafting )
					CraftButtonPress();
				else if( tab == Tab.Recipes )
					UseRecipe();
				break;
			case "Cancel / Close":
				Close();
				break;
			default:
				return;
		}
        MediaLibrary.Instance.PlayTapSound();
    }

    /// <summary>
    /// On the recipes tab the left stick builds the controller selector from the list's buttons the
    /// first time it is used, then moves through them; the right stick scrolls the list.
    /// </summary>
    public void OnAxisMovement( string evt, Vector2 movement )
    {
        switch( evt )
        {
            case "leftstick":
                if( tab == Tab.Recipes )
                {
                    if ( !ControllerSelector.Instance.Initialized )
                        ControllerSelector.Instance.Init( false, false, 0, recipeScrollView.GetComponentsInChildren<JalririaSimpleButton>() );
                    ControllerSelector.Instance.Move( movement );
                }                
                break;
			case "rightstick":
				if( tab == Tab.Recipes )
				{
					Helper.ControllerScroll( recipeScrollView, 0f, movement.y );
				}
				break;
        }
	}
    #endregion input

    /// <summary>
    /// Switching to crafting stops any crafting animation, puts the slot sprites back, refreshes
    /// the tab and parks the recipe rows. Switching to recipes brings the parked rows back and
    /// rebuilds the list. The early return stops a repeated press from doing this work again.
    /// </summary>
    private void ChangeTab(Tab newTab)
	{
		if( tab == newTab )
			return;

		tab = newTab;
		var newCraftState = tab == Tab.Crafting;
		var newRecipesState = tab == Tab.Recipes;
		tab0Content.SetActive( newCraftState );
		tab1Content.SetActive( newRecipesState );
		_tabCrafting.IsSelected = newCraftState;
		_tabIngredients.IsSelected = newRecipesState;

		if( newCraftState )
		{
			if( craftingAnimation != null )
			{
				StopCoroutine( craftingAnimation );
				craftingAnimation = null;
			}
			RestoreSlotPositions();
			UpdateCraftTab();
			// With a recipe selected, -1 makes ShowInventoryInfo show that recipe's result.
			ShowInventoryInfo( ( _selectedRecipe != null ) ? - 1: inventory.SelectedIndex );
			ResetRecipeTab();
		}
		else if( newRecipesState )
		{
			_recipesHelper.ReturnItems( recipeScrollViewNest );
            UpdateRecipeTab();
			UICamera.selectedObject = null;
        }
	}

	/// <summary>
	/// The recipe lookup and the inventory view both use the items in the ingredient slots and the
	/// result slot. The craft button needs at least two filled ingredient slots. The shownItemPanel
	/// branches then redraw the panel: 1 shows the inventory selection, 2 lights the result
	/// background and 3 shows the first filled slot whose background is lit.
	/// </summary>
	public void UpdateCraftTab()
	{
		if( tab != Tab.Crafting )
			return;
		var itemsInAllSlots = GetItemsInAllSlots();
		inventory.UpdateInventory( itemsInAllSlots );
        _selectedRecipe = GetRecipeForCurrentIngredients();
        var numItemsInSlots = NumItemsInSlots();
        _craftButton.IsEnabled = numItemsInSlots >= 2;
        // The label shows CraftCost, which depends on the recipe just chosen.
        _craftButton.Text = Language.GetWithParams( "Crafting_CraftButtonLabel_Crafting" , CraftCost);

        var resultItem = CurrentResultingItem;
		UpdateResultSlotGraphics(false, resultItem );
		if( shownItemPanel == 1 )		
		{
			craftSlots.ForEach( X => X.gfx.background.enabled = false );
			resultSlot.gfx.background.enabled = false;			
			itemStatsCraft.ShowItem( inventory.SelectedItem );
		}
		else if( shownItemPanel == 2 )
		{
			craftSlots.ForEach( X => X.gfx.background.enabled = false );
			resultSlot.gfx.background.enabled = true;
		}
		else if( shownItemPanel == 3 )
		{
			foreach( var slot in craftSlots )
			{
				if( slot.item != null && slot.gfx.background.enabled )
				{
					itemStatsCraft.ShowItem( slot.item );
					break;
				}
			}
		}
    }

    /// <summary>
    /// A generic recipe is given only the ingredient slot items, without the result slot item,
    /// before it is returned.
    /// </summary>
    private ICraftRecipe GetRecipeForCurrentIngredients()
    {
        ICraftRecipe recipe = CraftRecipeStorage.Instance.GetRecipeWithIngredients( GetItemsInAllSlots() );
        if ( recipe == null )
        {
            return null;
        }
        if (recipe is GenericRecipe)
            ( recipe as GenericRecipe ).SetIngredients( GetSelectedIngredients() );
        return recipe;
    }

    public void CraftButtonPress()
    {
        if ( tab == Tab.Crafting && _craftButton.IsEnabled )
        {
            StartCoroutine( StartCrafting() );
        }
        else if ( tab == Tab.Recipes )
        {
            UseRecipe();
        }
	}

    /// <summary>
    /// Needs two ingredients, then room for the result, then enough gold, then a yes in the
    /// question popup before ConfirmCrafting runs. Each failed step ends the coroutine; a lack of
    /// room or of gold also shows a popup.
    /// </summary>
    IEnumerator StartCrafting()
    {
        var ingredients = GetSelectedIngredients();
        if ( ingredients.Count < 2 )
        {
            yield break;
        }
        bool hasRoom = CheckRoomForResultingItem( ingredients );
        if ( !hasRoom )
        {
            PopupAlert.Show( new Popup.AlertOptions().Title( Language.Get( "Crafting_NoRoomForItem_Title" ) ).Message( Language.GetWithParams( "Crafting_NoRoomForItem_Text" , CraftCost) ) );
            yield break;
        }

        if ( GameManager.Instance.CanAfford( CraftCost ) )
        {
            var popup = PopupQuestion.Show( new Popup.QuestionOptions().Title(Language.Get("Crafting_PayForCraft_Title")).Message(Language.GetWithParams("Crafting_PayForCraft_Text", CraftCost)) );
            yield return StartCoroutine( popup.Result.Wait );
            if ( popup.Result.Value.data.yes )
                yield return StartCoroutine(ConfirmCrafting(ingredients));
        }
        else
        {
            Helper.ShowGetMoreGoldQuestion( Language.Get( "Blacksmith_NotEnoughGold" , "Interface" ) );
        }
    }

    /// <summary>
    /// Does nothing unless a real recipe is selected and every ingredient is owned. It fills slots
    /// in recipe order, and SetIngredientSlotItem ignores indices past the slot count.
    /// UpdateCraftTab returns early while the recipes tab is active, so the refresh happens in
    /// ChangeTab at the end.
    /// </summary>
    void UseRecipe()
    {
        if ( _selectedRecipe == null || _selectedRecipe == _dummyRecipe )
            return;
        if ( CountNumberOfUnOwnedIngredients( _selectedRecipe ) > 0 )
            return;
        ResetSlots();
        var ingredients = _selectedRecipe.Ingredients;
        itemStatsCraft.ShowItem( CurrentResultingItem );
        shownItemPanel = 2;
        for ( int i = 0; i < ingredients.Count; i++ )
        {
            SetIngredientSlotItem( ingredients[ i ], i );
        }
        inventory.SelectedIndex = -1;
        UpdateResultSlotGraphics( true, CurrentResultingItem );
        ChangeTab( Tab.Crafting );
    }

    /// <summary>
    /// Gold is spent first, even when no recipe matches, so a failed combination still costs
    /// CraftCost while its ingredients stay in the inventory.
    /// </summary>
    IEnumerator ConfirmCrafting( List<Item> ingredients )
    {
        int cost = CraftCost;
        if ( !GameManager.Instance.SpendGold( cost ) )
            yield break;
        var recipe = CraftRecipeStorage.Instance.GetRecipeWithIngredients( ingredients );
        StatsCenter.CraftedItem( recipe != null ? recipe.ResultingItem : null, KnownRecipeSelected, cost );
        Item currentResultingItem = null;
        if ( recipe != null )
        {
            if ( recipe is GenericRecipe)
            {
                ( recipe as GenericRecipe ).SetIngredients( ingredients );
                // A generic recipe that yields nothing fails like a combination with no recipe.
                if( recipe.ResultingItem == null)
                {
                    ( recipe as GenericRecipe ).SetIngredients( null );
                    craftingAnimation = CraftingAnimation( null, null );
                    StartCoroutine( craftingAnimation );
                    yield break;
                }
            }
            // RemoveItemFromInventory is called once for each slot entry, so a repeated ingredient
            // is removed as many times as it appears. One result is then added, and the recipe is
            // unlocked so it appears in the recipes list.
            foreach ( var item in ingredients )
            {
                GameManager.Instance.RemoveItemFromInventory( item );                
            }

            currentResultingItem = recipe.ResultingItem;
            StatsCenter.PartyGainedNewItem( currentResultingItem, 1 );
            GameManager.Instance.AddItemToInventory( currentResultingItem, 1 );
            GameManager.Instance.AddRecipeUnlocked( recipe.Id );
        }

        craftingAnimation = CraftingAnimation( recipe, currentResultingItem );
        StartCoroutine( craftingAnimation );
    }

    void ScreenOrientationChanged( ScreenOrientation orientation )
    {
        bgDeco.Reveal( orientation.IsLandscape(), true );
    }

    /// <summary>
    /// Slides each ingredient sprite toward the result slot. Durations shrink by 0.1 s per slot
    /// (0.5 s, 0.4 s, 0.3 s for slots 0, 1 and 2), so later slots arrive sooner. craftingAnimation
    /// stays set while this runs, which blocks double-tap adds, and it is cleared at the end.
    /// </summary>
    private IEnumerator CraftingAnimation(ICraftRecipe recipe, Item resultingItem)
    {
        MediaLibrary.Instance.PlayAudio("craft-item", 0f);
        //Set the button to not be pressable
        _craftButton.IsEnabled = false;

        //Enable slot cover
        slotCover.gameObject.SetActive(true);
        Vector3 resultPos = resultSlot.gfx.foreground.transform.position;

        float time = 0.5f;
        float delay = 0.1f;
        for ( int i = 0; i < craftSlots.Count; i++ )
        {
            var slot = craftSlots[ i ];
            var moveTime = time - delay * i;
            var sprite = slot.gfx.foreground;
            var tween = TweenPosition.Begin(sprite.gameObject, moveTime, resultPos, true);
            tween.method = UITweener.Method.EaseOut;
        }

        resultExplosion.gameObject.SetActive(true);
        yield return new WaitForSeconds(time);
        resultExplosion.ResetToBeginning();
        // This is the explosion clip's length in seconds; a third of it passes before the slots
        // are cleared.
        var explosionLength_s = resultExplosion.frames / resultExplosion.framesPerSecond;
        yield return new WaitForSeconds( explosionLength_s/3f );

        ResetSlots();
        if ( recipe != null )
        {
            UpdateResultSlotGraphics( true, resultingItem );
            // The crafted item now sits in the result slot. It counts in GetItemsInAllSlots and
            // goes back to the inventory as soon as a new ingredient is added.
            PutItemToSlot( resultingItem, resultSlot );
            if( recipe is GenericRecipe )
                ( recipe as GenericRecipe ).SetIngredients( null );
            resultAnim.gameObject.SetActive( true );
        }
        else
        {
            var popup = PopupAlert.Show( new Popup.AlertOptions().Title( Language.Get( "Crafting_Failed_Title", "Interface" ) ).Message( Language.Get( "Crafting_Failed_Text", "Interface" ) ).ItemSpriteName( "crafting_failed_icon" ) );
            // Waits for the failure popup to close before clearing the result preview.
            yield return StartCoroutine( popup.Result.Wait );
            UpdateResultSlotGraphics( false, null );
        }

        //Re-enable the buttons again.
        RestoreSlotPositions();
        // The slot sprites are already back in place from RestoreSlotPositions, which removes the
        // tweens and sets their positions to zero, so the refresh starts from a normal layout.
        UpdateCraftTab();
        craftingAnimation = null;
    }

    /// <summary>
    /// There is room if the inventory is not full, or if a known single-result recipe's result is
    /// already in the inventory, or if some ingredient will be fully used up (owned count equals
    /// the count used), freeing a place. For example, with a full inventory, ingredients A and B
    /// and one A owned, A's stack empties, so this returns true.
    /// </summary>
    private bool CheckRoomForResultingItem(List<Item> ingredients)
    {
        if ( !GameManager.Instance.InventoryFull ||
            ( KnownRecipeSelected && GameManager.Instance.itemInventory.ContainsKey( _selectedRecipe.ResultingItem ) && !_selectedRecipe.MultiResult ) )
        {
            return true;
        }

        //get counts of items for crafting
        var ingredientCounts = ingredients.GroupBy( x => x ).Select( g => new IngredientCount<Item,int>( g.Key, g.Count()));
        //check through all the players items
        foreach( var iCount in ingredientCounts )
        {
            int num = 0;
            GameManager.Instance.itemInventory.TryGetValue( iCount.Ingredient, out num );
            if( num == iCount.Count )
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Returns 0 when every slot is filled, so the next item replaces slot 0.
    /// </summary>
    int GetNextEmptyIngredientSlot()
    {
        for ( int i = 0; i < craftSlots.Count; i++ )
        {
            if ( craftSlots[ i ].item == null )
                return i;
        }
        return 0;
    }

    /// <summary>
    /// A null item falls back to the inventory selection. An index out of range skips placing the
    /// item but still refreshes. An item in the result slot goes back to the inventory first, so
    /// the new lookup sees only ingredients.
    /// </summary>
    internal void SetIngredientSlotItem( Item item, int ingredientSlotIndex)
    {
        if ( item == null )
            item = inventory.SelectedItem;

        if ( item == null )
            return;

        if (ingredientSlotIndex >= 0 && ingredientSlotIndex < craftSlots.Count) {
            if ( resultSlot.item != null )
                ReturnToInventory( -1 );

            var slot = craftSlots[ ingredientSlotIndex ];
            PutItemToSlot( item, slot );
            SetSelectedSlot( ingredientSlotIndex );
        }
        UpdateCraftTab();
    }

    /// <summary>
    /// This is the entry point for a placement by inventory index; like HandleInventoryDoubleTap,
    /// it refuses unique and crafted items.
    /// </summary>
    public void SetIngredientSlotItem(int inventoryIndex, int ingredientSlotIndex )
    {
        var item = inventory.GetItem( inventoryIndex );
        if ( !item.IsUnique && !item.IsCrafted )
            SetIngredientSlotItem( item, ingredientSlotIndex );
    }

    /// <summary>
    /// A null item leaves the slot unchanged. The item is not taken out of the inventory here;
    /// UpdateCraftTab passes the slot items to inventory.UpdateInventory.
    /// </summary>
    private static void PutItemToSlot( Item item, Slot slot)
    {
        if ( item != null)
        {
            slot.item = item;
            slot.gfx.foreground.spriteName = item.SpriteName;
        }
    }

    public void DoubleClickOnItem( int index )
    {
    }

    int NumItemsInSlots()
    {
        return craftSlots.Count( X => X.item != null );
    }
    private List<Item> GetItemsInAllSlots()
    {
        var ret = GetSelectedIngredients();
        if ( resultSlot.item != null )
        {
            ret.Add( resultSlot.item );
        }
        return ret;
    }

    /// <summary>
    /// Returns a new list of slot items in slot order, skipping empty slots; GetItemsInAllSlots
    /// adds the result slot item to the end of it.
    /// </summary>
    private List<Item> GetSelectedIngredients()
    {
        var ret = new List<Item>();
        foreach ( var craftSlot in craftSlots )
        {
            if ( craftSlot.item != null )
            {
                ret.Add( craftSlot.item );
            }
        }
        return ret;
    }

    private void RestoreSlotPositions()
    {
        foreach ( var child in craftSlots )
        {            
            var sprite = child.gfx.foreground;
            var tween = sprite.GetComponent<TweenPosition>();
            if ( tween != null )
                Destroy( tween );
            sprite.transform.localPosition = Vector3.zero;
        }
    }

    /// <summary>
    /// Empties every ingredient slot and the result slot and hides the cover shown by the
    /// animation. The selected recipe stays as it is until the next UpdateCraftTab.
    /// </summary>
    void ResetSlots()
    {
        slotCover.gameObject.SetActive(false);
        foreach ( var child in craftSlots )
        {
            ResetSlot( child );
        }
        ResetSlot( resultSlot );
    }

    void ResetSlot( int index )
    {
        var slot = craftSlots[ index ];
        ResetSlot( slot );
    }

    void ResetSlot( Slot slot )
    {
        slot.item = null;
        slot.gfx.foreground.spriteName = Helper.EmptySprite;
        slot.gfx.background.enabled = false;
    }

    /// <summary>
    /// -1 means the result slot, which also hides the result animations, and an empty result slot
    /// does nothing. The item taken out becomes the inventory selection, and the panel switches to
    /// mode 1.
    /// </summary>
    public void ReturnToInventory(int slotIndex)
    {
        Item item;
        if ( slotIndex == -1 )
        {
            item = resultSlot.item;
            if ( item == null )
                return;
            ResetSlot( resultSlot );
            resultAnim.gameObject.SetActive( false );
            resultExplosion.gameObject.SetActive( false );
        }
        else
        {
            item = craftSlots[ slotIndex ].item;
            ResetSlot( slotIndex );
        }
        inventory.SelectedItem = item;
        shownItemPanel = 1;
        UpdateCraftTab();
    }

    /// <summary>
    /// Decides how the result slot looks, in this order: a multi-result non-generic recipe shows
    /// the random charm at half alpha; a crafted item in the slot is shown fully; an enchanted or
    /// revealed preview is shown at half alpha; otherwise the slot is empty. When the slot is
    /// selected with a null item, it falls back to the recipe's result, then the slot's item, and
    /// otherwise logs an error and clears the sprite.
    /// </summary>
    internal void UpdateResultSlotGraphics( bool selected, Item resultingItem = null )
    {
        var hasItemOnCraftSlot = resultSlot.item != null;
        if ( resultingItem == null )
        {
            if ( selected )
            {
                if ( _selectedRecipe != null )
                {
                    resultingItem = CurrentResultingItem;
                }
                else if ( hasItemOnCraftSlot )
                {
                    resultingItem = resultSlot.item;
                }
                else
                {
                    Debug.LogError( "ITEM WAS NULL!" );
                    resultSlot.gfx.foreground.spriteName = string.Empty;
                    return;
                }
            }
        }

        // A result counts as owned if it is enchanted or has been revealed before; other results
        // show no preview.
        var ownsResultingItem = resultingItem != null && ( resultingItem.EnchantmentLevel > 0 || CraftRecipeStorage.Instance.HasBeenRevealed( resultingItem ) );
        var resultGraphic = hasItemOnCraftSlot || ownsResultingItem;

        bool resultsInMultipleItems = !( _selectedRecipe is GenericRecipe ) && resultingItem != null && _selectedRecipe != null && _selectedRecipe.MultiResult;

        resultSlot.gfx.background.enabled = selected;        
        if ( !resultGraphic && !resultsInMultipleItems )
        {
            SetupResultItem( null, 1f );
        }
        else if ( resultsInMultipleItems )
        {
            SetupResultItem( Item.RandomCharm, 0.5f );
        }
        else if ( hasItemOnCraftSlot )
        {
            SetupResultItem( resultSlot.item );
        }
        else if ( ownsResultingItem )
        {
            SetupResultItem( resultingItem, 0.5f );
        }
    }

    /// <summary>
    /// Half alpha marks a preview, and dragging is on only at full alpha, so only a real crafted
    /// item can be dragged out. Any non-null item sets the panel to mode 2.
    /// </summary>
    private void SetupResultItem( Item item, float alpha = 1f)
    {
        var showItem = item != null;
        itemStatsCraft.ShowItem( item );
        if ( item != null )
            shownItemPanel = 2;
        resultSlot.gfx.foreground.enabled = showItem;
        resultSlot.gfx.foreground.spriteName = !showItem ? string.Empty : item.SpriteName;
        resultSlot.gfx.foreground.alpha = alpha;
        resultSlot.gfx.foreground.GetComponent<UIDragDropItem>().enabled = alpha == 1f;
    }

    /// <summary>
    /// Choosing -1 while a result exists shows that result and returns without redrawing the slots.
    /// Otherwise the chosen ingredient slot is highlighted, the result slot is redrawn, and a
    /// filled slot becomes the item shown.
    /// </summary>
    public void SetSelectedSlot(int slotIndex)
    {
        inventory.SelectedIndex = -1;
        var resultItem = resultSlot.item ?? CurrentResultingItem;
        if ( slotIndex == -1 && resultSlot != null && resultItem != null )
        {
            shownItemPanel = 3;
            currentSlot = slotIndex;
            itemStatsCraft.ShowItem( resultItem );
            return;
        }

        UpdateIngredientSlotGraphics( slotIndex );
        UpdateResultSlotGraphics( slotIndex == -1, resultItem );

        if ( slotIndex >= 0 )
        {
            var slot = craftSlots[ slotIndex ];
            if ( slot.item != null )
            {
                shownItemPanel = 3;
                currentSlot = slotIndex;
                itemStatsCraft.ShowItem( slot.item );
            }
        }
    }

    /// <summary>
    /// A slot's background lights up only when it is selected and filled; -1 clears all of them.
    /// </summary>
    void UpdateIngredientSlotGraphics( int selectedSlot )
    {
        for ( int i = 0; i < craftSlots.Count; i++ )
        {
            craftSlots[ i ].gfx.background.enabled = selectedSlot == i && craftSlots[ i ].item != null;
        }
    }

    /// <summary>
    /// true shows the alphabetical sort tooltip, false shows the ingredient sort tooltip.
    /// </summary>
    public void ShowToolTip(bool alphabetical)
    {
        if ( alphabetical )
        {
            ToolTip.ShowToolTip( string.Empty, Language.Get( "Crafting_SortBy_Alphabetical" ) );
        }
        else
        {
            ToolTip.ShowToolTip( string.Empty, Language.Get( "Crafting_SortBy_Ingredients" ) );
        }
    }

    public void RemoveToolTip()
    {
        ToolTip.HideToolTip();
    }

    /// <summary>
    /// Closes the screen through ScreenHelper's Back trigger.
    /// </summary>
    public void Close()
    {
        ScreenHelper.Instance.Trigger( PanelStates.Back );
    }
}
