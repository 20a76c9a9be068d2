/*
 * Represents one game item as a Unity component: serialized fields set its price, type, slot use
 * and attribute list, and properties derive names, sprites, prices and targeting from them.
 * Enchantment and charm changes go through private setters that remove or append attribute entries
 * flagged as enchantments, and GetCopyWithModifiers is the only code here that calls them. Using
 * an item resolves targets with GetTargets, applies the attributes through ApplyItemEffects, then
 * may consume it from the inventory. Equality compares name, charm, enchantment level and item
 * level rather than identity, and the hash uses the name alone.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

public class Item : MonoBehaviour
{
    /// <summary>
    /// Lazily created cached item returned by the static MysteryResult and RandomCharm getters.
    /// </summary>
    private static Item _mysteryItem;

	/// <summary>
	/// Checked by CanBeLoot: items tied to an expansion shop are excluded from loot until that
	/// expansion is unlocked.
	/// </summary>
	public SoldAtShop soldAt;

	// Editable properties
	[SerializeField] int price = 1;  // Gold
    [SerializeField] bool hideOnStore;
    [SerializeField] bool _canOnlyBeCrafted;
    [SerializeField] bool cannotBeSold;
    [SerializeField] bool _unique;
    [SerializeField] int itemLevel; // "Power" level 1,2,3...10 
    [SerializeField] int enchantmentLevel;
    [SerializeField] bool _strongEnchantments;
    [SerializeField] string image;
	[SerializeField] ItemType itemType;
	[SerializeField] int _slotRequirement = 1; //0: Accessory 1: Onehanded 2: Twohanded
	[SerializeField] ItemTargetType targetType;
	[SerializeField] int duration;

    /// <summary>
    /// Passed to AddBuff when a timed Usable item creates a buff on its target.
    /// </summary>
    [SerializeField] bool canstack;

    /// <summary>
    /// Not serialized; set only through the CharmItem setter, which also appends the charm's
    /// attributes.
    /// </summary>
    CharmStone charmItem;
    [SerializeField] string effectName;
    /// <summary>
    /// Pool that CauseCondition attributes draw from at random in battle; UseDescription also reads
    /// it by index.
    /// </summary>
    [SerializeField] List<ItemConditionHelper> passiveConditions;
    [SerializeField] List<Condition> criticalConditions;
    [SerializeField] int criticalLevel;
    [SerializeField] List<ItemAttribute> attributes;
    /// <summary>
    /// Conditions stripped from every target when the item is used in battle mode.
    /// </summary>
    [SerializeField] List<Condition.ConditionType> removeConditions;
    [SerializeField] string useItemSoundFX;

    enum EquipmentClass { Defensive, Offensive, Other }

    [ContextMenu("UpdatePrefabs")]
    public void UpdatePrefabs()
    {
    }

    
    //***************** PROPERTIES ******************
    public static Item MysteryResult //by product of crafting
    {
        // Built once on demand with type Unknown, hidden from the store and given a single
        // MysteryItem enchantment attribute; the critical condition list is created empty so
        // CriticalConditions returns an empty list rather than null.
        get
        {
            if (_mysteryItem == null)
            {
                _mysteryItem = new GameObject("MysteryItem").AddComponent<Item>();
                _mysteryItem.image = "crafting_unknownresult";
                _mysteryItem.hideOnStore = true;
                _mysteryItem.itemType = ItemType.Unknown;
                _mysteryItem.attributes = new List<ItemAttribute>();
                _mysteryItem.AddEnchantAttribute(ItemAttributeType.MysteryItem);
                _mysteryItem.criticalConditions = new List<Condition>();
            }
            return _mysteryItem;
        }
    }
    public static Item RandomCharm
    {
        get
        {
            if (_mysteryItem == null)
            {
                _mysteryItem = new GameObject("Random Charm").AddComponent<Item>();
                _mysteryItem.image = "enchant_recipes_random_charm";
                _mysteryItem.hideOnStore = true;
                _mysteryItem.itemType = ItemType.Unknown;
                _mysteryItem.attributes = new List<ItemAttribute>();
                _mysteryItem.AddEnchantAttribute(ItemAttributeType.MysteryItem);
                _mysteryItem.criticalConditions = new List<Condition>();
            }
            return _mysteryItem;
        }
    }
    public List<ItemConditionHelper> PassiveConditions { get { return passiveConditions; } }
    public List<Condition> CriticalConditions { get { return criticalConditions; } }
	public ItemType ItemType { get { return itemType; } }
    public string EffectName { get { return effectName; } }
    public CharmStone CharmItem
    {
        get { return charmItem; }
        private set
        {
            // Skips reassigning the same charm, which would otherwise append its attributes a
            // second time.
            if (charmItem == value)
                return;

            // Weapons take the charm's offensive attribute set, and every other item type takes
            // its defensive set. Each value is multiplied by the current EnchantmentLevel, so a
            // charm int value of 2 on a +3 item gives 6, and at level 0 the added values are 0.
            // The entries are flagged as enchantments, so a later EnchantmentLevel change removes
            // them too.
            var charmAttrs = this.GetItemClass() == EquipmentClass.Offensive ? value.offensiveAttributes : value.defensiveAttributes;
            foreach (var charmAttr in charmAttrs)
            {
                var newAttr = AddEnchantAttribute(charmAttr.type);
                if (ItemAttribute.GetValueType(newAttr.type) == ItemAttribute.ValueType.typeInt)
                    newAttr.intValue = charmAttr.intValue * EnchantmentLevel;
                if (ItemAttribute.GetValueType(newAttr.type) == ItemAttribute.ValueType.typeFloat)
                    newAttr.floatValue = charmAttr.floatValue * EnchantmentLevel;
                // Every added attribute carries the charm's condition attribute, whatever its
                // type.
                newAttr.condition = value.charmConditionAttribute;
            }
            charmItem = value;
        }
    }
    public bool EquipsInHand { get { return itemType == ItemType.Shield || IsWeapon; } }
	public bool IsOneHanded { get { return _slotRequirement == 1; } }
	public bool IsTwoHanded { get { return _slotRequirement == 2; } }
	public ItemTargetType TargetType { get { return targetType; } }
    public bool CanBeSold { get { return !cannotBeSold; } } 
    public bool IsUnique { get { return _unique; } }
    public bool IsWeapon { get { return itemType == ItemType.Weapon; } }
	public int SlotRequirement { get { return _slotRequirement; } }
	public int CriticalLevel { get { return criticalLevel; } }
	public int ItemLevel { get { return itemLevel; } }
	//The shop calculates the sellprice with Item, the crafting place with Recipe, so avoid rounding errors
	public int Price { get { return price; } }

    /// <summary>
    /// Scales enchantment bonuses by slot use: one-handed weapons 1 (2 if strong), two-handed
    /// weapons 3 (4 if strong), armor 2, and everything else 1, including weapons whose slot
    /// requirement is 0.
    /// </summary>
    int EnchantmentValueMultiplier
    {
        get
        {
            if (itemType == ItemType.Weapon)
            {
                if (_slotRequirement == 1)
                    return 
                        _strongEnchantments ?
                        2 :
                        1;
                else if (_slotRequirement == 2)
                    return 
                        _strongEnchantments ?
                        4 :
                        3;                
            }
            
            else if (itemType == ItemType.Armor)
                return 2;

            return 1;
        }
    }
    public int EnchantmentLevel
    {
        get
        {
            return enchantmentLevel;
        }

        private set
        {
            // An unchanged level is a no-op, so the attributes aren't rebuilt.
            if (enchantmentLevel == value)
                return;
            else
            {
                // Drops every enchantment-flagged attribute, including those added by a charm,
                // before adding the new bonus, so bonuses don't stack across level changes.
                attributes.RemoveAll(X => X.enchantment);
                var equipmentClass = GetItemClass();
                // Example: a strong two-handed weapon at level 3 has multiplier 4, so it gets
                // Damage 12 and Threat 12; armor at level 3 gets ResistDamage 6. Items in the
                // Other class get no bonus attribute but still record the level.
                if (equipmentClass == EquipmentClass.Offensive)
                {
                    AddEnchantAttribute(ItemAttributeType.Damage).intValue = value * EnchantmentValueMultiplier;
                    AddEnchantAttribute(ItemAttributeType.Threat).intValue = value * EnchantmentValueMultiplier;
                } else if (equipmentClass == EquipmentClass.Defensive)
                {
                    AddEnchantAttribute(ItemAttributeType.ResistDamage).intValue = value * EnchantmentValueMultiplier;
                }
                enchantmentLevel = value;
            }
        }
    }

    /// <summary>
    /// Creates an attribute flagged as an enchantment, appends it to the item's own list and
    /// returns it so the caller can fill in the value.
    /// </summary>
    ItemAttribute AddEnchantAttribute(ItemAttributeType type)
    {
        var itemAttr = new ItemAttribute();
        itemAttr.type = type;
        itemAttr.enchantment = true;
        attributes.Add(itemAttr);
        return itemAttr;
    }

    public bool IsEquipable
	{
		get
		{
            // Only trinkets, weapons, shields and armor qualify, and even those need a slot
            // requirement above 0.
            return itemType == ItemType.Trinket || itemType == ItemType.Weapon || itemType == ItemType.Shield || itemType == ItemType.Armor
				? _slotRequirement > 0 : false;
		}
	}
    public int Duration { get { return duration; } }
    /// <summary>
    /// Reads as (not a crafting scroll and enchanted) or craft-only, so an enchanted crafting
    /// scroll counts only when it is flagged craft-only.
    /// </summary>
    public bool IsCrafted { get { return itemType != ItemType.CraftScroll && EnchantmentLevel > 0 || _canOnlyBeCrafted; } }
    //weapon attributes
    public bool CanAttackBackRow { get { return attributes.Find(X => { bool anAny = true; return X.type == ItemAttributeType.CanAttackBackRow && X.boolValue == anAny; }) != null; } }
    public bool HideOnStore
    {
        get
        {
            // Unique and craft-only items are kept out of the store, and so are items above the
            // game's current maximum shop item level.
            return _unique || _canOnlyBeCrafted || hideOnStore || itemLevel > GameManager.Instance.MaxShopItemLevel;
        }
    }

    	//formats an item name and appends enchantment/charmstone name and value bonus 
	public string ItemName(int howMany = 1)
	{
		// Looks up the localized name under Item_Name_ or, for counts above 1, Item_Plural_
		// followed by the object name. For a charmed +2 item the result is the charm prefix, a
		// space, the name and " +2".
		var key = howMany <= 1 ? "Item_Name_" + name : "Item_Plural_" + name;

        string prefix = CharmItem == null ? string.Empty : CharmItem.Prefix + " ";
		return prefix + Language.Get(key, "Items") + (enchantmentLevel <= 0 ? string.Empty : " +" + enchantmentLevel);
	}
    public int SellPrice
    {
        get
        {
            // Sums the base price, the charm's price and, for enchanted non-scroll items, the
            // price of the first crafting scroll with the same enchantment level. The seller then
            // gets half of that plus the selling-price bonus share: 10 + 4 + 6 = 20 with a bonus
            // of 0.1 gives round(10 + 2) = 12.
            int sellPrice = Price;
            if (CharmItem != null)
                sellPrice += CharmItem.Price;

            if (itemType != ItemType.CraftScroll && EnchantmentLevel > 0)
            {
                var relatedscroll = GameLibrary.Instance.dicItem.Values.First<Item>(X => X.EnchantmentLevel == EnchantmentLevel && X.ItemType == ItemType.CraftScroll);
                if (relatedscroll != null)
                    sellPrice += relatedscroll.Price; 
            }

            //50% + 50% skill increase
            sellPrice = Mathf.RoundToInt(sellPrice / 2f + sellPrice * GameManager.Instance.GetIncreasedSellingPrice());
            
            return sellPrice;
        }
    }
    /// <summary>
    /// Rejects craft-only items, items above maxLevel and items sold at an expansion shop whose
    /// expansion is still locked, before it checks the type filter.
    /// </summary>
    public bool CanBeLoot(List<ItemType> allowedTypes, int maxLevel, bool allowUnique)
    {
        // A unique item is only loot when uniques are allowed and
        // GameManager.Instance.PartyHasItem(this) returns false.
        if (_canOnlyBeCrafted ||
            _unique && (!allowUnique || GameManager.Instance.PartyHasItem(this)) || 
            itemLevel > maxLevel ||
            soldAt == SoldAtShop.Expansion1 && !GameManager.Instance.IsExpansion1Unlocked ||
            soldAt == SoldAtShop.Expansion2 && !GameManager.Instance.IsExpansion2Unlocked ||
            soldAt == SoldAtShop.Expansion3 && !GameManager.Instance.IsExpansion3Unlocked)
            return false;

        // A null type list allows every type; otherwise the item's type must be in the list.
        return (allowedTypes == null) ? true : allowedTypes.Contains(itemType);

    }
    public string Description
    {
        get
        {
            string returnValue = Language.Get("Item_Description_" + name, "Items");
            // Returns null instead of the lookup result when that result contains the marker #!#,
            // so callers must handle a missing description.
            return returnValue.Contains("#!#") ? null : returnValue;
        }
    }
    public String UseDescription
    {
        get
        {
            string desc = string.Empty;
            // Items thrown at enemies get an empty description.
            if (this.targetType == ItemTargetType.TargetEnemies) { return desc; }
            int index = 0;
            foreach (ItemAttribute attribute in attributes)
            {
                // Each CauseCondition attribute takes the next entry of passiveConditions in order
                // and shows its icon tag and localized name, so the list must hold at least as
                // many entries as there are such attributes. Other attributes use their own text,
                // one per line.
                if (attribute.type == ItemAttributeType.CauseCondition)
                {
                    desc += "[icon_" + passiveConditions[index].condition.condition.ToString().ToLower() + "]" + Language.Get(passiveConditions[index].condition.ConditionNameKey, "Interface");
                    index += 1;
                }
                else
                    desc += attribute.Description;
                desc += "\n";
            }
            return desc;
        }
    }
    public int PriceWithDiscounts
    {
        get
        {
            // Each player's shop-cost passive is subtracted from a starting factor of 1: a price
            // of 100 with two players at 0.05 each gives round(100 × 0.9) = 90.
            float percentage = 1;
            foreach (Character c in GameManager.Instance.allPlayers)
                percentage -= c.PassiveLessShopCost();
            return Mathf.RoundToInt((Price) * ( percentage ));
        }
    }
	public string SpriteName
	{
		get
		{
			// Replaces a trailing 0 with the enchantment level, so an image of sword_0 on a +3
			// item becomes sword_3; any other image name is used as is.
			if (image.EndsWith("0"))
				return image.Substring(0, image.Length - 1) + enchantmentLevel;
			else
				return image;
		}
	}
    public List<ItemAttribute> Attributes
    {
        get
        {
            // Returns a new list so callers can't add or remove the item's entries, though the
            // attribute objects themselves are shared.
            var attrs = new List<ItemAttribute>(attributes);
            return attrs;
        }
    }

    //MERGES ITEM ATTRIBUTES SET. TO BE USED ON PLAYER-ACTUATED ITEMS
    public List<ItemAttribute> MergedAttributes
    {
        get
        {
            var mergedAttributes = new List<ItemAttribute>();

            // Each attribute is merged into the first collected entry of the same type; when Merge
            // returns false, a separate clone is kept instead. Only clones are stored and merged
            // into.
            foreach (var attr in Attributes)
            {
                var lastAttr = mergedAttributes.Find(X => X.type == attr.type);

                if (lastAttr != null)
                {
                    bool merged = lastAttr.Merge(attr);
                    if (!merged) { mergedAttributes.Add(attr.Clone()); }
                }
                else
                    mergedAttributes.Add(attr.Clone());
            }
            return mergedAttributes;
        }
    }
    
    public float GetFloatAttribute(ItemAttributeType attribute)
    {
        // Sums every attribute of that type, so stacked entries such as an enchantment bonus and a
        // charm bonus add up; the result is 0 when none exist.
        float f = attributes.Where(a => a.type == attribute).Select(a => a.floatValue).Sum();
        return f;
    }
    public int GetIntAttribute(ItemAttributeType attribute)
    {
        int i = attributes.Where(a => a.type == attribute).Select(a => a.intValue).Sum();
        return i;
    }
    public string GetStringAttribute(ItemAttributeType attribute)
    {
        // Takes the first matching entry only, and returns null when there is none.
        string s = attributes.Where(a => a.type == attribute).Select(a => a.stringValue).FirstOrDefault();
        return s;
    }
    public bool GetBoolAttribute(ItemAttributeType attribute)
    {
        // Unlike the numeric getters, duplicate entries don't add up here.
        bool b = attributes.Where(a => a.type == attribute).Select(a => a.boolValue).Any(X => X == true); //any attribute that is true
        return b;
    }

    //Gets a specific item, given a charmstone name.
    public Item GetCopyWithModifiers(string charmStoneName, int enchantmentLevel)
    {
        Item modifiedItem = null;
        bool hasCharm = !string.IsNullOrEmpty(charmStoneName);
        // A copy is made only when a charm is given or the level differs; otherwise this same
        // instance is returned unchanged.
        if (hasCharm || enchantmentLevel != this.enchantmentLevel)
        {
            //Create a new instance of item to change it's enchantment
            modifiedItem = UnityEngine.Object.Instantiate(this) as Item;
            // Instantiate gives the clone a name ending in (Clone). Restoring the name keeps
            // localization keys, the hash code and == comparisons working.
            modifiedItem.name = name;
        }

        // The level is set before the charm, so the charm's attributes are scaled by the new level
        // and aren't removed by the level change.
        if (enchantmentLevel != this.enchantmentLevel)
            modifiedItem.EnchantmentLevel = enchantmentLevel;

        if (hasCharm)
        {
            Item charmItem = null;
            GameLibrary.Instance.dicItem.TryGetValue(charmStoneName, out charmItem);
            modifiedItem.CharmItem = (CharmStone)charmItem;
        }

        if (modifiedItem != null)
            modifiedItem.transform.parent = GameManager.Instance.InstantiatedContainer;
        return (modifiedItem != null) ? modifiedItem : this;
    }

	public override bool Equals(object o)
	{
		Item item = o as Item;
		// Anything that isn't an Item is unequal; otherwise the overloaded == decides, which
		// compares values rather than references.
		if (item == null)
			return false;

		return this == item;
	}

	public override int GetHashCode()
	{
		// Hashes the name only, which agrees with == because equal items must share a name.
		return name.GetHashCode();
	}

	public void UseItem(Character user, Character target, bool showFX = true)
    {
        // The user's passive potion bonus scales every numeric effect: a 0.25 bonus turns Heal 40
        // into 50.
        float extraPotionStrength = 1f + user.PassiveExtraPotionEffect();
        foreach (Character entity in this.GetTargets(target.Position, GetIntAttribute(ItemAttributeType.Range)))
        {
            // Dead targets are skipped unless the item has a Resurrect value.
            if (entity.isDead && GetIntAttribute(ItemAttributeType.Resurrect) < 1)
                continue;

            ApplyItemEffects(entity, target, extraPotionStrength);
        }
        // Sounds, the one-shot effect, consumption and usage stats happen only when showFX is
        // true. With false the effects still apply, but the item stays in the inventory.
        if (showFX)
        {
            if (TargetType == ItemTargetType.TargetEnemies)
                MediaLibrary.Instance.PlayAudio("throw");
            else
                MediaLibrary.Instance.PlayUseItemSound();

            // Items with a duration skip this; in battle, ApplyItemEffects creates their effect
            // together with the buff.
            if (EffectName != string.Empty && this.duration == 0)
            {
                target.CreateEffect(EffectName, true, this.useItemSoundFX);
            }

            Debug.Log("Replenish: " + user.ReplenishConsumable());
            // A random roll below the user's replenish chance keeps the item and shows a floater;
            // otherwise one copy is removed from the inventory.
            if (UnityEngine.Random.Range(0f, 1f) < user.ReplenishConsumable())
            {
                user.ShowFloater(Language.Get("System_Replenished", "Interface"));
            }
            else
                GameManager.Instance.RemoveItemFromInventory(this);

            StatsCenter.UsedConsumable(this);
        }
    }

    void ApplyItemEffects(Character target, Character copyFrom, float effectMutiplier)
    {
        // Non-Usable items only add their Heal and RecoverMana values, unscaled, to the target's
        // accumulators; every effect below applies only to Usable items.
        if (itemType != ItemType.Usable)
        {
            target.acuHeal += GetIntAttribute(ItemAttributeType.Heal);
            target.acuRecoverMana += GetIntAttribute(ItemAttributeType.RecoverMana);
            return;
        }

        int resurrectPercentage = GetIntAttribute(ItemAttributeType.Resurrect);
        int hpToAdd = GetIntAttribute(ItemAttributeType.Heal);
        int mpToAdd = GetIntAttribute(ItemAttributeType.RecoverMana);
        int xpToAdd = GetIntAttribute(ItemAttributeType.ExtraXpWhenUsed);
        int damage = GetIntAttribute(ItemAttributeType.DealDamage);

        if (resurrectPercentage > 0 && target.isDead)
            target.Resurrect(Mathf.RoundToInt(resurrectPercentage*effectMutiplier));
        // A negative Heal value deals damage of the same size instead.
        if (hpToAdd > 0)
            target.Heal(Mathf.RoundToInt(hpToAdd*effectMutiplier));
        else if (hpToAdd < 0)
            target.ApplyDamage(Mathf.RoundToInt(Mathf.Abs(hpToAdd) * effectMutiplier), String.Empty, false, true);
        if (mpToAdd != 0)
            target.RecoverMana(Mathf.RoundToInt(mpToAdd*effectMutiplier));
        if (xpToAdd > 0)
            target.GainExp(Mathf.RoundToInt(xpToAdd * effectMutiplier));
        if (damage > 0)
            target.ApplyDamage(Mathf.RoundToInt(damage * effectMutiplier), String.Empty, false, true);
        // Random health or mana is set to a value from 1 up to, but not including, the maximum,
        // because Unity's integer Random.Range excludes the upper bound.
        if (GetBoolAttribute(ItemAttributeType.RandomHealth))
            target.SetHealth(UnityEngine.Random.Range(1, target.maxHP), false);
        if (GetBoolAttribute(ItemAttributeType.RandomMana))
            target.SetMana(UnityEngine.Random.Range(1, target.maxMP), false);

        // Condition removal, buffs, and caused or spread conditions apply only in battle mode.
        if (MasterManager.Instance.IsInBattleMode)
        {
            for (int i = 0; i < removeConditions.Count; i++)
            {
                target.RemoveCondition(removeConditions[i]);
            }

            if (duration > 0)
            {
                Buff currentBuff = Buff.Create(this, target);
                GameObject buffGO = null;
                buffGO = target.CreateEffect(EffectName);
                buffGO.gameObject.name += "-buff";
                currentBuff.effect = buffGO;
                target.AddBuff(currentBuff, canstack);
            }

            List<Condition> causedConditions = new List<Condition>();
            int condAttr = GetIntAttribute(ItemAttributeType.CauseCondition);
            // Picks up to CauseCondition conditions at random from PassiveConditions. A candidate
            // is one the target doesn't have, or a damaging one not yet caused by this use. The
            // loop stops early when no candidate remains.
            while (condAttr > 0)
            {
                ItemConditionHelper cond = PassiveConditions.FindRandomItem(x => !target.HasCondition(x.condition.condition) || x.condition.IsDamagingType && causedConditions.Find(y => y.condition == x.condition.condition) == null);
                if (cond == null)
                    break;

                Condition.Create(target, cond.condition, cond.level, null);
                condAttr -= 1;
                causedConditions.Add(cond.condition);
            }
            int spreadCondition = GetIntAttribute(ItemAttributeType.SpreadCondition);
            if (spreadCondition > 0 && copyFrom != null)
            {
                // Copies up to SpreadCondition of the source's conditions onto this target, each
                // picked at random without repeats. The loop draws from a working copy of the
                // list, so removing entries doesn't touch copyFrom.
                var copyConds = new List<Condition>(copyFrom.conditions);

                while (spreadCondition > 0)
                {
                    Condition cond = copyConds.GetRandomItem();
                    if (cond == null)
                        break;

                    Condition.Create(target, cond, cond.level, null);
                    spreadCondition -= 1;
                    copyConds.Remove(cond);
                }

            }
        }
    }

    //characters affected by the item around the target
    public List<Character> GetTargets(int targetIndex, int range)
    {
        var targets = new List<Character>();
		Dictionary<int, Character> allPlayers = GameManager.Instance.players;
		Character target = null;

		if (TargetType == ItemTargetType.TargetEnemies)
		{
			// Returns a single target when range is 0 or the battle limits attack range.
			if (range == 0 || BattleManager.Instance.LimitAttackRange)
                return new List<Character>() { GameManager.Instance.monsterManager.GetMonster(targetIndex) };

			// Range 1 widens to 6 when GetAdjancentEnemiesToAllEnemies returns more than 0.
			if (range == 1 && GameManager.Instance.GetAdjancentEnemiesToAllEnemies() > 0)
				range = 6;

            // Enemy positions are scanned two indices per range step on each side, so target 5
            // with range 1 checks 3 through 7. Only positions where GetMonster returns a monster
            // are kept.
            for(int minRange = targetIndex - range * 2, maxRange = targetIndex + range * 2; minRange <= maxRange; minRange++)
            {
                target = GameManager.Instance.monsterManager.GetMonster(minRange);
                if (target != null)
                    targets.Add(target);
            }
		}
		else
		{
            // Party targets use an exact-key lookup for range 0 and a ±range window otherwise,
            // skipping keys that don't exist.
            if (range == 0)
            {
                return new List<Character>() { allPlayers[targetIndex]};
            }

			for (int i = targetIndex - range; i <= targetIndex + range; i++)
				if (allPlayers.ContainsKey(i))
					targets.Add(allPlayers[i]);
		}

		return targets;
	}

    string GetText(string id)
    {
        return Language.Get(id, "DynamicDescriptions");
    }
    
    /// <summary>
    /// Only instant Usable items that aren't aimed at enemies work outside battle.
    /// </summary>
    public bool UsableOutsideBattle { get { return this.ItemType == ItemType.Usable && Duration < 1 && TargetType != ItemTargetType.TargetEnemies; } }

    EquipmentClass GetItemClass()
    {
        // Weapons are offensive and shields and armor defensive; this class picks both the
        // enchantment bonus types and the charm attribute set.
        if (IsWeapon) return EquipmentClass.Offensive;
        else if (itemType == ItemType.Shield || itemType == ItemType.Armor) return EquipmentClass.Defensive;
        else return EquipmentClass.Other;
    }

    public void OnDestroy()
    {
        Debug.Log(name + " destroyed!");
    }

    public static bool operator ==(Item i1, Item i2)
    {
        // Exactly one null or destroyed item gives false; two give true.
        if ((UnityEngine.Object)i1 == null  ^ (UnityEngine.Object)i2 == null) { return false; }
        // Casting to UnityEngine.Object uses Unity's own null check, so a destroyed item counts as
        // null. Reference-equal items are equal without comparing fields.
        if ((UnityEngine.Object)i1 == null || object.ReferenceEquals(i1, i2)) { return true; }

        // Separate copies are equal when name, charm, enchantment level and item level all match;
        // price, attributes and other fields aren't compared.
        return i1.name == i2.name && i1.charmItem == i2.charmItem && i1.enchantmentLevel == i2.enchantmentLevel && i1.itemLevel == i2.itemLevel;
    }

    public static bool operator !=(Item i1, Item i2)
    {
        return !(i1 == i2);
    }
}
