/*
 * Dragged inventory item; dropping it on an ingredient slot asks the crafting screen to move this
 * inventory entry into that slot.
 */
using UnityEngine;

public class CraftingDragItem : JalririaDraggableItem
{
	#region Public Variables
	public int inventoryIndex;
public ICraftingScreen craftingScreen;
	#endregion
	
	#region Public Functions
	protected override void DroppedOn(GameObject surface)
	{
		CraftingDragItemAway slot = surface.GetComponent<CraftingDragItemAway>();
		if (slot != null)
		{
			Debug.Log("Slot != null");
			craftingScreen.SetIngredientSlotItem(inventoryIndex, slot.slotIndex);
		}
	}
	#endregion
}
