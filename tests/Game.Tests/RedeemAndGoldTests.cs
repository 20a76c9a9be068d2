/*
 * These xUnit tests use the UI the way a player does, through clicks, typing and key presses sent
 * with GameRun.Do. They then check panel state, gold in the shared save and the text that
 * HostConsole shows. One cheats panel serves both entry points, the settings' Redeem and Cheats
 * buttons, and the same TypeAndRedeem helper drives it. Expansion unlocks depend on the paid state
 * that Unibiller.__TestSetPaid switches on for a single click. The goodie shop tests read slot
 * sprites and button enablement.
 */
using System;
using UnityEngine;
using Xunit;

/// <summary>
/// Redeem codes and the cheats panel (both on CheatsScreen), the gold screen's tabs and packs, and
/// the goodie shop's slot icons, driven through their controls as the host does.
/// </summary>
public class RedeemAndGoldTests
{
	/// <summary>
	/// xUnit builds a new instance for each test, so every test starts from its own GameRun.Start.
	/// </summary>
	public RedeemAndGoldTests()
	{
		GameRun.Start();
	}

	/// <summary>
	/// The screen is looked up again on each access rather than cached, so it reflects the panel as
	/// it is at that moment.
	/// </summary>
	static CheatsScreen Cheats
	{
		get { return ScreenHelper.Instance.GetScreen<CheatsScreen>("Panel-Cheats"); }
	}

	static GetGoldScreen GetGold
	{
		get { return ScreenHelper.Instance.GetScreen<GetGoldScreen>("Panel-GetGold"); }
	}

	static int Gold
	{
		// Gold is read from the shared save, so each check sees what has been stored, not a copy
		// taken earlier.
		get { return SaveManager.Instance.SharedSave.Gold; }
	}

	/// <summary>
	/// Clicks the code field, types the code and presses Redeem.
	/// </summary>
	static void TypeAndRedeem(string code)
	{
		// The field is clicked first so the typed text goes into it. The wait after Redeem lets
		// the result alert appear before the console is read.
		GameRun.Do("click Panel-Cheats/LeftSide/CodeField", "type " + code, "wait 0.2",
			"click Panel-Cheats/LeftSide/Button-Redeem", "wait 0.5");
	}

	[Fact]
	public void ARedeemCodeTypedInSettingsIsCheckedAndAWrongOneIsRefused()
	{
		// The starting gold is kept so the test can show that a refused code pays nothing.
		int gold = Gold;
		GameRun.Do("click Panel-Menu/Button-Settings", "wait 0.5", "click Panel-System/Button-Redeem", "wait 0.5");
		Assert.Equal(PanelStates.RedeemCode, ScreenHelper.Instance.CurrentPanelState);
		Assert.True(ScreenHelper.Instance.GetScreen("Panel-RedeemCode").activeSelf);
		// In the redeem state the redeem panel and the cheats panel are both active, since the
		// code field lives on the cheats panel.
		Assert.True(Cheats.gameObject.activeSelf);

		TypeAndRedeem("wrongcode");

		string shown = HostConsole.Show();
		Assert.Contains("Code not accepted", shown);
		Assert.Contains("The code you entered was invalid, please try again.", shown);
		Assert.Equal(gold, Gold);
	}

	[Fact]
	public void ACheatTypedInTheCheatsPanelRuns()
	{
		// The 20 gold gained first means that adding 500 alone could not leave exactly 500, so the
		// check tells setting apart from adding.
		GameManager.Instance.GainGold(20);
		GameRun.Do("click Panel-Menu/Button-Settings", "wait 0.5", "click Panel-System/Button-Cheats", "wait 0.5");
		Assert.Equal(PanelStates.Cheats, ScreenHelper.Instance.CurrentPanelState);

		TypeAndRedeem("gold=500");

		// The gold code sets the gold rather than adding to it.
		Assert.Equal(500, Gold);
		Assert.Contains("You received 500 gold.", HostConsole.Show());
	}

