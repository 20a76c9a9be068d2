/*
 * Holds one campaign's data: its name, price, start, default and game-over places, quests, places
 * and secret encounters.
 */
using UnityEngine;
using System.Collections.Generic;

public class Campaign : MonoBehaviour
{
	public string campaignName;
	public string description;
	public string sprite;
	public int price;

	public string initialPlace;
	public string defaultPlace;
	public Quest initialQuest;
	public Quest endQuest;
	public string gameOverPlace;
	public List<Quest> quests;
	public List<Place> places;
	public List<SecretEncounter> secretEncounters;
}
