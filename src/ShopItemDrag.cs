/*
 * Drag handle for an item in a shop list, working with the narrow or wide shop screen through
 * IShopScreen. The screen is looked up lazily from ScreenHelper by platform unless SetValues
 * supplies one. Dragging shows the item's info. On stash screens it also hides the screen's
 * temporary drag sprite and this object's children other than the item sprite until release.
 * Dropping onto a buy target calls BuyButtonPressed. Every drop then destroys this component.
 */
using UnityEngine;

[RequireComponent(typeof(BoxCollider))]
public class ShopItemDrag : JalririaDraggableItem 
{
	IShopScreen _newShop;
	public IShopScreen newShop
	{
		get
		{
			// Looked up once and cached: Panel-NewShop on non-PC, Panel-NewShopWide on PC.
			if (_newShop == null){
				if (!GameManager.Instance.IsPC)
					_newShop = ScreenHelper.Instance.GetScreen<NewShopScreen>("Panel-NewShop");
				else
					_newShop = ScreenHelper.Instance.GetScreen<NewShopScreenWide>("Panel-NewShopWide");
			}
			return (_newShop);
		}
		set
		{
			_newShop = value;
		}
	}
	public UISprite itemsprite;
	
	ItemEnchanterList iel;
	
	public int itemIndex = -1;

	public ShopItemDrag(){}

	public void SetValues(IShopScreen newshop, ItemEnchanterList currentItem, int index)
	{
		newShop = newshop;
		iel = currentItem;
		itemsprite = iel.itemSprite;
		cloneOnDrag = true;
		// The index later passed to ShowInfo when a drag starts.
		itemIndex = index;
	}
	
	void OnEnable()
	{
		base.collider.enabled = true;
	}
	
	protected override void OnDragDropStart()
	{
		
		newShop.ShowInfo(itemIndex);
		if (newShop.custom is StashSpecialization)
		{
			newShop.tempShopItemDrag.itemsprite.enabled = false;
			foreach (Transform child in transform)
			{
				// Only the item sprite's own child stays visible during a stash drag.
				if (child != this.itemsprite.transform)
					child.gameObject.SetActive(false);
			}
		}
		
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
		if ( newShop.custom is StashSpecialization)
			newShop.tempShopItemDrag.itemsprite.enabled = true;

		base.OnDragDropRelease(surface);

	}
	

	protected override void DroppedOn(GameObject surface)
	{
		if (newShop is NewShopScreenWide)
		{
			// On the wide screen any surface inside the RightWindow hierarchy counts as a buy
			// target, and the named buttons are not checked.
			if (surface.transform.CheckParentRecursively("RightWindow"))
			{
				newShop.BuyButtonPressed();
			}
		}
		else if (surface.name == "Button-Buy")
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
		else if (surface.transform.parent != null) {

			CheckParent(surface.transform.parent.gameObject);
		}
		else
		{
			Debug.Log("Dropped on abyss");
		}
		// Destroys only this component, not its GameObject, after every drop, whether or not it
		// bought anything.
		Destroy (this);
	}
	
	/// <summary>
	/// Checks only one level up, unlike the recursive walk in ShopInventoryDrag; a parent with a
	/// SlotRefHelper also counts as a buy target.
	/// </summary>
	void CheckParent(GameObject surface)
	{
		
		if (surface.name == "ItemList")
		{
			newShop.BuyButtonPressed();
		}
		else if (surface.GetComponent<SlotRefHelper>() != null)
		{
			newShop.BuyButtonPressed();
		}

	}
}
