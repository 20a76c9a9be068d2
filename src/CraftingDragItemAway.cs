/*
 * Dragged ingredient-slot item; dropping it onto an inventory drag item asks the crafting screen
 * to send this slot's contents back to inventory.
 */
using UnityEngine;

public class CraftingDragItemAway : JalririaDraggableItem
{
	#region Public Variables
	public int slotIndex;

	private ICraftingScreen _craftingScreen;
	#endregion

	#region Properties
    /// <summary>
    /// The screen is found lazily on first read, using the wide crafting panel on PC and the narrow
    /// one elsewhere; assigning a value skips the lookup.
    /// </summary>
    public ICraftingScreen craftingScreen
    {
        get { 
            if (_craftingScreen == null)
            {
                if (!GameManager.Instance.IsPC)
                {
                    _craftingScreen = ScreenHelper.Instance.GetScreen<CraftingScreen>("Panel-Crafting");	
                }
                else
                {
                    _craftingScreen = ScreenHelper.Instance.GetScreen<CraftingScreenWide>("Panel-CraftingWide");
                }
            }
            
            return _craftingScreen;
        }
        
        set {
            _craftingScreen = value;
        }
    }
	#endregion

	#region Public Functions
	protected override void DroppedOn(GameObject surface)
	{
		CraftingDragItem slot = surface.GetComponent<CraftingDragItem>();
		if (slot != null)
		{
			craftingScreen.ReturnToInventory(slotIndex);
		}
	}
	#endregion
}
