/// <summary>
/// Which shops sell an item (Item.soldAt), and which items a place's shop sells
/// (PlaceElements.sellerType). Hidden items are sold at every shop; the expansion values only
/// once that expansion is unlocked.
/// </summary>
public enum SoldAtShop
{
	Hidden,
	Expansion1,
	Expansion2,
	Expansion3
}

/// <summary>
/// The shop locations by name, as ShopSpecialization compares them with Item.soldAt.
/// </summary>
public static class Location
{
	public const SoldAtShop Hidden = SoldAtShop.Hidden;
}
