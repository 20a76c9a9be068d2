/// <summary>
/// The equipment slot of a goodie. The goodie shop shows one selector per slot.
/// </summary>
public enum GoodieSlot
{
	GoodieSlot1,
	GoodieSlot2,
	GoodieSlot3,
	GoodieSlot4,
	GoodieSlot5
}
