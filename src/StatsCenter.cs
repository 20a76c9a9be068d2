/*
 * Gathers reports of game happenings in one static hub. Game code calls one of the public methods,
 * and each method passes its arguments to the static event of the matching name. It does this
 * through one of four RaiseEvent overloads, chosen by the number of arguments. Listeners elsewhere
 * attach with += and get every report until they detach with -=. RaiseEvent calls each listener
 * separately and discards any exception, so one failing listener neither stops the later ones nor
 * reaches the caller.
 */
using System;
using System.Linq;

/// <summary>
/// Active at runtime, globally accessible to record and evaluate game events
/// </summary>
public static class StatsCenter
{
    /// <summary>
    /// Each event starts with an empty lambda, so it is not null and RaiseEvent can call
    /// GetInvocationList on it without a check. Outside this class an event allows only += and -=,
    /// and no outside code holds this lambda to remove it. The lambda is also the first entry of
    /// the invocation list and runs on every raise, before the real listeners.
    /// </summary>
    public static event System.Action<Skill> UsedSkillEvent = a => { };
    public static event System.Action<Item> SoldItemEvent = a => { };
    public static event System.Action<Item> UsedConsumableEvent = a => { };
    public static event System.Action<MonsterCharacter> KilledMonsterEvent = a => { };
    public static event System.Action TravelledRouteEvent = () => { };
    
    /// <summary>
    /// The three crafting events share the item, the known-recipe flag and the cost. The failed
    /// event carries no item, since CraftedItem raises it only when the item is null.
    /// </summary>
    public static event System.Action<Item, bool, int> CraftItemAttemptedEvent = (a, b, c) => { };
    public static event System.Action<Item, bool, int> CraftItemSucceededEvent = (a, b, c) => { };
    public static event System.Action<bool, int> CraftItemFailedEvent = (a, b) => { };
    
    public static event System.Action ExploredDungeonRoomEvent = () => { };

    public static event System.Action<PlayerCharacter> CharacterLeveledEvent = a => { };

    public static event System.Action<Quest> StartedQuestEvent = a => { };
    public static event System.Action<Quest> EndedQuestEvent = a => { };

    public static event System.Action OpenedPlayersHandbookEvent = () => { };
    public static event System.Action VideoShareEvent = () => { };
    public static event System.Action<string> TwitterLinkOpenedEvent = a => { };

	public static event System.Action MagazineAccessedEvent = () => { };
	public static event System.Action BestiaryAccessedEvent = () => { };
	public static event System.Action<Skill, PlayerCharacter> SkillUpgradedEvent = (a, b) => { };

	public static event System.Action CreatedBattleEvent = () => { };
	public static event System.Action BattleOverEvent = () => { };

	public static event System.Action StartedDungeonEvent = () => { };
	public static event System.Action DungeonCompletedEvent = () => { };
	public static event System.Action<bool> EndedDungeonEvent = a => { };

	public static event System.Action<Item> BoughtItemEvent = a => { };
    public static event System.Action<PurchasableItem> BoughtConsumableIAPEvent = a => { };
    public static event System.Action<string> SearchedEvent = a => { };
    public static event System.Action<Character> SuddenDeathEvent = a => { };
    public static event System.Action AllSearchCluesFoundEvent = () => { };
    public static event System.Action<Item> PartyGainedNewItemEvent = a => { };
    public static event System.Action<PlayerCharacter> AddedNewCharacterEvent = a => { };
    public static event System.Action<PlayerCharacter> ModifiedCharacterEvent = a => { };
    public static event System.Action<Goodie> UnlockedGoodieEvent = a => { };
    public static event System.Action<Item, Character> EquippedItemEvent = (a, b) => { };
    public static event System.Action GameCompletedEvent = () => { };
    public static event System.Action WonBossFightEvent = () => { };

    /// <summary>
    /// For these int events the number is passed on exactly as given, with no check of range or
    /// sign.
    /// </summary>
    public static event System.Action<int> FirstVisitToPlaceEvent = a => { };
    public static event System.Action<int> SpentGoldEvent = a => { };
    public static event System.Action<int> RolledDiceEvent = a => { };
    public static event System.Action<MagazineInfo.Article> BoughtMagArticleEvent = a => { };
    public static event System.Action RegisteredForParadoxAccountEvent = () => { };
    public static event System.Action LoggedInToParadoxAccountEvent = () => { };
    public static event System.Action FirstGameStartEvent = () => { };


