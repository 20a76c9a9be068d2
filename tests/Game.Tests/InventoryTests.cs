using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// A new game with a party of two, made the way the new-player screen makes them; shared by the
/// inventory, shop and crafting tests.
/// </summary>
public static class ItemParty
{
	/// <summary>
	/// Starts the game, begins a new campaign, skips its intro through the status bar's skip,
	/// seats a Warrior in chair 1 and a Cleric in chair 3 and completes the opening quest, so the
	/// party is no longer forming.
	/// </summary>
	public static void Start()
	{
		GameRun.Start();
		GameManager.Instance.CreateNewGame(0);
		EngineHost.RunSeconds(3);
		StatusBar.Instance.SkipIntro();
		EngineHost.RunSeconds(1);
		GameLibrary lib = GameLibrary.Instance;
		GameManager.Instance.CreateNewPlayer(lib.playersTypes[0], lib.playersClass.First(c => c.name == "Warrior"), lib.playersRaces.First(r => r.name == "Race-Human"), 1);
		GameManager.Instance.CreateNewPlayer(lib.playersTypes[1], lib.playersClass.First(c => c.name == "Cleric"), lib.playersRaces.First(r => r.name == "Race-Elf"), 3);
		GameManager.Instance.AddQuestCompleted(GameManager.Instance.currentCampaign.initialQuest.name);
		EngineHost.RunSeconds(1);
		PartyAt.SettleBackground();
	}

	public static Character Warrior { get { return GameManager.Instance.players[1]; } }

	/// <summary>
	/// Takes the party to the town (which has the crafting table, the shop and the inn with its
	/// stash), opens the dungeon master's menu as its toggle does and clicks one of its buttons.
	/// </summary>
	public static void OpenFromMasterMenu(string button)
	{
		if (GameManager.Instance.placeGO.name != "Place_SpawnPointVillage")
			GameManager.Instance.ChangePlace("Place_SpawnPointVillage");
		PartyAt.SettleBackground();
		ScreenHelper.Instance.Trigger(PanelStates.DungeonMasterMenu);
		GameRun.Do("wait 0.5", "click Panel-Master/" + button, "wait 1");
	}

	public static Item Item(string name)
	{
		return GameLibrary.Instance.GetItem(name);
	}

	public static void Give(string name, int count = 1)
	{
		GameManager.Instance.AddItemToInventory(Item(name), count);
	}

	public static int Count(string name)
	{
		int count;
		return GameManager.Instance.itemInventory.TryGetValue(Item(name), out count) ? count : 0;
	}

	public static int Stashed(string name)
	{
		int count;
		return GameManager.Instance.itemStash.TryGetValue(Item(name), out count) ? count : 0;
	}

	/// <summary>
	/// Answers the open question popup.
	/// </summary>
	public static void Answer(bool yes)
	{
		GameRun.Do("click Panel-Question(Clone)/" + (yes ? "Button-Yes" : "Button-No"), "wait 0.5");
	}

	/// <summary>
	/// The texts of the open question popup, or null when none is open.
	/// </summary>
	public static string QuestionText()
	{
		GameObject question = GameObject.Find("Panel-Question(Clone)");
		if (question == null)
			return null;
		PopupQuestion popup = question.GetComponent<PopupQuestion>();
		return popup._titleLabel.text + " | " + popup._textLabel.text;
	}

	/// <summary>
	/// The texts of the open alert popup, or null when none is open.
	/// </summary>
	public static string AlertText()
	{
		GameObject alert = GameObject.Find("Panel-Alert(Clone)");
		if (alert == null)
			return null;
		PopupAlert popup = alert.GetComponent<PopupAlert>();
		return popup._titleLabel.text + " | " + popup._textLabel.text;
	}
}

public class InventoryTests
{
	static PlayerStash Stash { get { return ScreenHelper.Instance.GetScreen<PlayerStash>("Panel-PlayerStash"); } }

	/// <summary>
	/// The host's path to the stash slot that shows the item.
	/// </summary>
	static string StashSlot(string item)
	{
		int index = Stash.inventory.GetItemIndex(ItemParty.Item(item));
		return HostConsole.PathOf(Stash.inventory.inventorySlots[index].foreground.transform);
	}

	/// <summary>
	/// Opens the warrior's sheet by clicking him on his chair, then the inventory from the sheet.
	/// </summary>
	static void OpenInventory()
	{
		GameRun.Do("click Chair1/" + ItemParty.Warrior.name + "/ClassSprite", "wait 1", "click Panel-PlayerSheet/Buttons/Button-Inventory", "wait 0.5");
	}

