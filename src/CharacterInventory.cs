using System;
using System.Collections.Generic;
using UnityEngine;


[Serializable]
public class CharacterInventory {

	private Character _owner;

	[SerializeField]
	private int _handSlots = 2;
	[SerializeField]
	private int _armorSlots = 1;
	[SerializeField]
	private int _trinketSlots = 3;
	
	private List<Item> _trinkets;
	private List<Item> _weapons;
	private List<Item> _armors;
	
	private int tempIndex = -1;
	public Item TempUnequippedItem = null;
	
	public CharacterInventory (Character owner) {
		Init(owner);
	}

	/// <summary>
	/// Starts with a no-op handler, so adding and removing subscribers never leaves it empty.
	/// </summary>
	private Action _equipmentChange = () => { };
	public event Action EquipmentChanged
	{
		add { _equipmentChange += value; }
		remove { _equipmentChange -= value; }
	}

	/// <summary>
	/// Filters out empty slots and slots taken by double+ item
	/// </summary>
	public Item[] Trinkets {
		get { return FilterSlotDuplicatesFromList(_trinkets).ToArray(); }
	}
	
	public List<Item> Weapons{
		get{ return _weapons; }
	}
	
	public Item MainHand{
		get{ return GetWeapon(0); }
	}
	
	public Item OffHand{
		get{
			return GetWeapon(1);
		}
	}
	
	public Item Armor{
		get{ return _armors.Count > 0 ? _armors[0] : null; }
	}

	public int TrinketSlotCount{
		get{ return _trinketSlots + _owner.ExtraTrinketSlots; }
	}

	public int ArmorSlotCount{
		get{ return _armorSlots; }
	}

	public int HandSlotCount{
		get{ return _handSlots + _owner.ExtraHandSlots; }
	}

	public void Init(Character owner){
		// Must be set first: the slot-count properties read the owner's extra slots.
		_owner = owner;
		_trinkets = InitList(TrinketSlotCount);
		_weapons = InitList(HandSlotCount);
		_armors = InitList(ArmorSlotCount);
	}

	private List<Item> InitList(int capacity){
		List<Item> result = new List<Item>(capacity);
		for (int i = 0; i < capacity; i++) {
			result.Add(null);
		}
		
		return result;
	}

	public Item GetWeapon(int index){
		return GetItem(index, _weapons);
	}

	public Item GetTrinket(int index){
		return GetItem(index, _trinkets);
	}

	private Item GetItem(int index, List<Item> items){
		return items.Count > index && index > -1 ? items[index] : null;
	}

	private bool CanEquip(Item item){
		// SlotRequirement must be between 1 and the slot count for the type. Unknown types have
		// zero slots and can never be equipped.
		return item.SlotRequirement <= GetSlotCount(item.ItemType) && item.SlotRequirement > 0;
	}

	private int GetSlotCount(ItemType itemType){
		switch(itemType){
			case ItemType.Armor:
				return ArmorSlotCount;
			case ItemType.Trinket:
				return TrinketSlotCount;
			case ItemType.Weapon:
			case ItemType.Shield:
				return HandSlotCount;
			default:
				return 0;
		}
	}
	
	private void NotifyOfEquipmentChange(){
        if (_equipmentChange != null)
			_equipmentChange();
	}
	
	//Equip item, replace an already equiped item if more are available
	public void EquipItem(Item item, int index = -1){
		//if item can be equiped and has enough slots to be equiped
		if (item == null || !item.IsEquipable || !CanEquip(item))
			return;
		//get the list to work on
		List<Item> workList = GetListForItemType(item.ItemType);

		//try replace or find free slot
		if (index == -1 || index >= GetSlotCount(item.ItemType) || !FitsInSlot(item, index, workList))
			index = TryFindFirstEmptySlot(item, workList);

		//set to empty or replace
		SetItemToSlot(item, index, workList);

		//Sort by slot requirement
		if (workList.Find(X => (X != null && X.SlotRequirement > 1)) != null)
			workList.Sort(SortItems);
		
		//have to update UI
		NotifyOfEquipmentChange();
		StatsCenter.EquippedItem(item, _owner);
	}


	public int SortItems(Item a, Item b){
		if (b == null)
			return -1;
		else if (a == null)
			return 1;
		
		// Larger slot requirements come first and ties go by descending name, so a multi-slot
		// item's entries start at slot 0. Nulls go last.
		int check = b.SlotRequirement.CompareTo(a.SlotRequirement);
		if (check == 0)
			return b.name.CompareTo(a.name);
		
		return check;
	}

