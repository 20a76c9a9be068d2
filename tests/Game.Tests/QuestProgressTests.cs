using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// A quest's progress after it is accepted: through its chats, travel and battles, to the end
/// chat back at the delivery place and the reward; a chat option that picks the follow-up; the
/// quest creator's list. The party is made by QuestParty (QuestTests.cs); travel dice are fixed
/// so that the road is safe.
/// </summary>
public class QuestProgressTests
{
	#region helpers
	static void NewGame(string place = "Place_SpawnPointVillage")
	{
		QuestParty.NewGame(place, gold: 100);
		// Past the tutorial, the campaign's initial quest.
		GameManager.Instance.AddQuestCompleted(GameManager.Instance.currentCampaign.initialQuest.name);
		// A safe road: no ambush and no treasure on the way.
		MasterManager.Instance.cheatRolls = 15;
	}

	static Quest Current { get { return GameManager.Instance.CurrentQuest; } }

	static string QuestPanelText()
	{
		return string.Join("|", ScreenHelper.Instance.GetScreen("Panel-Quest").GetComponentsInChildren<UILabel>().Select(l => l.text));
	}

	/// <summary>The quest creator (the master menu's quest button when no quest runs): a click
	/// on the list entry whose label starts with title, then on Create.</summary>
	static void CreateQuest(string title)
	{
		GameRun.Do("click Panel-Master/questBtn", "wait 1");
		Pick(title);
		GameRun.Do("click Panel-QuestCreate/Button-Create", "wait 2");
	}

	static void Pick(string title)
	{
		var entry = ScreenHelper.Instance.GetScreen("Panel-QuestCreate").GetComponentsInChildren<ListBoxButton>().First(b => b.label.text.StartsWith(title));
		UICamera.Click(entry.button.gameObject);
		EngineHost.RunSeconds(0.3f);
	}

	/// <summary>Plays the chats under way: the next-chat button for each balloon, for up to
	/// the given seconds.</summary>
	static void Chats(float seconds = 5)
	{
		for (float t = 0; t < seconds; t += 0.5f) {
			if (HostConsole.Find("Panel-GoToNextChat/Button") != null)
				GameRun.Do("click Panel-GoToNextChat/Button");
			GameRun.Do("wait 0.5");
		}
	}

	/// <summary>The quest panel's Travel button, then the map's place and its Travel button.</summary>
	static void TravelTo(string placeLabel)
	{
		GameRun.Do("click Panel-Quest/Background/ButtonsBG/Button-Accept", "wait 1", "click Nest/" + placeLabel + "/Button", "wait 1", "click Button-Travel", "wait 8");
		PartyAt.SettleBackground();
	}

	/// <summary>Takes a quest whose objective is met back to the village and collects its reward.</summary>
	static void DeliverInTheVillage()
	{
		QuestButton();
		TravelTo("Spawn Point Village");
		QuestButton();
		GameRun.Do("wait 1.5", "click Panel-Victory/Continue", "wait 2");
	}

	/// <summary>The quest button of the master menu (opened first by a tap on the dungeon master
	/// if only the table shows), and the chats that it starts.</summary>
	static void QuestButton()
	{
		if (ScreenHelper.Instance.CurrentPanelState == PanelStates.Background)
			GameRun.Do("click Panel-Scene/Master", "wait 1");
		GameRun.Do("click Panel-Master/questBtn", "wait 1");
		Chats(3);
	}

	static PlayerBattleScreen PlayerBattle { get { return ScreenHelper.Instance.GetScreen<PlayerBattleScreen>("Panel-PlayerBattle"); } }
	static BattleScreen CreateBattleScreen { get { return ScreenHelper.Instance.GetScreen<BattleScreen>("Panel-Battle"); } }
	static MonsterManager Monsters { get { return GameManager.Instance.monsterManager; } }

