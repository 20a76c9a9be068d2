using System.Collections.Generic;
using ProtoBuf;

namespace SaveData
{
	/// <summary>
	/// One room of a saved dungeon floor: its place on the map grid, its map icon and door, its
	/// neighbours and its events.
	/// </summary>
	[ProtoContract]
	public class DungeonRoom
	{
		[ProtoMember(1)]
		public int roomId;

		[ProtoMember(2)]
		public int roomSize;

		[ProtoMember(3)]
		public bool isEntrance;

		[ProtoMember(4)]
		public int roomType;

		#region Map icon and door
		[ProtoMember(5)]
		public float iconPosX;

		[ProtoMember(6)]
		public float iconPosY;

		[ProtoMember(7)]
		public float doorIconX;

		[ProtoMember(8)]
		public float doorIconY;

		[ProtoMember(9)]
		public bool rotateIcon;

		[ProtoMember(10)]
		public bool rotateDoor;

		[ProtoMember(11)]
		public bool showdoor;
		#endregion

		/// <summary>
		/// The grid cells the room covers.
		/// </summary>
		[ProtoMember(12)]
		public List<Cell> ownCells = new List<Cell>();

		/// <summary>
		/// Room ids of the neighbouring rooms.
		/// </summary>
		[ProtoMember(13)]
		public List<int> nearbyRooms = new List<int>();

		[ProtoMember(14)]
		public List<DungeonEvent> dungeonEvents = new List<DungeonEvent>();
	}
}