    /// <summary>
    /// Each reporting method is a one-line forward. The compiler picks the RaiseEvent overload from
    /// the number of event arguments, here the one-argument form.
    /// </summary>
    public static void UsedSkill(Skill skill)
    {
        RaiseEvent(UsedSkillEvent, skill);
    }

    public static void SoldItem(Item item)
    {
        RaiseEvent(SoldItemEvent, item);
    }

    public static void UsedConsumable(Item item)
    {
        RaiseEvent(UsedConsumableEvent, item);
    }

    public static void KilledMonster(MonsterCharacter monster)
    {
        RaiseEvent(KilledMonsterEvent, monster);
    }

    public static void TravelledRoute()
    {
        RaiseEvent(TravelledRouteEvent);
    }

    /// <summary>
    /// Every call raises the attempted event first, then exactly one of the failed or succeeded
    /// events. An attempted listener therefore sees every craft, whether or not it produced an
    /// item.
    /// </summary>
    public static void CraftedItem(Item item, bool knownRecipe, int cost)
    {
        RaiseEvent(CraftItemAttemptedEvent, item, knownRecipe, cost);
        // A null item marks a failed craft. For example, CraftedItem(null, true, 30) raises
        // attempted with (null, true, 30) and then failed with (true, 30). A non-null sword raises
        // attempted and then succeeded, both with (sword, flag, cost).
        if (item == null)
            RaiseEvent(CraftItemFailedEvent, knownRecipe, cost);
        else
            RaiseEvent(CraftItemSucceededEvent, item, knownRecipe, cost);
    }

    public static void ExploredDungeonRoom()
    {
        RaiseEvent(ExploredDungeonRoomEvent);
    }

    public static void CharacterLeveled(PlayerCharacter character)
    {
        RaiseEvent(CharacterLeveledEvent, character);
    }

    public static void StartedQuest(Quest quest)
    {
        RaiseEvent(StartedQuestEvent, quest);
    }

    public static void EndedQuest(Quest quest)
    {
        RaiseEvent(EndedQuestEvent, quest);
    }

    public static void OpenedPlayersHandbook()
    {
        RaiseEvent(OpenedPlayersHandbookEvent);
    }

    /// <summary>
    /// Called whenever a user shares a game video
    /// </summary>
    public static void VideoShare()
    {
        RaiseEvent(VideoShareEvent);
    }

    public static void TwitterLinkOpened(string link)
    {
        RaiseEvent(TwitterLinkOpenedEvent, link);
    }

	public static void MagazineAccessed() {
		RaiseEvent (MagazineAccessedEvent);
	}

	public static void BestiaryAccessed() {
		RaiseEvent (BestiaryAccessedEvent);
	}

	public static void SkillUpgraded(Skill skill, PlayerCharacter character) {
		// With two arguments the two-parameter RaiseEvent is used, and listeners receive the skill
		// first and the character second.
		RaiseEvent (SkillUpgradedEvent, skill, character);
	}

	public static void CreatedBattle() {
		RaiseEvent (CreatedBattleEvent);
	}

	public static void BattleOver() {
		RaiseEvent (BattleOverEvent);
	}

	public static void StartedDungeon() {
		RaiseEvent (StartedDungeonEvent);
	}

	public static void DungeonCompleted() {
		RaiseEvent (DungeonCompletedEvent);
	}

	/// <summary>
	/// The flag is passed through unchanged. DungeonCompletedEvent is separate and is raised only
	/// by DungeonCompleted, not here.
	/// </summary>
	public static void EndedDungeon(bool succeeded) {
		RaiseEvent (EndedDungeonEvent, succeeded);
	}

	public static void BoughtItem(Item item) {
		RaiseEvent (BoughtItemEvent, item);
	}

    public static void BoughtConsumableIAP(PurchasableItem item)
    {
        RaiseEvent(BoughtConsumableIAPEvent, item);
    }

    /// <summary>
    /// Called whenever a search clue has been found by the party
    /// </summary>
    /// <param name="treasure">Name of the treasure</param>
    public static void Searched(string treasure)
    {
        // A null name becomes an empty string, so SearchedEvent listeners never receive null from
        // this method.
        if (treasure == null)
            treasure = string.Empty;
        RaiseEvent(SearchedEvent, treasure);
    }

    /// <summary>
    /// Sudden Death occurs when the first death/poison check of a character fails.
    /// </summary>
    public static void SuddenDeath(Character dyingChar)
    {
        RaiseEvent(SuddenDeathEvent, dyingChar);
    }

    public static void AllSearchCluesFound()
    {
        RaiseEvent(AllSearchCluesFoundEvent);
    }

