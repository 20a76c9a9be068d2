/*
 * Keeps per-monster kill and experience records for the campaign in a lazily created singleton.
 * Construction merges saved entries with the known monster types, then subscribes to the kill
 * event, so each kill raises an entry's count and writes the whole list back to the campaign save
 * on disk. The entry levels derived from these records decide which monster details are revealed
 * and feed two combat bonuses. Load replaces the instance and disposes the old one first, so only
 * one handler stays subscribed.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public sealed class MonsterManual : IDisposable
{
	/// <summary>
	/// Saved entries are added first, so a library monster whose name already has a saved entry is
	/// skipped and keeps its saved kills and experience; PlayerSummon types get no new entry here.
	/// </summary>
	private MonsterManual()
	{
		this._monsterList = new List<MonsterManualEntry>();
		if (SaveManager.Instance.CampaignSave.MonsterManualEntries != null)
		{
			foreach (SaveData.MonsterEntry entry in SaveManager.Instance.CampaignSave.MonsterManualEntries)
			{
				this._monsterList.Add(new MonsterManualEntry(entry));
			}
		}
		using (List<Character>.Enumerator enumerator2 = GameLibrary.Instance.monstersTypes.GetEnumerator())
		{
			while (enumerator2.MoveNext())
			{
				Character monster = enumerator2.Current;
				if (!(monster is PlayerSummon))
				{
					if (this._monsterList.Find((MonsterManualEntry X) => X.SimpleName == monster.name) == null)
					{
						this._monsterList.Add(new MonsterManualEntry(monster));
					}
				}
			}
		}
		StatsCenter.KilledMonsterEvent += this.IncrementKillCount;
	}

	public static MonsterManual Instance
	{
		get
		{
			if (MonsterManual._instance == null)
			{
				MonsterManual.Load();
			}
			return MonsterManual._instance;
		}
	}

	public bool Unlocked { get; private set; }

	public void Dispose()
	{
		StatsCenter.KilledMonsterEvent -= this.IncrementKillCount;
		this.Unlocked = false;
	}

	/// <summary>
	/// Replaces every entry with a fresh zero-count one for each library monster type and saves at
	/// once, overwriting the stored records.
	/// </summary>
	public void ResetRecords()
	{
		this._monsterList = new List<MonsterManualEntry>();
		foreach (Character monster in GameLibrary.Instance.monstersTypes)
		{
			this._monsterList.Add(new MonsterManualEntry(monster));
		}
		this.Save();
	}

	/// <summary>
	/// Disposing the previous instance removes its kill handler before the new one subscribes;
	/// without this, both instances would count each kill. Unlocked starts true when any entry
	/// already has a kill.
	/// </summary>
	public static void Load()
	{
		if (MonsterManual._instance != null)
		{
			MonsterManual._instance.Dispose();
		}
		MonsterManual._instance = new MonsterManual();
		if (MonsterManual._instance._monsterList.Find((MonsterManualEntry x) => x.KillCount > 0) != null)
		{
			MonsterManual._instance.Unlocked = true;
		}
	}

	/// <summary>
	/// Kill event handler. A null entry, as when no entry matches the monster's name, is ignored.
	/// The first counted kill unlocks the manual and refreshes the status bar buttons.
	/// </summary>
	private void IncrementKillCount(MonsterManualEntry info, int count)
	{
		if (info == null)
		{
			return;
		}
		info.KillCount += count;
		this.Save();
		if (!this.Unlocked)
		{
			this.Unlocked = true;
			StatusBar.Instance.UpdateButtons();
		}
	}

	private void DecrementKillCount(MonsterManualEntry info, int count)
	{
		if (info == null)
		{
			return;
		}
		info.KillCount -= count;
		this.Save();
	}

	/// <summary>
	/// Rebuilds the saved list from every entry and writes the campaign to disk, so each change to
	/// a kill count costs a full save.
	/// </summary>
	public void Save()
	{
		List<SaveData.MonsterEntry> list = new List<SaveData.MonsterEntry>(this._monsterList.Count);
		foreach (MonsterManualEntry monsterManualEntry in this._monsterList)
		{
			SaveData.MonsterEntry item = new SaveData.MonsterEntry
			{
				Name = monsterManualEntry.SimpleName,
				KillCount = monsterManualEntry.KillCount,
				Experience = monsterManualEntry.Experience
			};
			list.Add(item);
		}
		SaveManager.Instance.CampaignSave.MonsterManualEntries = list;
		SaveManager.Instance.SaveCampaignToDisk(false);
	}

	/// <summary>
	/// Returns the entry level, 0 to 7, as bonus damage, or 0 for a monster with no entry.
	/// </summary>
	public int GetBookwormBonusDamage(Character monster)
	{
		MonsterManualEntry monsterInfo = this.GetMonsterInfo(monster.name);
		return (monsterInfo != null) ? monsterInfo.EntryLevel : 0;
	}

	public int GetSoftSpotBonus(Character monster)
	{
		MonsterManualEntry monsterInfo = this.GetMonsterInfo(monster.name);
		// Only a fully levelled entry, at level 7, grants the bonus of 2.
		if (monsterInfo != null && monsterInfo.EntryLevel == 7)
		{
			return 2;
		}
		return 0;
	}

	public void IncrementKillCount(Character monster)
	{
		this.IncrementKillCountCheat(monster, 1);
	}

	public void IncrementKillCountCheat(Character monster, int count = 1)
	{
		// Only MonsterCharacter instances are counted; anything else just logs an error.
		if (monster is MonsterCharacter)
		{
			this.IncrementKillCount(this.GetMonsterInfo(monster.name), count);
		}
		else
		{
			Debug.LogError("Not a monster, won't increment anything.");
		}
	}

	public void DecrementKillCountCheat(Character monster, int count = 1)
	{
		if (monster is MonsterCharacter)
		{
			this.DecrementKillCount(this.GetMonsterInfo(monster.name), count);
		}
		else
		{
			Debug.LogError("Not a monster, won't increment anything.");
		}
	}

	/// <summary>
	/// Collects the reveal lists from the given level down to 0, so revealed details accumulate:
	/// level 2 yields Damage plus the level 1 and level 0 details. A level above 7 has no list, and
	/// the dictionary lookup throws.
	/// </summary>
	public List<MonsterManual.RevealableInformation> GetRevealedInformation(int level)
	{
		List<MonsterManual.RevealableInformation> list = new List<MonsterManual.RevealableInformation>();
		for (int i = level; i > -1; i--)
		{
			list.AddRange(this._revealByLevelList[i]);
		}
		return list;
	}

	public MonsterManualEntry GetMonsterInfo(string monsterName)
	{
		return this._monsterList.Find((MonsterManualEntry x) => x.SimpleName == monsterName);
	}

	/// <summary>
	/// Total experience needed for each entry level. Each step is one larger than the last, so 10
	/// total experience reaches level 4 and 28 reaches the top level, 7.
	/// </summary>
	public static readonly Dictionary<int, int> LevelXpLimits = new Dictionary<int, int>
	{
		{
			0,
			0
		},
		{
			1,
			1
		},
		{
			2,
			3
		},
		{
			3,
			6
		},
		{
			4,
			10
		},
		{
			5,
			15
		},
		{
			6,
			21
		},
		{
			7,
			28
		}
	};

	private static MonsterManual _instance = null;

	private Dictionary<int, MonsterManual.RevealableInformation[]> _revealByLevelList = new Dictionary<int, MonsterManual.RevealableInformation[]>
	{
		{
			0,
			new MonsterManual.RevealableInformation[]
			{
				MonsterManual.RevealableInformation.Name,
				MonsterManual.RevealableInformation.Size,
				MonsterManual.RevealableInformation.Picture,
				MonsterManual.RevealableInformation.Level
			}
		},
		{
			1,
			new MonsterManual.RevealableInformation[]
			{
				MonsterManual.RevealableInformation.Description,
				MonsterManual.RevealableInformation.Health
			}
		},
		{
			2,
			new MonsterManual.RevealableInformation[]
			{
				MonsterManual.RevealableInformation.Damage
			}
		},
		{
			3,
			new MonsterManual.RevealableInformation[]
			{
				MonsterManual.RevealableInformation.Critical,
				MonsterManual.RevealableInformation.DamageResistance
			}
		},
		{
			4,
			new MonsterManual.RevealableInformation[]
			{
				MonsterManual.RevealableInformation.HighestAttribute,
				MonsterManual.RevealableInformation.CriticalEffects
			}
		},
		{
			5,
			new MonsterManual.RevealableInformation[]
			{
				MonsterManual.RevealableInformation.AverageAttribute,
				MonsterManual.RevealableInformation.SpecialAbilities
			}
		},
		{
			6,
			new MonsterManual.RevealableInformation[]
			{
				MonsterManual.RevealableInformation.LowestAttribute,
				MonsterManual.RevealableInformation.Vulnerabilities
			}
		},
		{
			7,
			new MonsterManual.RevealableInformation[]
			{
				MonsterManual.RevealableInformation.SoftSpot
			}
		}
	};

	private List<MonsterManualEntry> _monsterList;

	public enum RevealableInformation
	{
		Name,
		Size,
		Picture,
		Level,
		Description,
		Health,
		Energy,
		Damage,
		HighestAttribute,
		CriticalEffects,
		AverageAttribute,
		DamageResistance,
		LowestAttribute,
		SpecialAbilities,
		SoftSpot,
		Critical,
		Vulnerabilities
	}
}
