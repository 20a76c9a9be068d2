/*
 * Describes one row in a monster's ability list: a type tag, a translation key, a sprite name, a
 * display name and, for skills and special traits, a description. Each constructor fills these
 * from a different source: a critical condition, a monster skill at a given level, one of three
 * special traits, or a placeholder for an ability that is not yet revealed.
 */
using System;
using UnityEngine;

public class AbilityEntry
{
	public AbilityEntry(Condition condition, int damage)
	{
		this.Type = typeof(Condition);
		this.TranslationKey = condition.condition.ToString();
		this.SpriteName = condition.Sprite;
		this.VisualName = condition.condition.ToString();
		// Damaging conditions show their damage after the name, so a damage of 3 gives the
		// condition name followed by " 3". A damage of zero or less shows the name alone.
		if (damage > 0)
		{
			this.VisualName = this.VisualName + " " + damage.ToString();
		}
	}

	public AbilityEntry(Skill skill, int level)
	{
		// A temporary copy of the skill is created so its level-dependent name and description can
		// be read; the copy is destroyed below.
		Skill skillInstance = skill.gameObject.Instantiate<Skill>(ScreenHelper.Instance.GetScreen("Panel-CombatEffects").transform, Vector3.zero);
		skillInstance.level = level;
		skillInstance.name = skill.name;
		this.Type = typeof(Skill);
		this.TranslationKey = skill.name;
		this.SpriteName = "stat_special";
		this.VisualName = skillInstance.SkillName + " " + skillInstance.Level;
		this.SkillDescription = skillInstance.Description;
		UnityEngine.Object.Destroy(skillInstance.gameObject);
	}

	public AbilityEntry(AbilityEntry.SpecialType type)
	{
		this.Type = typeof(AbilityEntry.SpecialType);
		switch (type)
		{
		case AbilityEntry.SpecialType.DoubleStrike:
			this.TranslationKey = "Double Attack";
			this.SkillDescription = Language.Get("Skill_Monster_Double Attack", "Skills");
			this.VisualName = Language.Get("Skill_Name_Double Attack", "Skills");
			break;
		case AbilityEntry.SpecialType.ShapeChange:
			this.TranslationKey = "Shapechange";
			this.SkillDescription = Language.Get("Skill_Monster_Shapechange", "Skills");
			this.VisualName = Language.Get("Skill_Name_Shapechange", "Skills");
			break;
		case AbilityEntry.SpecialType.Scaling:
			this.TranslationKey = "Scaling";
			this.SkillDescription = Language.Get("Skill_Monster_Scaling", "Skills");
			this.VisualName = Language.Get("Skill_Name_Scaling", "Skills");
			break;
		}
		this.SpriteName = "stat_special";
	}

	public AbilityEntry()
	{
		this.Type = null;
		this.TranslationKey = null;
		this.SpriteName = "stat_special";
		this.VisualName = MonsterManualPage.__Unrevealed;
	}

	public Type Type { get; set; }

	public string SkillDescription { get; set; }

	public string TranslationKey { get; set; }

	public string SpriteName { get; set; }

	public string VisualName { get; set; }

	public enum SpecialType
	{
		DoubleStrike,
		ShapeChange,
		Scaling
	}
}