	[Fact]
	public void SheetShowsStatsAndTheInventoryEquipsAndUnequipsASword()
	{
		ItemParty.Start();
		ItemParty.Give("Sword");
		Character warrior = ItemParty.Warrior;

		GameRun.Do("click Chair1/" + ItemParty.Warrior.name + "/ClassSprite", "wait 1");
		Assert.Equal(PanelStates.CharacterSheet, ScreenHelper.Instance.CurrentPanelState);
		Assert.Same(warrior, MasterManager.Instance.playerSelectedGO);
		Assert.Contains("label \"" + warrior.hp + " / " + warrior.maxHP + "\"", HostConsole.Show());

		GameRun.Do("click Panel-PlayerSheet/Buttons/Button-Inventory", "wait 0.5");
		Assert.Equal(PanelStates.Inventory, ScreenHelper.Instance.CurrentPanelState);

		// A double tap on the stash slot equips the sword, one on the weapon slot takes it off.
		string slot = StashSlot("Sword");
		GameRun.Do("click " + slot, "click " + slot);
		Assert.Same(ItemParty.Item("Sword"), warrior.mainHand);
		Assert.Equal(0, ItemParty.Count("Sword"));
		Assert.Equal(ItemParty.Item("Sword").SpriteName, Stash.weapon.foreground.spriteName);

		GameRun.Do("click Equipment/Weapon/Icon", "click Equipment/Weapon/Icon");
		Assert.Null(warrior.mainHand);
		Assert.Equal(1, ItemParty.Count("Sword"));
	}

	[Fact]
	public void TwoHandedWeaponTakesBothHandsAndSendsBothItemsBack()
	{
		ItemParty.Start();
		Character warrior = ItemParty.Warrior;
		ItemParty.Give("Sword");
		ItemParty.Give("WoodenShield");
		ItemParty.Give("Greatsword");
		OpenInventory();

		warrior.Equip(ItemParty.Item("Sword"), 0);
		warrior.Equip(ItemParty.Item("WoodenShield"), 1);
		Assert.Same(ItemParty.Item("Sword"), warrior.Equipment.MainHand);
		Assert.Same(ItemParty.Item("WoodenShield"), warrior.Equipment.OffHand);

		warrior.Equip(ItemParty.Item("Greatsword"), 1);
		Assert.Same(ItemParty.Item("Greatsword"), warrior.Equipment.MainHand);
		Assert.Same(ItemParty.Item("Greatsword"), warrior.Equipment.OffHand);
		Assert.Equal(1, ItemParty.Count("Sword"));
		Assert.Equal(1, ItemParty.Count("WoodenShield"));
		Assert.Equal(0, ItemParty.Count("Greatsword"));

		// A one-handed weapon then replaces the whole two-handed one.
		warrior.Equip(ItemParty.Item("Dagger"), 0);
		Assert.Same(ItemParty.Item("Dagger"), warrior.Equipment.MainHand);
		Assert.Null(warrior.Equipment.OffHand);
		Assert.Equal(1, ItemParty.Count("Greatsword"));
	}

	[Fact]
	public void ArmourAndTrinketsGoToTheirOwnSlots()
	{
		ItemParty.Start();
		Character warrior = ItemParty.Warrior;
		ItemParty.Give("LeatherArmor");
		ItemParty.Give("LuckyCharm");
		ItemParty.Give("HealthPotion");
		OpenInventory();
		int hp = warrior.maxHP;

		warrior.Equip(ItemParty.Item("LeatherArmor"), 0);
		warrior.Equip(ItemParty.Item("LuckyCharm"), 0);
		warrior.Equip(ItemParty.Item("HealthPotion"), 0);

		Assert.Same(ItemParty.Item("LeatherArmor"), warrior.Equipment.Armor);
		Assert.Same(ItemParty.Item("LuckyCharm"), warrior.Equipment.GetTrinket(0));
		Assert.Equal(3, warrior.Equipment.TrinketSlotCount);
		Assert.Null(warrior.Equipment.MainHand);
		// A potion is not equipment and stays in the inventory.
		Assert.Equal(1, ItemParty.Count("HealthPotion"));
		Assert.True(warrior.maxHP > hp);
	}

	[Fact]
	public void FullInventoryBlocksSwapsAndUnequipsWithTheCodesMessage()
	{
		ItemParty.Start();
		Character warrior = ItemParty.Warrior;
		OpenInventory();
		ItemParty.Give("Sword");
		ItemParty.Give("WoodenShield");
		warrior.Equip(ItemParty.Item("Sword"), 0);
		warrior.Equip(ItemParty.Item("WoodenShield"), 1);
		// Two greatswords and 17 other kinds fill all 18 slots; taking one greatsword out frees
		// none, so sword and shield have nowhere to go.
		ItemParty.Give("Greatsword", 2);
		for (int i = GameManager.Instance.itemInventory.Count; i < PartyInventory.numSlots; i++) {
			Item filler = Object.Instantiate(ItemParty.Item("Herb"));
			filler.name = "Filler" + i;
			GameManager.Instance.AddItemToInventory(filler);
		}
		Assert.True(GameManager.Instance.InventoryFull);

		warrior.Equip(ItemParty.Item("Greatsword"), 0);
		Assert.Same(ItemParty.Item("Sword"), warrior.Equipment.MainHand);
		Assert.Same(ItemParty.Item("WoodenShield"), warrior.Equipment.OffHand);
		Assert.Equal(2, ItemParty.Count("Greatsword"));
		Assert.Equal("Inventory full | There is no room in the inventory to equip Greatsword instead of Sword.", ItemParty.AlertText());
		Object.Destroy(GameObject.Find("Panel-Alert(Clone)"));
		EngineHost.Step();

		// With every slot taken, unequipping is refused too.
		Assert.False(warrior.Unequip(ItemParty.Item("Sword"), 0));
		Assert.Same(ItemParty.Item("Sword"), warrior.Equipment.MainHand);
		Assert.Equal("Inventory full | The inventory is full. Make room first.", ItemParty.AlertText());
	}

