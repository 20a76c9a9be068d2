/*
 * Tests buying, activating and putting away the golden dice goodie with gold, and the gold packs
 * that go through billing. xUnit builds a new instance for each test, so the constructor and
 * Dispose wrap every test. The constructor clears the static purchase event and starts a fresh
 * game, and Dispose sets billing back to unpaid so a paid answer does not carry into the next
 * test. Dice looks up the goodie each time it is read.
 */
using System;
using System.Reflection;
using UnityEngine;
using Xunit;

public class GoodieTests : IDisposable
{
	public GoodieTests()
	{
		// The billing events are static and every GameManager.Awake subscribes a BillingListener;
		// earlier tests' listeners are dropped so that one purchase is granted once.
		typeof(Unibiller).GetField("onPurchaseCompleteEvent", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
		GameRun.Start();
	}

	public void Dispose()
	{
		// The unpaid-pack test relies on billing answering unpaid, so the paid flag is reset here
		// after each test.
		Unibiller.__TestSetPaid(false);
	}

	static Goodie Dice
	{
		get { return GoodieManager.Instance.GetGoodie("Goodie_GoldenDice"); }
	}

	[Fact]
	public void AGoodieIsBoughtWithGoldInTheShopAndPutInPlace()
	{
		// The extra 150 gold is added so the purchase can go through; the later check expects
		// exactly the price to be taken off.
		GameManager.Instance.GainGold(150);
		int gold = SaveManager.Instance.SharedSave.Gold;
		GameRun.Do("click Panel-Menu/Button-Shop", "wait 0.5");
		Assert.Equal(PanelStates.GoodieShop, ScreenHelper.Instance.CurrentPanelState);
		Assert.False(GoodieManager.Instance.IsGoodieUnlocked(Dice));

		GameRun.Do("click Panel-GoodieShop/buyButton", "wait 0.5", "click Panel-Question(Clone)/Button-Yes", "wait 0.5");

		Assert.Equal(gold - Dice.price, SaveManager.Instance.SharedSave.Gold);
		Assert.True(GoodieManager.Instance.IsGoodieUnlocked(Dice));
		Assert.True(GoodieManager.Instance.IsGoodieActive(Dice));
		// The active goodie's sprite appears in the scene's first goodie slot.
		Assert.Equal("goodie_goldendice", HostConsole.Find("Panel-Scene/Goodie-GoodieSlot1").GetComponent<UISprite>().spriteName);
		// The bonus of the active goodie applies.
		Assert.Equal(1f, GoodieManager.Instance.GetPassiveBonus(ItemAttributeType.BonusToTravelRoll, true));

		// Selecting it again puts it away.
		GameRun.Do("click Panel-GoodieShop/buyButton", "wait 0.5");
		// A second selection only deactivates the goodie; it stays unlocked and no gold is taken.
		Assert.False(GoodieManager.Instance.IsGoodieActive(Dice));
		Assert.True(GoodieManager.Instance.IsGoodieUnlocked(Dice));
	}

	[Fact]
	public void WithTooLittleGoldTheGoodieStaysLockedAndMoreGoldIsOffered()
	{
		int gold = SaveManager.Instance.SharedSave.Gold;
		// This precondition requires the fresh save's gold to be below the price; otherwise the
		// test would not exercise the refusal.
		Assert.True(gold < Dice.price);
		GameRun.Do("click Panel-Menu/Button-Shop", "wait 0.5");

		GameRun.Do("click Panel-GoodieShop/buyButton", "wait 0.5", "click Panel-Question(Clone)/Button-Yes", "wait 0.5");

		Assert.Equal(gold, SaveManager.Instance.SharedSave.Gold);
		Assert.False(GoodieManager.Instance.IsGoodieUnlocked(Dice));
		// SetGoodieActive returns false for a goodie that is still locked.
		Assert.False(GoodieManager.Instance.SetGoodieActive(Dice));
	}

	[Fact]
	public void AGoldPackGoesToBillingWhichAnswersUnpaidSoNoGoldIsGranted()
	{
		int gold = SaveManager.Instance.SharedSave.Gold;
		GameRun.Do("click Panel-StatusBar/shopButton", "wait 0.5");
		Assert.Equal(PanelStates.GetGold, ScreenHelper.Instance.CurrentPanelState);
		GetGoldScreen screen = ScreenHelper.Instance.GetScreen<GetGoldScreen>("Panel-GetGold");
		screen.SetGold(); // the gold tab
		GameRun.Do("wait 0.5");
		string shown = HostConsole.Show();
		Assert.Contains("300 gold", shown);
		// The price text shown on the gold tab is checked exactly as displayed.
		Assert.Contains("0,99 €", shown);

		ClickGoldPack(screen, 0);

		Assert.Equal(gold, SaveManager.Instance.SharedSave.Gold);
		// After the unpaid answer, the loading indicator is hidden again.
		Assert.False(ScreenHelper.Instance.GetScreen("Panel-LoadingIndicator").activeSelf);
	}

	[Fact]
	public void APaidGoldPackGrantsItsGoldOnce()
	{
		int gold = SaveManager.Instance.SharedSave.Gold;
		GameRun.Do("click Panel-StatusBar/shopButton", "wait 0.5");
		GetGoldScreen screen = ScreenHelper.Instance.GetScreen<GetGoldScreen>("Panel-GetGold");
		screen.SetGold();
		// Billing is set to paid only after the screen is open and before the click.
		Unibiller.__TestSetPaid(true);

		ClickGoldPack(screen, 1);

		Assert.Equal(gold + InAppDetails.HowMuchGoldFor("CurrencyPack002"), SaveManager.Instance.SharedSave.Gold);
		// The pack grants 800 gold. Because the constructor dropped earlier tests' listeners, the
		// balance rises by 800 just once.
		Assert.Equal(800, InAppDetails.HowMuchGoldFor("CurrencyPack002"));
	}

	/// <summary>
	/// The gold packs are listed cheapest first, under the screen's button nest.
	/// </summary>
	static void ClickGoldPack(GetGoldScreen screen, int index)
	{
		// Index 1 is the second child, which the check above ties to CurrencyPack002.
		UICamera.Click(screen.buttonNest.GetChild(index).gameObject);
		// Half a second gives billing time to answer and the grant time to land.
		EngineHost.RunSeconds(0.5f);
	}
}
