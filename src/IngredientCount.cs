/// <summary>
/// An ingredient and how many of it a recipe or a crafting slot row holds.
/// </summary>
public class IngredientCount<TIngredient, TCount>
{
	public TIngredient Ingredient { get; private set; }
	public TCount Count { get; private set; }

	public IngredientCount(TIngredient ingredient, TCount count)
	{
		Ingredient = ingredient;
		Count = count;
	}
}
