// Stand-in for the Steamworks.NET bindings' value types and enums: app ids, the callback data
// structs and the on-screen keyboard modes that the game's scripts name.
namespace Steamworks
{
	/// <summary>
	/// A Steam application (or DLC) id.
	/// </summary>
	public struct AppId_t
	{
		private uint m_AppId;

		public static explicit operator AppId_t(uint value)
		{
			return new AppId_t { m_AppId = value };
		}
	}

	/// <summary>
	/// Sent when the Steam overlay opens (m_bActive nonzero) or closes (zero).
	/// </summary>
	public struct GameOverlayActivated_t
	{
		public byte m_bActive;
	}

	/// <summary>
	/// Sent when the big-picture text keyboard closes.
	/// </summary>
	public struct GamepadTextInputDismissed_t
	{
		public bool m_bSubmitted;
	}

	public enum EGamepadTextInputMode
	{
		k_EGamepadTextInputModeNormal = 0,
		k_EGamepadTextInputModePassword = 1
	}

	public enum EGamepadTextInputLineMode
	{
		k_EGamepadTextInputLineModeSingleLine = 0,
		k_EGamepadTextInputLineModeMultipleLines = 1
	}
}
