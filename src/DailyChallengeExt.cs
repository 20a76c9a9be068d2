/*
 * Builds and reads daily challenges. CreateRandom rolls a challenge's goal, type and reward, and
 * the other extension methods turn the stored fields into display text, reward amounts and
 * progress. One number, rewardBonus, sets the reward size: it scales the gold, the value of a
 * rolled item and the value used to look up a locked recipe. Item rewards are kept as a serialized
 * string in rewardItem and parsed back when asked for.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using SaveData;

public static class DailyChallengeExt
{
	public static string Description(this DailyChallenge daily)
	{
		// The localization key is "DailyChallenge_" plus the type name, filled with the progress
		// so far and the goal.
		return Language.GetWithParams("DailyChallenge_" + daily.type, daily.completedSoFar, daily.totalRequired);
	}
	
	public static DailyChallenge CreateRandom(int id, List<DailyChallenge.ChallengeType> blockedTypes)
	{
		DailyChallenge daily = new DailyChallenge();		
		daily.id = id;
		// Range on ints excludes the upper bound, so reward is 1 to 3 and the goal is 5, 10 or 15.
		int reward = UnityEngine.Random.Range(1, 4);
		daily.rewardBonus = reward;
		daily.totalRequired = reward * 5;
		
		List<DailyChallenge.ChallengeType> allTypes = new List<DailyChallenge.ChallengeType>();
		allTypes.AddRange(Enum.GetValues(typeof(DailyChallenge.ChallengeType)).Cast<DailyChallenge.ChallengeType>());
		// Blocked types are removed from the full enum list before the pick.
		var possibleTypes = allTypes.Except(blockedTypes).ToList();
		daily.type = possibleTypes.GetRandomItem();

		// Increase the reward depending on the challenge type.
		daily.rewardBonus += GetRewardBonusFromType(daily.type);
		// Randomize reward type
		Array values = Enum.GetValues(typeof(DailyChallenge.RewardType));
		// The index is kept so that a reroll can step away from it.
		int random = UnityEngine.Random.Range(0, values.Length);
		daily.rewardType = (DailyChallenge.RewardType)values.GetValue(random);

		// We do not show recipe scrolls as reward unless the player has still some campaign left to play  
		if (daily.rewardType == DailyChallenge.RewardType.Recipe)
		{
			ICraftRecipe recipe = null;
			if (GameManager.Instance.IsCampaignLoaded)
				recipe = CraftRecipeStorage.Instance.GetRandomLockedRecipe(6 * daily.rewardBonus);

			if (recipe == null)
			{
				// We reroll if the player either has no campaign loaded or missing campaign stages and does not have any recipe
				// scrolls left to buy.
				random += UnityEngine.Random.Range(1, values.Length);
				// Adding between 1 and Length-1 and wrapping never lands back on the Recipe index.
				// For example, with three reward types and Recipe at index 1, adding 1 or 2 gives
				// 2 or 0. The new type is not checked again.
				random = random % values.Length;
				daily.rewardType = (DailyChallenge.RewardType)values.GetValue(random);
			}
			
		}
		// Item rewards are rolled now, so the chosen item is saved with the challenge.
		if (daily.rewardType == DailyChallenge.RewardType.Item)
		{
			RandomizeRewardItem(daily);
		}

		return daily;
	}

	/// <summary>
	/// Returns the reward bonus of the given challenge.
	/// </summary>
	private static int GetRewardBonusFromType(DailyChallenge.ChallengeType challengeType)
	{
		// Unlisted types add nothing. For example, a base of 2 plus SPELL's 3 gives rewardBonus 5,
		// which pays 125 gold.
		switch (challengeType)
		{
			case DailyChallenge.ChallengeType.HIRE:
				return 2;
			case DailyChallenge.ChallengeType.CRAFT:
				return 1;
			case DailyChallenge.ChallengeType.SPELL:
				return 3;
			case DailyChallenge.ChallengeType.TRAVEL:
				return 1;
			case DailyChallenge.ChallengeType.SELL:
				return 3;
			case DailyChallenge.ChallengeType.CAMPAIGNITEM:
				return 3;
			case DailyChallenge.ChallengeType.DUNGEONITEM:
				return 2;
		}

		return 0;
	}
	
	private static Item RandomizeRewardItem(this DailyChallenge daily)
	{
		// For any non-Item reward it returns null and leaves rewardItem unchanged.
		if (daily.rewardType != DailyChallenge.RewardType.Item)
			return null;
		// The item value is four times rewardBonus, e.g. 20 for a bonus of 5, and the item is
		// serialized with a count of 1.
		int value = 4 * daily.rewardBonus;
		Item reward = GameManager.Instance.GetRandomRewardItem(DropType.All, value, false);
		daily.rewardItem = SaveManager.Instance.ItemToString(reward, 1);
		return reward;
	}
		
	public static Item RewardItem(this DailyChallenge daily)
	{
		int count;
		Item reward = SaveManager.Instance.StringToItem(daily.rewardItem, out count);
		// When the stored string doesn't parse to an item, a new one is rolled and saved, so later
		// calls return that item.
		if (reward == null)
		{
			reward = daily.RandomizeRewardItem();
		}
		return reward;
	}
	
	public static int RewardGold(this DailyChallenge daily)
	{
		return 25 * daily.rewardBonus;
	}

	public static string RewardRecipe(this DailyChallenge daily)
	{
		// CreateRandom stores no recipe, so each call asks storage again with value 6 ×
		// rewardBonus and returns null when nothing is found.
		ICraftRecipe recipe = CraftRecipeStorage.Instance.GetRandomLockedRecipe(6 * daily.rewardBonus);
		return recipe != null ? recipe.Id : null;
	}

	public static string RewardSpriteName(this DailyChallenge daily)
	{
		// Item and any other reward type return null here, as they do in RewardTitle and
		// RewardText.
		switch (daily.rewardType)
		{
			case DailyChallenge.RewardType.Gold:
				return "search_icon_gold";
			case DailyChallenge.RewardType.Recipe:
				return "search_icon_recipe";
			case DailyChallenge.RewardType.Item:
			   return null;
			default:
				return null;
		}
	}

	public static string RewardTitle(this DailyChallenge daily)
	{
		switch (daily.rewardType)
		{
			case DailyChallenge.RewardType.Gold:
				return Language.Get("Item_Name_Gold", "Items");
			case DailyChallenge.RewardType.Recipe:
				return Language.Get("Item_Name_Recipe", "Items");
			case DailyChallenge.RewardType.Item:
				return null;
			default:
				return null;
		}	   
	}
	
	public static string RewardText(this DailyChallenge daily)
	{
		switch (daily.rewardType)
		{
			case DailyChallenge.RewardType.Gold:
				return Language.Get("Item_Description_Gold", "Items");
			case DailyChallenge.RewardType.Recipe:
				return Language.Get("Item_Description_Recipe", "Items"); 
			case DailyChallenge.RewardType.Item:
				return null;
			default:
				return null;
		}
	}
	
	public static bool Completed(this DailyChallenge daily)
	{
		// Progress past the goal still counts as complete.
		return daily.completedSoFar >= daily.totalRequired;
	}
	
	public static int StillRequired(this DailyChallenge daily)
	{
		// This goes negative once progress overshoots, e.g. 12 of 10 gives -2.
		return daily.totalRequired - daily.completedSoFar;
	}
}