	[Fact]
	public void TheRedeemButtonWaitsForTextAndTheFieldIsClearedOnReopening()
	{
		GameRun.Do("click Panel-Menu/Button-Settings", "wait 0.5", "click Panel-System/Button-Cheats", "wait 0.5");
		JalririaSimpleButton redeem = HostConsole.Find("Panel-Cheats/LeftSide/Button-Redeem").GetComponent<JalririaSimpleButton>();
		// With the field empty the button is disabled. Clicking it raises no alert.
		Assert.False(redeem.IsEnabled);
		GameRun.Do("click Panel-Cheats/LeftSide/Button-Redeem", "wait 0.5");
		Assert.DoesNotContain("Panel-Alert(Clone)", HostConsole.Show());

		GameRun.Do("click Panel-Cheats/LeftSide/CodeField", "type gold=5", "wait 0.2");
		Assert.True(redeem.IsEnabled);

		GameRun.Do("click Panel-Cheats/LeftSide/Button-Close", "wait 0.5");
		// Reopening goes through Trigger after Close, and the field must come back empty with
		// Redeem disabled again.
		ScreenHelper.Instance.Trigger(PanelStates.Cheats);
		GameRun.Do("wait 0.5");
		Assert.Equal(string.Empty, Cheats.codeField.value);
		Assert.False(redeem.IsEnabled);
	}

	[Fact]
	public void AnUnknownKeywordIsAParameterErrorAndAcceptRedeemsTheTypedCode()
	{
		GameRun.Do("click Panel-Menu/Button-Settings", "wait 0.5", "click Panel-System/Button-Cheats", "wait 0.5");

		TypeAndRedeem("whatever=1");
		// The console text is matched exactly as the game spells it.
		Assert.Contains("Cheat has incorrent parameter(s)", HostConsole.Show());
		// The alert is dismissed before the next attempt.
		GameRun.Do("click Panel-Alert(Clone)/Button-Ok", "wait 0.5");

		// Accept (Space) redeems what the field holds.
		Cheats.codeField.value = string.Empty;
		// Space accepts the field without a click on Redeem. The 250 checked below comes from
		// setting the gold.
		GameRun.Do("click Panel-Cheats/LeftSide/CodeField", "type gold=250", "key Space", "wait 0.5");
		Assert.Equal(250, Gold);
	}

	[Fact]
	public void TheGoldScreenTabsSwitchBetweenExpansionsAndGoldPacks()
	{
		GameRun.Do("click Panel-StatusBar/shopButton", "wait 0.5", "click Panel-GetGold/Tabs/Tab-Gold", "wait 0.5");
		Assert.Equal(PanelStates.GetGold, ScreenHelper.Instance.CurrentPanelState);
		// The gold tab lists four buttons and marks tab 1 as selected.
		Assert.Equal(4, GetGold.buttonNest.childCount);
		Assert.Equal("characterwindow_titlecenter_selected", GetGold.tabs[1].spriteName);
		Assert.Equal("characterwindow_titlecenter_unselected", GetGold.tabs[0].spriteName);

		// The expansions tab lists the two expansions and marks its own tab.
		GameRun.Do("click Panel-GetGold/Tabs/Tab-DLC", "wait 0.5");
		Assert.NotNull(GetGold.buttonNest.Find("expansion005"));
		Assert.NotNull(GetGold.buttonNest.Find("expansion006"));
		// The expansions tab replaces those four buttons with exactly two, and tab 0 becomes the
		// selected one.
		Assert.Equal(2, GetGold.buttonNest.childCount);
		Assert.Equal("characterwindow_titlecenter_selected", GetGold.tabs[0].spriteName);
	}

