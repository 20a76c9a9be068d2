/*
 * Holds one item attribute: a type plus separate bool, int, float and string slots, and
 * GetValueType(type) picks which slot counts. Value formats that slot, and Description and
 * ShortDescription put it into localized text from the "DynamicDescriptions" sheet. IsNegative
 * checks the sign of the numeric slot, and GetSprite maps a type to an icon name. Merge folds a
 * second attribute into this one. Clone gives a copy to change, so the source attribute stays as
 * it is.
 */
using System;
using UnityEngine;

[Serializable] 
public class ItemAttribute 
{
    public ItemAttributeType type;
    public bool boolValue;
    public int intValue;
    public float floatValue;
    public string stringValue;
    public bool forceLarge;
    [HideInInspector]
    public bool enchantment;
    [HideInInspector]
    public Condition condition;

    public string Description 
    {
        get {
            // Without a condition the text gets one parameter, Value. With a condition, the
            // condition's name from the "Interface" sheet is passed as a second parameter.
            if(condition == null)
                return Language.GetWithParams("Item_" + type,
                                            "DynamicDescriptions", 
                                            Value);
            return Language.GetWithParams("Item_" + type,
                                            "DynamicDescriptions", 
                                            Value,
                                            Language.Get(condition.ConditionNameKey, "Interface"));
        }
    }

    public string ShortDescription 
    {
        get
        {
            switch(type)
            {
                // Only CanAttackBackRow has its own short text, under the "Item_Reach" key. Every
                // other type falls back to the full Description.
                case ItemAttributeType.CanAttackBackRow: return Language.GetWithParams("Item_Reach",
                                                       "DynamicDescriptions", 
                                                       Value);               
                default:                       return Description;
            }
        }
    }

public enum ValueType
{
	typeInt,
	typeFloat,
	typeString,
	typeBool
}

public bool IsNegative 
{
	get 
	{
		switch(type)
		{
		// Threat is never treated as negative, whatever its stored value.
		case ItemAttributeType.Threat:
			return false;
		}
		// String and bool types have no sign, so they reach the final return false.
		switch (GetValueType(type))
		{
		case ValueType.typeFloat: return floatValue < 0.0f;
		case ValueType.typeInt: return intValue < 0;
		}
		return false;
	}
}

/// <summary>
/// Types not listed here are int-valued. The two float groups return the same result, so either
/// group could be extended.
/// </summary>
public static ValueType GetValueType(ItemAttributeType attribute)
{
	switch(attribute)
	{
		case ItemAttributeType.ExtraPotionEffect:
		case ItemAttributeType.LessBlacksmithCost:
		case ItemAttributeType.LessResurrectCost:
		case ItemAttributeType.DamageRange:
		case ItemAttributeType.TravelCost:
		case ItemAttributeType.IncreaseSellingPrice:
		case ItemAttributeType.ReplenishConsumable:
		case ItemAttributeType.SuperEffectiveBonus:
		case ItemAttributeType.BattleGoldXpBonusOnFirstRound:
		case ItemAttributeType.AttackBonusToCondition:
		case ItemAttributeType.AttackBonusToDragon:
			return ValueType.typeFloat;

		case ItemAttributeType.ExtraHpPercentage:
		case ItemAttributeType.ExtraMpPercentage:
		case ItemAttributeType.HpSteal:
		case ItemAttributeType.ExtraXP:
		case ItemAttributeType.ExtraGold:
		case ItemAttributeType.GroupGoldBonus:
		case ItemAttributeType.GroupXPBonus:
			return ValueType.typeFloat;

		case ItemAttributeType.ImmuneToBurn:
		case ItemAttributeType.ImmuneToConfusion:
		case ItemAttributeType.ImmuneToPoison:
		case ItemAttributeType.ImmuneToRage:
		case ItemAttributeType.ImmuneToStun:
		case ItemAttributeType.ImmuneToWeakness:
		case ItemAttributeType.ImmuneToWound:
		case ItemAttributeType.AlwaysFullDamage:
		case ItemAttributeType.CanAttackBackRow:
		case ItemAttributeType.DoubleHp:
		case ItemAttributeType.DoubleMp:
		case ItemAttributeType.RandomHealth:
		case ItemAttributeType.RandomMana:
		case ItemAttributeType.ArmorPiercing:
		case ItemAttributeType.CharmsAsItemDrops:
		case ItemAttributeType.DoubleBestiaryBonusDamage:
			return ValueType.typeBool;

		default:
			return ValueType.typeInt;
	}
}

public string Value
{
	get
	{
		switch(GetValueType(type))
		{
			// The custom format puts a sign on non-zero values and shows zero plainly: 5 gives
			// "+5", -3 gives "-3", 0 gives "0".
			case ValueType.typeInt: return intValue.ToString("+#;-#;0");
			// Float values are stored as fractions and shown as percentages: 0.25 gives "+25" and
			// -0.1 gives "-10".
			case ValueType.typeFloat: return (floatValue * 100).ToString("+#;-#;0");
			case ValueType.typeString: return stringValue;
            case ValueType.typeBool: return boolValue.ToString();
            default: return string.Empty;
        }
    }
}

public static string GetSprite(ItemAttributeType itemAttributeType)
{
	switch(itemAttributeType)
	{
		case ItemAttributeType.Threat: 		return "stat_threat";
		case ItemAttributeType.Critical: 	return "stat_critical";
		case ItemAttributeType.Damage: 		return "stat_damage";
		case ItemAttributeType.Heal:
		case ItemAttributeType.DealDamage:
		case ItemAttributeType.ExtraHpPercentage:
		case ItemAttributeType.ExtraHP:	    return "stat_health";
		case ItemAttributeType.RecoverMana:
		case ItemAttributeType.ExtraMpPercentage:
		case ItemAttributeType.ExtraMp:	    return "stat_energy";
		case ItemAttributeType.ResistDamage: return "stat_armor";
		case ItemAttributeType.Initiative: 	return "stat_initiative";
		case ItemAttributeType.Body: 	    return "stat_body";
		case ItemAttributeType.Mind:        return "stat_mind";
		case ItemAttributeType.Senses: 		return "stat_senses";
		case ItemAttributeType.CauseCondition:return "get_passive_condition";
		// Any type not listed shares the generic "stat_special" icon.
		default: 						return "stat_special";
	}
}

