/// <summary>
/// The places a quest starts at, leads to and is delivered at (Quest._originPlaceName and the
/// others). Each value is the name of a place (GameLibrary.GetPlace), read through ToString, so a
/// place that quests use needs a value here with its exact name.
/// </summary>
public enum QuestPlaces
{
	Place_ThroneRoom,
	Place_SpawnPointVillage,
	Place_OrientingVillage,
	Place_SteamFlats
}
