// Stand-in for the Unibill in-app billing library's PurchaseEvent: a purchase that went through.
public class PurchaseEvent
{
	public PurchasableItem PurchasedItem { get; private set; }

	public PurchaseEvent(PurchasableItem item)
	{
		PurchasedItem = item;
	}
}
