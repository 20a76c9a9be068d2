/// <summary>
/// A slot of a generic recipe, filled by any item of that kind. Result is the recipe's outcome,
/// shown in the crafting screens' descriptions. The screens pass it through an int ((int)type).
/// </summary>
public enum GenericIngType
{
	Equipment,
	Scroll,
	Charm,
	Result
}
