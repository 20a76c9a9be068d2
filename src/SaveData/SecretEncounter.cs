using ProtoBuf;

namespace SaveData
{
	/// <summary>
	/// The secret encounter in progress of a campaign save.
	/// </summary>
	[ProtoContract]
	public class SecretEncounter
	{
		/// <summary>
		/// The encounter's name in the game library.
		/// </summary>
		[ProtoMember(1)]
		public string Name;

		[ProtoMember(2)]
		public SecretEncounterState State;

		[ProtoMember(3)]
		public bool InitialChatOver;

		/// <summary>
		/// The index of the current sub-encounter.
		/// </summary>
		[ProtoMember(4)]
		public int SubEncounterIndex;

		/// <summary>
		/// The state of the current sub-encounter.
		/// </summary>
		[ProtoMember(5)]
		public SubEncounterState SubEncounterState;
	}
}
