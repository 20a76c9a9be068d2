using ProtoBuf;

namespace SaveData
{
	/// <summary>
	/// One active daily challenge of the shared save: what to do, how far along it is and its
	/// reward. DailyChallengeExt holds the rules (creation, rewards, texts).
	/// </summary>
	[ProtoContract]
	public class DailyChallenge
	{
		/// <summary>
		/// The actions counted. The first name of each value is the one the language keys use
		/// ("DailyChallenge_CastSpells"); the upper-case names are the same values under the names
		/// that DailyChallengeExt uses.
		/// </summary>
		public enum ChallengeType
		{
			CastSpells,
			SellItems,
			UseConsumables,
			KillMonsters,
			TravelRoutes,
			CraftItems,
			CompleteRooms,

			SPELL = CastSpells,
			SELL = SellItems,
			CAMPAIGNITEM = UseConsumables,
			HIRE = KillMonsters,
			TRAVEL = TravelRoutes,
			CRAFT = CraftItems,
			DUNGEONITEM = CompleteRooms
		}

		/// <summary>
		/// The kind of reward.
		/// </summary>
		public enum RewardType
		{
			Gold,
			Item,
			Recipe
		}

		/// <summary>
		/// Unique and rising within the active challenges.
		/// </summary>
		[ProtoMember(1)]
		public int id;

		[ProtoMember(2)]
		public ChallengeType type;

		[ProtoMember(3)]
		public int completedSoFar;

		[ProtoMember(4)]
		public int totalRequired;

		[ProtoMember(5)]
		public RewardType rewardType;

		/// <summary>
		/// Sets the size of the reward.
		/// </summary>
		[ProtoMember(6)]
		public int rewardBonus;

		/// <summary>
		/// The reward item as a save string (SaveManager.ItemToString), when the reward is an item.
		/// </summary>
		[ProtoMember(7)]
		public string rewardItem;
	}
}
