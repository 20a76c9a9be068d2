/// <summary>
/// The kinds of items a random reward may be (GameManager.GetRandomRewardItem). A flags value:
/// DropTypeEnumHelper.HasFlag tests the bits, and All holds every kind.
/// </summary>
[System.Flags]
public enum DropType
{
	Equipment = 1,
	Trinket = 2,
	Usable = 4,
	Charm = 8,
	All = Equipment | Trinket | Usable | Charm
}
