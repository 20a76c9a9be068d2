// Namespaces that some scripts open with a using directive but take no type from:
//   JalririaDebug         (VictoryScreen, TavernScreen, SecretEncounter)
//   JalririaUnity         (LoadGameScreen, KeyboardSettingsScreen)
//   Discover.Enhancements (RestScreen)
//   CompanyNameConst.Main (SecretEncounter)
// A namespace exists only through a type declared in it, so each holds one empty, internal marker.
// (The namespaces whose types the scripts do use are declared beside those types: JalririaGames in
// JalririaBehaviour.cs and JalririaScript.cs, GarbeRio in KyyDebug.cs, Discover.Elements in
// ResolutionButton.cs.)

namespace JalririaDebug
{
	internal static class NamespaceMarker
	{
	}
}

namespace JalririaUnity
{
	internal static class NamespaceMarker
	{
	}
}

namespace Discover.Enhancements
{
	internal static class NamespaceMarker
	{
	}
}

namespace CompanyNameConst.Main
{
	internal static class NamespaceMarker
	{
	}
}