	/// <summary>
	/// Copy all the attribute so we don't change values that shouldn't change
	/// </summary>
	/// <returns>The clone.</returns>
	public ItemAttribute Clone()
	{
		// MemberwiseClone is shallow, so the clone and the source share the same Condition object.
		return this.MemberwiseClone() as ItemAttribute;
	}

	/// <summary>
	/// Merge the specified attribute with this one.
	/// </summary>
	/// <param name="a">Attribute.</param>
	public bool Merge(ItemAttribute a)
	{
        // String-valued attributes can't be merged. The method returns false and leaves both
        // attributes unchanged.
        if (GetValueType(type) == ValueType.typeString)
            return false;

        // Every slot is combined whatever the type: bools are ORed and numbers are added, so
        // intValue 3 merged with 2 gives 5.
        boolValue |= a.boolValue;
        intValue += a.intValue;
        floatValue += a.floatValue;
        forceLarge |= a.forceLarge;
        
        // A merged attribute is always marked as not being an enchantment.
        enchantment = false;
        return true;
    }

    /// <summary>
    /// Returns true only for the types listed below, and false for all others.
    /// </summary>
    public static bool TypeAffectsGroupAsWhole(ItemAttributeType attribute)
    {
        switch(attribute)
        {
            case ItemAttributeType.BonusToTravelRoll:
            case ItemAttributeType.ExtraEnemyCount:
            case ItemAttributeType.BetterItemDropBonus:
            case ItemAttributeType.SuddenDeathLessCondition:
            case ItemAttributeType.IncreaseSellingPrice:
            case ItemAttributeType.AdjancentEnemiesToAllEnemies:
            case ItemAttributeType.EnemyResistDamage:
            case ItemAttributeType.StartOfBattleConfusionBoth:
            case ItemAttributeType.CharmsAsItemDrops:
            case ItemAttributeType.IncreasedSecretEncounterChance: 
                return true;
        }
        return false;
    }
}
