/*
 * Drag handle for an item in the narrow shop screen's inventory list. Starting a drag selects the
 * item by the index stored on the slot's foreground data holder and shows its stash info. Dropping
 * it on the buy button, the inventory button or the item list calls BuyButtonPressed on the shop
 * screen. So does dropping it inside the item list through nested "nest" parents. SetValues has to
 * run before a drag, since newShop and iel are used without checks.
 */
using UnityEngine;

[RequireComponent(typeof(BoxCollider))]
public class ShopInventoryDrag : JalririaDraggableItem 
{
	public NewShopScreen newShop;
	SlotRefHelper iel;
	
	public int itemIndex = -1;

	public ShopInventoryDrag(){}

	public void SetValues(NewShopScreen newshop, SlotRefHelper currentItem)
	{
		newShop = newshop;
		iel = currentItem;
	}

	protected override void OnEnable()
	{
		// The collider is switched back on each time the object becomes active.
		base.collider.enabled = true;

	}

	protected override void OnDragDropStart()
	{


		newShop.inventory.SelectedIndex = iel.foreground.GetComponent<JalririaDelegateDataholder>().intParamValue;
		newShop.ShowStashInfo(newShop.inventory.SelectedIndex);
		base.OnDragDropStart();
	}

	protected override void OnDragDropMove(Vector2 delta)
	{
		
		base.OnDragDropMove(delta);
	}
	
	void OnPress(bool isDown)
	{
		base.OnPress(isDown);
	}
	
	protected override void OnDragDropRelease(GameObject surface)
	{
		
		base.OnDragDropRelease(surface);

	}
	

	protected override void DroppedOn(GameObject surface)
	{
		if (surface.name == "Button-Buy")
		{
			newShop.BuyButtonPressed();
		}
		else if (surface.name == "Button-Inventory")
		{
			newShop.BuyButtonPressed();
		}
		else if (surface.name == "ItemList")
		{
			newShop.BuyButtonPressed();
		}
		else{

			// Any other surface is judged by its parent chain.
			CheckParent(surface.transform.parent.gameObject);
		}
	}
	
	/// <summary>
	/// Recurses up through parents named "nest" until it reaches "ItemList", which buys; any other
	/// name stops without action.
	/// </summary>
	void CheckParent(GameObject surface)
	{
		
		if (surface.name == "ItemList")
		{
			newShop.BuyButtonPressed();
		}
		else if (surface.name == "nest")
		{
			CheckParent(surface.transform.parent.gameObject);
		}
	}
}
