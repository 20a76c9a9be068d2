/*
 * Builds display text for one monster's manual page, hiding each detail as "???" until the entry
 * level reveals it. The constructor creates a temporary initialized copy of the monster to read
 * its stats, skills and conditions, fills the string properties and the ability list, then
 * destroys the copy. The three attributes are sorted once into highest, average and lowest slots,
 * and the Body, Mind and Senses getters look up their slot and its reveal flag when read.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class MonsterManualPage
{
	private const string __AttrKey_Body = "body";

	private const string __AttrKey_Mind = "mind";

	private const string __AttrKey_Senses = "senses";

	/// <summary>
	/// Placeholder for any hidden value; AbilityEntry also uses it for unrevealed abilities.
	/// </summary>
	public static readonly string __Unrevealed = "???";

	public MonsterManualPage(string name)
	{
		MonsterManualEntry monsterInfo = MonsterManual.Instance.GetMonsterInfo(name);
		// For a name with no manual entry, every property stays at its default, which leaves the
		// strings and the ability list null.
		if (monsterInfo != null)
		{
			// A temporary copy of the monster prefab, parented to the combat effects panel and
			// initialized before its stats are read; it is destroyed at the end.
			MonsterCharacter monsterCharacter = monsterInfo.Monster.gameObject.Instantiate<MonsterCharacter>(ScreenHelper.Instance.GetScreen("Panel-CombatEffects").transform, Vector3.zero);
			monsterCharacter.name = name;
			monsterCharacter.InitializeMonster();
			List<MonsterManual.RevealableInformation> revealedInformation = MonsterManual.Instance.GetRevealedInformation(monsterInfo.EntryLevel);
			this.KillCount = monsterInfo.KillCount;
			this.LevelProgress = monsterInfo.OverAllProgress();
			this.SetupAndSortAttributes(monsterCharacter);
			this.CanShowAverageAttribute = revealedInformation.Contains(MonsterManual.RevealableInformation.AverageAttribute);
			this.CanShowSoftSpot = revealedInformation.Contains(MonsterManual.RevealableInformation.SoftSpot);
			this.CanShowHighestAttribute = revealedInformation.Contains(MonsterManual.RevealableInformation.HighestAttribute);
			this.CanShowLowestAttribute = revealedInformation.Contains(MonsterManual.RevealableInformation.LowestAttribute);
			this.SoftSpotText = ((!this.CanShowSoftSpot) ? MonsterManualPage.__Unrevealed : Language.Get("MonsterManual_SoftSpot_Desc", "CombatManual"));
			// Abilities are listed in a fixed order: critical conditions, skills, shape change,
			// double strike, scaling. A hidden ability still adds a placeholder entry, so the
			// number of rows shows even before details are revealed.
			this.SpecialAbilities = new List<AbilityEntry>();
			bool showCriticalEffects = revealedInformation.Contains(MonsterManual.RevealableInformation.CriticalEffects);
			using (List<Condition>.Enumerator enumerator = monsterCharacter.monsterCriticalConditions.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					Condition condition = enumerator.Current;
					if (showCriticalEffects)
					{
						// Only damaging conditions look up a damage value; others pass 0, so no
						// number is appended.
						this.SpecialAbilities.Add(new AbilityEntry(condition, (!condition.IsDamagingType) ? 0 : monsterCharacter.CriticalConditionDamages[condition]));
					}
					else
					{
						this.SpecialAbilities.Add(new AbilityEntry());
					}
				}
			}
			bool showSpecialAbilities = revealedInformation.Contains(MonsterManual.RevealableInformation.SpecialAbilities);
			// monsterSkillLevels is read with each skill's index, so it needs at least as many
			// items as monsterSkills.
			for (int i = 0; i < monsterCharacter.monsterSkills.Count; i++)
			{
				if (showSpecialAbilities)
				{
					this.SpecialAbilities.Add(new AbilityEntry(monsterCharacter.monsterSkills[i], monsterCharacter.monsterSkillLevels[i]));
				}
				else
				{
					this.SpecialAbilities.Add(new AbilityEntry());
				}
			}
			if (monsterCharacter.shapes.Count > 0)
			{
				if (showSpecialAbilities)
				{
					this.SpecialAbilities.Add(new AbilityEntry(AbilityEntry.SpecialType.ShapeChange));
				}
				else
				{
					this.SpecialAbilities.Add(new AbilityEntry());
				}
			}
			// Any attack count above 1 is shown as the double strike trait.
			if (monsterCharacter.numberOfAttacks > 1)
			{
				if (showSpecialAbilities)
				{
					this.SpecialAbilities.Add(new AbilityEntry(AbilityEntry.SpecialType.DoubleStrike));
				}
				else
				{
					this.SpecialAbilities.Add(new AbilityEntry());
				}
			}
			if (monsterCharacter.scaleMonsterLevel)
			{
				if (showSpecialAbilities)
				{
					this.SpecialAbilities.Add(new AbilityEntry(AbilityEntry.SpecialType.Scaling));
				}
				else
				{
					this.SpecialAbilities.Add(new AbilityEntry());
				}
			}
			// Minimum and maximum attack joined with a dash; for example, 3 and 7 give "3-7".
			string damageRange = string.Format("{0}-{1}", monsterCharacter.AttackMin, monsterCharacter.AttackMax);
			this.Damage = ((!revealedInformation.Contains(MonsterManual.RevealableInformation.Damage)) ? MonsterManualPage.__Unrevealed : damageRange);
			this.Critical = ((!revealedInformation.Contains(MonsterManual.RevealableInformation.Critical)) ? MonsterManualPage.__Unrevealed : (monsterCharacter.CriticalChance + "%"));
			this.DamageResistance = ((!revealedInformation.Contains(MonsterManual.RevealableInformation.DamageResistance)) ? MonsterManualPage.__Unrevealed : monsterCharacter.ResistDamage.ToString());
			this.Description = ((!revealedInformation.Contains(MonsterManual.RevealableInformation.Description)) ? MonsterManualPage.__Unrevealed : Language.Get("Monster_Desc_" + monsterCharacter.name, "Monsters"));
			this.Energy = ((!revealedInformation.Contains(MonsterManual.RevealableInformation.Energy)) ? MonsterManualPage.__Unrevealed : monsterCharacter.maxMP.ToString());
			this.Health = ((!revealedInformation.Contains(MonsterManual.RevealableInformation.Health)) ? MonsterManualPage.__Unrevealed : monsterCharacter.maxHP.ToString());
			this.Level = ((!revealedInformation.Contains(MonsterManual.RevealableInformation.Level)) ? MonsterManualPage.__Unrevealed : monsterCharacter.Level.ToString());
			// Name and Picture are always shown, whatever the level.
			this.Name = monsterCharacter.CharacterName(1);
			this.Size = ((!revealedInformation.Contains(MonsterManual.RevealableInformation.Size)) ? MonsterManualPage.__Unrevealed : monsterCharacter.enemySize.ToString());
			this.Picture = monsterCharacter.spriteName;
			this.Vulnerabilities = ((!revealedInformation.Contains(MonsterManual.RevealableInformation.Vulnerabilities)) ? MonsterManualPage.__Unrevealed : monsterCharacter.Vulnerabilities.Count.ToString());
			// Builds the revealed text by appending a space, the skill name and a comma for each
			// vulnerability, then dropping the last comma, so two skills A and B give the prefix
			// followed by " A, B". While vulnerabilities are hidden, a generic description is
			// shown instead.
			if (monsterCharacter.Vulnerabilities.Count > 0)
			{
				string text = Language.Get("MonsterManual_Vulnerabilities_Some", "CombatManual");
				using (List<Skill>.Enumerator enumerator2 = monsterCharacter.Vulnerabilities.GetEnumerator())
				{
					while (enumerator2.MoveNext())
					{
						Skill skill = enumerator2.Current;
						text += " ";
						text += skill.SkillName;
						text += ",";
					}
				}
				text = text.Remove(text.Length - 1);
				this.VulnerabilitiesDesc = ((!revealedInformation.Contains(MonsterManual.RevealableInformation.Vulnerabilities)) ? Language.Get("CharacterStats_Desc_Vulnerabilities", "LevelUp") : text);
			}
			else
			{
				this.VulnerabilitiesDesc = ((!revealedInformation.Contains(MonsterManual.RevealableInformation.Vulnerabilities)) ? Language.Get("CharacterStats_Desc_Vulnerabilities", "LevelUp") : Language.Get("MonsterManual_Vulnerabilities_None", "CombatManual"));
			}
			// Unity destroys the copy at the end of the frame; every value needed has already been
			// stored in this page.
			UnityEngine.Object.Destroy(monsterCharacter.gameObject);
		}
	}

	public List<AbilityEntry> SpecialAbilities { get; set; }

	/// <summary>
	/// The value and its visibility depend on which sorted slot the body score landed in, not on a
	/// Body-specific flag.
	/// </summary>
	public string Body
	{
		get
		{
			return this.GetAttribute("body");
		}
	}

	public string SoftSpotText { get; set; }

	public string Damage { get; set; }

	public string Critical { get; set; }

	public string DamageResistance { get; set; }

	public string Description { get; set; }

	public string Energy { get; set; }

	public string Health { get; set; }

	public string Level { get; set; }

	public string Mind
	{
		get
		{
			return this.GetAttribute("mind");
		}
	}

	public string Name { get; set; }

	public string Picture { get; set; }

	public string Senses
	{
		get
		{
			return this.GetAttribute("senses");
		}
	}

	public string Size { get; set; }

	public string Vulnerabilities { get; set; }

	public string VulnerabilitiesDesc { get; set; }

	public float LevelProgress { get; set; }

	public bool CanShowAverageAttribute { get; set; }

	public bool CanShowHighestAttribute { get; set; }

	public bool CanShowLowestAttribute { get; set; }

	public bool CanShowSoftSpot { get; set; }

	public bool CanShowPicture { get; set; }

	public int KillCount { get; set; }

	private KeyValuePair<string, string> _averageAttribute { get; set; }

	private KeyValuePair<string, string> _highestAttribute { get; set; }

	private KeyValuePair<string, string> _lowestAttribute { get; set; }

	/// <summary>
	/// Tie-break order when attribute scores are equal: mind first, then senses, then body.
	/// </summary>
	private int GetAttributeDrawPriority(string attributeName)
	{
		switch (attributeName)
		{
		case MonsterManualPage.__AttrKey_Mind:
			return 0;
		case MonsterManualPage.__AttrKey_Senses:
			return 1;
		case MonsterManualPage.__AttrKey_Body:
			return 2;
		default:
			return -1;
		}
	}

	/// <summary>
	/// Sorts the three scores in ascending order, breaking ties by draw priority, and stores them
	/// in that order; list[0], the smallest score, goes into _highestAttribute. For example, body
	/// 3, mind 5 and senses 3 sort to senses 3, body 3, mind 5, so senses fills the highest slot,
	/// body the average slot and mind the lowest.
	/// </summary>
	private void SetupAndSortAttributes(MonsterCharacter monster)
	{
		List<KeyValuePair<string, int>> list = new List<KeyValuePair<string, int>>();
		list.Add(new KeyValuePair<string, int>(MonsterManualPage.__AttrKey_Body, monster.body));
		list.Add(new KeyValuePair<string, int>(MonsterManualPage.__AttrKey_Mind, monster.mind));
		list.Add(new KeyValuePair<string, int>(MonsterManualPage.__AttrKey_Senses, monster.senses));
		list.Sort((KeyValuePair<string, int> x, KeyValuePair<string, int> y) => (x.Value != y.Value) ? x.Value.CompareTo(y.Value) : this.GetAttributeDrawPriority(x.Key).CompareTo(this.GetAttributeDrawPriority(y.Key)));
		this._highestAttribute = new KeyValuePair<string, string>(list[0].Key, list[0].Value.ToString());
		this._averageAttribute = new KeyValuePair<string, string>(list[1].Key, list[1].Value.ToString());
		this._lowestAttribute = new KeyValuePair<string, string>(list[2].Key, list[2].Value.ToString());
	}

	/// <summary>
	/// Finds which slot holds the key and returns its value only if that slot's reveal flag is set;
	/// any other key logs an error and returns the placeholder.
	/// </summary>
	private string GetAttribute(string key)
	{
		if (key == this._highestAttribute.Key)
		{
			return (!this.CanShowHighestAttribute) ? MonsterManualPage.__Unrevealed : this._highestAttribute.Value;
		}
		if (key == this._averageAttribute.Key)
		{
			return (!this.CanShowAverageAttribute) ? MonsterManualPage.__Unrevealed : this._averageAttribute.Value;
		}
		if (key == this._lowestAttribute.Key)
		{
			return (!this.CanShowLowestAttribute) ? MonsterManualPage.__Unrevealed : this._lowestAttribute.Value;
		}
		Debug.LogError("Couldn't find attribute '" + key + "'");
		return MonsterManualPage.__Unrevealed;
	}
}
