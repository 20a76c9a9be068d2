/*
 * Maps a DLC entry's unlock source to one of GameManager's unlock flags, and holds the quests,
 * places, secret encounters and player types, races and classes that come with that entry.
 */
using System.Collections.Generic;
using UnityEngine;

public class DLC : MonoBehaviour
{
	/// <summary>
	/// Each value selects which GameManager flag Unlocked reads.
	/// </summary>
	public enum UnlockType : int
	{
		DDE = 0,
		EXP1 = 1,
		EXP2 = 2,
		EXP3 = 3
	}

	public UnlockType unlockedVia;

	public List<Quest> quests = new List<Quest>();

	public List<Place> places = new List<Place>();

	public List<SecretEncounter> secretEncounters = new List<SecretEncounter>();

	public List<Character> playersTypes = new List<Character>();

	public List<CharacterRace> playersRaces = new List<CharacterRace>();

	public List<CharacterClass> playersClasses = new List<CharacterClass>();

	/// <summary>
	/// Unlocked is false when GameManager.Instance is missing or destroyed, since the casts make
	/// the comparison use Unity's null check. It is also false when unlockedVia holds a value other
	/// than the four listed.
	/// </summary>
	public bool Unlocked
	{
		get
		{
			if (unlockedVia == UnlockType.DDE && (UnityEngine.Object)GameManager.Instance != (UnityEngine.Object)null)
			{
				return GameManager.Instance.IsDDELocationUnlocked;
			}
			if (unlockedVia == UnlockType.EXP1 && (UnityEngine.Object)GameManager.Instance != (UnityEngine.Object)null)
			{
				return GameManager.Instance.IsExpansion1Unlocked;
			}
			if (unlockedVia == UnlockType.EXP2 && (UnityEngine.Object)GameManager.Instance != (UnityEngine.Object)null)
			{
				return GameManager.Instance.IsExpansion2Unlocked;
			}
			if (unlockedVia == UnlockType.EXP3 && (UnityEngine.Object)GameManager.Instance != (UnityEngine.Object)null)
			{
				return GameManager.Instance.IsExpansion3Unlocked;
			}
			return false;
		}
	}
}
