/*
 * Holds a race's stats, passive skill and quest prerequisites, and gives its name translated
 * through the "Characters" language table.
 */
using System.Collections.Generic;
using UnityEngine;

public class CharacterRace : MonoBehaviour {
    public List<string> questPreRequesite;
	public string raceName;
	public int body;
	public int senses;
	public int mind;
	public Skill passiveSkill;

    public string TranslatedRaceName {
        get {
            return Language.Get(raceName, "Characters");
        }
    }

}
