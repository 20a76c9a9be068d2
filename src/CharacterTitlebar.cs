/*
 * Shows "name, race, class" in nameLabel and a localized short level text in levelLabel.
 */
using UnityEngine;

public class CharacterTitlebar : MonoBehaviour {

    public      UILabel     nameLabel   = null;
    public      UILabel     levelLabel  = null;

    public void UpdateTitlebar( Character charSelected )
    {
		string nClassRace = charSelected.CharacterName() + ", " + charSelected.characterRace.TranslatedRaceName + ", " + charSelected.characterClass.TranslatedClassName;
        // Text over 40 characters is cut to its first 23 plus "...", so a 45-character line shows
        // as 26 characters.
        if( nClassRace.Length > 40 ) {
            nameLabel.text = nClassRace.Substring(0,23) + "...";
        } else {
            nameLabel.text = nClassRace;
        }
        levelLabel.text = Language.GetWithParams("Character_Level_Short", "Interface", charSelected.Level);
    }
	
}
