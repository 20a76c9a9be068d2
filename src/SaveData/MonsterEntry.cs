using ProtoBuf;

namespace SaveData
{
	/// <summary>
	/// A bestiary entry of a campaign save.
	/// </summary>
	[ProtoContract]
	public class MonsterEntry
	{
		/// <summary>
		/// The monster's name in the game library.
		/// </summary>
		[ProtoMember(1)]
		public string Name;

		[ProtoMember(2)]
		public int KillCount;

		[ProtoMember(3)]
		public int Experience;
	}
}
