// Stand-in for the Steamworks.NET bindings' SteamUtils: no Steam client runs here, so the
// big-picture text keyboard never opens and no text was entered.
namespace Steamworks
{
	public static class SteamUtils
	{
		public static bool ShowGamepadTextInput(EGamepadTextInputMode eInputMode, EGamepadTextInputLineMode eLineInputMode,
			string pchDescription, uint unCharMax, string pchExistingText)
		{
			return false;
		}

		public static uint GetEnteredGamepadTextLength()
		{
			return 0;
		}

		public static bool GetEnteredGamepadTextInput(out string pchText, uint cchText)
		{
			pchText = string.Empty;
			return false;
		}
	}
}
