/*
 * Collects game content set up in the Inspector (campaigns, monster and player types, races,
 * classes, items, conditions and DLCs) and serves name-based lookups over it. Awake sorts items
 * and monsters, builds name-keyed dictionaries and initializes each monster and player type, so
 * lookups through Instance are valid only after it runs. The place, quest and secret-encounter
 * queries rebuild a list on each call from a campaign plus every unlocked DLC. Most of these
 * queries also read GameManager.Instance.currentCampaign. Misses are handled per method: some
 * return null, and others return a fallback entry.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml.Serialization;

public class GameLibrary : MonoBehaviour {

	private static GameLibrary instance;
	public List<Campaign> campaigns;
	public List<Character> monstersTypes;
	public Dictionary<string, Character> dicMonster;
	public List<Character> playersTypes;
	public List<CharacterRace> playersRaces;
	public List<CharacterClass> playersClass;
	public List<Item> items;
	public List<Condition> conditions;

	public Dictionary<string, Place> dicPlace;
	public Dictionary<string, Item> dicItem;
	public Dictionary<string, CharmStone> dicItemPrefixes;

	private Dictionary<string, string> questTexts;
	public bool isLoadingQuestsTexts;

	public GameObject paradoxLoginPopupPrefab;
	public GameObject paradoxRegisterPopupPrefab;

	public List<DLC> DLCs;

	public static GameLibrary Instance { get {return instance; } }

	/// <summary>
	/// If GameManager.Instance is null, this returns an empty list. A missing current campaign
	/// falls back to campaigns[0], which needs at least one campaign. GetPlace can read this
	/// property twice per call, and each read allocates and fills a new list.
	/// </summary>
	public List<Place> places
	{
		get {
			List<Place> places = new List<Place> ();
			if (GameManager.Instance != null) {
				if (GameManager.Instance.currentCampaign != null) {
					places.AddRange (GameManager.Instance.currentCampaign.places);
				} else {
					places.AddRange(Instance.campaigns[0].places);
				}
				foreach (DLC dlc in DLCs) {
					if (dlc.Unlocked) {
						places.AddRange (dlc.places);
					}
				}
			}
			return places;
		}
	}

	void Awake () {
		instance = this;
		// Items are sorted by ascending Price, and the dictionary then keeps the first item for
		// each name. With two "Sword" items priced 50 and 20, the one priced 20 sorts first and is
		// kept.
		items.Sort (delegate(Item x, Item y) {return x.Price - y.Price;});
		dicItem = new Dictionary<string, Item> ();
		foreach (Item item in items) {
			if (!dicItem.ContainsKey (item.name)) {
				dicItem.Add (item.name, item);
			}
		}

		dicMonster = new Dictionary<string, Character> ();
		monstersTypes.Sort (delegate(Character m1, Character m2) {return m1.Level - m2.Level;});
		foreach (Character monster in monstersTypes) {
			monster.Initialize();
			// Unlike items, a repeated monster name makes Dictionary.Add throw an
			// ArgumentException.
			dicMonster.Add (monster.name, monster);
		}
		foreach (Character player in playersTypes) {
			player.Initialize();
		}
	}
	
	/// <summary>
	/// This is an exact, case-sensitive linear search. On a miss with returnDefaultIfNull set, the
	/// result is the place named Place_SpawnPointVillage, or null if that place is not in the list
	/// either.
	/// </summary>
	public Place GetPlace (string name, bool returnDefaultIfNull = false) {
		Place place = places.Find (delegate(Place obj) {return obj.name == name;});
		if (place != null) {
			return place;
		}
		Debug.LogWarning ("PLACE NOT FOUND! " + name);
		if (returnDefaultIfNull) {
			return places.Find (delegate(Place obj) {return obj.name == "Place_SpawnPointVillage";});
		} else {
			return null;
		}
	}

	public bool PlaceIsValid(string name) {
		Place place = places.Find (delegate(Place obj) {return obj.name == name;});
		return place != null;
	}

	/// <summary>
	/// Both miss paths log a warning. By default a miss returns the "Lettuce" item as a
	/// placeholder, and the indexer throws KeyNotFoundException if no item has that name.
	/// </summary>
	public Item GetItem (string name, bool doNotReturnPlaceHolder = false) {
		if (dicItem.ContainsKey (name)) {
			return dicItem[name];
		} else if (doNotReturnPlaceHolder) {
			Debug.LogWarning ("ITEM NOT FOUND! " + name);
			return null;
		} else {
			Debug.LogWarning ("ITEM NOT FOUND! " + name);
			return dicItem["Lettuce"];
		}
	}

	public Character GetMonster (string name) {
		foreach (KeyValuePair<string, Character> item in dicMonster) {
			// The match is case-insensitive against either the dictionary key or spriteName, and
			// the first match in enumeration order wins. A null name throws here.
			if (item.Key.ToLower() == name.ToLower() || item.Value.spriteName.ToLower() == name.ToLower()) {
				return item.Value;
			}
		}
		Debug.LogWarning ("MONSTER NOT FOUND! " + name);
		return null;
	}
	
	public Character GetPlayerByName (string name) {
		Character character = playersTypes.Find (delegate(Character obj) {return obj.name == name;});
		if (character != null) {
			return character;
		} else {
			// Unlike GetPlace, an unknown name does not yield null here. The class and race
			// lookups below follow the same fallback.
			return playersTypes.GetRandomItem();
		}
	}
	
	public CharacterClass GetClassByName (string name) {
		CharacterClass characterClass = playersClass.Find (delegate(CharacterClass c) {return c.name == name;});
		if (characterClass != null) {
			return characterClass;
		} else {
			return playersClass.GetRandomItem();
		}
	}
	
	public CharacterRace GetRaceByName (string name) {
		CharacterRace raceClass = playersRaces.Find (delegate(CharacterRace obj) {return obj.name == name;});
		if (raceClass != null) {
			return raceClass;
		} else {
			return playersRaces.GetRandomItem();
		}
	}

	public List<Quest> GetAllQuests() {
		List<Quest> quests = new List<Quest> ();
		// This always starts from campaigns[0], while GetQuest uses the current campaign.
		// Duplicate quests are not removed.
		quests.AddRange (Instance.campaigns [0].quests);
		foreach (DLC dlc in DLCs) {
			if (dlc.Unlocked) {
				quests.AddRange (dlc.quests);
			}
		}
		return quests;
	}

	public Quest GetQuest (string name) {
		List<Quest> quests = new List<Quest> ();
		// This requires GameManager.Instance and its currentCampaign to be non-null. If no quest
		// has the given name, Find returns null.
		quests.AddRange (GameManager.Instance.currentCampaign.quests);
		foreach (DLC dlc in DLCs) {
			if (dlc.Unlocked) {
				quests.AddRange (dlc.quests);
			}
		}
		return quests.Find (delegate(Quest obj) {return obj.name == name;});
	}

	public List<SecretEncounter> SecretEncounters {get{
			List<SecretEncounter> ses = new List<SecretEncounter>();
			ses.AddRange(GameManager.Instance.currentCampaign.secretEncounters);
			foreach(DLC dlc in DLCs){
				if (dlc.Unlocked) {
					ses.AddRange (dlc.secretEncounters);
				}
			}
			return ses;
		}}

	public SecretEncounter GetSecretEncounter(string name){
		// Encounters are matched on QuestNameId() rather than their name. The first match is
		// returned, or null if none.
		return SecretEncounters.Find( X => X.QuestNameId() == name);
	}
}
