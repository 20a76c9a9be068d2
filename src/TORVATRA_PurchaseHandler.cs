/*
 * Grants magazine article content: purchases with gold, and replays past unlocks on restore. A
 * purchase records the article as unlocked, then delivers its content through a handler chosen by
 * content type. The provisioned flag in SaveManager stops delivering the same article twice.
 * RestorePurchases goes over the saved unlocked ids and delivers any that are not yet provisioned.
 */
using UnityEngine;
using System.Collections.Generic;

public class TORVATRA_PurchaseHandler {
	public static bool Purchase(MagazineInfo.Article article)
	{
		// Price is rounded to whole gold, so 2.6 costs 3; nothing is recorded or given unless
		// SpendGold succeeds.
		int cost = Mathf.RoundToInt(article.price);
		if (GameManager.Instance.SpendGold(cost))
		{
			GameManager.Instance.AddMagazineContentUnlocked(article.id);
			
			GiveContent(article);
			StatsCenter.BoughtMagArticle(article);
			
			return true;
		}
		
		return false;
	}
	
	public static void RestorePurchases()
	{
		MagazineScreen screen = ScreenHelper.Instance.GetScreen<MagazineScreen>("Panel-Magazine");
		
		foreach(string id in SaveManager.Instance.SharedSave.MagazineContentUnlocked)
		{
			// Articles are looked up through the magazine screen; ids it does not know are
			// skipped.
			MagazineInfo.Article article = screen.GetArticle(id);
			if (article != null) // article found, give contents only if not already done so
			{
				if (!SaveManager.Instance.HasMagazineContentBeenProvisioned(id))
				{
					GiveContent(article);
					SaveManager.Instance.SetMagazineContentProvisioned(article.id);
				}
			}
		}
	}
	
	private static void GiveContent(MagazineInfo.Article article)
	{
		// Guards against delivering the same article twice, both on purchase and on restore.
		if (SaveManager.Instance.HasMagazineContentBeenProvisioned(article.id))
			return;
		
		System.Action<List<string>> giveDelegate = null;
		switch (article.contentType)
		{
		case MagazineInfo.Article.ContentType.Recipes:
			giveDelegate = GiveRecipes;
			break;
			
		case MagazineInfo.Article.ContentType.CharacterClass:
			giveDelegate = GiveCharacterClass;
			break;
			
		case MagazineInfo.Article.ContentType.DLC:
			giveDelegate = GiveDLC;
			break;
			
		case MagazineInfo.Article.ContentType.Items:
			giveDelegate = GiveItems;
			break;
		}
		
		// Only mapped content types are delivered and marked as provisioned; other types stay
		// unmarked, so a later restore tries them again.
		if (giveDelegate != null)
		{
			giveDelegate(article.content);
			SaveManager.Instance.SetMagazineContentProvisioned(article.id);
		}
	}
	
	private static void GiveItems(List<string> items)
	{
		if (GameManager.Instance.currentCampaign == null)
			return; // we need to have a campaign setup
		
		foreach(string content in items)
		{
			int counter;
			// Parses an item and its count from one content string; strings that give no item are
			// skipped.
			Item item = SaveManager.Instance.StringToItem(content, out counter);
			if (item != null) // item created, give to player
			{
				GameManager.Instance.AddItemToInventory(item, counter);
				StatsCenter.PartyGainedNewItem(item, counter);
			}
		}
	}
	
	private static void GiveCharacterClass(List<string> content)
	{
	}
	
	private static void GiveDLC(List<string> content)
	{
	}
	
	private static void GiveRecipes(List<string> content)
	{
		List<string> recipes = new List<string>();
		// Expects exactly one string of colon-separated names, so fire:ice::stone unlocks fire,
		// ice and stone. Any other count unlocks nothing.
		if (content != null && content.Count == 1) {
			// ok, add :-separated recipes

			recipes.AddRange(content[0].Split(":".ToCharArray(), System.StringSplitOptions.RemoveEmptyEntries));
		}
		
		foreach(string recipe in recipes)
		{
			GameManager.Instance.AddRecipeUnlocked(recipe);
		}
	}
}
