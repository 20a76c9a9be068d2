/// <summary>
/// How two places of the map are connected.
/// </summary>
public enum TravelMethod
{
	ByRoad,
	ByAir,
	ByTeleport
}