	/// <summary>Plays the battle under way with attacks on the first living monster (or by
	/// taking cover), to its end screen; then Continue on a victory. Gives whether it was won.</summary>
	static bool FightIt(bool attack = true)
	{
		for (float t = 0; t < 120 && ScreenHelper.Instance.CurrentPanelState != PanelStates.Victory && ScreenHelper.Instance.CurrentPanelState != PanelStates.Defeat; t += 0.25f) {
			if (PlayerBattle.gameObject.activeInHierarchy && PlayerBattle.bar.activeInHierarchy) {
				GameRun.Do("click Panel-PlayerBattle/Bar/" + (attack ? "AttackButton" : "DefendButton"), "wait 0.1");
				var target = Monsters.GetAllMonsters(false).FirstOrDefault(m => !m.isDead && Monsters.IsOpenToAttack(m.Position));
				if (target != null && ScreenHelper.Instance.GetScreen("Panel-PlayerChooseTarget").activeInHierarchy)
					GameRun.Do("click MonsterSlots/Slot" + target.Position, "wait 0.1");
			}
			EngineHost.RunSeconds(0.25f);
		}
		bool won = ScreenHelper.Instance.CurrentPanelState == PanelStates.Victory;
		if (won)
			GameRun.Do("wait 1.5", "click Panel-Victory/Continue", "wait 2");
		return won;
	}