	[Fact]
	public void AnExpansionIsUnlockedOnlyWhenBillingIsPaid()
	{
		// The magazine's article about the expansion shows the store's price and sells nothing for gold.
		GameManager.Instance.GainGold(800);
		GameRun.Do("click Panel-StatusBar/shopButton", "wait 0.5", "click Panel-GetGold/Tabs/Tab-DLC", "wait 0.5",
			"click Panel-GetGold/Buttons/expansion005/moreinfo", "wait 1", "click ContentItem(Clone)/UnlockButton", "wait 1",
			"click Panel-Question(Clone)/Button-Yes", "wait 0.5");
		// The price shown in the console is the store's text, quoted.
		Assert.Contains("\"2,99 €\"", HostConsole.Show());
		Assert.Equal(800, Gold);
		Assert.False(GameManager.Instance.IsExpansion1Unlocked);

		GameRun.Do("click Panel-StatusBar/shopButton", "wait 0.5", "click Panel-GetGold/Tabs/Tab-DLC", "wait 0.5",
			"click Panel-GetGold/Buttons/expansion005", "wait 0.5");
		Assert.False(GameManager.Instance.IsExpansion1Unlocked);
		Assert.NotEqual("Purchased", GetGold.buttonNest.Find("expansion005").GetComponent<GetGoldButton>().productPrice.text);

		// Paid is switched on for this one click only and then off again, so the later clicks on
		// expansion006 start unpaid.
		Unibiller.__TestSetPaid(true);
		GameRun.Do("click Panel-GetGold/Buttons/expansion005", "wait 0.5");
		Unibiller.__TestSetPaid(false);

		Assert.True(GameManager.Instance.IsExpansion1Unlocked);
		// The DLC tab is reopened so the buttons are rebuilt and show the Purchased label.
		GameRun.Do("click Panel-GetGold/Tabs/Tab-DLC", "wait 0.5");
		Assert.Equal("Purchased", GetGold.buttonNest.Find("expansion005").GetComponent<GetGoldButton>().productPrice.text);

		// The second expansion likewise: unpaid it unlocks nothing, paid it unlocks Expansion 2.
		GameRun.Do("click Panel-GetGold/Buttons/expansion006", "wait 0.5");
		Assert.False(GameManager.Instance.IsExpansion2Unlocked);
		Unibiller.__TestSetPaid(true);
		GameRun.Do("click Panel-GetGold/Buttons/expansion006", "wait 0.5");
		Unibiller.__TestSetPaid(false);
		Assert.True(GameManager.Instance.IsExpansion2Unlocked);
	}

	[Fact]
	public void TheShopButtonClosesTheGoldScreenItOpened()
	{
		GameRun.Do("click Panel-StatusBar/shopButton", "wait 0.5");
		Assert.Equal(PanelStates.GetGold, ScreenHelper.Instance.CurrentPanelState);

		// A second click on the same button closes the gold screen and returns to the main menu.
		GameRun.Do("click Panel-StatusBar/shopButton", "wait 0.5");

		Assert.Equal(PanelStates.MainMenu, ScreenHelper.Instance.CurrentPanelState);
		Assert.False(GetGold.gameObject.activeSelf);
	}

	[Fact]
	public void ASlotIconClickSelectsThatGoodieForBuying()
	{
		Goodie lantern = GoodieManager.Instance.GetGoodie("Goodie_Lantern");
		GameRun.Do("click Panel-Menu/Button-Shop", "wait 0.5", "click Panel-GoodieShop/Slots/Slot1", "wait 0.5");
		// Clicking slot 1 shows the lantern's translated description in the balloon, which shows
		// it is selected.
		Assert.Equal(lantern.TranslatedDescription, HostConsole.Find("Panel-GoodieShop/Balloon/Description").GetComponent<UILabel>().text);
	}

	[Fact]
	public void AnEmptySlotIconCannotBeChosen()
	{
		GameRun.Do("click Panel-Menu/Button-Shop", "wait 0.5", "click Panel-GoodieShop/Slots/Slot1", "wait 0.5");
		GameObject empty = HostConsole.Find("Panel-GoodieShop/Slots/Slot2");
		// An empty slot's button is disabled.
		Assert.False(empty.GetComponent<JalririaSimpleButton>().IsEnabled);

		GameRun.Do("click Panel-GoodieShop/Slots/Slot2", "wait 0.5");

		// The lantern in slot 1 stays chosen.
		Assert.Equal("inventory_slot_selected", HostConsole.Find("Panel-GoodieShop/Slots/Slot1").GetComponent<UISprite>().spriteName);
		Assert.Equal("inventory_slot", empty.GetComponent<UISprite>().spriteName);
	}
}