	[Fact]
	public void UseItemFromTheSheetHealsTheCharacter()
	{
		ItemParty.Start();
		Character warrior = ItemParty.Warrior;
		ItemParty.Give("HealthPotion", 2);
		warrior.hpTarget = 2;
		EngineHost.RunSeconds(2);
		Assert.Equal(2, warrior.hp);

		GameRun.Do("click Chair1/" + ItemParty.Warrior.name + "/ClassSprite", "wait 1", "click Panel-PlayerSheet/Buttons/Button-UseItem", "wait 0.5");
		Assert.Equal(PanelStates.UseItem, ScreenHelper.Instance.CurrentPanelState);
		UseItemListPrefab row = ScreenHelper.Instance.GetScreen("Panel-PlayerUseItem").GetComponentInChildren<UseItemListPrefab>();
		Assert.Same(ItemParty.Item("HealthPotion"), row.item);

		GameRun.Do("click " + HostConsole.PathOf(row.transform), "wait 0.5");
		ItemParty.Answer(true);
		EngineHost.RunSeconds(2);

		Assert.Equal(1, ItemParty.Count("HealthPotion"));
		Assert.True(warrior.hp > 2);
		Assert.Equal(PanelStates.CharacterSheet, ScreenHelper.Instance.CurrentPanelState);
	}

	[Fact]
	public void LevelUpGivesASkillPointThatTheSheetSpendsOnASkill()
	{
		ItemParty.Start();
		Character warrior = ItemParty.Warrior;
		int points = warrior.availableSkillPoints;
		int hp = warrior.maxHP;

		warrior.GainExp(Helper.ExpToNextLevel(1));
		EngineHost.RunSeconds(3);
		Assert.Equal(2, warrior.Level);
		Assert.Equal(points + 1, warrior.availableSkillPoints);
		Assert.True(warrior.maxHP > hp);

		// The six skill buttons select the two passives and the four class skills, in that order.
		GameRun.Do("click Chair1/" + ItemParty.Warrior.name + "/ClassSprite", "wait 1");
		PlayerStats sheet = Object.FindObjectOfType<PlayerStats>();
		Skill[] shown = new[] { warrior.passiveSkill, warrior.passiveRaceSkill }.Concat(warrior.skills).ToArray();
		Assert.Equal(6, shown.Length);
		for (int i = 0; i < shown.Length; i++) {
			GameRun.Do("click PlayerStats(Clone)/Skills/Skill" + i, "wait 0.5");
			Assert.Equal(shown[i].Description, sheet.skillDescriptionLabel.text);
		}
		// The third skill button is the first class skill.
		GameRun.Do("click PlayerStats(Clone)/Skills/Skill2");
		Skill skill = warrior.skills[0];
		GameRun.Do("click PlayerStats(Clone)/Button-Upgrade", "wait 0.5");
		ItemParty.Answer(true);

		Assert.Equal(1, skill.level);
		Assert.Equal(points, warrior.availableSkillPoints);

		// With no points left the upgrade is refused.
		while (warrior.availableSkillPoints > 0)
			warrior.UpgradeSkill(warrior.skills[1]);
		Assert.False(warrior.UpgradeSkill(skill));
		Assert.Equal(1, skill.level);
	}

	[Fact]
	public void SpaceOnThePassiveUpgradesNothing()
	{
		ItemParty.Start();
		int points = ItemParty.Warrior.availableSkillPoints;
		string error = null;
		Application.LogCallback log = (m, s, t) => { if (t == LogType.Exception) error = m; };
		Application.logMessageReceived += log;
		GameRun.Do("click Chair1/" + ItemParty.Warrior.name + "/ClassSprite", "wait 1", "click PlayerStats(Clone)/Skills/Skill0", "key Space", "wait 0.5");
		Application.logMessageReceived -= log;

		Assert.Null(error);
		Assert.Null(ItemParty.QuestionText());
		Assert.Equal(points, ItemParty.Warrior.availableSkillPoints);
	}
}
