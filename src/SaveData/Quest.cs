using System;
using ProtoBuf;

namespace SaveData
{
	/// <summary>
	/// The quest in progress of a campaign save.
	/// </summary>
	[ProtoContract]
	public class Quest
	{
		/// <summary>
		/// The quest's name in the game library.
		/// </summary>
		[ProtoMember(1)]
		public string Name;

		[ProtoMember(2)]
		public QuestState State;

		[ProtoMember(3)]
		public bool Alert;

		[ProtoMember(4)]
		public bool InitialChatOver;

		[ProtoMember(5)]
		public DateTime StartTime;

		[ProtoMember(6)]
		public int NumPartyDeaths;

		/// <summary>
		/// Only kept for quests that count something.
		/// </summary>
		[ProtoMember(7)]
		public int CurrentHowMany;
	}
}
