/*
 * Recipe whose ingredient slots are generic kinds (charm, scroll, equipment) instead of fixed
 * items. Ingredients fills each slot with the first matching item in the player's inventory, or
 * takes the items given to SetIngredients, and caches the list. ResultingItem copies the
 * ingredient that is neither gem nor scroll, applying the gem's name and the scroll's enchantment
 * level. That result stays cached until SetIngredients clears it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class GenericRecipe : ICraftRecipe
{
	public List<GenericIngType> GenericIngredients;
	
	[SerializeField]
	private bool _startsUnlocked;
	[IdFieldAttribute(showClear=false, showCopy=true, showGenerate=true, showPaste=false), SerializeField]
	private string _id;
	
	private List<Item> _ingredients;
	private Item _resultingItem;
	
	#region Properties
	public string Id
	{
		get 
		{
			return _id;
		}
	}

	public bool StartUnlocked
	{
		get
		{
			return _startsUnlocked;
		}
	}

	public List<Item> Ingredients
	{
		get
		{
			
			// A non-empty cache is returned unchanged; a null or emptied cache triggers a fresh
			// scan of the inventory.
			if (_ingredients != null && _ingredients.Count > 0)
			{
				return _ingredients;
			}
			
			_ingredients = new List<Item>(GenericIngredients.Count);
			for (int i = 0; i < _ingredients.Capacity; i++)
				_ingredients.Add(null);
			
			int index = 0;
			bool haveRequiredIngredients = true;
			
			foreach (GenericIngType genType in GenericIngredients)
			{
				foreach (KeyValuePair<Item, int> kvp in GameManager.Instance.itemInventory)
				{
					if (ItemMatchesGenericType(kvp.Key, genType))
					{
						_ingredients[index] = kvp.Key; 
						break;
					}
				}
				
				// A slot left null means no inventory item matched this generic type; the scan
				// continues, but the list is discarded afterwards.
				if (_ingredients.Count <= index || _ingredients[index] == null)
				{
					haveRequiredIngredients = false;
				}
				
				index++;
			}
			
			// Any unfilled slot resets the cache to null and returns an empty list, so callers see
			// Count 0 and never a partial list.
			if (!haveRequiredIngredients)
			{
				_ingredients = null;
				return new List<Item>();
			}
			
			return _ingredients;
		}
	}
    
    public void SetIngredients(List<Item> items)
    {
        if (_resultingItem != null)
        {
            // due to enchant level have need to recalculate _resultingItem
            _resultingItem = null;
        }
        
        // Null empties the current cache in place, so the next Ingredients read rescans the
        // inventory.
        if (items == null)
        {
            if (_ingredients != null)
            {
                _ingredients.Clear();
            }
        }
        else
        {
            _ingredients = new List<Item>(items);
        }
    }

	public Item ResultingItem
	{
		get 
		{
			if (_resultingItem == null)
			{
				// Reading Ingredients here may rescan and refill _ingredients; a count below the
				// slot count means slots are missing, so nothing is cached.
				if (Ingredients.Count != GenericIngredients.Count)
				{
					return null;
				}
				Item item = _ingredients.Find(X => { return X.ItemType != ItemType.CraftGem && X.ItemType != ItemType.CraftScroll; });
				Item scroll = _ingredients.Find(X => { return X.ItemType == ItemType.CraftScroll; });
				Item gem = _ingredients.Find(X => { return X.ItemType == ItemType.CraftGem; });
				// The gem name is an empty string when no gem ingredient is present.
				_resultingItem = item.GetCopyWithModifiers(gem != null ? gem.name : string.Empty, scroll.EnchantmentLevel);
			}
			
			return _resultingItem;
		}
	}
	
	public int Level { get { return 0; } }
	public bool MultiResult { get { return false; } }
	#endregion
	
	#region Private Functions
	/// <summary>
	/// Equipment matches only when it is equipable, has a type and is not yet enchanted (level 0);
	/// any other enum value never matches.
	/// </summary>
	internal static bool ItemMatchesGenericType(Item item, GenericIngType type)
	{
		switch (type)
		{
			case GenericIngType.Charm:
				return item.ItemType == ItemType.CraftGem;
				
			case GenericIngType.Scroll:
				return item.ItemType == ItemType.CraftScroll;
				
			case GenericIngType.Equipment:
				return item.IsEquipable && item.ItemType != ItemType.None && item.EnchantmentLevel == 0;
		}
		
		return false;
	}
	#endregion
}
