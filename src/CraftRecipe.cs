using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[Serializable]
public class CraftRecipe : ICraftRecipe
{
	[SerializeField]
	private string id;
	[SerializeField]
	private bool startsUnlocked;

	[SerializeField]
	private List<Item> results;
	[SerializeField]
	private List<Item> ingredients;

	[SerializeField]
	private int level;

	#region Public Functions

	/// <summary>
	/// Order is ignored but counts matter: each wanted ingredient removes one matching entry from a
	/// copy, so two of the same item need two in the offer. The caller's list is never modified.
	/// </summary>
	public bool IngredientsMatch(List<Item> other)
	{
		// Make a list of everything we have
		List<Item> temp = new List<Item>(other);

		// Make sure we have the same number of wanted ingredients
		if (temp.Count != ingredients.Count)
			return false;
		
		// For every ingredient we want
		foreach (Item item in ingredients)
		{
			// If we can't remove it, we dont have the same ingredients
			if (!temp.Remove(item))
				return false;
		}

		// If we made it through the whole list, we're good
		return true;
	}
	#endregion

	#region Properties
	/// <summary>
	/// Picks one of the results at random, so two reads can give different items; with an empty
	/// results list it depends on GetRandomItem.
	/// </summary>
	public Item ResultingItem
	{
        get
        {
            return results.GetRandomItem();
        }
	}

	public string Id
	{
		get
		{
			return id;
		}
	}

	public bool StartUnlocked
	{
		get
		{
			return startsUnlocked;
		}
	}

	/// <summary>
	/// Returns a copy, so callers can change it without touching the recipe.
	/// </summary>
	public List<Item> Ingredients
	{
		get
		{
			return new List<Item>(ingredients);
		}
	}

	/// <summary>
	/// Returns a copy, so callers can change it without touching the recipe.
	/// </summary>
	public List<Item> Results
	{
		get
		{
			return new List<Item>(results);
		}
	}

	public int Level
	{
		get
		{
			return level;
		}
	}

    public bool MultiResult
    {
        get
        {
            return results.Count > 1;
        }
    }
	#endregion
}
