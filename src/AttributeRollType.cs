/// <summary>
/// The attribute a roll of skills, dungeon events, terrain effects and secret encounters is made
/// with; GenericOneDie is a single die with no attribute, none no roll at all.
/// Condition has its own Condition.AttributeRollType for conditions and buffs.
/// </summary>
public enum AttributeRollType
{
	none,
	Body,
	Senses,
	Mind,
	GenericOneDie
}
