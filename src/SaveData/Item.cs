using ProtoBuf;

namespace SaveData
{
	/// <summary>
	/// An item stack of a save: the item's name in the game library, its charm and enchantment,
	/// and how many.
	/// </summary>
	[ProtoContract]
	public class Item
	{
		/// <summary>
		/// Stands for an empty slot; it has no name, so it loads as no item.
		/// </summary>
		public static readonly Item NullItem = new Item();

		[ProtoMember(1)]
		public string Name;

		/// <summary>
		/// The name of the charm item, or null.
		/// </summary>
		[ProtoMember(2)]
		public string Charm;

		[ProtoMember(3)]
		public int EnchantmentLevel;

		[ProtoMember(4)]
		public int Quantity;
	}
}