	/// <summary>The quest panel's Battle button, the monster picked in the battle creator, the
	/// battle fought.</summary>
	static bool BattleWith(string monster)
	{
		GameRun.Do("click Panel-Quest/Background/ButtonsBG/Button-Accept", "wait 1");
		int index() => (int)typeof(BattleScreen).GetField("_monsterIndex", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(CreateBattleScreen);
		while (CreateBattleScreen.placeMonsters[index()].name != monster)
			GameRun.Do("click Panel-Battle/NextMonster", "wait 0.3");
		GameRun.Do("click Panel-Battle/AddMonster", "wait 0.3", "click Panel-Battle/StartBattle");
		return FightIt();
	}

	static void HealParty()
	{
		foreach (Character pc in GameManager.Instance.players.Values)
			pc.SetHealth(pc.maxHP, true);
	}

	static int Held(string item)
	{
		return GameManager.Instance.itemInventory.Where(kvp => kvp.Key.name == item).Sum(kvp => kvp.Value);
	}
	#endregion

	[Fact]
	public void ATravelQuestGoesToOrientingVillageAndIsRewardedBackInTheVillage()
	{
		NewGame();
		GameManager.Instance.AddQuestCompleted("Quest01");
		CreateQuest("The Orienting Village");
		Assert.Equal("Quest03", Current.name);
		Chats();
		// The quest panel: the elder's story beside it, and the way to go.
		Assert.Contains("Orienting Village", QuestPanelText());
		Assert.Equal("npc_elder", ScreenHelper.Instance.GetScreen<NPCscreen>("Panel-Npc").left.spriteName);

		TravelTo("Orienting Village");
		Assert.Equal("Place_OrientingVillage", GameManager.Instance.Place);
		Assert.Equal(QuestState.Complete, Current.questState);
		Assert.True(Current.questAlert);

		QuestButton();
		Assert.Contains("Spawn Point Village", QuestPanelText());
		TravelTo("Spawn Point Village");
		int gold = SaveManager.Instance.SharedSave.Gold;
		int xp = GameManager.Instance.players.Values.First().experience;
		Quest quest = Current;
		int rewardGold = quest.goldGained;

		QuestButton();
		Assert.Equal(PanelStates.Victory, ScreenHelper.Instance.CurrentPanelState);
		Assert.True(quest.EndChatShown);
		Assert.Null(Current);
		Assert.Equal(1, Held("LuckyCharm"));
		Assert.True(GameManager.Instance.IsQuestCompleted("Quest03"));
		// Paid and saved while the victory screen shows, so a quit now keeps them.
		Assert.Equal(gold + rewardGold, SaveManager.Instance.SharedSave.Gold);
		Assert.True(GameManager.Instance.players.Values.First().experience > xp);

		GameRun.Do("wait 1.5", "click Panel-Victory/Continue", "wait 2");
		Assert.Equal(gold + rewardGold, SaveManager.Instance.SharedSave.Gold);
		Assert.True(GameManager.Instance.players.Values.First().experience > xp);
		Assert.Null(SaveManager.Instance.CampaignSave.CurrentQuest);
	}

	[Fact]
	public void ATravelQuestDeliveredAtItsDestinationWithAFollowUpCompletesOnArrival()
	{
		NewGame();
		GameManager.Instance.AddQuestCompleted("Quest01");
		Quest travel = GameLibrary.Instance.GetQuest("Quest03");
		Quest quest = Object.Instantiate(travel.gameObject).GetComponent<Quest>();
		quest.name = travel.name;
		quest._deliveryPlaceName = quest._wherePlaceName;
		quest.followUp = GameLibrary.Instance.GetQuest("Quest02");
		GameManager.Instance.CurrentQuest = quest;
		quest.Startup();
		Chats();

		TravelTo("Orienting Village");
		Assert.Equal("Place_OrientingVillage", GameManager.Instance.Place);
		Assert.Equal(QuestState.Completed, Current.questState);
	}

	[Fact]
	public void TheFirstQuestsBattleWonOnSteamFlatsIsDeliveredInTheVillage()
	{
		NewGame();
		CreateQuest("Rats in the Fields");
		Chats();
		TravelTo("Steam Flats");
		// The two rats of the quest attack on arrival.
		Assert.Equal(PanelStates.Popup, ScreenHelper.Instance.CurrentPanelState);
		GameRun.Do("click Panel-Alert(Clone)/Button-Ok", "wait 2");
		Assert.Equal(new[] { "Rat", "Rat" }, Monsters.GetAllMonsters(true).Select(m => m.name).ToArray());
		Assert.True(FightIt());
		Assert.Equal(QuestState.Complete, Current.questState);

		DeliverInTheVillage();

		Assert.Null(Current);
		Assert.True(GameManager.Instance.IsQuestCompleted("Quest01"));
		Assert.Equal(2, Held("HealthPotion"));
	}

	[Fact]
	public void ALostQuestBattleFailsTheQuestAndThePanelOffersARestart()
	{
		NewGame();
		CreateQuest("Rats in the Fields");
		Chats();
		PartyAt.Wound();
		TravelTo("Steam Flats");
		GameRun.Do("click Panel-Alert(Clone)/Button-Ok", "wait 2");

		Assert.False(FightIt(attack: false));
		GameRun.Do("click Panel-Defeat/Continue", "wait 3");
		Assert.Equal(QuestState.Fail, Current.questState);

		// Raised again (as the master's resurrection does), the party asks the master.
		foreach (Character pc in GameManager.Instance.players.Values) {
			pc.isDead = false;
			pc.SetHealth(pc.maxHP, true);
		}
		QuestButton();
		Assert.Contains(Language.Get("Quest_Description_Restart", "Interface"), QuestPanelText());
		GameRun.Do("click Panel-Quest/Background/ButtonsBG/Button-Accept", "wait 1");
		Assert.Equal(QuestState.Active, Current.questState);
		Assert.Equal("Place_SpawnPointVillage", GameManager.Instance.Place);
	}

	[Fact]
	public void ASlayQuestCountsItsOwnMonstersKilledUntilItIsDelivered()
	{
		NewGame();
		GameManager.Instance.AddQuestCompleted("Quest01");
		CreateQuest("Goblin Trouble");
		Chats();
		TravelTo("Steam Flats");
		QuestButton();
		Assert.Contains("Slay [00CC00]3[-] more", QuestPanelText());

		// A rat is not a goblin.
		Assert.True(BattleWith("Rat"));
		Assert.Equal(0, Current.CurrentHowMany);
		for (int kills = 1; kills <= 3; kills++) {
			HealParty();
			QuestButton();
			Assert.True(BattleWith("Goblin"));
			Assert.Equal(kills, Current.CurrentHowMany);
		}
		GameRun.Do("wait 1");
		Assert.Equal(QuestState.Complete, Current.questState);

		DeliverInTheVillage();
		Assert.Null(Current);
		Assert.True(GameManager.Instance.IsQuestCompleted("Quest02"));
		Assert.Equal(1, Held("Sword"));
	}

	[Fact]
	public void TheOptionChosenInTheChatStartsThatFollowUp()
	{
		NewGame("Place_OrientingVillage");
		GameManager.Instance.AddQuestCompleted("Quest01");
		CreateQuest("The Traveller's Errands");
		Chats(2);

		var options = GameObject.FindObjectsOfType<OptionListItem>().Select(o => o.GetComponentInChildren<UILabel>().text).ToList();
		Assert.Equal(new[] { "Hunt the goblins", "Carry news to the Spawn Point Village" }, options);
		UICamera.Click(GameObject.FindObjectsOfType<OptionListItem>().First(o => o.GetComponentInChildren<UILabel>().text.StartsWith("Carry")).gameObject);
		GameRun.Do("wait 2");

		Assert.Equal("Quest03", Current.name);
		Assert.Equal(QuestState.Active, Current.questState);
		Assert.True(GameManager.Instance.IsQuestCompleted("Quest04"));
		Assert.False(GameManager.Instance.IsQuestCompleted("Quest02"));
		Assert.Empty(GameObject.FindObjectsOfType<ChatBalloonOption>());
		// The follow-up starts at its origin, with its own first chat.
		Assert.Equal("Place_SpawnPointVillage", GameManager.Instance.Place);
	}

	[Fact]
	public void DecliningTheGuildOfferPaysNothingAndTheQuestCanBeAbandonedAndIsOfferedAgain()
	{
		NewGame("Place_OrientingVillage");
		GameManager.Instance.AddQuestCompleted("Quest01");
		int gold = SaveManager.Instance.SharedSave.Gold;
		int xp = GameManager.Instance.players.Values.First().experience;
		CreateQuest("The Guild Ledger");
		Chats(2);
		GameRun.Do("click Panel-ChatBalloonOption(Clone)/OptionListItem(Clone)#2", "wait 1");
		Chats(3);

		Assert.Equal("C1SQ06_Sign", Current.name);
		Assert.Equal(QuestState.Accepted, Current.questState);
		Assert.False(GameManager.Instance.IsQuestCompleted("C1SQ06_Sign"));
		Assert.Equal(gold, SaveManager.Instance.SharedSave.Gold);
		Assert.Equal(xp, GameManager.Instance.players.Values.First().experience);
		Assert.Equal(0, Held("HealthPotion"));
		Assert.Empty(GameObject.FindObjectsOfType<ChatBalloonOption>());

		// The quest panel offers Abandon; once left, the creator offers the guild quest again.
		QuestButton();
		Assert.Contains("Abandon", QuestPanelText());
		GameRun.Do("click Panel-Quest/Background/ButtonsBG/Button-Abandon", "wait 1", "click Button-Yes", "wait 2");
		Assert.Null(Current);
		GameRun.Do("click Panel-Master/questBtn", "wait 1");
		var labels = ScreenHelper.Instance.GetScreen<QuestCreateScreen>("Panel-QuestCreate").GetComponentsInChildren<ListBoxButton>().Select(b => b.label.text).ToArray();
		Assert.Equal(new[] { "The Traveller's Errands (Lv. 0)", "The Guild Ledger (Lv. 1)" }, labels);
	}

	[Fact]
	public void TheQuestCreatorListsThePlacesQuestsByLevelAndStartsThePickedOne()
	{
		NewGame();
		GameManager.Instance.AddQuestCompleted("Quest01");
		GameRun.Do("click Panel-Master/questBtn", "wait 1");
		var screen = ScreenHelper.Instance.GetScreen<QuestCreateScreen>("Panel-QuestCreate");
		var labels = screen.GetComponentsInChildren<ListBoxButton>().Select(b => b.label.text).ToArray();
		Assert.Equal(new[] { "Goblin Trouble (Lv. 1)", "The Orienting Village (Lv. 2)" }, labels);
		Assert.Equal("quest_slay-1", screen.questTypeIcon.spriteName);

		Pick("The Orienting Village");
		Assert.Equal("quest_travel-1", screen.questTypeIcon.spriteName);
		Assert.StartsWith(Language.Get("Quest_Type_Travel", "Interface"), screen.descriptionLabel.text);
		GameRun.Do("click Panel-QuestCreate/Button-Create", "wait 1");

		Assert.Equal("Quest03", Current.name);
		Assert.Equal(QuestState.Active, Current.questState);
		Assert.False(screen.gameObject.activeSelf);
		Assert.Equal("Quest03", SaveManager.Instance.CampaignSave.CurrentQuest.Name);
	}
}
