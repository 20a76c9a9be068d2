// Stand-in for the Unibill in-app billing library's Unibiller: there is no store here, so billing
// answers unpaid. Initialise reports ready with the catalog from Resources/unibillInventory.json,
// nothing is owned, and a purchase fails. Only a test makes purchases go
// through, with __TestSetPaid(true).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Unibill.Impl;
using UnityEngine;

public static class Unibiller
{
	private const string InventoryResource = "unibillInventory";

	private static BillerState state = BillerState.INITIALISING;
	private static readonly List<PurchasableItem> items = new List<PurchasableItem>();
	private static readonly Dictionary<string, int> purchaseCounts = new Dictionary<string, int>();
	private static bool testPaid;

	public static event Action<PurchaseEvent> onPurchaseCompleteEvent;
	public static event Action<PurchasableItem> onPurchaseCancelled;
	public static event Action<PurchasableItem> onPurchaseDeferred;
	public static event Action<PurchasableItem> onPurchaseFailed;
	public static event Action<bool> onTransactionsRestored;

	/// <summary>
	/// Test hook: true makes every purchase of a known item succeed (and restore succeed).
	/// </summary>
	public static void __TestSetPaid(bool paid)
	{
		testPaid = paid;
	}

	/// <summary>
	/// Starts billing with the catalog in Resources/unibillInventory.json (the scripts pass null
	/// for catalog): {"items": [{"id": "...", "type": "Consumable" | "NonConsumable",
	/// "price": 0.99, "currency": "EUR", "priceString": "0,99 €"}, ...]}. Nothing is owned.
	/// </summary>
	public static void Initialise(List<PurchasableItem> catalog)
	{
		items.Clear();
		purchaseCounts.Clear();
		items.AddRange(ReadInventory());
		state = BillerState.INITIALISED;
	}

	public static bool Initialised
	{
		get { return state == BillerState.INITIALISED; }
	}

	public static PurchasableItem[] AllConsumablePurchasableItems
	{
		get { return items.Where(i => i.PurchaseType == PurchaseType.Consumable).ToArray(); }
	}

	public static PurchasableItem[] AllNonConsumablePurchasableItems
	{
		get { return items.Where(i => i.PurchaseType == PurchaseType.NonConsumable).ToArray(); }
	}

	/// <summary>
	/// The catalog item with that id, or null.
	/// </summary>
	public static PurchasableItem GetPurchasableItemById(string id)
	{
		return items.Find(i => i.Id == id);
	}

	/// <summary>
	/// How many times the item was bought (0: nothing is owned unless a test paid).
	/// </summary>
	public static int GetPurchaseCount(string id)
	{
		int count;
		return purchaseCounts.TryGetValue(id, out count) ? count : 0;
	}

	/// <summary>
	/// Answers at once: onPurchaseFailed (no store, nothing paid), or with __TestSetPaid(true)
	/// onPurchaseCompleteEvent.
	/// </summary>
	public static void initiatePurchase(string id, string developerPayload)
	{
		PurchasableItem item = GetPurchasableItemById(id);
		if (!Initialised || item == null || !testPaid) {
			if (onPurchaseFailed != null) {
				onPurchaseFailed(item);
			}
			return;
		}
		purchaseCounts[id] = GetPurchaseCount(id) + 1;
		if (onPurchaseCompleteEvent != null) {
			onPurchaseCompleteEvent(new PurchaseEvent(item));
		}
	}

	/// <summary>
	/// No store to restore from: reports failure (success only with __TestSetPaid(true)).
	/// </summary>
	public static void restoreTransactions()
	{
		if (onTransactionsRestored != null) {
			onTransactionsRestored(testPaid);
		}
	}

	private static List<PurchasableItem> ReadInventory()
	{
		List<PurchasableItem> result = new List<PurchasableItem>();
		TextAsset asset = Resources.Load<TextAsset>(InventoryResource);
		if (asset == null || string.IsNullOrEmpty(asset.text)) {
			return result;
		}
		Dictionary<string, object> root = Facebook.MiniJSON.Json.Deserialize(asset.text) as Dictionary<string, object>;
		List<object> list = root == null ? null : GetValue(root, "items") as List<object>;
		if (list == null) {
			Debug.LogError("Unibiller: " + InventoryResource + " has no \"items\" list.");
			return result;
		}
		foreach (object entry in list) {
			Dictionary<string, object> fields = entry as Dictionary<string, object>;
			if (fields == null) {
				continue;
			}
			string id = Convert.ToString(GetValue(fields, "id"), CultureInfo.InvariantCulture);
			string typeName = Convert.ToString(GetValue(fields, "type"), CultureInfo.InvariantCulture);
			PurchaseType type = typeName == "NonConsumable" ? PurchaseType.NonConsumable : PurchaseType.Consumable;
			decimal price = Convert.ToDecimal(GetValue(fields, "price") ?? 0, CultureInfo.InvariantCulture);
			string currency = Convert.ToString(GetValue(fields, "currency") ?? string.Empty, CultureInfo.InvariantCulture);
			string priceString = Convert.ToString(GetValue(fields, "priceString") ?? (price.ToString(CultureInfo.InvariantCulture) + " " + currency).Trim(), CultureInfo.InvariantCulture);
			result.Add(new PurchasableItem(id, type, price, currency, priceString));
		}
		return result;
	}

	private static object GetValue(Dictionary<string, object> fields, string key)
	{
		object value;
		return fields.TryGetValue(key, out value) ? value : null;
	}
}