	//Decides to equip it as large or small and replaces the currently set item
	private void SetItemToSlot(Item item, int index, List<Item> itemList){
		//Items that will be moved around and placed into the heroes items?
		List<Item> toDrop = new List<Item>();
		
		//Worklist as a byVal copy
		List<Item> workList = new List<Item>(itemList);
		// FitsInSlot reads Capacity, so the copy must keep the source's capacity rather than one
		// derived from its count.
		workList.Capacity = itemList.Capacity;
		
		
		//Set Default if -1
		if (index == -1)
			index = 0;
		
		//Set Item to slot(s) remember which ones where overriden/set to null
		toDrop.AddRange(SetToList(item, index, workList));
		
		//Try to relocate slots that where overriden
		for (int i = 0; i < toDrop.Count; i++) {
			Item droppedItem = toDrop [i];

			//Except double+ items are requested
			if (droppedItem.SlotRequirement > 1)
				break;

			//Or if there is enough slack
			int freeSlot = TryFindFirstEmptySlot(droppedItem, workList);
			if (freeSlot > -1) {
				SetToList(droppedItem, freeSlot, workList);
				toDrop.Remove(droppedItem);
				
				// Remove shifted the later entries left, so step back or the next dropped item
				// would be skipped.
				i--;
			}
		}
		
		//If you clicked on the button from Anywhere but the Load Game screen
		if (ScreenHelper.Instance.CurrentPanelState != PanelStates.LoadGame) {

			//Remove the newly equiped item from inventory
			GameManager.Instance.RemoveItemFromInventory (item);

			//Inventory not enough space?
			if (GameManager.Instance.FreeInventorySlots < FilterSlotDuplicatesFromList(toDrop).Count) {
				//Find item that would be the problem
				foreach (Item wouldBeDropped in toDrop) {
					//Add the item to the inventory to check if it's possible
					if (!GameManager.Instance.CanAddItemToInventory (wouldBeDropped)) {
						
						//put the removed item back into inventory
						GameManager.Instance.AddItemToInventory(item);
						
						//inform the player
						ShowInventoryFullPopup(item, wouldBeDropped);
						// Leaves before the copy is committed, so the equipped lists stay
						// unchanged and the new item is back in the inventory.
						return;
					}
				}
			}

			//Put back overriden items, if nothing before failed
			toDrop.ForEach(X => GameManager.Instance.AddItemToInventory (X));
		} 
		
		// Contents are replaced in place so that references to the field lists, such as the one
		// Weapons returns, see the change.
		itemList.Clear();
		itemList.AddRange(workList);
	}

	//Set to empty slot and return replaced item
	private List<Item> SetToList(Item item, int index, List<Item> itemList){
		if (item == null)
			return itemList;

		//Get the required slots
		List<Item> result = new List<Item> ();
		for (int i = index; i < index + item.SlotRequirement; i++) {
			Item currentItem = itemList.Count <= i ? null : itemList[i]; 
			if (currentItem != null) {
				result.Add (currentItem);
				RemoveItemFromList (currentItem, itemList, true, i);
			}

			if (itemList.Count > i)
				itemList[i] = item;
			else
				itemList.Add(item);
		}

		return result;
	}

	//Unequip item and add it back to inventory, if inventory space permits it
	public bool UnequipItem(Item item, int index, bool forced = false, List<Item> itemList = null){
		
		// forced skips the inventory-space check and the popup.
		if(!forced && !GameManager.Instance.CanAddItemToInventory(item)){
			ShowInventoryFullPopup(null, item);
			return false;
		}

		if (itemList == null)
			itemList = GetListForItemType(item.ItemType);

		RemoveItemFromList(item, itemList, true, index);
		GameManager.Instance.AddItemToInventory(item);
		
		NotifyOfEquipmentChange();

		return true;
	}

	//Give new index to item, if possible. (looping)
	public void MoveEquipment(Item itemToMove, int itemIndex, int newIndex){
		List<Item> workList = GetListForItemType(itemToMove.ItemType);
		List<Item> copy = new List<Item>(workList);
		
		// newIndex must lie within the list, or this indexer throws.
		Item atSlot = copy[newIndex];
		
		RemoveItemFromList(atSlot, copy, true, newIndex);
		RemoveItemFromList(itemToMove, copy, true, itemIndex);

		SetToList(itemToMove, newIndex, copy);
		SetToList(atSlot, itemIndex, copy);
		
		if (itemToMove.SlotRequirement > 1 || (atSlot != null && atSlot.SlotRequirement > 1)){
			copy.RemoveAll(X => X == null);
			copy.Sort(SortItems);
			while (copy.Count < workList.Count)
				copy.Add(null);
		}
		
		workList.Clear();
		workList.AddRange(copy);
		
		NotifyOfEquipmentChange();
	}
	
