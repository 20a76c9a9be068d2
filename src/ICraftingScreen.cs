/// <summary>
/// A crafting screen (CraftingScreen, CraftingScreenWide), as its dragged items call it.
/// </summary>
public interface ICraftingScreen
{
	/// <summary>Puts the item at inventoryIndex of the party inventory into an ingredient slot.</summary>
	void SetIngredientSlotItem(int inventoryIndex, int ingredientSlotIndex);

	/// <summary>Takes the item of an ingredient slot back to the inventory.</summary>
	void ReturnToInventory(int slotIndex);
}