    /// <summary>
    /// Keeps track which items have been at least once in the party's inventory
    /// </summary>
    /// <param name="item">Item</param>
    /// <param name="count">Number of items from the same type</param>
    public static void PartyGainedNewItem(Item item, int count = 1)
    {
        RaiseEvent(PartyGainedNewItemEvent, item);
    }

    /// <summary>
    /// Keeps track of all created characters during the game.
    /// </summary>
    /// <param name="character">Character instance</param>
    public static void AddedNewCharacter(PlayerCharacter character)
    {
        RaiseEvent(AddedNewCharacterEvent, character);
    }

    /// <summary>
    /// Keeps track if a character has changed in some way during the game.
    /// </summary>
    /// <param name="character">Character instance</param>
    public static void ModifiedCharacter(PlayerCharacter character)
    {
        RaiseEvent(ModifiedCharacterEvent, character);
    }

    /// <summary>
    /// Keeps track if a new Goodie (background image, character, etc.) has been unlocked
    /// </summary>
    /// <param name="goodie">Goodie</param>
    public static void UnlockedGoodie(Goodie goodie)
    {
        RaiseEvent(UnlockedGoodieEvent, goodie);
    }

    public static void EquippedItem(Item item, Character _owner)
    {
        RaiseEvent(EquippedItemEvent, item, _owner);
    }

    public static void GameCompleted()
    {
        RaiseEvent(GameCompletedEvent);
    }

    public static void WonBossFight()
    {
        RaiseEvent(WonBossFightEvent);
    }

    public static void FirstVisitToPlace(int visitedCount)
    {
        RaiseEvent(FirstVisitToPlaceEvent, visitedCount);
    }

    public static void SpentGold(int amount)
    {
        RaiseEvent(SpentGoldEvent, amount);
    }

    public static void RolledDice(int result)
    {
        RaiseEvent(RolledDiceEvent, result);
    }

	public static void BoughtMagArticle(MagazineInfo.Article article) {
		RaiseEvent(BoughtMagArticleEvent, article);
    }

    public static void RegisteredForParadoxAccount()
    {
        RaiseEvent(RegisteredForParadoxAccountEvent);
    }

    public static void LoggedInToParadoxAccount()
    {
        RaiseEvent(LoggedInToParadoxAccountEvent);
    }

    public static void FirstGameStart()
    {
        RaiseEvent(FirstGameStartEvent);
    }

    #region Helper

    /// <summary>
    /// This is the three-argument form. It calls the delegates in the invocation list one at a time
    /// rather than invoking the event as a whole. Invoking a multicast delegate directly stops at
    /// the first exception and hands it to the caller.
    /// </summary>
    private static void RaiseEvent<T1, T2, T3>(System.Action<T1, T2, T3> evt, T1 param1, T2 param2, T3 param3)
    {
        // GetInvocationList returns the single-target delegates in subscription order, starting
        // with the empty lambda. Each one has the event's own delegate type, so the cast inside
        // the loop holds.
        foreach (var callback in evt.GetInvocationList())
        {
            // Any exception from a listener is caught and dropped without logging. The loop moves
            // on to the next listener, and the reporting method returns normally.
            try
            {
                ((System.Action<T1, T2, T3>)callback)(param1, param2, param3);
            }
            catch (Exception)
            {
            }
        }
    }
    /// <summary>
    /// Same loop as the three-argument form, for two-argument events such as crafting failure,
    /// skill upgrade and item equipping.
    /// </summary>
    private static void RaiseEvent<T1, T2>(System.Action<T1, T2> evt, T1 param1, T2 param2)
    {
        foreach (var callback in evt.GetInvocationList())
        {
            try
            {
                ((System.Action<T1, T2>)callback)(param1, param2);
            }
            catch (Exception)
            {
            }
        }
    }
    /// <summary>
    /// Same loop for one-argument events, the form most reporting methods use.
    /// </summary>
    private static void RaiseEvent<T1>(System.Action<T1> evt, T1 param1)
    {
        foreach (var callback in evt.GetInvocationList())
        {
            try
            {
                ((System.Action<T1>)callback)(param1);
            }
            catch (Exception)
            {
            }
        }
    }
    /// <summary>
    /// Same loop for events with no arguments. Action here is System.Action, resolved through the
    /// using directive.
    /// </summary>
    private static void RaiseEvent(Action evt)
    {
        foreach (var callback in evt.GetInvocationList())
        {
            try
            {
                ((Action)callback)();
            }
            catch (Exception)
            {
            }
        }
    }

    #endregion
}
