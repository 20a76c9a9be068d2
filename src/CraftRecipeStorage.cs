using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Every crafting recipe of the game, found by id or by ingredients. The recipes are set on the
/// prefab "CraftRecipeStorage" (Resources), which Instance loads on first use unless a storage
/// is already in the scene. Which recipes the party knows is kept in the campaign save
/// (CampaignSave.UnlockedRecipes, ids).
/// </summary>
public class CraftRecipeStorage : MonoBehaviour
{
	#region Public Variables
	public List<CraftRecipe> recipes = new List<CraftRecipe>();
	public List<GenericRecipe> genericRecipes = new List<GenericRecipe>();
	#endregion

	#region Singleton
	private static CraftRecipeStorage instance;
	private static GenericSingleton<CraftRecipeStorage> fromPrefab;

	public static CraftRecipeStorage Instance
	{
		get
		{
			if (instance == null)
			{
				if (fromPrefab == null)
					fromPrefab = new GenericSingleton<CraftRecipeStorage>("CraftRecipeStorage");
				instance = fromPrefab.Get;
			}
			return instance;
		}
	}

	void Awake()
	{
		if (instance == null)
			instance = this;
	}

	void OnDestroy()
	{
		if (instance == this)
			instance = null;
	}
	#endregion

	#region Public Functions
	/// <summary>
	/// The recipe with this id, or null.
	/// </summary>
	public ICraftRecipe GetRecipeWithId(string id)
	{
		if (string.IsNullOrEmpty(id))
			return null;
		foreach (ICraftRecipe recipe in AllRecipes)
		{
			if (recipe.Id == id)
				return recipe;
		}
		return null;
	}

	/// <summary>
	/// The ids of the recipes known at the start of a campaign, in a new list.
	/// </summary>
	public List<string> GetDefaultUnlocks()
	{
		List<string> ids = new List<string>();
		foreach (ICraftRecipe recipe in AllRecipes)
		{
			if (recipe.StartUnlocked && !string.IsNullOrEmpty(recipe.Id) && !ids.Contains(recipe.Id))
				ids.Add(recipe.Id);
		}
		return ids;
	}

	/// <summary>
	/// The recipe that these items make, known or not: first a recipe with exactly these
	/// ingredients (any order), then a generic recipe with one item of each of its kinds.
	/// Null when none matches.
	/// </summary>
	public ICraftRecipe GetRecipeWithIngredients(List<Item> items)
	{
		if (items == null || items.Count == 0)
			return null;

		foreach (CraftRecipe recipe in recipes)
		{
			if (recipe != null && recipe.IngredientsMatch(items))
				return recipe;
		}

		foreach (GenericRecipe recipe in genericRecipes)
		{
			if (recipe != null && GenericIngredientsMatch(recipe, items))
				return recipe;
		}
		return null;
	}

	/// <summary>
	/// Whether a recipe that the party knows makes this item.
	/// </summary>
	public bool HasBeenRevealed(Item item)
	{
		if (item == null)
			return false;

		List<string> unlocked = UnlockedRecipes;
		foreach (CraftRecipe recipe in recipes)
		{
			if (recipe != null && unlocked.Contains(recipe.Id) && recipe.Results.Contains(item))
				return true;
		}
		return false;
	}

	/// <summary>
	/// A random recipe of at most maxLevel that the party does not know yet, or null when there
	/// is none.
	/// </summary>
	public ICraftRecipe GetRandomLockedRecipe(int maxLevel)
	{
		List<string> unlocked = UnlockedRecipes;
		List<ICraftRecipe> locked = new List<ICraftRecipe>();
		foreach (CraftRecipe recipe in recipes)
		{
			if (recipe != null && !string.IsNullOrEmpty(recipe.Id) && recipe.Level <= maxLevel && !unlocked.Contains(recipe.Id))
				locked.Add(recipe);
		}
		return locked.GetRandomItem();
	}
	#endregion

	#region Private Functions
	private IEnumerable<ICraftRecipe> AllRecipes
	{
		get
		{
			foreach (CraftRecipe recipe in recipes)
				if (recipe != null)
					yield return recipe;
			foreach (GenericRecipe recipe in genericRecipes)
				if (recipe != null)
					yield return recipe;
		}
	}

	/// <summary>
	/// The ids known in the current campaign; empty without a campaign.
	/// </summary>
	private static List<string> UnlockedRecipes
	{
		get
		{
			if (SaveManager.Instance == null || SaveManager.Instance.CampaignSave == null || SaveManager.Instance.CampaignSave.UnlockedRecipes == null)
				return new List<string>();
			return SaveManager.Instance.CampaignSave.UnlockedRecipes;
		}
	}

	/// <summary>
	/// One item for each kind of the generic recipe (GenericRecipe.ItemMatchesGenericType), and no
	/// other item.
	/// </summary>
	private static bool GenericIngredientsMatch(GenericRecipe recipe, List<Item> items)
	{
		if (recipe.GenericIngredients == null || recipe.GenericIngredients.Count != items.Count)
			return false;

		List<Item> left = new List<Item>(items);
		foreach (GenericIngType type in recipe.GenericIngredients)
		{
			Item found = left.Find(X => X != null && GenericRecipe.ItemMatchesGenericType(X, type));
			if (found == null)
				return false;
			left.Remove(found);
		}
		return left.Count == 0;
	}
	#endregion
}
