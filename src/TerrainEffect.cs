/*
 * Holds the battle settings of one terrain effect. It builds its localized name, its description
 * and its icon sprite name from the name of the object it sits on.
 */
using System;
using UnityEngine;

public class TerrainEffect : MonoBehaviour
{
    #region properties

    public float change;
    public Effect effect;
    public Effect effect2;
    public string audioEffect;
    public Condition condition;
    public int conditionLevel;
    public Buff enemiesBuff;
    public string buffEffectNameEnemies;
    public Buff playersBuff;
    public string buffEffectNamePlayers;
    public Character summon;
    public bool resurrectDeadEnemy;
    public bool activateOnCritical;
    public int damageAll;
    public bool transformCondition;
    public bool disableResurrection;
    public AttributeRollType rollType;
    public int bonusToRoll;
    public bool inflictRandomCondition;
    public bool limitAttackRange;
    public bool disableThreat;
    public bool everyRound;
    public bool DoNotAffectEnemies;
    public bool DoNotAffectCharacters;

    #endregion
    #region computed

    /// <summary>
    /// The localization key is the object name with any "(Clone)" text removed, looked up in the
    /// "Places" table. Renaming the object changes which entry is found.
    /// </summary>
    public string EffectName
    {
        get { return Language.Get("TerrainEffect_Name_" + gameObject.name.Replace("(Clone)", string.Empty), "Places"); }
    }

    public string EffectDescription
    {
        // Uses the same key rule as the name with a different prefix, so an object named
        // "Quicksand(Clone)" looks up "TerrainEffect_Description_Quicksand" in "Places".
        get { return Language.Get("TerrainEffect_Description_" + gameObject.name.Replace("(Clone)", string.Empty), "Places"); }
    }

    public string IconName
    {
        // Unlike the localized keys, spaces are also removed and the name is lowercased, so "Sand
        // Storm(Clone)" gives "battle_terrain_sandstorm".
        get { return "battle_terrain_" + gameObject.name.Replace("(Clone)", string.Empty).Replace(" ", string.Empty).ToLower(); }
    }
    
    #endregion
}
