/// <summary>
/// The sound the victory screen plays; None plays nothing.
/// </summary>
public enum VictoryJingle
{
	None,
	Boss,
	Quest,
	Treasure
}
