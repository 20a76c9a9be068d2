/// <summary>
/// A shop screen (NewShopScreen, NewShopScreenWide), as its ShopCustomization and its dragged
/// items (ShopItemDrag) call it.
/// </summary>
public interface IShopScreen
{
	/// <summary>The party's items shown beside the shop's.</summary>
	PartyInventory inventory { get; }

	/// <summary>What the screen is: the shop, the stash...</summary>
	ShopCustomization custom { get; }

	ShopItemDrag tempShopItemDrag { get; }

	bool somethingWasBought { get; set; }

	void SelectItem(Item item);

	void ShowInfo(int index);

	void ShowStashInfo(int index);

	void UpdateScreen();

	void BuyButtonPressed();
}
