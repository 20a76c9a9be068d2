using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One row of the crafting screens' recipe list: the ingredient sprites, the result sprite and the
/// row background, and the recipe that the row shows.
/// </summary>
public class RecipeListItem : MonoBehaviour
{
	public List<UISprite> ingredients;
	public UISprite result;
	public UISprite bgHighlight;

	[HideInInspector]
	public ICraftRecipe recipe;
}
