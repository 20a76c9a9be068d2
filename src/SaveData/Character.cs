using System.Collections.Generic;
using ProtoBuf;

namespace SaveData
{
	/// <summary>
	/// A player character of a campaign save: the names of its prototype, race and class in the
	/// game library, its state, its equipment by kind and its skill levels in the class's order.
	/// </summary>
	[ProtoContract]
	public class Character
	{
		[ProtoMember(1)]
		public string CharacterName;

		[ProtoMember(2)]
		public string RaceName;

		[ProtoMember(3)]
		public string ClassName;

		[ProtoMember(4)]
		public int Level;

		[ProtoMember(5)]
		public int Health;

		[ProtoMember(6)]
		public int Energy;

		[ProtoMember(7)]
		public int XP;

		/// <summary>
		/// The seat at the table.
		/// </summary>
		[ProtoMember(8)]
		public int Position;

		[ProtoMember(9)]
		public bool IsDead;

		/// <summary>
		/// Weapons and shields.
		/// </summary>
		[ProtoMember(10)]
		public List<Item> Weapons = new List<Item>();

		[ProtoMember(11)]
		public List<Item> Armor = new List<Item>();

		[ProtoMember(12)]
		public List<Item> Trinkets = new List<Item>();

		[ProtoMember(13)]
		public List<int> SkillLevels = new List<int>();
	}
}
