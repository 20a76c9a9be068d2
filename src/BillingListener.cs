using UnityEngine;

public class BillingListener
{
	/// <summary>
	/// Subscribes in the constructor, and nothing shown unsubscribes, so every instance gives
	/// purchases again.
	/// </summary>
	public BillingListener()
	{
		Unibiller.onPurchaseCompleteEvent += Unibiller_onPurchaseCompleteEvent;
	}

	private void Unibiller_onPurchaseCompleteEvent(PurchaseEvent pEvent)
	{
		// Depending on the type of the item purchased, provision what the player paid for.
		//consumable
		if (pEvent.PurchasedItem.PurchaseType == PurchaseType.Consumable)
		{
			ProvisionConsumable(pEvent.PurchasedItem);
		}
		else if (pEvent.PurchasedItem.PurchaseType == PurchaseType.NonConsumable)
		{
			ProvisionNonConsumable(pEvent.PurchasedItem);
		}
	}

	/// <summary>
	/// Every consumable is recorded in stats, but only gold purchases give the player anything.
	/// </summary>
	private void ProvisionConsumable(PurchasableItem item)
	{
		var id = item.Id;
		// Support only gold purchases at the moment.
		if (InAppDetails.IsGoldPurchase(id))
		{
			var gold = InAppDetails.HowMuchGoldFor(id);
			GameManager.Instance.GainGold(gold, false);
		}
		StatsCenter.BoughtConsumableIAP(item);
	}
	
	private void ProvisionNonConsumable(PurchasableItem item)
	{
		// The item id is used directly as the expansion id.
		GameManager.Instance.UnlockExpansion(item.Id);
	}
}
