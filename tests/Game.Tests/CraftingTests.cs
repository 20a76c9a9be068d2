/*
 * Drives the crafting screen through its UI as a player would and checks inventory, gold and save
 * afterwards. Each test starts a party, gives items and gold, and places ingredients with
 * PutIngredients. It then presses craft with PressCraft, answers the confirmation and waits for
 * the animation. Gold is read before and after, so the fee shows as the drop between the two
 * readings.
 */
using UnityEngine;
using Xunit;

public class CraftingTests
{
	/// <summary>
	/// Looked up by panel name on every read, so it always returns the screen the helper currently
	/// holds.
	/// </summary>
	static CraftingScreen Screen { get { return ScreenHelper.Instance.GetScreen<CraftingScreen>("Panel-Crafting"); } }

	static int Gold { get { return SaveManager.Instance.SharedSave.Gold; } }

	/// <summary>
	/// Opens the crafting screen with the master menu's button and puts the items into the
	/// ingredient slots with a double tap on their inventory slots, as a player does.
	/// </summary>
	static void PutIngredients(params string[] items)
	{
		ItemParty.OpenFromMasterMenu("craftingBtn");
		Assert.Equal(PanelStates.Crafting, ScreenHelper.Instance.CurrentPanelState);
		// The 18 slots share one name, so each is clicked as an object rather than by its path.
		foreach (string item in items) {
			// The inventory index of the item's library entry picks its slot; an item missing from
			// the inventory cannot be placed here.
			GameObject slot = Screen.inventory.inventorySlots[Screen.inventory.GetItemIndex(ItemParty.Item(item))].gameObject;
			// Two clicks in a row make the double tap that moves the item into an ingredient slot.
			UICamera.Click(slot);
			UICamera.Click(slot);
			// A short wait between items lets each placement settle before the next double tap.
			EngineHost.RunSeconds(0.2f);
		}
	}

	static void PressCraft()
	{
		GameRun.Do("click Panel-Crafting/Tab0/CraftButton", "wait 0.5");
	}

	[Fact]
	public void KnownRecipeCraftsItsItemForTheCraftCost()
	{
		ItemParty.Start();
		ItemParty.Give("Herb");
		ItemParty.Give("Lettuce");
		GameManager.Instance.GainGold(100);
		int gold = Gold;

		PutIngredients("Herb", "Lettuce");
		// The cost is read only after both ingredients are in place, so it is the fee for this
		// mix.
		int cost = Screen.CraftCost;
		// The label holds colour tags and the gold icon tag before the cost number.
		Assert.Equal("Craft [F0D209][icon_gold][000000]" + cost, Screen.transform.Find("Tab0/CraftButton/Label").GetComponent<UILabel>().text);
		PressCraft();
		Assert.Equal("Craft | Pay " + cost + " gold to craft?", ItemParty.QuestionText());
		ItemParty.Answer(true);
		EngineHost.RunSeconds(3);

		Assert.Equal(1, ItemParty.Count("HealthPotion"));
		Assert.Equal(0, ItemParty.Count("Herb"));
		Assert.Equal(0, ItemParty.Count("Lettuce"));
		Assert.Equal(gold - cost, Gold);
		Assert.Contains("Recipe_HealthPotion", SaveManager.Instance.CampaignSave.UnlockedRecipes);
	}

	[Fact]
	public void ATabChangeDuringTheCraftingAnimationLeavesDoubleTapPlacementWorking()
	{
		ItemParty.Start();
		ItemParty.Give("Herb", 2);
		ItemParty.Give("Lettuce", 2);
		GameManager.Instance.GainGold(100);

		PutIngredients("Herb", "Lettuce");
		PressCraft();
		// The tabs are switched away and back while the three-second crafting animation runs; the
		// second craft below must still accept double-tap placement.
		GameRun.Do("click Panel-Question(Clone)/Button-Yes", "wait 0.2",
			"click Panel-Crafting/Tabs/TabRecipes", "wait 0.2", "click Panel-Crafting/Tabs/TabCrafting", "wait 3");
		Assert.Equal(1, ItemParty.Count("HealthPotion"));

		PutIngredients("Herb", "Lettuce");
		PressCraft();
		ItemParty.Answer(true);
		EngineHost.RunSeconds(3);
		Assert.Equal(2, ItemParty.Count("HealthPotion"));
	}

