/*
 * Keeps a singleton list of goodies filtered by campaign unlock state and answers per-slot queries
 * about which goodie is available, unlocked or active. Unlock and active state live in
 * SaveManager's shared save. Active selections are stored there by name per slot. When a slot has
 * no stored selection, or the stored name matches no goodie, the slot falls back to its goodie
 * whose stat type is Nothing. Passive bonus queries sum or OR the stat values of all active
 * goodies of a given attribute type.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;

public class GoodieManager : MonoBehaviour
{
	#region Statics
    /// <summary>
    /// Set in Awake, so Instance is null until this component has woken.
    /// </summary>
    static GoodieManager _instance;

    #endregion

	#region Serialized

    [SerializeField]
    List<Goodie> allGoodies;

	#endregion

	/// <summary>
	/// The subset of allGoodies whose campaign is unlocked, as of the last RefreshList call. Slot
	/// queries read this list, while name lookups read allGoodies.
	/// </summary>
	List<Goodie> availableGoodies = new List<Goodie>();

	void Awake()
    {
		_instance = this;
		// RefreshList reads GameManager.Instance, so GameManager must already exist when this
		// Awake runs.
		RefreshList();
    }

	public void RefreshList()
	{
		availableGoodies.Clear();

		// Main-campaign goodies always go in, and each expansion adds its own goodies only when
		// unlocked. For example, with only expansion 2 unlocked the list holds main plus
		// expansion2 goodies, then it is sorted by spriteName.
		availableGoodies.AddRange(allGoodies.FindAll(x => x.availability == CAMPAIGN.main));
		if(GameManager.Instance.IsExpansion1Unlocked)
			availableGoodies.AddRange(allGoodies.FindAll(x => x.availability == CAMPAIGN.expansion1));
		if(GameManager.Instance.IsExpansion2Unlocked)
			availableGoodies.AddRange(allGoodies.FindAll(x => x.availability == CAMPAIGN.expansion2));
		if(GameManager.Instance.IsExpansion3Unlocked)
			availableGoodies.AddRange(allGoodies.FindAll(x => x.availability == CAMPAIGN.expansion3));
    	//  if we add an expansion here, don't forget to also update methos AvailableGoodies.GetAvailableGoodieNames()!

		availableGoodies.Sort((X, Y) => X.spriteName.CompareTo(Y.spriteName));
	}

	public static GoodieManager Instance
	{
		get
		{
			return _instance;
		}
	}

	public IEnumerable<Goodie> GetGoodiesForSlot(GoodieSlot slot)
	{
		// The Where query is lazy, so it filters availableGoodies when enumerated, not when this
		// method returns.
		IEnumerable<Goodie> goodies = availableGoodies.Where(g => g.slot == slot);
		return goodies;
	}

	public Goodie GetActiveGoodieForSlot(GoodieSlot slot)
	{
		string goodieName;
		// A stored name is resolved through GetGoodie. A name with no matching goodie falls back
		// to the slot default.
		if(SaveManager.Instance.SharedSave != null && SaveManager.Instance.SharedSave.Goodies.ActiveGoodies.TryGetValue(slot, out goodieName))
		{
			if(GetGoodie(goodieName) != null)
				return GetGoodie(goodieName);
			else
				return GetDefaultGoodieForSlot(slot);
		}
		else
		{
			IEnumerable<Goodie> goodies = GetGoodiesForSlot(slot);
			// Used when there is no shared save or no entry for the slot. First throws if the slot
			// has no Nothing-type goodie among the available goodies.
			return goodies.First(X => X.stats.type == ItemAttributeType.Nothing);
		}
	}

	public bool IsGoodieUnlocked(Goodie goodie)
	{
		// Nothing-type goodies are the slot defaults and count as unlocked without a save lookup.
		// Any other goodie needs its name in the shared save's unlocked set.
		if(goodie.stats.type == ItemAttributeType.Nothing)
			return true;

		return SaveManager.Instance.SharedSave.Goodies.UnlockedGoodies.Contains(goodie.name);
	}

	public bool IsGoodieActive(Goodie goodie)
	{
		Goodie activeGoodie = GetActiveGoodieForSlot(goodie.slot);
		// Goodies are compared by name, not by reference.
		return (activeGoodie.name == goodie.name);
	}

	public bool SetGoodieActive(Goodie goodie)
	{
		if(IsGoodieUnlocked(goodie))
		{
			// Overwriting the slot key keeps at most one active goodie per slot. A locked goodie
			// leaves the save unchanged and returns false.
			SaveManager.Instance.SharedSave.Goodies.ActiveGoodies[goodie.slot] = goodie.name;
			return true;
		}
		return false;
	}

	public void DeactivateGoodieForSlot(GoodieSlot slot)
	{
		// With the entry removed, GetActiveGoodieForSlot returns the slot's Nothing-type default.
		SaveManager.Instance.SharedSave.Goodies.ActiveGoodies.Remove(slot);
	}

	public Goodie GetGoodie(string name)
	{
		// Searches allGoodies, so goodies from locked campaigns still resolve. Returns null when
		// no CachedName matches.
		return allGoodies.Find(X => X.CachedName == name);
	}

	public IEnumerable<Goodie> GetAllActiveGoodies()
	{
		Dictionary<GoodieSlot, string> activeGoodies = SaveManager.Instance.SharedSave.Goodies.ActiveGoodies;
		// A goodie counts as active when its CachedName is the value stored for any slot.
		IEnumerable<Goodie> goodies = allGoodies.Where(g => activeGoodies.ContainsValue(g.CachedName));
		return goodies;
	}

	public float GetPassiveBonus(ItemAttributeType attribute, bool forGroup = false)
	{
		if(!forGroup && ItemAttribute.TypeAffectsGroupAsWhole(attribute)) // if goodies affect whole group we must use true for group argument
			return 0.0f;

		var goodies = GetAllActiveGoodies();
		float bonus = 0;
		foreach(var goodie in goodies)
		{
			if(goodie.stats.type == attribute)
			{
				// Float and int stats add into one float, and other value types are skipped. For
				// example, active goodies with int values 2 and 3 give 5.0.
				ItemAttribute.ValueType valueType = ItemAttribute.GetValueType(attribute);
				if(valueType == ItemAttribute.ValueType.typeFloat)
	                bonus += goodie.stats.floatValue;
				else if(valueType == ItemAttribute.ValueType.typeInt)
	                bonus += goodie.stats.intValue;
			}
		}
		return bonus;
	}

	public bool GetPassiveBonusBool(ItemAttributeType attribute, bool forGroup = false)
	{
		if(!forGroup && ItemAttribute.TypeAffectsGroupAsWhole(attribute)) // if goodies affect whole group we must use true for group argument
			return false;

		var goodies = GetAllActiveGoodies();
		bool bonus = false;
		foreach(var goodie in goodies)
		{
			if(goodie.stats.type == attribute)
			{
				ItemAttribute.ValueType valueType = ItemAttribute.GetValueType(attribute);
				// Bool stats are ORed, so the result is true if any matching active goodie has
				// boolValue set.
				if(valueType == ItemAttribute.ValueType.typeBool)
                	bonus |= goodie.stats.boolValue;
			}
		}
		return bonus;
	}

	public Goodie GetDefaultGoodieForSlot(GoodieSlot goodieSlot)
	{
		IEnumerable<Goodie> goodies = GetGoodiesForSlot(goodieSlot);
		// First throws InvalidOperationException if the slot has no available goodie of type
		// Nothing.
		return goodies.First(X => X.stats.type == ItemAttributeType.Nothing);
	}
}
