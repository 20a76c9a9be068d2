/// <summary>
/// The kind of an item: where it is equipped, or whether it is used, crafted with or unknown.
/// None is the default of an item with no kind.
/// </summary>
public enum ItemType
{
	None,
	Weapon,
	Shield,
	Armor,
	Trinket,
	Usable,
	Ingredient,
	CraftScroll,
	CraftGem,
	Unknown
}
