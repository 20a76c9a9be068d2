/*
 * Tracks one monster's kill count and bonus experience, and derives an entry level from their sum
 * using the manual's level thresholds. Changing the kill count may add bonus experience, and it
 * re-checks the level once the next threshold is reached.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MonsterManualEntry
{
	public MonsterManualEntry(Character monster)
	{
		this.SimpleName = monster.name;
		this.UpdateLevel();
	}

	/// <summary>
	/// KillCount is set before Experience so that the saved experience replaces any bonus the
	/// KillCount setter adds while restoring the count.
	/// </summary>
	public MonsterManualEntry(SaveData.MonsterEntry entry)
	{
		this.SimpleName = entry.Name;
		this.KillCount = entry.KillCount;
		this.Experience = entry.Experience;
		this.UpdateLevel();
	}

	public string SimpleName { get; set; }

	public int KillCount
	{
		get
		{
			return this._kills;
		}
		set
		{
			// With a bonus of 2, raising kills from 3 to 4 adds 2 experience, so total experience
			// grows by 3.
			int killCount = value - this._kills;
			this._kills = value;
			int bestiaryXpBonus = GameManager.Instance.BestiaryXpBonus;
			if (bestiaryXpBonus > 0)
			{
				this.Experience += killCount * bestiaryXpBonus;
			}
			this.UpdateExperience();
		}
	}

	public int Experience { get; set; }

	public int TotalExperience
	{
		get
		{
			return this._kills + this.Experience;
		}
	}

	public MonsterCharacter Monster
	{
		get
		{
			return GameLibrary.Instance.GetMonster(this.SimpleName) as MonsterCharacter;
		}
	}

	public int EntryLevel
	{
		get
		{
			if (this._level == -1)
			{
				this.UpdateLevel();
			}
			return this._level;
		}
	}

	/// <summary>
	/// Fraction of the way through the current level: a total of 8 at level 3 (threshold 6),
	/// heading for level 4 (threshold 10), gives 0.5. Returns -1 at the top level.
	/// </summary>
	public float Progress
	{
		get
		{
			if (this._nextLevelAt == -1)
			{
				return -1f;
			}
			return (float)(this.TotalExperience - this._previousLevelAt) / (float)(this._nextLevelAt - this._previousLevelAt);
		}
	}

	public override string ToString()
	{
		return string.Format("{0}:{1}:{2}|", this.SimpleName, this.KillCount, this.Experience);
	}

	/// <summary>
	/// Only moves the level up when the next threshold is reached; at the top level, marked by -1,
	/// nothing changes.
	/// </summary>
	private void UpdateExperience()
	{
		if (this._nextLevelAt > -1 && this.TotalExperience >= this._nextLevelAt)
		{
			this.UpdateLevel();
		}
	}

	private void UpdateLevel()
	{
		Dictionary<int, int> levelXpLimits = MonsterManual.LevelXpLimits;
		int count = levelXpLimits.Count;
		for (int i = count - 1; i > -1; i--)
		{
			if (this.TotalExperience >= levelXpLimits[i])
			{
				this._level = i;
				this._previousLevelAt = levelXpLimits[i];
				if (this._level < count - 1)
				{
					this._nextLevelAt = levelXpLimits[i + 1];
				}
				else
				{
					this._nextLevelAt = -1;
				}
				return;
			}
		}
	}

	public float OverAllProgress()
	{
		Dictionary<int, int> levelXpLimits = MonsterManual.LevelXpLimits;
		return Mathf.Clamp((float)this.TotalExperience / (float)levelXpLimits[7], 0f, 1f);
	}

	private int _previousLevelAt;

	private int _nextLevelAt;

	private int _kills;

	private int _level = -1;
}
