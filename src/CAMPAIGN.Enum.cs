/// <summary>
/// The campaign a quest or a goodie belongs to; main is the base game.
/// </summary>
public enum CAMPAIGN
{
	main,
	expansion1,
	expansion2,
	expansion3
}
