using System.Collections.Generic;

/// <summary>
/// A crafting recipe (CraftRecipe, GenericRecipe, WeaponRecipe), as CraftRecipeStorage and the
/// crafting screens see it.
/// </summary>
public interface ICraftRecipe
{
	/// <summary>The recipe's name in saves (CampaignSave.UnlockedRecipes) and rewards.</summary>
	string Id { get; }

	/// <summary>What crafting gives; a recipe with several results picks one (MultiResult).</summary>
	Item ResultingItem { get; }

	List<Item> Ingredients { get; }

	/// <summary>Known from the start of every campaign (CraftRecipeStorage.GetDefaultUnlocks).</summary>
	bool StartUnlocked { get; }

	int Level { get; }

	bool MultiResult { get; }
}
