using ProtoBuf;

namespace SaveData
{
	/// <summary>
	/// A saved dungeon event: where it came from and its index there, so that the dungeon can take
	/// it again from the same source. The enums are stored as ints.
	/// </summary>
	[ProtoContract]
	public class DungeonEvent
	{
		/// <summary>
		/// A DungeonEventType.
		/// </summary>
		[ProtoMember(1)]
		public int dungeonEventType;

		/// <summary>
		/// The event's index in its source.
		/// </summary>
		[ProtoMember(2)]
		public int DECID;

		/// <summary>
		/// A DRESource.
		/// </summary>
		[ProtoMember(3)]
		public int source;

		[ProtoMember(4)]
		public string stacked;
	}
}
