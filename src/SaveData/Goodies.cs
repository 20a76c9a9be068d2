using System.Collections.Generic;
using ProtoBuf;

namespace SaveData
{
	/// <summary>
	/// The goodies the player has unlocked, and the one chosen for each slot.
	/// </summary>
	[ProtoContract]
	public class Goodies
	{
		/// <summary>
		/// Slot to the name of the goodie active in it; a slot with no entry uses its default.
		/// </summary>
		[ProtoMember(1)]
		public Dictionary<GoodieSlot, string> ActiveGoodies = new Dictionary<GoodieSlot, string>();

		/// <summary>
		/// Names of the unlocked goodies.
		/// </summary>
		[ProtoMember(2)]
		public List<string> UnlockedGoodies = new List<string>();
	}
}
