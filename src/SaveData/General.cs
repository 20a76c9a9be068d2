using System;
using System.Collections.Generic;
using ProtoBuf;

namespace SaveData
{
	/// <summary>
	/// The shared save ("shared.sav"): what belongs to the player across all campaigns, such as
	/// gold, settings, hotkeys, unlocked content, quests ever completed, daily challenges, goodies,
	/// the account and the map of save slots to campaign files.
	/// A new General is what a first boot gets; every collection starts empty, never null.
	/// </summary>
	[ProtoContract]
	public class General : SaveFile
	{
		#region Nested types
		/// <summary>
		/// One hotkey binding; the enums of JalririaInputManager are stored as ints.
		/// </summary>
		[ProtoContract]
		public class InputKey
		{
			[ProtoMember(1)]
			public int Type;
			[ProtoMember(2)]
			public int Key;
			[ProtoMember(3)]
			public int ControllerInput;
			[ProtoMember(4)]
			public bool Hold;
			[ProtoMember(5)]
			public int Category;
			[ProtoMember(6)]
			public string Event;
		}
		#endregion

		#region Boot and play time
		/// <summary>
		/// True until SaveManager has handled the first start with this save.
		/// </summary>
		[ProtoMember(1)]
		public bool FirstBoot = true;

		[ProtoMember(2)]
		public DateTime LastPlayedTime;

		/// <summary>
		/// Seconds played over all sessions.
		/// </summary>
		[ProtoMember(3)]
		public long LifeTimePlayed;
		#endregion

		#region Save slots
		/// <summary>
		/// Slot index to the campaign's file name.
		/// </summary>
		[ProtoMember(4)]
		public Dictionary<int, string> SaveGameNames = new Dictionary<int, string>();

		[ProtoMember(5)]
		public int LastPlayedSaveGameIndex;
		#endregion

		#region Gold and unlocks
		[ProtoMember(6)]
		public int Gold;

		[ProtoMember(7)]
		public List<string> MagazineContentUnlocked = new List<string>();

		[ProtoMember(8)]
		public List<string> AllTimeCompletedQuests = new List<string>();

		[ProtoMember(9)]
		public Goodies Goodies = new Goodies();

		[ProtoMember(10)]
		public Achievements Achievements = new Achievements();

		/// <summary>
		/// The key-value store of the billing library.
		/// </summary>
		[ProtoMember(11)]
		public Dictionary<string, string> UnibillStorage = new Dictionary<string, string>();

		[ProtoMember(12)]
		public bool HasShownTutorial;
		#endregion

		#region Settings
		/// <summary>
		/// Language name ("French", "German", ...); null or unknown means English.
		/// </summary>
		[ProtoMember(13)]
		public string LanguagePreference;

		[ProtoMember(14)]
		public float SoundVolume = 1f;

		[ProtoMember(15)]
		public float MusicVolume = 1f;

		[ProtoMember(16)]
		public bool UseEveryPlay;

		[ProtoMember(17)]
		public bool UseImmersionMode;

		/// <summary>
		/// Empty until the player's bindings are first saved; then JalririaInputManager loads them.
		/// </summary>
		[ProtoMember(18)]
		public List<InputKey> Hotkeys = new List<InputKey>();
		#endregion

		#region Daily challenges
		private List<DailyChallenge> activeDailyChallenges = new List<DailyChallenge>();

		/// <summary>
		/// Setting it to null (the cheat that clears the challenges) leaves an empty list.
		/// </summary>
		[ProtoMember(19)]
		public List<DailyChallenge> ActiveDailyChallenges
		{
			get
			{
				if (activeDailyChallenges == null)
					activeDailyChallenges = new List<DailyChallenge>();
				return activeDailyChallenges;
			}
			set { activeDailyChallenges = value; }
		}

		/// <summary>
		/// DateTime.MinValue until the daily challenges are first checked.
		/// </summary>
		[ProtoMember(20)]
		public DateTime FirstDailyChallengeCheck;

		[ProtoMember(21)]
		public DateTime LastDailyChallengeCheck;
		#endregion

		#region Account and cloud save
		[ProtoMember(22)]
		public ParadoxAccount ParadoxAccount = new ParadoxAccount();

		/// <summary>
		/// Hash of the last pack uploaded to or downloaded from the cloud.
		/// </summary>
		[ProtoMember(23)]
		public string CloudSaveHash;
		#endregion
	}
}
