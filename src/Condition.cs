/*
 * A status condition on a character, such as a wound, burn or poison. Create clones a template
 * condition and parents the clone under the target. Activate shows its effect and registers it
 * with the target, with starting damage scaled by level or by the skill. Each turn the
 * UpdateCondition coroutine either rolls a saving throw or counts down the timer, then ends the
 * condition or adds to the damage total in a dictionary owned by the caller. Deactivate takes the
 * condition off its bearer and destroys the object. The target and level are set in Activate,
 * which must run before the other steps.
 */
using UnityEngine;

public class Condition : MonoBehaviour
{
    public enum AttributeRollType
    {
        None,
        Body,
        Senses,
        Mind
    };

    public enum ConditionType
    {
        None,
        Wound,
        Stun,
        Burn,
        Rage,
        Confusion,
        Weakness,
        Poison
    }

    /// <summary>
    /// Turns left for conditions without an attribute roll; UpdateCondition lowers it by one on
    /// each full update and ends the condition at zero or below.
    /// </summary>
    [SerializeField]
    int _timer;

    /// <summary>
    /// Added to this condition's entry in the damage dictionary on every update that does not end
    /// it, so an entry of 6 with an increase of 2 deals 8, then 10, then 12.
    /// </summary>
    [SerializeField]
    int _damageIncreaseOverTime;

    /// <summary>
    /// Base damage, multiplied in Activate by the level or by the skill's ConditionDamage.
    /// </summary>
    [SerializeField]
    int _damage;

    public string audioEffect;
    public string effect;
    public Skill skill;
    public ConditionType condition;
    public AttributeRollType attributeRoll;

    /// <summary>
    /// Flat damage per level added to attacks made by a character carrying this condition
    /// (negative for weakening ones), and to attacks made against a character carrying it.
    /// </summary>
    [SerializeField]
    int _bonusDamageUsing;

    [SerializeField]
    int _bonusDamageTarget;

    public Character target { get; set; }
    public int level { get; private set; }

    /// <summary>
    /// The condition every critical hit inflicts before the item and class ones: the library's
    /// Wound.
    /// </summary>
    public static Condition Critical
    {
        get
        {
            // List.Find returns null when the library holds no Wound.
            return GameLibrary.Instance.conditions.Find(X => X.condition == ConditionType.Wound);
        }
    }

    /// <summary>
    /// Bonus per level when the bearer attacks; the caller passes the attacker, i.e. the bearer.
    /// </summary>
    public int BonusDamageUsing(Character attacker)
    {
        return _bonusDamageUsing;
    }

    /// <summary>
    /// Bonus per level when the bearer is attacked by the given attacker.
    /// </summary>
    public int BonusDamageTarget(Character attacker)
    {
        return _bonusDamageTarget;
    }

    public int damageIncreaseOverTime
    {
        get
        {
            return this._damageIncreaseOverTime;
        }
    }
    
    public int BaseDamage
    {
        get
        {
            return _damage;
        }
    }
    
    public int timer
    {
        get
        {
            return this._timer;
        }
    }

    public string Sprite
    {
        get
        {
            // For example, Burn gives "condition_burn", the same name ConditionIcon builds.
            return "condition_" + condition.ToString().ToLower();
        }
    }

    public string ConditionNameKey
    {
        get
        {
            // For example, Poison gives "Condition_Poison_Name"; unlike Sprite, the type is not
            // lower-cased here.
            return "Condition_" + condition + "_Name";
        }
    }

    public string ConditionDescriptionKey
    {
        get
        {
            return "Condition_" + condition + "_Description";
        }
    }

    public bool IsDamagingType
    {
        get
        {
            switch (condition)
            {
                case ConditionType.Wound:
                case ConditionType.Burn:
                case ConditionType.Poison:
                    return true;
                default:
                    return false;
            }
        }
    }

    /// <summary>
    /// Clones the template cond so the template itself stays unchanged; a skill set on the template
    /// wins over the skill passed in.
    /// </summary>
    public static void Create(Character target, Condition cond, int level, Skill skill = null)
    {
        var newCondition = Instantiate(cond) as Condition;

        // Unity adds "(Clone)" to the names of instantiated objects; removing it keeps the
        // template's name.
        newCondition.name = newCondition.name.Replace("(Clone)", string.Empty);
        newCondition.transform.parent = target.transform;
        
        if (cond.skill == null)
        {
            newCondition.skill = skill;
        }
        else
        {
            newCondition.skill = cond.skill;
        }
        
        newCondition.Activate(target, level);
    }

    void Activate(Character target, int level)
    {
        // Nothing is shown or registered for a missing or dead target.
        if (target == null || target.isDead)
        {
            return;
        }

        this.level = level;
        this.target = target;

        var effectPrefab = MediaLibrary.Instance.GetEffectByName(effect);

        GameObject eff = (GameObject)Instantiate(effectPrefab);

        eff.transform.parent = target.transform;

        UISprite target_sprite;
        if (target.isPlayer)
        {
            // Players and other characters name their sprite child with different capitalisation.
            target_sprite = target.transform.FindChild("Sprite").GetComponent<UISprite>();
        }
        else
        {
            target_sprite = target.transform.FindChild("sprite").GetComponent<UISprite>();
        }

        // Positioned while still a child of the target: at the top edge of the sprite's bounds,
        // plus the character's attack offset and the effect's own offset.
        eff.transform.localPosition = new Vector3(0, target_sprite.CalculateBounds(target.transform).max.y, 0) + target.attackEffectOffset + eff.GetComponent<Effect>().offset;
        eff.transform.localScale = new Vector3(1f, 1f, 1f);
        eff.GetComponent<UISprite>().spriteName = eff.GetComponent<UISprite>().spriteName;
        eff.GetComponent<UISprite>().depth = 100;
        // Setting the parent keeps the world position, so the effect stays over the target but is
        // drawn in the combat effects panel.
        eff.transform.parent = ScreenHelper.Instance.GetScreen("Panel-CombatEffects").transform;

        if (skill != null)
        {
            // Tells the target whether the caster is the bearer itself; damage is _damage times
            // the skill's ConditionDamage, for example 3 × 4 = 12.
            target.AddCondition(this, skill.caster == target, _damage * skill.ConditionDamage);
        }
        else
        {
            // Without a skill, damage scales with level, for example 3 × 2 = 6.
            target.AddCondition(this, false, _damage * level);
        }

        // An empty name plays no sound.
        if (audioEffect.Length > 0)
        {
            MediaLibrary.Instance.PlayAudio(audioEffect);
        }
    }

