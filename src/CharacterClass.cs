/*
 * Holds one character class's sprite key, base stats, skills and unlock prerequisites, and works
 * out whether the class is unlocked from completed quests or an unlocked magazine article.
 */
using System.Collections.Generic;
using UnityEngine;

public class CharacterClass : MonoBehaviour {
	public string classSprite = string.Empty;
	public string className;
	public int body;
	public int senses;
	public int mind;
	public bool isBoss;
	public List<Skill> skills;
	//==============================
	// @ Game Quest
	//==============================
	public List<string> questPreRequesite;
	public string magazineArticlePreRequisite;


	#region Logic
	//==============================
	// @ Game Logic
	//==============================
	public string TranslatedClassName {
		// The lookup key is the object's Unity name, not className, read from the "Characters"
		// table.
		get{ return Language.Get(name, "Characters"); }
	}
	public bool IsUnlocked {
		get {
			// A non-empty quest list decides alone: every listed quest must have been completed at
			// some point, and the magazine article is ignored. With no quests, an empty article
			// name counts as unlocked.
			if (questPreRequesite.Count > 0) {
				return !questPreRequesite.Exists (obj => {
					return !GameManager.Instance.HasQuestEverBeenCompleted (obj);
				});
			} else {
				return string.IsNullOrEmpty (magazineArticlePreRequisite) || GameManager.Instance.IsMagazineContentUnlocked (magazineArticlePreRequisite);
			}
		}
	}
	#endregion
}
