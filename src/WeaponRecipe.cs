/*
 * Recipe built from public item lists: ResultingItem picks a random entry from resultingItems on
 * each read, and MultiResult is true when there is more than one. Id, StartUnlocked and Level
 * return fixed values.
 */
using System.Collections.Generic;
using UnityEngine;

public class WeaponRecipe : ICraftRecipe
{
    #region Public Variables
    public List<Item> resultingItems;
    public List<Item> ingredients;
    #endregion

    #region Properties
    public string Id
    {
        get
        {
            return string.Empty;
        }
    }

    public Item ResultingItem
    {
        get
        {
            return resultingItems.GetRandomItem();
        }
    }

    public List<Item> Ingredients
    {
        get
        {
            // Returns the live list, so changes made by callers change the recipe.
            return ingredients;
        }
    }

    public bool StartUnlocked
    {
        get
        {
            return false;
        }
    }

    public int Level
    {
        get
        {
            return 0;
        }
    }

    public bool MultiResult
    {
        get
        {
            return resultingItems.Count > 1;
        }
    }
    #endregion
}
