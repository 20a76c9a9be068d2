using System.Collections.Generic;
using ProtoBuf;

namespace SaveData
{
	/// <summary>
	/// One floor of a saved dungeon.
	/// </summary>
	[ProtoContract]
	public class DungeonFloor
	{
		[ProtoMember(1)]
		public int floorIndex;

		/// <summary>
		/// Ids of the rooms already visited.
		/// </summary>
		[ProtoMember(2)]
		public List<int> visitedRooms = new List<int>();

		/// <summary>
		/// The rooms in the floor's order; their neighbours refer to them by room id.
		/// </summary>
		[ProtoMember(3)]
		public List<DungeonRoom> rooms = new List<DungeonRoom>();
	}
}
