// Stand-in for the Unibill in-app billing library's PurchasableItem and PurchaseType: one product
// of the store's catalog.
public enum PurchaseType
{
	Consumable,
	NonConsumable
}

public class PurchasableItem
{
	public string Id { get; private set; }

	public PurchaseType PurchaseType { get; private set; }

	public decimal priceInLocalCurrency { get; private set; }

	public string isoCurrencySymbol { get; private set; }

	public string localizedPriceString { get; private set; }

	/// <summary>
	/// Whether the store offers it now (always, once the catalog is read).
	/// </summary>
	public bool AvailableToPurchase
	{
		get { return true; }
	}

	public PurchasableItem(string id, PurchaseType type, decimal price, string currency, string priceString)
	{
		Id = id;
		PurchaseType = type;
		priceInLocalCurrency = price;
		isoCurrencySymbol = currency;
		localizedPriceString = priceString;
	}
}
