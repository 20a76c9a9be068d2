/// <summary>
/// A screen that shows the party's stash and a character's equipment (PlayerStash,
/// PlayerSheetWide, NewShopScreenWide), as its dragged items (StashItemDrag) call it.
/// </summary>
public interface IStash
{
	PartyInventory inventory { get; }

	Item GetItem(PlayerStash.SlotType slotType, int index);

	bool IsSelected(PlayerStash.SlotType type, int index);

	void ChooseItem(PlayerStash.SlotType type, int i);

	void ConsumeItem(Item item);

	void UpdateStash();

	void UpdatePlayer();
}
