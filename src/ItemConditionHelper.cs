/// <summary>
/// Pairs a condition with a level and an attribute roll type.
/// </summary>
[System.Serializable]
public class ItemConditionHelper
{
	public Condition condition;
	public int level;
	public Condition.AttributeRollType rolltype;
}
