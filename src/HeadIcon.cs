using UnityEngine;

/// <summary>
/// Contains references to a character and race head in uisprites, as well
/// as a function to set the character and race head from a savedata character.
/// </summary>
public class HeadIcon : MonoBehaviour {
	[SerializeField]
	private UISprite _head;

	[SerializeField]
	private UISprite _raceModifier;

	public void Setup(SaveData.Character character) {
		// "Player-Surfer" becomes "head_surfer", then "head_surferkid".
		this._head.spriteName = character.CharacterName.ToLower().Replace("player-", "head_");

		// fix for missing sprite
		this._head.spriteName = this._head.spriteName.Replace("surfer", "surferkid");

		// Non-elf, non-dwarf races yield an empty modifier, giving the sprite name "head_".
		this._raceModifier.spriteName = string.Format("head_{0}", this.GetRaceModifier(character));
	}

	private string GetRaceModifier(SaveData.Character character) {
		string str;
		switch (character.RaceName) {
			case "Race-Dwarf":
				return "dwarf";
			case "Race-Elf":
				str = "elf_";
				// The elf variant depends on the character name, lowercased and without its
				// "player-" prefix before matching.
				switch (character.CharacterName.ToLower().Replace("player-", "")) {
					case "labrat":
						str = str + "black";
						break;
					case "goth":
						str = str + "white";
						break;
					default:
						str = str + "normal";
						break;
				}
				break;
			default:
				return string.Empty;
		}
		return str;
	}
}