	[Fact]
	public void UnknownMixCostsTheGoldGivesTheFailedResultAndKeepsTheIngredients()
	{
		ItemParty.Start();
		ItemParty.Give("Herb");
		ItemParty.Give("IronOre");
		GameManager.Instance.GainGold(100);
		int gold = Gold;

		PutIngredients("Herb", "IronOre");
		int cost = Screen.CraftCost;
		PressCraft();
		ItemParty.Answer(true);
		EngineHost.RunSeconds(2);

		// An unknown mix still takes the fee and shows this alert, while both ingredients stay in
		// the inventory.
		Assert.Equal("Crafting failed | Nothing was made: only the fee was taken, and the ingredients are kept.", ItemParty.AlertText());
		Assert.Equal(gold - cost, Gold);
		Assert.Equal(1, ItemParty.Count("Herb"));
		Assert.Equal(1, ItemParty.Count("IronOre"));
	}

	[Fact]
	public void EquipmentAndAScrollEnchantTheEquipment()
	{
		ItemParty.Start();
		ItemParty.Give("Sword");
		ItemParty.Give("EnchantScroll");
		GameManager.Instance.GainGold(100);

		PutIngredients("Sword", "EnchantScroll");
		PressCraft();
		ItemParty.Answer(true);
		EngineHost.RunSeconds(3);

		Assert.Equal(0, ItemParty.Count("EnchantScroll"));
		// The scroll is used up and the sword is the only item left, carrying enchantment level 1.
		Assert.Equal(1, GameManager.Instance.itemInventory.Count);
		foreach (Item item in GameManager.Instance.itemInventory.Keys) {
			Assert.Equal("Sword", item.name);
			Assert.Equal(1, item.EnchantmentLevel);
		}
	}

	[Fact]
	public void TooLittleGoldOrAFullInventoryStopsCraftingWithTheCodesMessage()
	{
		ItemParty.Start();
		ItemParty.Give("Herb", 2);
		ItemParty.Give("Lettuce", 2);
		// Spending all the gold and then gaining 2 leaves exactly 2 gold, too little for any fee.
		GameManager.Instance.SpendGold(Gold);
		GameManager.Instance.GainGold(2);

		PutIngredients("Herb", "Lettuce");
		PressCraft();
		Assert.Equal("Not enough gold | You need more gold to craft this. Get some now?", ItemParty.QuestionText());
		ItemParty.Answer(false);
		// Declining the offer changes nothing: the gold stays at 2 and no potion is made.
		Assert.Equal(2, Gold);
		Assert.Equal(2, ItemParty.Count("Herb"));
		Assert.Equal(0, ItemParty.Count("HealthPotion"));

		// Full, with neither ingredient used up, there is no slot for the potion: no payment is
		// asked for.
		GameManager.Instance.GainGold(100);
		// Fresh IronOre copies with their own names are added until the inventory count reaches
		// numSlots.
		for (int i = GameManager.Instance.itemInventory.Count; i < PartyInventory.numSlots; i++) {
			Item filler = Object.Instantiate(ItemParty.Item("IronOre"));
			filler.name = "Filler" + i;
			GameManager.Instance.AddItemToInventory(filler);
		}
		PressCraft();
		Assert.Equal("No room | Make room in the inventory for the crafted item first. Crafting costs " + Screen.CraftCost + " gold.", ItemParty.AlertText());
		Assert.Null(ItemParty.QuestionText());
		// 2 + 100 = 102 gold, which shows that no fee was taken.
		Assert.Equal(102, Gold);
		Assert.Equal(2, ItemParty.Count("Herb"));
		Assert.Equal(0, ItemParty.Count("HealthPotion"));
	}
}
