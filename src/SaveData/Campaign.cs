using System.Collections.Generic;
using ProtoBuf;

namespace SaveData
{
	/// <summary>
	/// A campaign save ("slot-N.sav"): the party, the tavern, the items, where the party is, the
	/// quest, encounter and dungeon in progress, and what this campaign has completed or found.
	/// Collections start empty, never null; CurrentQuest, CurrentSecretEncounter and
	/// CurrentDungeon are null when there is none, and Place is null until the game has started.
	/// </summary>
	[ProtoContract]
	public class Campaign : SaveFile
	{
		/// <summary>
		/// A new, empty campaign save for the given file. The slot index is kept by the shared
		/// save's SaveGameNames, not here.
		/// </summary>
		public static Campaign Create(string fileName, int index)
		{
			Campaign campaign = new Campaign();
			campaign.fileName = fileName;
			return campaign;
		}

		#region Progress
		/// <summary>
		/// The campaign's name in the game library.
		/// </summary>
		[ProtoMember(1)]
		public string CampaingName;

		/// <summary>
		/// The place the party is in.
		/// </summary>
		[ProtoMember(2)]
		public string Place;

		/// <summary>
		/// Days played in this campaign.
		/// </summary>
		[ProtoMember(3)]
		public int CampaingDuration;

		[ProtoMember(4)]
		public bool IntroShown;

		[ProtoMember(5)]
		public bool TutorialShown;

		[ProtoMember(6)]
		public bool InitialQuestCompleted;

		[ProtoMember(7)]
		public bool IsMasterEnabled;

		[ProtoMember(8)]
		public bool NewGamePlusAvailable;

		/// <summary>
		/// How many times new game plus was started with this save.
		/// </summary>
		[ProtoMember(9)]
		public int NewGamePlus;

		[ProtoMember(10)]
		public int NumPartyChanges;

		[ProtoMember(11)]
		public bool PinkTroglodytes;
		#endregion

		#region Party and items
		[ProtoMember(12)]
		public List<Character> TableCharacters = new List<Character>();

		[ProtoMember(13)]
		public List<Character> TavernCharacters = new List<Character>();

		[ProtoMember(14)]
		public List<Item> Inventory = new List<Item>();

		[ProtoMember(15)]
		public List<Item> Stash = new List<Item>();
		#endregion

		#region Current quest, encounter and dungeon
		[ProtoMember(16)]
		public Quest CurrentQuest;

		[ProtoMember(17)]
		public SecretEncounter CurrentSecretEncounter;

		[ProtoMember(18)]
		public Dungeon CurrentDungeon;
		#endregion

		#region Completed and found
		[ProtoMember(19)]
		public List<string> CompletedQuests = new List<string>();

		[ProtoMember(20)]
		public List<string> SecretEncountersCompleted = new List<string>();

		/// <summary>
		/// Place name to the number of visits.
		/// </summary>
		[ProtoMember(21)]
		public Dictionary<string, int> PlacesVisited = new Dictionary<string, int>();

		/// <summary>
		/// Place name to the clues found there.
		/// </summary>
		[ProtoMember(22)]
		public Dictionary<string, int> CluesFound = new Dictionary<string, int>();

		[ProtoMember(23)]
		public List<string> SecretsFound = new List<string>();

		/// <summary>
		/// Ids of the unlocked crafting recipes.
		/// </summary>
		[ProtoMember(24)]
		public List<string> UnlockedRecipes = new List<string>();

		/// <summary>
		/// Ids of the magazine content already handed out in this campaign.
		/// </summary>
		[ProtoMember(25)]
		public List<string> MagazineContentProvisioned = new List<string>();

		/// <summary>
		/// The bestiary's entries.
		/// </summary>
		[ProtoMember(26)]
		public List<MonsterEntry> MonsterManualEntries = new List<MonsterEntry>();

		[ProtoMember(27)]
		public Achievements Achievements = new Achievements();
		#endregion
	}
}
