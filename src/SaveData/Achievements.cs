using System.Collections.Generic;
using ProtoBuf;

namespace SaveData
{
	/// <summary>
	/// Achievement progress counters; the shared save keeps the global ones, each campaign its own.
	/// </summary>
	[ProtoContract]
	public class Achievements
	{
		[ProtoMember(1)]
		public Dictionary<AchievementID, int> Progress = new Dictionary<AchievementID, int>();
	}
}
