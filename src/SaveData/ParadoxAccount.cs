using ProtoBuf;

namespace SaveData
{
	/// <summary>
	/// The player's online account as kept in the shared save: the login, the session, and whether
	/// the player declined the account.
	/// </summary>
	[ProtoContract]
	public class ParadoxAccount
	{
		/// <summary>
		/// True once a login succeeded from the login popup.
		/// </summary>
		[ProtoMember(1)]
		public bool AccountSet;

		/// <summary>
		/// True when the player declined the account; no cloud saves are made then.
		/// </summary>
		[ProtoMember(2)]
		public bool OptOut;

		[ProtoMember(3)]
		public string Email;

		[ProtoMember(4)]
		public string PasswordHash;

		/// <summary>
		/// The session token of the last login.
		/// </summary>
		[ProtoMember(5)]
		public string Token;

		/// <summary>
		/// The user id of the last login.
		/// </summary>
		[ProtoMember(6)]
		public string Id;
	}
}
