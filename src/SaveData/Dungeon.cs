using System.Collections.Generic;
using ProtoBuf;

namespace SaveData
{
	/// <summary>
	/// The dungeon the party is in, as a campaign save keeps it: where the party stands and the
	/// layout of every floor, so that the same dungeon is rebuilt on loading.
	/// </summary>
	[ProtoContract]
	public class Dungeon
	{
		/// <summary>
		/// The place of the dungeon; the save is only used again in that place.
		/// </summary>
		[ProtoMember(1)]
		public string PlaceName;

		[ProtoMember(2)]
		public int RoomIndex;

		[ProtoMember(3)]
		public int FloorIndex;

		[ProtoMember(4)]
		public bool ShowMap;

		[ProtoMember(5)]
		public bool TrapRemoved;

		[ProtoMember(6)]
		public bool IsQuestDungeon;

		[ProtoMember(7)]
		public List<DungeonFloor> Floors = new List<DungeonFloor>();
	}
}
