/*
 * Keeps the player's daily challenges in the shared save, adds new ones as whole UTC days pass,
 * lists them and pays out rewards. Awake builds the list box and reward display and subscribes to
 * StatsCenter events, whose handlers raise progress on matching challenges in the save's list.
 * Each OnEnable runs UpdateChallenges, which tops up the list, saves, sorts it by id and refills
 * the list box. Selecting an entry previews its reward and sets the claim button. Claiming starts
 * the reward coroutine, removes the challenge and reruns UpdateChallenges.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class DailyChallengeScreen : MonoBehaviour
{
    /// <summary>
    /// Caps both how many challenges one check may add and how many can be active at once.
    /// </summary>
    private const int MaxChallenges = 4;

    public GameObject listBoxPrefab;
    public Vector3 listBoxPosition;

    public GameObject itemStatsDisplayPrefab;
    public Vector3 itemStatsDisplayPosition;

    public GameObject descriptionParent;
    public UILabel descriptionLine1;
    public UILabel descriptionLine2;

    public JalririaSimpleButton claimButton;
    public UILabel claimLabel;

    private ListBox listBox;
    private ItemStatsDisplay itemStatsDisplay;

    /// <summary>
    /// Wraps one challenge for the list box. Progress reads as completed over required, so 3 of 10
    /// shows "3/10".
    /// </summary>
    public class DailyChallengeListItemAdapter : ListBox.IListBoxItem
    {
        private SaveData.DailyChallenge challenge;

        public DailyChallengeListItemAdapter(SaveData.DailyChallenge challenge)
        {
            this.challenge = challenge;
        }

        public static ListBox.IListBoxItem Converter(SaveData.DailyChallenge challenge)
        {
            return new DailyChallengeListItemAdapter(challenge);
        }

        public string Text
        {
            get { return challenge.Description(); }
        }

        public string Progress
        {
            get { return challenge.completedSoFar + "/" + challenge.totalRequired; }
        }

        public string SpriteName
        {
            get 
            {
                // Picks the list icon for the challenge type. A type with no case here gets
                // Helper.EmptySprite.
                switch (challenge.type)
                {
                    case SaveData.DailyChallenge.ChallengeType.CastSpells:
                        return "daily_spell";
                    case SaveData.DailyChallenge.ChallengeType.SellItems:
                        return "daily_sell";
                    case SaveData.DailyChallenge.ChallengeType.UseConsumables:
                        return "daily_consumable";
                    case SaveData.DailyChallenge.ChallengeType.KillMonsters:
                        return "daily_kill";
                    case SaveData.DailyChallenge.ChallengeType.TravelRoutes:
                        return "daily_travel";
                    case SaveData.DailyChallenge.ChallengeType.CraftItems:
                        return "daily_craft";
                    case SaveData.DailyChallenge.ChallengeType.CompleteRooms:
                        return "daily_dungeon";
                    default:
                        return Helper.EmptySprite;
                }
             }
        }

        public string SpriteAnimPrefix
        {
            get { return Helper.EmptySprite; }
        }
    }
	
	/// <summary>
	/// The StatsCenter subscriptions are made here, not in OnEnable. Progress is therefore counted
	/// whenever those events fire while this object exists, even when the screen is not enabled.
	/// </summary>
	private void Awake()
	{
        listBox = listBoxPrefab.Instantiate<ListBox>(transform, listBoxPosition);
        listBox.Initialize(Language.Get("DailyChallenge_ActiveChallenges"));
        listBox.ItemSelectionChangedEvent += UpdateSelectedIndex;
        listBox.ItemDoubleClickedEvent += ItemDoubleClick;

        itemStatsDisplay = itemStatsDisplayPrefab.Instantiate<ItemStatsDisplay>(transform, itemStatsDisplayPosition);

        StatsCenter.CraftItemSucceededEvent += CraftedItem;
        StatsCenter.ExploredDungeonRoomEvent += ExploredDungeonRoom;
        StatsCenter.KilledMonsterEvent += KilledMonster;
        StatsCenter.SoldItemEvent += SoldItem;
        StatsCenter.TravelledRouteEvent += TravelledRoute;
        StatsCenter.UsedConsumableEvent += UsedConsumable;
        StatsCenter.UsedSkillEvent += UsedSkill;
	}
		
	private void OnEnable()
	{
		UpdateChallenges();
	}

    /// <summary>
    /// Works out how many days have passed since the previous check and adds that many new
    /// challenges, stopping at MaxChallenges active.
    /// </summary>
    private void UpdateChallenges()
    {
        List<SaveData.DailyChallenge> challenges = SaveManager.Instance.SharedSave.ActiveDailyChallenges;
        DateTime firstDailyChallengeCheck = SaveManager.Instance.SharedSave.FirstDailyChallengeCheck;
        DateTime lastDailyChallengeCheck = SaveManager.Instance.SharedSave.LastDailyChallengeCheck;

        int timeSinceLastCheck = 0;

		// MinValue means no check was ever saved. The first visit gets the full MaxChallenges and
		// starts from an empty list.
		if(firstDailyChallengeCheck == DateTime.MinValue)
		{
			// First time the player has checked for daily challenges.
			firstDailyChallengeCheck = DateTime.UtcNow;
			SaveManager.Instance.SharedSave.FirstDailyChallengeCheck = firstDailyChallengeCheck;
            timeSinceLastCheck = MaxChallenges;
			challenges.Clear();
		}
		else
		{
			// Not the first time the player has checked daily challenges.
			int lastCheckDays = (lastDailyChallengeCheck - firstDailyChallengeCheck).Days;
            int currentCheckDays = (DateTime.UtcNow - firstDailyChallengeCheck).Days;

            timeSinceLastCheck = Mathf.Min(currentCheckDays - lastCheckDays, MaxChallenges);
		}
		
        int id = 0;
        // Starts from the highest id in use, so new ids keep rising and sorting by id keeps the
        // order they were created in. With an empty list the first new id is 1.
        challenges.ForEach(X => id = Mathf.Max(id, X.id));

        for (int i = 0; i < timeSinceLastCheck && challenges.Count < MaxChallenges; i++) 
        {
            ++id;

            // Passes the types already active, including those added earlier in this loop, to the
            // random generator.
            SaveData.DailyChallenge challenge = DailyChallengeExt.CreateRandom(id, challenges.ConvertAll(X => X.type));
            challenges.Add(challenge);
        }

        // Saved even when nothing was added. Because whole days are counted from the first check,
        // a part-day still counts later.
        SaveManager.Instance.SharedSave.LastDailyChallengeCheck = DateTime.UtcNow;
		SaveManager.Instance.SaveSharedToDisk(false);

        challenges.Sort((X, Y) => X.id.CompareTo(Y.id));
        listBox.SetItems(challenges.ConvertAll(DailyChallengeScreen.DailyChallengeListItemAdapter.Converter));
        listBox.UpdateSelectedIndex(0);
    }

    private void ItemDoubleClick(int index)
    {
        Claim();
    }

	/// <summary>
	/// An index past the end of the list, as with an empty list, takes the null branch: an
	/// unknown-result icon and a disabled claim button.
	/// </summary>
	private void UpdateSelectedIndex(int index)
	{
		var challenges = SaveManager.Instance.SharedSave.ActiveDailyChallenges;
		SaveData.DailyChallenge challenge = null;
		if(challenges.Count > index)
		{
            challenge = challenges[index];
		}
		
		if(challenge != null)
		{
            challenge = challenges[index];       
            // A non-null reward item is shown with full item stats. Otherwise the display falls
            // back to the challenge's own sprite, title and text.
            Item itemReward = challenge.RewardItem();
            if (itemReward == null)
            {
                string sprite = challenge.RewardSpriteName();
                string title = challenge.RewardTitle();
                string desc = challenge.RewardText();

                itemStatsDisplay.ShowSpecialInfo(sprite, title, desc);
            }
            else
            {
                itemStatsDisplay.ShowItem(itemReward);
            }

            // Claiming also needs a running campaign, because the reward is granted through
            // GameManager.
            bool gameStarted = GameManager.Instance.currentCampaign != null;
            claimButton.IsEnabled = challenge.Completed() && gameStarted;
		}
		else
		{
			itemStatsDisplay.ShowSpecialInfo("crafting_unknownresult", null, null);
            claimButton.IsEnabled = false;
		}
        // Shows the description again, since ShowRewardDescription hides it.
        descriptionParent.SetActive(true);
        SetDescription(challenge);
	}
	
	/// <summary>
	/// Also reached by double-click, which does not go through the claim button's enabled state, so
	/// completion is checked again here.
	/// </summary>
	public void Claim()
	{
		var challenges = SaveManager.Instance.SharedSave.ActiveDailyChallenges;
        var challenge = challenges[listBox.SelectedIndex];
        if (challenge.Completed() == false)
        {
            return;
        }

        // The coroutine keeps its own reference to the challenge, so removing it from the list
        // straight after does not affect the payout. Gold and items are only granted once the
        // player closes the popup.
        StartCoroutine(GiveReward(challenge));

        challenges.RemoveAt(listBox.SelectedIndex);
        UpdateChallenges();
	}

    /// <summary>
    /// For gold and items, the popup is shown and awaited before the reward is granted. A recipe is
    /// unlocked first and then announced.
    /// </summary>
    private IEnumerator GiveReward(SaveData.DailyChallenge challenge)
    {
        switch (challenge.rewardType)
        {
            case SaveData.DailyChallenge.RewardType.Gold:                
				{
					var popup = PopupAlert.Show(new Popup.AlertOptions().
				    Title(Language.Get("GetGold_GoldReceived_Title")).
				    Message(Language.GetWithParams("Victory_GoldForParty", new object[]{challenge.RewardGold()})));
	            
				    yield return StartCoroutine(popup.Result.Wait);
				}
                GameManager.Instance.GainGold(challenge.RewardGold(), false);
                break;

            case SaveData.DailyChallenge.RewardType.Item:
                {
                    string title = Language.Get("TravelResult_FoundItem_DialogTitle");
                    string msg = Language.Get("TravelResult_FoundItem_DialogMsg") + "\n[22AA22]" + challenge.RewardItem().ItemName(1);
                    var popup = PopupAlert.Show(new Popup.AlertOptions().
                    Title(title).
                    Message(msg).
                    ItemSpriteName(challenge.RewardItem().SpriteName));

                    yield return StartCoroutine(popup.Result.Wait);
                }
                Item rewardItem = challenge.RewardItem();
                GameManager.Instance.AddItemToInventory(rewardItem, 1);
                StatsCenter.PartyGainedNewItem(rewardItem, 1);
                break;
  
            case SaveData.DailyChallenge.RewardType.Recipe:
                string recipe = challenge.RewardRecipe();
                if (recipe != null)
                {
                    GameManager.Instance.AddRecipeUnlocked(recipe);

                    // Looks up the recipe by id to get the name and sprite of the item it makes
                    // for the popup.
                    ICraftRecipe iRecipe = CraftRecipeStorage.Instance.GetRecipeWithId(recipe);
                    {
                        var popup = PopupAlert.Show(new Popup.AlertOptions().
                            Title(Language.Get("Crafting_RecipeUnlocked_Title")).
                            Message(Language.GetWithParams("Crafting_RecipeUnlocked", new object[] { iRecipe.ResultingItem.ItemName(1) })).
                            ItemSpriteName(iRecipe.ResultingItem.SpriteName));

                        yield return StartCoroutine(popup.Result.Wait);
                    }
                }
                else
                {
                    // Failed to give reward as item or recipe.
                    challenge.rewardType = SaveData.DailyChallenge.RewardType.Gold;
                    yield return StartCoroutine(GiveReward(challenge));
                }
                break;
        }
    }

    public void ShowRewardDescription()
    {
        descriptionParent.SetActive(false);
    }
		       
    /// <summary>
    /// Builds localization keys from the enum name. KillMonsters gives
    /// "DailyChallenge_KillMonsters", and "DailyChallenge_KillMonsters_Detailed" with the remaining
    /// count as its parameter.
    /// </summary>
    private void SetDescription(SaveData.DailyChallenge challenge)
    {
        if (challenge != null)
        {
            string topLine = "DailyChallenge_" + challenge.type;
            descriptionLine1.text = Language.Get(string.Format(topLine));
            descriptionLine2.text = Language.GetWithParams(string.Format(topLine + "_Detailed"), new object[] { challenge.StillRequired() });         
        }
        else
        {
            descriptionLine1.text = Language.Get("DailyChallenge_NoQuestsTitle");
            descriptionLine2.text = Language.Get("DailyChallenge_NoQuestsText");
        }        
    }
	
    public void Close()
    {
        ScreenHelper.Instance.Trigger(PanelStates.Back);
    }

    private void CraftedItem(Item item, bool knownRecipe, int cost)
    {
        IncrementProgressForType(SaveData.DailyChallenge.ChallengeType.CraftItems);
    }

    /// <summary>
    /// Only skills marked as spells count toward casting challenges.
    /// </summary>
    private void UsedSkill(Skill skill)
    {
        if (skill.isSpell)
        {
            IncrementProgressForType(SaveData.DailyChallenge.ChallengeType.CastSpells);
        }
    }

    /// <summary>
    /// Only items of type Usable count toward consumable challenges.
    /// </summary>
    private void UsedConsumable(Item item)
    {
        if (item.ItemType == ItemType.Usable)
        {
            IncrementProgressForType(SaveData.DailyChallenge.ChallengeType.UseConsumables);
        }
    }

    private void TravelledRoute()
    {
        IncrementProgressForType(SaveData.DailyChallenge.ChallengeType.TravelRoutes);
    }

    private void SoldItem(Item item)
    {
        IncrementProgressForType(SaveData.DailyChallenge.ChallengeType.SellItems);
    }

    private void KilledMonster(MonsterCharacter monster)
    {
        IncrementProgressForType(SaveData.DailyChallenge.ChallengeType.KillMonsters);
    }

    private void ExploredDungeonRoom()
    {
        IncrementProgressForType(SaveData.DailyChallenge.ChallengeType.CompleteRooms);
    }

    /// <summary>
    /// Raises progress on every active challenge of the given type, so two challenges of the same
    /// type advance together. Once Completed reports true, later events leave that challenge alone.
    /// Nothing here writes the save to disk.
    /// </summary>
    private void IncrementProgressForType(SaveData.DailyChallenge.ChallengeType type)
    {
        var challenges = SaveManager.Instance.SharedSave.ActiveDailyChallenges;
        foreach(var challenge in challenges)
        {
            if(challenge.type == type && challenge.Completed() == false)
            {
                ++challenge.completedSoFar;
            }
        }
    }
}