	//Display dialog. Blocking, as items would be lost if they user is not properly informed
	private void ShowInventoryFullPopup (Item toEquip, Item toRemove){
		string title = toEquip == null ? Language.Get ("Inventory_Full_Blocked_Title") : Language.Get ("Inventory_Full_Equip_Title");
		string message = toEquip == null ? 
			Language.Get ("Inventory_Full_Blocked_Text") :
			Language.GetWithParams ("Inventory_Full_Equip_Text", "Interface", toEquip.ItemName (), toRemove.ItemName ());

		var options = new Popup.AlertOptions ();
		
		PopupAlert.Show(options.Title(title).Message(message));
	}
	
	private void RemoveItemFromList(Item item, List<Item> workList, bool setToNull = false, int index = -1){
		if (item == null)
			return;
		
		//Get index of item if it's a double item or if no "known" index is given
		if (index == -1 || item.SlotRequirement > 1)
			index = workList.FindIndex(X => X == item);
		
		if (index < 0)
			return;
		
		//Replace items in list or remove them entierly
		for (int i = index; i < index + item.SlotRequirement; i++) {
			if (setToNull)
				workList[i] = null;
			else 
				workList.Remove(workList.Find(X => X == item));
		}	
	}
	
	//returns one or two slots
	private int TryFindFirstEmptySlot(Item item, List<Item> items){
		// Only the first empty slot is tested. If the item does not fit there, the result is -1.
		int slot = items.FindIndex(X => X == null);
		
		if (slot > -1 && !FitsInSlot(item, slot, items))
			slot = -1;
		
		return slot;
	}
	
	//Check if Item fits in
	private bool FitsInSlot(Item item, int index, List<Item> slots){
		// Measures against Capacity, which InitList sets to the slot count. Example: with two hand
		// slots, a two-slot weapon at index 1 needs 1 + 2 = 3 > 2, so it does not fit.
		return index + item.SlotRequirement <= slots.Capacity;       
	}
	private List<Item> GetListForItemType(ItemType type){
		switch(type){
			case ItemType.Weapon:
			case ItemType.Shield:
			return _weapons;
			case ItemType.Armor:
			return _armors;
			case ItemType.Trinket:
			return _trinkets;
			default:
			throw new Exception("NO LIST IMPLEMENTED FOR TYPE '" + type + "'!");
		}
	}
	
	public List<Item> GetAllEquipedItems(){
		List<Item> all = new List<Item>();
		all.AddRange(FilterSlotDuplicatesFromList(_trinkets));
		all.AddRange(FilterSlotDuplicatesFromList(_weapons));
		all.AddRange(FilterSlotDuplicatesFromList(_armors));
		return all;
	}

	/// <summary>
	/// Each multi-slot item appears once, and empty slots are kept as one null each. Example: [bow,
	/// bow, null] gives [bow, null].
	/// </summary>
	private List<Item> FilterSlotDuplicatesFromList(List<Item> items){
		List<Item> result = new List<Item>();
		List<Item> copy = new List<Item>(items);
		
		while (copy.Count > 0) {
			Item item = copy[0];
			result.Add(item);
			if (item == null)
				copy.RemoveAt(0);
			else
				RemoveItemFromList(item, copy);
		}
		
		return result;
	}
	
	public bool EverySlotInUse(){
		bool weaponEmpty = _weapons.Exists(X => X == null);
		bool armorEmpty = _armors.Exists(X => X == null);
		bool trinketEmpty = _trinkets.Exists(X => X == null);
		
		return !(weaponEmpty || armorEmpty || trinketEmpty);
	}
	
	public void TempUnequipItem(Item item, int index){
		List<Item> itemList = GetListForItemType (item.ItemType);
		RemoveItemFromList (item, itemList, true, index);

		// The item is kept here instead of being put into the inventory, so TempEquipItem can
		// return it to its old index.
		TempUnequippedItem = item;
		tempIndex = index;
	}
	
	public void TempEquipItem(){
		if (TempUnequippedItem == null)
			return;
		
		List<Item> workList = GetListForItemType (TempUnequippedItem.ItemType);
		if (tempIndex == -1 || tempIndex >= GetSlotCount (TempUnequippedItem.ItemType) || !FitsInSlot(TempUnequippedItem, tempIndex, workList))
			tempIndex = TryFindFirstEmptySlot (TempUnequippedItem, workList);
		
		SetItemToSlot (TempUnequippedItem, tempIndex, workList);
		
		//Sort by slot requirement
		if (workList.Find(X => (X != null && X.SlotRequirement > 1)) != null)
			workList.Sort(SortItems);
		
		RemoveTempItem();
	}

	public void RemoveTempItem(){
		TempUnequippedItem = null;
		tempIndex = -1;
		
		//have to update UI
		NotifyOfEquipmentChange();
	}
}
