using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The shop (the master menu's enchanter button) and the stash (its stash button): both are the
/// NewShopScreen, the item list above and the party's 18-slot inventory below, with one button
/// that buys, sells, stores or takes the item selected.
/// </summary>
public class ShopTests
{
	static NewShopScreen Shop { get { return ScreenHelper.Instance.GetScreen<NewShopScreen>("Panel-NewShop"); } }

	static int Gold { get { return SaveManager.Instance.SharedSave.Gold; } }

	static void SetGold(int gold)
	{
		GameManager.Instance.SpendGold(Gold);
		GameManager.Instance.GainGold(gold);
	}

	/// <summary>
	/// Clicks the inventory slot that shows the item. The 18 slots share one name, so the slot is
	/// clicked as an object rather than by its path.
	/// </summary>
	static void ClickInventorySlot(string item)
	{
		int index = Shop.inventory.GetItemIndex(ItemParty.Item(item));
		UICamera.Click(Shop.inventory.inventorySlots[index].gameObject);
		EngineHost.RunSeconds(0.2f);
	}

	/// <summary>
	/// Clicks the item's button in the list (shop goods or stashed items).
	/// </summary>
	static void ClickListItem(string item)
	{
		GameRun.Do("click Panel-NewShop/ItemView/ScrollView/Nest/" + item, "wait 0.2");
	}

	static void Press()
	{
		GameRun.Do("click Panel-NewShop/BuyButton", "wait 0.5");
	}

	/// <summary>
	/// Fills the inventory's 18 slots with copies of the herb under other names.
	/// </summary>
	static void FillInventory()
	{
		for (int i = GameManager.Instance.itemInventory.Count; i < PartyInventory.numSlots; i++) {
			Item filler = Object.Instantiate(ItemParty.Item("Herb"));
			filler.name = "Filler" + i;
			GameManager.Instance.AddItemToInventory(filler);
		}
		Assert.True(GameManager.Instance.InventoryFull);
	}

	[Fact]
	public void ShopListsItsGoodsAndBuyingSpendsThePrice()
	{
		ItemParty.Start();
		SetGold(100);
		ItemParty.OpenFromMasterMenu("enchanterBtn");
		Assert.Equal(PanelStates.Shop, ScreenHelper.Instance.CurrentPanelState);

		// The first tab lists the equipment that the shop sells; ingredients are hidden from it.
		string[] listed = Shop.currentItems.Select(X => X.name).ToArray();
		Assert.Contains("Sword", listed);
		Assert.DoesNotContain("Herb", listed);
		Assert.DoesNotContain("HealthPotion", listed);

		ClickListItem("Sword");
		Press();
		Assert.Equal("Buy | Buy [22AA22]Sword[-] for [F0D209][icon_gold][000000]40[-]?", ItemParty.QuestionText());
		ItemParty.Answer(true);

		Assert.Equal(100 - 40, Gold);
		Assert.Equal(1, ItemParty.Count("Sword"));
		Assert.True(Shop.somethingWasBought);
	}

	[Fact]
	public void AfterATabChangeEachListedButtonBuysWhatItShows()
	{
		ItemParty.Start();
		SetGold(1000);
		ItemParty.OpenFromMasterMenu("enchanterBtn");
		GameRun.Do("click Panel-NewShop/Tabs/TabConsumables", "wait 1");

		string[] listed = Shop.nest.GetComponentsInChildren<ItemEnchanterList>().Where(b => b.price.enabled).Select(b => b.name).ToArray();
		Assert.NotEmpty(listed);
		foreach (string item in listed) {
			int count = ItemParty.Count(item);
			ClickListItem(item);
			Press();
			ItemParty.Answer(true);
			Assert.Equal(count + 1, ItemParty.Count(item));
		}
	}

	[Fact]
	public void BuyingIsRefusedWhenGoldIsShortOrTheInventoryFull()
	{
		ItemParty.Start();
		SetGold(30);
		ItemParty.OpenFromMasterMenu("enchanterBtn");

		ClickListItem("Sword");
		Press();
		Assert.Equal("Not enough gold | You need more gold to buy this. Get some now?", ItemParty.QuestionText());
		ItemParty.Answer(false);
		Assert.Equal(30, Gold);
		Assert.Equal(0, ItemParty.Count("Sword"));

		// The refusal cleared the pending purchase: a cheaper item can be bought next.
		ClickListItem("Dagger");
		Press();
		ItemParty.Answer(true);
		Assert.Equal(30 - 25, Gold);
		Assert.Equal(1, ItemParty.Count("Dagger"));

		SetGold(100);
		FillInventory();
		ClickListItem("Sword");
		Press();
		Assert.Equal("Inventory full | The inventory is full. Make room first.", ItemParty.AlertText());
		Assert.Null(ItemParty.QuestionText());
		Assert.Equal(100, Gold);
		Assert.Equal(0, ItemParty.Count("Sword"));
	}

	[Fact]
	public void SellingAnInventoryItemGivesItsSellPrice()
	{
		ItemParty.Start();
		ItemParty.Give("Dagger");
		int gold = Gold;
		int sellPrice = ItemParty.Item("Dagger").SellPrice;
		ItemParty.OpenFromMasterMenu("enchanterBtn");

		ClickInventorySlot("Dagger");
		Assert.Equal("Sell [F0D209][icon_gold][000000]" + sellPrice, Shop.buyButtonLabel.text);
		Press();
		ItemParty.Answer(true);

		Assert.Equal(gold + sellPrice, Gold);
		Assert.Equal(0, ItemParty.Count("Dagger"));
	}

	[Fact]
	public void StashStoresAndGivesBackItems()
	{
		ItemParty.Start();
		ItemParty.Give("Dagger");
		ItemParty.OpenFromMasterMenu("stashBtn");
		Assert.Equal(PanelStates.Stash, ScreenHelper.Instance.CurrentPanelState);

		ClickInventorySlot("Dagger");
		Press();
		Assert.Equal(0, ItemParty.Count("Dagger"));
		Assert.Equal(1, ItemParty.Stashed("Dagger"));
		Assert.Equal(new[] { "Dagger" }, Shop.currentItems.Select(X => X.name).ToArray());

		ClickListItem("Dagger");
		Press();
		Assert.Equal(1, ItemParty.Count("Dagger"));
		Assert.Equal(0, ItemParty.Stashed("Dagger"));
	}

	[Fact]
	public void AFullInventorySendsNewItemsToTheStashAndBlocksTakingThemBack()
	{
		ItemParty.Start();
		FillInventory();

		ItemParty.Give("Sword");
		Assert.Equal(0, ItemParty.Count("Sword"));
		Assert.Equal(1, ItemParty.Stashed("Sword"));
		Assert.Equal("Inventory full | The item was sent to the stash.", ItemParty.AlertText());
		GameRun.Do("click Panel-Alert(Clone)/Button-Ok", "wait 0.5");

		ItemParty.OpenFromMasterMenu("stashBtn");
		ClickListItem("Sword");
		Press();
		Assert.Equal("Inventory full | The inventory is full. Make room first.", ItemParty.AlertText());
		Assert.Equal(1, ItemParty.Stashed("Sword"));
		Assert.Equal(0, ItemParty.Count("Sword"));
	}
}