    /// <summary>
    /// Runs one turn of the condition as a coroutine. Damage is dealt only when damages already
    /// holds an entry for this condition. With doOnlyDamage there is no roll, no timer step and no
    /// end effect, so damage stops only through the success passed in or an expired timer.
    /// </summary>
    public System.Collections.IEnumerator UpdateCondition(bool savingRollSuccess, System.Collections.Generic.Dictionary<Condition, int> damages, bool doOnlyDamage)
    {
        int bonus = 0;
        var rollable = attributeRoll == AttributeRollType.Body ||
                       attributeRoll == AttributeRollType.Senses ||
                       attributeRoll == AttributeRollType.Mind;

        if (savingRollSuccess)
        {
            // A success passed in adds 20 to any new roll; when no roll is made, it stays true and
            // ends the condition by itself.
            bonus = 20;
        }

        if (condition == Condition.ConditionType.Burn)
        {
            target.buffs.ForEach(
                delegate(Buff X)
                {
                    bonus += X.burnRollBonus;
                }
            );
        }

        bonus += target.BonusToConditionResistRoll(this);

        if (!doOnlyDamage)
        {

            if (rollable)
            {
                target.buffs.ForEach(delegate(Buff X)
                        {
                            bonus += X.GetRollBonus(attributeRoll);

                        }
                        );

                // The new roll replaces the success value passed in.
                savingRollSuccess = this.target.SavingThrow(attributeRoll, bonus);
            }
            else
            {
                // Only conditions without a roll count down; rollable ones end here through a
                // successful throw or a timer that is already at zero or below.
                _timer--;
            }

            // A monster whose cantHealFrom matches this condition never throws it off, though the
            // timer can still end it.
            if (this.target is MonsterCharacter && (this.target as MonsterCharacter).cantHealFrom == condition)
            {
                savingRollSuccess = false;
            }
        }

        // With doOnlyDamage, an ended condition stays in place and deals no damage.
        if (_timer <= 0 || savingRollSuccess)
        {
            if (!doOnlyDamage)
            {
                // The effect name joins a prefix with the lower-cased roll type, for example
                // "stsbody"; a timed condition gives "stsnone".
                this.target.CreateEffect("sts" + attributeRoll.ToString().ToLower(), false, string.Empty, false, true);
                MediaLibrary.Instance.PlayAudioWithDelay("saving-throw-success", 0.6f);
                yield return new WaitForSeconds(DelayManager.Instance.SavingThrowDelay);
                Deactivate();
            }
        }
        else
        {
            if (!doOnlyDamage)
            {
                // Failure feedback is shown only for rollable conditions.
                if (rollable)
                {
                    target.CreateEffect("stf" + attributeRoll.ToString().ToLower(), false, string.Empty, false, true);
                    MediaLibrary.Instance.PlayAudioWithDelay("saving-throw-fail", 0.6f);
                    yield return new WaitForSeconds(DelayManager.Instance.SavingThrowDelay);
                }
            }

            if (damages.ContainsKey(this))
            {
                // The total grows before the damage is read, so even the first tick includes the
                // increase.
                damages[this] += _damageIncreaseOverTime;
                
                if (IsDamagingType)
                {
                    var damage = damages[this];
                    if (condition == ConditionType.Burn ||
                        condition == ConditionType.Wound)
                    {
                        target.ApplyDamage(damage);

                        // Waits for damage-triggered effects only while the target is alive and
                        // its hpTarget is not zero.
                        if (!target.isDead && target.hpTarget != 0)
                        {
                            yield return StartCoroutine(target.WaitDamageTriggerEffects());
                        }
                    }
                    else if(condition == ConditionType.Poison)
                    {
                        // Poison drains MP first and puts the rest on HP: damage of 8 against 5 MP
                        // takes all 5 MP and 3 HP; with 0 MP, all 8 go to HP.
                        if(target.mp > 0)
                        {
                            var mpDamage = Mathf.Min(damage, target.mp);
                            target.DamageMP(mpDamage);
                            damage -= mpDamage;
                        }

                        if(damage > 0)
                        {
                            target.ApplyDamage(damage);

                            if (!target.isDead && target.hpTarget != 0)
                            {
                                yield return StartCoroutine(target.WaitDamageTriggerEffects());
                            }
                        }
                    }

                    // The pause follows every damaging type, even when nothing reached HP.
                    yield return new WaitForSeconds(DelayManager.Instance.ConditionApplyDamageDelay);
                }
            }
        }
    }

    public void Deactivate()
    {
        // Takes itself out of the bearer's list before being destroyed; a condition that was never
        // activated has no target and only logs an error.
        if (target != null && target.conditions != null)
        {
            target.RemoveSpecificCondition(this);
        }
        else
        {
            Debug.LogError("Condition without target");
        }

        // Unity's overloaded null check also catches a component that has already been destroyed.
        if (this != null && this.gameObject != null)
        {
            Destroy(gameObject);
        }
    }
}
