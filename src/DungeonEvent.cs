using System;
using System.Collections.Generic;
using SimpleJSON;

[System.Serializable]
public class DungeonSubEvent
{
	public DungeonSubEventType dungeonEventType;
	public DungeonRewardType dungeonRewardType;

	public string eventAttribute1;	// only set if eventType is Battle or Challenge (Enemy id) or to indicate what is being stolen
	public string eventAttribute2;  // 2nd reward type

	/// <summary>
	/// If EventType is battle, this will be the predialogue
	/// If EventType is challenge, this will be the challenge description
	/// If EventType is Character, this will be the introduction
	/// Everytime the user clicks on the map at the character event location, it will consume the first Chat
	/// </summary>
	public List<Chat> chats;

	public DungeonSubEvent()
	{
		chats = new List<Chat>();
	}

	public bool HasReward
	{
		get { return(dungeonRewardType != DungeonRewardType.None); }
	}

	/// <summary>
	/// Chats are deep-copied through Chat.Clone, so editing the copy's list leaves the original
	/// list untouched. Enums and strings are copied by assignment.
	/// </summary>
	public DungeonSubEvent Clone()
	{
		DungeonSubEvent newSubEvent = new DungeonSubEvent();
		newSubEvent.dungeonEventType = this.dungeonEventType;
		newSubEvent.dungeonRewardType = this.dungeonRewardType;
		newSubEvent.eventAttribute1 = this.eventAttribute1;
		newSubEvent.eventAttribute2 = this.eventAttribute2;
		foreach (Chat chat in this.chats)
		{
			newSubEvent.chats.Add(chat.Clone());
		}
		return newSubEvent;
	}
}

//For each tap on dungeon...
[System.Serializable]
public class DungeonEvent
{
	public DungeonEventType dungeonEventType;
	// if EventType = combat, eventChats[0] - predialogue, eventChats[1] - prepoints, eventChats[2] - win, eventChats[3] - lose, eventChats[4] - postdialogue, if last random dung - final battle dialogue, wave battle dialogue
	// if EventType = challenge, playerstatistictype, challenge descriptions, stat required desc, randomx(success responses), x (fail response)
	// if EventType = treasure, treasure chests
	// if EventType = boss, random 2 (win, lose, dialogue more than 2 = last boss victory/defeat)
	// if EventType = initiation, random 2 (win, lose,)
	// if Alllies unlock through Dungeon, victory dialogue, end dialogue
	// if evaliltype = loot equip, max 3 options, last option retreat
	// if equiptype = rarity
	// if CHALLENGE_HELP_WITH_CHECK type (def at 19) = [description text] for first one, for the failures just replace the text with the subsequent statements 
	public List<DungeonSubEvent> dungeonEvents;

	//more than 2 dungeon events e.g. 2 monster fights for 1 enemy character, need to have multiple chat groups
	public List<Chat> eventChats;

	/// <summary>
	/// Each inner list is one group of chats, and one group is picked at random.
	/// </summary>
	public List<List<Chat>> randomizedEventChats;
	public List<String> eventOptions;

	public List<int> subEventCounts;

	public DRESource source;

	public string stacked;

	public List<List<Chat>> battleChats;

	/// <summary>
	/// -1 by default. Clone carries the value over unchanged.
	/// </summary>
	public int DECID = -1;


	/// <summary>
	/// Lists start empty so Clone can add to the new event's lists directly.
	/// </summary>
	public DungeonEvent()
	{
		dungeonEvents = new List<DungeonSubEvent>();
		eventChats = new List<Chat>();
		randomizedEventChats = new List<List<Chat>>();
		eventOptions = new List<string>();
		subEventCounts = new List<int>();
	}

	public bool HasChat 
	{
		get 
		{
			// This is also false when eventChats was set to null after construction, not only when
			// it is empty.
			return (eventChats != null && eventChats.Count > 0);
		}
	}

	/// <summary>
	/// Sub-events, chats and every randomized chat group are cloned. Options and counts go into
	/// fresh lists. source and stacked are assigned directly.
	/// </summary>
	public DungeonEvent Clone()
	{
		var newEvent = new DungeonEvent();
		newEvent.dungeonEventType = dungeonEventType;

		foreach (DungeonSubEvent subEvent in this.dungeonEvents)
		{
			newEvent.dungeonEvents.Add(subEvent.Clone());
		}

		foreach (Chat chat in this.eventChats)
		{
			newEvent.eventChats.Add(chat.Clone());
		}

		// Inner lists are rebuilt here. Adding obj itself would let the original and the copy
		// share one chat group.
		this.randomizedEventChats.ForEach((obj)=>
		                                  {
			                                  var newChat = new List<Chat>();
			                                  foreach (Chat chat in obj)
			                                  {
				                                  newChat.Add(chat.Clone());
			                                  }
			                                  newEvent.randomizedEventChats.Add(newChat); 
		                                  });
		foreach (string op in eventOptions)
		{
			newEvent.eventOptions.Add(op);
		}

		foreach (int subEventCount in subEventCounts)
		{
			newEvent.subEventCounts.Add(subEventCount);
		}

		newEvent.DECID = DECID;
		newEvent.source = source;
		newEvent.stacked = stacked;
		if (battleChats != null)
			newEvent.battleChats = battleChats.ConvertAll(group => group.ConvertAll(chat => chat.Clone()));

		return newEvent;
	}
}
