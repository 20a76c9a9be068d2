/*
 * Builds the dungeon's event and chat data when the component wakes, by walking numbered
 * localization keys through Language.Get and turning each found key into Chat, DungeonEvent and
 * DungeonSubEvent records. Awake publishes the component through the static Instance and then runs
 * every Populate method, so other code should read these lists only after this component has
 * awoken. Every scan counts an index up from 1 and stops at the first empty value or the first
 * value containing "#!#". Nested keys add suffixes such as "_j", "_Option_i" or "_Roll_Success_j".
 * Lines are classified by bracket tags like [Option] or [Roll] and handed to a matching helper
 * that appends to the same DungeonEvent. GetEndEvent runs the same parsing on demand against any
 * sheet and marks the result as Quest-sourced.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DungeonEventsContainer : MonoBehaviour {
	/// <summary>
	/// Each populate call assigns a brand new list to these fields, so a reference fetched earlier
	/// through the properties keeps pointing at the old list.
	/// </summary>
	private List<DungeonEvent> _events;
	private List<DungeonEvent> _traps;
	private List<DungeonEvent> _battles;
	private List<DungeonEvent> _treasures;

	/// <summary>
	/// Awake replaces all five lists with freshly built ones, so any values assigned in the
	/// Inspector are discarded.
	/// </summary>
	public List<Chat> emptyRoomChats;
	public List<Chat> nextEventChats;
	public List<Chat> moveUpChats;
	public List<Chat> moveDownChats;
	public List<Chat> bossbattleChats;

	public List<DungeonEvent> events { get { return _events; } }
	
	public List<DungeonEvent> traps { get { return _traps; } }
	
	public List<DungeonEvent> battles { get { return _battles; } }
	
	public List<DungeonEvent> treasures { get {return _treasures; } }
	
    /// <summary>
    /// When true, the four event lists are emptied after loading, but the five chat lists are kept.
    /// </summary>
    public bool UseEmpty;
	
	/// <summary>
	/// Assigned in Awake and not checked for an existing value, so the most recently awakened
	/// container wins; it stays null until the first Awake.
	/// </summary>
	static DungeonEventsContainer instance;
	public static DungeonEventsContainer Instance
	{
		get
		{
			return instance;
		}
	}
	
	void Awake()
	{
		instance = this;
		PopulateContainer();
		PopulateTraps();
		PopulateBattles();
		PopulateTreasures();
		PopulateRoomChats();
		PopulateNextEventChats();
		PopulateMoveUpChats();
		PopulateMoveDownChats();
		PopulateBossRoomChats();
		// The clear runs after population, so the Language lookups still happen even when UseEmpty
		// is set.
		if(UseEmpty){
			_events.Clear();
			_traps.Clear();
			_battles.Clear();
			_treasures.Clear();
		}
	}
	
	void PopulateTraps(){
		PopulateHelper(ref _traps, "Trap_", DungeonEventType.Trap, DungeonSubEventType.Trap);
	}
	
	/// <summary>
	/// The list is passed by ref because this method assigns a new list to the caller's field. Each
	/// top-level key prefix+i becomes one event, and each prefix+i_j below it becomes one sub-event
	/// carrying a single Master chat. For example, if "Trap_1", "Trap_1_1" and "Trap_1_2" have
	/// values and "Trap_1_3" is empty, the first trap has two sub-events, and the scan then moves
	/// on to "Trap_2".
	/// </summary>
	void PopulateHelper(ref List<DungeonEvent> eventList, string keyPrefix, DungeonEventType evtType, DungeonSubEventType subEvtType){

		eventList = new List<DungeonEvent>();
		int i = 1, j = 1;
		string key = Language.Get(keyPrefix + i, "Dungeons");
		while(key!= string.Empty)
		{
			if(key.Contains("#!#"))
				break;
			j = 1;
			DungeonEvent tempEvent = new DungeonEvent();
			tempEvent.dungeonEventType = evtType;
			string subEventKey = keyPrefix + i + "_" + j;
			string subEventValue = Language.Get(subEventKey, "Dungeons");
			while(subEventValue!= string.Empty)
			{
				if(subEventValue.Contains("#!#"))
					break;

				DungeonSubEvent tempSubEvent = new DungeonSubEvent();
				tempSubEvent.dungeonEventType = subEvtType;
				// This reads the same prefix+i+"_Attributes" value for every sub-event of event i,
				// so all of them share one attribute string.
				tempSubEvent.eventAttribute1 = Language.Get(keyPrefix + i + "_Attributes", "Dungeons");
				tempSubEvent.chats = new List<Chat>();
				Chat chat = new Chat();
				chat.speaker = Speaker.Master;
				chat.key = subEventKey;
				chat.sheet = "Dungeons";
				tempSubEvent.chats.Add(chat);
				tempEvent.dungeonEvents.Add(tempSubEvent);
				j++;
				
				subEventKey = keyPrefix + i + "_" + j;
				subEventValue = Language.Get(subEventKey, "Dungeons");
			}
			// DECID is the count before the add, which is this event's position in the list; that
			// match holds only while entries are not removed or reordered.
			tempEvent.DECID = eventList.Count;
			tempEvent.source = DRESource.DEC;
			eventList.Add(tempEvent);
			i++;
			key = Language.Get(keyPrefix + i, "Dungeons");
		}
	}
	
	void PopulateBattles(){
		PopulateHelper(ref _battles, "Battle_", DungeonEventType.Battle, DungeonSubEventType.Battle);
	}
	
	void PopulateTreasures(){
		PopulateHelper(ref _treasures, "Treasure_", DungeonEventType.Treasure, DungeonSubEventType.Treasure);
	}
	
	/// <summary>
	/// Parses "DungeonEvent_i" entries into _events. If the first line "DungeonEvent_i_1" is tagged
	/// [RandomChat], its numbered children "DungeonEvent_i_1_k" each become a separate one-chat
	/// list in randomizedEventChats. The method then walks every line "DungeonEvent_i_j". Tagged
	/// lines are handed to a helper with their own key as the prefix, and untagged lines become
	/// Master chats. When several lines are tagged, the last one decides dungeonEventType, while
	/// each helper keeps appending to the same lists.
	/// </summary>
	public void PopulateContainer()
	{
		_events = new List<DungeonEvent>();
		int i = 1, j = 1;
		string key = Language.Get("DungeonEvent_" + i, "Dungeons");
		while(key!= string.Empty)
		{
			if(key.Contains("#!#"))
				break;
			
			DungeonEvent tempEvent = new DungeonEvent();
			List<Chat> chats = new List<Chat>();
			j = 1;
			string subEventValue = Language.Get("DungeonEvent_"+ i + "_" + j, "Dungeons");
			
			// Only the first line of an event is checked for [RandomChat]; the tag on any later
			// line adds no random chats.
			if(subEventValue.Contains("[RandomChat]")){
				int k = 1;
				string rndChat = Language.Get("DungeonEvent_"+ i + "_" + j + "_" + k, "Dungeons");
				while(rndChat!= string.Empty)
				{
					if(rndChat.Contains("#!#"))
						break;
										
					List<Chat> randChats = new List<Chat>();
					Chat rndConvo = new Chat();
					rndConvo.speaker = Speaker.Master;
					rndConvo.key = "DungeonEvent_"+ i + "_" + j + "_" + k;
					rndConvo.sheet = "Dungeons";
					randChats.Add(rndConvo);
					tempEvent.randomizedEventChats.Add(randChats);
					
					k++;
					rndChat = Language.Get("DungeonEvent_"+ i + "_" + j + "_" + k, "Dungeons");
				}
			}
			
			while(subEventValue!= string.Empty)
			{
				if(subEventValue.Contains("#!#"))
					break;
				
				if(subEventValue.Contains("[MultilineOption]"))
				{
					tempEvent.dungeonEventType = DungeonEventType.MultilineOption;
					PopulateMultilineOptionEvent(tempEvent, "DungeonEvent_"+ i + "_" + j);
				}
				else if(subEventValue.Contains("[Option]"))
				{
					tempEvent.dungeonEventType = DungeonEventType.Option;
					PopulateOptionEvent(tempEvent, "DungeonEvent_"+ i + "_" + j);
				}
				else if(subEventValue.Contains("[Roll]"))
				{
					tempEvent.dungeonEventType = DungeonEventType.Roll;
					PopulateRollEvent(tempEvent, "DungeonEvent_"+ i + "_" + j);
				}
				else if(subEventValue.Contains("[Random]"))
				{
					tempEvent.dungeonEventType = DungeonEventType.RandomRoll;
					PopulateRandomRollEvent(tempEvent, "DungeonEvent_"+ i + "_" + j);
				} else {
					// The [RandomChat] line is left out of the ordinary chats because its variants
					// were already loaded above.
					if(!subEventValue.Contains("[RandomChat]")){
						Chat chat = new Chat();
						chat.speaker = Speaker.Master;
						chat.key = "DungeonEvent_"+ i + "_" + j;
						chat.sheet = "Dungeons";
						chats.Add(chat);
					}
				}
				j++;
				
				subEventValue = Language.Get("DungeonEvent_"+ i + "_" + j, "Dungeons");
			}
			// eventChats holds only untagged lines, since a tagged line contributes through its
			// helper and never as a chat.
			tempEvent.eventChats = chats;
			tempEvent.DECID = _events.Count;
			tempEvent.source = DRESource.DEC;
			_events.Add(tempEvent);
			i++;
			key = Language.Get("DungeonEvent_" + i, "Dungeons");
		}
		
	}
		
	/// <summary>
	/// Returns null when the event's own key is empty or contains "#!#". Otherwise it parses
	/// eventId_i lines like PopulateContainer, with three differences. A [Battle] line becomes a
	/// Battle sub-event whose eventAttribute1 is the whole line. For quest chats, the speaker comes
	/// from cached per-key values. [RandomChat] gets no special handling.
	/// </summary>
	public DungeonEvent GetEndEvent(string eventId, string sheetTitle, bool isQuestChat = false)
	{
		int i = 1;
		string key = Language.Get(eventId, sheetTitle);
		if(string.Equals(key, string.Empty) || key.Contains("#!#"))
			return null;
		
		DungeonEvent tempEvent = new DungeonEvent();
		tempEvent.source = DRESource.Quest;
		List<Chat> chats = new List<Chat>();
		string subEventValue = Language.Get(eventId + "_" + i, sheetTitle);
		while(subEventValue!= string.Empty){
			if(subEventValue.Contains("#!#"))
				break;
			if(subEventValue.Contains("[Option]")){
				tempEvent.dungeonEventType = DungeonEventType.Option;
				PopulateOptionEvent(tempEvent, eventId + "_" + i, sheetTitle);
			}
			else if(subEventValue.Contains("[MultilineOption]")){
				tempEvent.dungeonEventType = DungeonEventType.MultilineOption;
				PopulateMultilineOptionEvent(tempEvent, eventId + "_" + i, sheetTitle);
			}
			else if(subEventValue.Contains("[Roll]")){
				tempEvent.dungeonEventType = DungeonEventType.Roll;
				PopulateRollEvent(tempEvent, eventId + "_" + i, sheetTitle);
			}
			else if(subEventValue.Contains("[Random]")){
				tempEvent.dungeonEventType = DungeonEventType.RandomRoll;
				PopulateRandomRollEvent(tempEvent, eventId + "_" + i, sheetTitle);
			} else if(subEventValue.Contains("[Battle]")){
				tempEvent.dungeonEventType = DungeonEventType.Battle;
				DungeonSubEvent tempSubEvent = new DungeonSubEvent();
				tempSubEvent.dungeonEventType = DungeonSubEventType.Battle;
				tempSubEvent.eventAttribute1 = subEventValue;
				tempEvent.dungeonEvents.Add(tempSubEvent);
			}
			else
			{
				Chat chat = new Chat();
				if(!isQuestChat){
					chat.speaker = Speaker.Master;
				} else {
					// Both lookups use the same key as the chat line. The AB value picks the
					// speaker, and any value other than "0" to "4" leaves the speaker at its
					// default.
					string nameIndex = Language.GetFromCache(LanguageCode.AA, eventId + "_" + i, sheetTitle, false);
					string portraitIndex = Language.GetFromCache(LanguageCode.AB, eventId + "_" + i, sheetTitle, false);
					switch(portraitIndex){
						case "0": chat.speaker = Speaker.Master; break;
						case "1": chat.speaker = Speaker.Player; break;
						case "2": chat.speaker = Speaker.Monster; chat.index = -1; break;
						case "3": chat.speaker = Speaker.NPCLeft; break;
						case "4": chat.speaker = Speaker.NPCRight; break;
					}
				// The closing brace here ends the else branch, so NPCSprite is set only for quest
				// chats.
				chat.NPCSprite = nameIndex;}
				chat.sheet = sheetTitle;
				chat.key = eventId + "_" + i;
				chats.Add(chat);
			}
			i++;
			
			subEventValue = Language.Get(eventId + "_" + i, sheetTitle);			
		}
		tempEvent.eventChats = chats;
		
		// Battle chats are built only when a Battle sub-event exists and the BattleStart value
		// lacks "#!#". The three lists are always added in the order start, half HP, quarter HP,
		// so readers can index them as 0, 1 and 2. A list whose keys have no values is still
		// added, but empty.
		if(tempEvent.dungeonEvents.Find(X => X.dungeonEventType == DungeonSubEventType.Battle) != null){
			if(!Language.Get(eventId + "_BattleStart", sheetTitle).Contains("#!#"))
			{
				tempEvent.battleChats = new List<List<Chat>>();
				List<Chat> tempChats = new List<Chat>();
				List<Chat> tempChats2 = new List<Chat>();
				List<Chat> tempChats3 = new List<Chat>();
				PopulateList(eventId + "_BattleStart", sheetTitle, tempChats);
				tempEvent.battleChats.Add(tempChats);
				PopulateList(eventId + "_BattleHalfHP", sheetTitle, tempChats2);
				tempEvent.battleChats.Add(tempChats2);
				PopulateList(eventId + "_BattleQuarterHP", sheetTitle, tempChats3);
				tempEvent.battleChats.Add(tempChats3);
			}
		}
			
		return tempEvent;
	}
	
	/// <summary>
	/// Appends to the caller's list rather than replacing it. It reads eventname_i until the stop
	/// condition and sets speaker, index and NPCSprite from the two cached per-key values.
	/// </summary>
	void PopulateList(string eventname, string sheetTitle, List<Chat> tempChats){
		
		int i =1;
		// This loop stops on a "#!#" entry or on an empty string, whichever comes first.
		while(Language.Get(eventname + "_" + i, sheetTitle) != string.Empty && !Language.Get(eventname + "_" + i, sheetTitle).Contains("#!#"))
		{
			Chat battleChat = new Chat();
			string nameIndex = Language.GetFromCache(LanguageCode.AA, eventname + "_" + i, sheetTitle, false);
			string portraitIndex = Language.GetFromCache(LanguageCode.AB, eventname + "_" + i, sheetTitle, false);
			switch(portraitIndex){
				case "0": battleChat.speaker = Speaker.Master; break;
				case "1": battleChat.speaker = Speaker.Player; break;
				// Values "5" through "11" all map to Monster with index equal to the value minus
				// 5, so "7" gives index 2. Value "2" gives index -1. Any other value leaves
				// speaker and index at their defaults.
				case "2": battleChat.speaker = Speaker.Monster; battleChat.index = -1; break;
				case "3": battleChat.speaker = Speaker.NPCLeft; break;
				case "4": battleChat.speaker = Speaker.NPCRight; break;
				case "5": battleChat.index = 0; battleChat.speaker = Speaker.Monster; break;
				case "6": battleChat.index = 1; battleChat.speaker = Speaker.Monster; break;
				case "7": battleChat.index = 2; battleChat.speaker = Speaker.Monster; break;
				case "8": battleChat.index = 3; battleChat.speaker = Speaker.Monster; break;
				case "9": battleChat.index = 4; battleChat.speaker = Speaker.Monster; break;
				case "10": battleChat.index = 5; battleChat.speaker = Speaker.Monster; break;
				case "11": battleChat.index = 6; battleChat.speaker = Speaker.Monster; break;
			}
			battleChat.NPCSprite = nameIndex;
			battleChat.sheet = sheetTitle;
			battleChat.key = eventname + "_" + i;
			tempChats.Add(battleChat);
			i++;
		}
	}
	
	/// <summary>
	/// Only the key and sheet are stored; the text itself is looked up again by whoever shows the
	/// chat. The next four methods follow the same pattern, each with its own prefix.
	/// </summary>
	void PopulateRoomChats()
	{
		emptyRoomChats = new List<Chat>();
		int i = 1;
		string key = Language.Get("EmptyRoom_" + i, "Dungeons");
		while(key!= string.Empty)
		{
			if(key.Contains("#!#"))
				break;
			Chat emptyChat = new Chat();
			emptyChat.speaker = Speaker.Master;
			emptyChat.key = "EmptyRoom_" + i;
			emptyChat.sheet = "Dungeons";
			emptyRoomChats.Add(emptyChat);
			i++;
			key = Language.Get("EmptyRoom_" + i, "Dungeons");
		}
	}
	
	void PopulateNextEventChats()
	{
		nextEventChats = new List<Chat>();
		int i = 1;
		string key = Language.Get("NextEvent_" + i, "Dungeons");
		while(key!= string.Empty)
		{
			if(key.Contains("#!#"))
				break;
			Chat emptyChat = new Chat();
			emptyChat.speaker = Speaker.Master;
			emptyChat.key = "NextEvent_" + i;
			emptyChat.sheet = "Dungeons";
			nextEventChats.Add(emptyChat);
			i++;
			key = Language.Get("NextEvent_" + i, "Dungeons");
		}
	}
	
	void PopulateMoveUpChats()
	{
		moveUpChats = new List<Chat>();
		int i = 1;
		string key = Language.Get("MoveUp_" + i, "Dungeons");
		while(key!= string.Empty)
		{
			if(key.Contains("#!#"))
				break;
			Chat emptyChat = new Chat();
			emptyChat.speaker = Speaker.Master;
			emptyChat.key = "MoveUp_" + i;
			emptyChat.sheet = "Dungeons";
			moveUpChats.Add(emptyChat);
			i++;
			key = Language.Get("MoveUp_" + i, "Dungeons");
		}
	}
	
	void PopulateMoveDownChats()
	{
		moveDownChats = new List<Chat>();
		int i = 1;
		string key = Language.Get("MoveDown_" + i, "Dungeons");
		while(key!= string.Empty)
		{
			if(key.Contains("#!#"))
				break;
			Chat emptyChat = new Chat();
			emptyChat.speaker = Speaker.Master;
			emptyChat.key = "MoveDown_" + i;
			emptyChat.sheet = "Dungeons";
			moveDownChats.Add(emptyChat);
			i++;
			key = Language.Get("MoveDown_" + i, "Dungeons");
		}
	}
	
	void PopulateBossRoomChats()
	{
		bossbattleChats = new List<Chat>();
		int i = 1;
		string key = Language.Get("BossRoom_" + i, "Dungeons");
		while(key!= string.Empty)
		{
			if(key.Contains("#!#"))
				break;
			Chat emptyChat = new Chat();
			emptyChat.speaker = Speaker.Master;
			emptyChat.key = "BossRoom_" + i;
			emptyChat.sheet = "Dungeons";
			bossbattleChats.Add(emptyChat);
			i++;
			key = Language.Get("BossRoom_" + i, "Dungeons");
		}
	}
	
	/// <summary>
	/// Tags are tested in this fixed order and the first match wins, so "[Gold][Item]" yields Gold.
	/// [Treasure] maps to Item as well. A string with no known tag, including an empty one, yields
	/// None.
	/// </summary>
	DungeonRewardType GetEventType(string eventstring)
	{
		if(eventstring.Contains("[Heal]"))
			return DungeonRewardType.Heal;
		if(eventstring.Contains("[HealEnergy]"))
			return DungeonRewardType.HealEnergy;
		if(eventstring.Contains("[Damage]"))
			return DungeonRewardType.Damage;
		if(eventstring.Contains("[DamageEnergy]"))
			return DungeonRewardType.DamageEnergy;
		if(eventstring.Contains("[XP]"))
			return DungeonRewardType.XP;
		if(eventstring.Contains("[Gold]"))
			return DungeonRewardType.Gold;
		if(eventstring.Contains("[Item]"))
			return DungeonRewardType.Item;
		if(eventstring.Contains("[ShowMap]"))
			return DungeonRewardType.ShowMap;
		if(eventstring.Contains("[Battle]"))
			return DungeonRewardType.Battle;
		if(eventstring.Contains("[Treasure]"))
			return DungeonRewardType.Item;
		if(eventstring.Contains("[RemoveTraps]"))
			return DungeonRewardType.RemoveTraps;
		if(eventstring.Contains("[ExitDungeon]"))
			return DungeonRewardType.ExitDungeon;
		if(eventstring.Contains("[Trap]"))
			return DungeonRewardType.Trap;
		return DungeonRewardType.None;
	}
	
	/// <summary>
	/// Each option i adds its key, not its text, to eventOptions. Its outcome lines
	/// keystring_Option_i_j are appended as sub-events to the event's flat dungeonEvents list.
	/// subEventCounts records how many outcomes each option added so the flat list can be split
	/// back up. For example, two outcomes for option 1 and one for option 2 give three sub-events
	/// and counts [2, 1].
	/// </summary>
	void PopulateOptionEvent(DungeonEvent tempEvent, string keystring, string sheetTitle = "Dungeons")
	{
		int i = 1;
		string key = Language.Get(keystring + "_Option_" + i, sheetTitle);
		while(key!= string.Empty)
		{
			if(key.Contains("#!#"))
				break;
			tempEvent.eventOptions.Add(keystring + "_Option_" + i);
			
			int j = 1;
			string subEvent = Language.Get(keystring + "_Option_" + i + "_" + j, sheetTitle);
			while(subEvent!= string.Empty)
			{
				if(subEvent.Contains("#!#"))
					break;
				string tempEventString = Language.Get(keystring + "_Option_" + i + "_" + j + "_Reward", sheetTitle);
				
				// Splitting on both bracket characters and dropping empty entries turns
				// "[Damage][10][2]" into ["Damage", "10", "2"], so eventAttribute1 is "10" and
				// eventAttribute2 is "2".
				List<string> splitString = new List<string>(tempEventString.Split("[]".ToCharArray(), StringSplitOptions.RemoveEmptyEntries));
				
				DungeonSubEvent tempSubEvent = new DungeonSubEvent();
				tempSubEvent.chats = new List<Chat>();
				Chat chat = new Chat();
				chat.sheet = sheetTitle;
				chat.key = keystring + "_Option_" + i + "_" + j;
				chat.speaker = Speaker.Master;
				tempSubEvent.chats.Add(chat);
				tempSubEvent.dungeonEventType = DungeonSubEventType.DungeonEvent;
				
				tempSubEvent.dungeonRewardType = GetEventType(tempEventString);
				// Trap rewards keep the whole raw reward string in eventAttribute1 instead of the
				// split parts.
				if(tempSubEvent.dungeonRewardType != DungeonRewardType.Trap){
					if(splitString.Count >= 2)//[SubEvent][Power]
						tempSubEvent.eventAttribute1 = splitString[1];
					if(splitString.Count >= 3)
						tempSubEvent.eventAttribute2 = splitString[2];
				}else {
					tempSubEvent.eventAttribute1 = tempEventString;
				}
				
				tempEvent.dungeonEvents.Add(tempSubEvent);
				j++;
								
				subEvent = Language.Get(keystring + "_Option_" + i + "_" + j, sheetTitle);
			}
			// After either loop exit, j is one past the last outcome added, so j - 1 is the
			// outcome count, and it is 0 when the first outcome is missing.
			tempEvent.subEventCounts.Add(j - 1);
			i++;
			
			key = Language.Get(keystring + "_Option_" + i, sheetTitle);
		}
	}
	
	/// <summary>
	/// Parses the same key layout as PopulateOptionEvent and fills the same fields. The only
	/// difference is the event type, which the caller sets before calling.
	/// </summary>
	void PopulateMultilineOptionEvent(DungeonEvent tempEvent, string keystring, string sheetTitle = "Dungeons")
	{
		int i = 1;
		string key = Language.Get(keystring + "_Option_" + i, sheetTitle);
		while(key!= string.Empty)
		{
			if(key.Contains("#!#"))
				break;
			tempEvent.eventOptions.Add(keystring + "_Option_" + i);
			
			int j = 1;
			string subEvent = Language.Get(keystring + "_Option_" + i + "_" + j, sheetTitle);
			while(subEvent!= string.Empty)
			{
				if(subEvent.Contains("#!#"))
					break;
				string tempEventString = Language.Get(keystring + "_Option_" + i + "_" + j + "_Reward", sheetTitle);
				
				List<string> splitString = new List<string>(tempEventString.Split("[]".ToCharArray(), StringSplitOptions.RemoveEmptyEntries));
				
				DungeonSubEvent tempSubEvent = new DungeonSubEvent();
				tempSubEvent.chats = new List<Chat>();
				Chat chat = new Chat();
				chat.sheet = sheetTitle;
				chat.key = keystring + "_Option_" + i + "_" + j;
				chat.speaker = Speaker.Master;
				tempSubEvent.chats.Add(chat);
				tempSubEvent.dungeonEventType = DungeonSubEventType.DungeonEvent;
				
				tempSubEvent.dungeonRewardType = GetEventType(tempEventString);
				if(tempSubEvent.dungeonRewardType != DungeonRewardType.Trap){
					if(splitString.Count >= 2)//[SubEvent][Power]
						tempSubEvent.eventAttribute1 = splitString[1];
					if(splitString.Count >= 3)
						tempSubEvent.eventAttribute2 = splitString[2];
				}else {
					tempSubEvent.eventAttribute1 = tempEventString;
				}
				tempEvent.dungeonEvents.Add(tempSubEvent);
				j++;
				
				subEvent = Language.Get(keystring + "_Option_" + i + "_" + j, sheetTitle);
			}
			tempEvent.subEventCounts.Add(j - 1);
			i++;
			
			key = Language.Get(keystring + "_Option_" + i, sheetTitle);
		}
	}
	
	/// <summary>
	/// The tagged line itself must hold at least three bracketed parts: its second and third parts
	/// become the two entries added to eventOptions. Success outcomes are appended first and
	/// failure outcomes after them, and subEventCounts gets the success count and then the failure
	/// count. Unlike the option parsers, Trap rewards here get no special handling.
	/// </summary>
	void PopulateRollEvent(DungeonEvent tempEvent, string keystring, string sheetTitle = "Dungeons")
	{
		const string separator = "[]";
		string intValues = Language.Get(keystring, sheetTitle);
		List<string> splitBrackets = new List<string>(intValues.Split(separator.ToCharArray(), StringSplitOptions.RemoveEmptyEntries));
		tempEvent.eventOptions.Add(splitBrackets[1]);
		tempEvent.eventOptions.Add(splitBrackets[2]);
		
		int j = 1;
		string subEvent = Language.Get(keystring + "_Roll_Success_" + j, sheetTitle);
		while(subEvent!= string.Empty)
		{
			if(subEvent.Contains("#!#"))
				break;
			string tempEventString = Language.Get(keystring + "_Roll_Success_" + j + "_Reward", sheetTitle);
			
			splitBrackets = new List<string>(tempEventString.Split("[]".ToCharArray(), StringSplitOptions.RemoveEmptyEntries));
			
			DungeonSubEvent tempSubEvent = new DungeonSubEvent();
			tempSubEvent.chats = new List<Chat>();
			Chat chat = new Chat();
			chat.key = keystring + "_Roll_Success_" + j;
			chat.sheet = sheetTitle;
			chat.speaker = Speaker.Master;
			tempSubEvent.chats.Add(chat);
			tempSubEvent.dungeonEventType = DungeonSubEventType.DungeonEvent;
			
			tempSubEvent.dungeonRewardType = GetEventType(tempEventString);
			if(splitBrackets.Count >= 2)//[SubEvent][Power]
			tempSubEvent.eventAttribute1 = splitBrackets[1];
			if(splitBrackets.Count >= 3)
			tempSubEvent.eventAttribute2 = splitBrackets[2];
			
			tempEvent.dungeonEvents.Add(tempSubEvent);
			j++;
			
			subEvent = Language.Get(keystring + "_Roll_Success_" + j, sheetTitle);
		}
		// This count separates the success outcomes from the failure outcomes in the shared
		// dungeonEvents list.
		tempEvent.subEventCounts.Add(j - 1);
		
		j = 1;
		subEvent = Language.Get(keystring + "_Roll_Failed_" + j, sheetTitle);
		while(subEvent!= string.Empty)
		{
			if(subEvent.Contains("#!#"))
				break;
			string tempEventString = Language.Get(keystring + "_Roll_Failed_" + j + "_Reward", sheetTitle);
			
			splitBrackets = new List<string>(tempEventString.Split("[]".ToCharArray(), StringSplitOptions.RemoveEmptyEntries));
			
			DungeonSubEvent tempSubEvent = new DungeonSubEvent();
			tempSubEvent.chats = new List<Chat>();
			Chat chat = new Chat();
			chat.sheet = sheetTitle;
			chat.key = keystring + "_Roll_Failed_" + j;
			chat.speaker = Speaker.Master;
			tempSubEvent.chats.Add(chat);
			tempSubEvent.dungeonEventType = DungeonSubEventType.DungeonEvent;
			
			tempSubEvent.dungeonRewardType = GetEventType(tempEventString);
			if(splitBrackets.Count >= 2)//[SubEvent][Power]
			tempSubEvent.eventAttribute1 = splitBrackets[1];
			if(splitBrackets.Count >= 3)
			tempSubEvent.eventAttribute2 = splitBrackets[2];
			
			tempEvent.dungeonEvents.Add(tempSubEvent);
			j++;
			
			subEvent = Language.Get(keystring + "_Roll_Failed_" + j, sheetTitle);
		}
		tempEvent.subEventCounts.Add(j - 1);
	}
	
	/// <summary>
	/// Outcome lines are keystring_j, read directly under the tagged line's key. The method adds
	/// nothing to eventOptions or subEventCounts, so every sub-event it appends belongs to the one
	/// random pool. Trap rewards get no special handling here either.
	/// </summary>
	void PopulateRandomRollEvent(DungeonEvent tempEvent, string keystring, string sheetTitle="Dungeons")
	{
		int j = 1;
		string subEvent = Language.Get(keystring + "_" + j, sheetTitle);
		while(subEvent!= string.Empty)
		{
			if(subEvent.Contains("#!#"))
				break;
			string tempEventString = Language.Get(keystring + "_" + j + "_Reward", sheetTitle);
			
			List<string> splitBrackets = new List<string>(tempEventString.Split("[]".ToCharArray(), StringSplitOptions.RemoveEmptyEntries));
			
			DungeonSubEvent tempSubEvent = new DungeonSubEvent();
			tempSubEvent.chats = new List<Chat>();
			Chat chat = new Chat();
			chat.key = keystring + "_" + j;
			chat.sheet = sheetTitle;
			chat.speaker = Speaker.Master;
			tempSubEvent.chats.Add(chat);
			tempSubEvent.dungeonEventType = DungeonSubEventType.DungeonEvent;
			
			tempSubEvent.dungeonRewardType = GetEventType(tempEventString);
			if(splitBrackets.Count >= 2)//[SubEvent][Power]
			tempSubEvent.eventAttribute1 = splitBrackets[1];
			if(splitBrackets.Count >= 3)
			tempSubEvent.eventAttribute2 = splitBrackets[2];
			
			tempEvent.dungeonEvents.Add(tempSubEvent);
			j++;
			
			subEvent = Language.Get(keystring + "_" + j, sheetTitle);
		}
	}
}
