using ProtoBuf;

namespace SaveData
{
	/// <summary>
	/// A cell of a dungeon floor's map grid. Two cells with the same coordinates are equal, so a
	/// cell can be found or removed in a list by its coordinates.
	/// </summary>
	[ProtoContract]
	public class Cell
	{
		[ProtoMember(1)]
		public int x;

		[ProtoMember(2)]
		public int y;

		public Cell()
		{
		}

		public Cell(int x, int y)
		{
			this.x = x;
			this.y = y;
		}

		public override bool Equals(object obj)
		{
			Cell other = obj as Cell;
			return other != null && other.x == x && other.y == y;
		}

		public override int GetHashCode()
		{
			return x * 397 ^ y;
		}
	}
}
