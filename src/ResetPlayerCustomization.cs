/*
 * Implements the new-player screen customization that resets an existing character. It picks the
 * character by index from the starting party or the tavern, prices the reset by level, and on
 * confirmation replaces it with a new character that keeps its level, experience and equipped
 * items. OnEnable must run first, because Cost, the button text, the filters, Level and Experience
 * all read the character it stores.
 */
using UnityEngine;
using System.Collections.Generic;

public class ResetPlayerCustomization : NewPlayerScreen.Customization
{
	private Character playerToReset;

	public void UpdateButton(JalririaSimpleButton button, Character selectedChar)
	{
		button.Text = AddButtonText(selectedChar);
		button.ButtonSprite.spriteName = AddButtonSprite;
		button.IsEnabled = GameManager.Instance.CanAfford(Cost);
	}

    /// <summary>
    /// Free while forming the initial party; otherwise 25 gold per level, so a level 4 character
    /// costs 100.
    /// </summary>
    public int Cost
    {
		get
		{
			if (!GameManager.Instance.FormingInitialParty)
				return playerToReset.Level * 25;
			else
				return 0;
		}
		set {}
    }

	/// <summary>
	/// Picks from players while the initial party is being formed and from tavernPlayers otherwise,
	/// at the same index.
	/// </summary>
	public void OnEnable(int index)
	{
		if (GameManager.Instance.FormingInitialParty)
			playerToReset = GameManager.Instance.players[index];
		else
			playerToReset = GameManager.Instance.tavernPlayers[index];
	}

	public string AddButtonText(Character selectedChar)
	{
		if (GameManager.Instance.FormingInitialParty)
		{
			// The text is cut at its first bracket, dropping the part that carries the cost, so
			// this text must contain a bracket.
			string button = Language.Get("NewPlayer_Reset_Button");
    		return button.Remove(button.IndexOf("["));
		}
		else
			return Language.GetWithParams("NewPlayer_Reset_Button", Cost);
	}
	public int AddButtonWidth { get { return 66; } }
	public string AddButtonSprite { get { return "window_button_yellow"; } }

	public bool AlreadyAddedPlayer(Character character)
	{
		// Returns false only when the singular names match.
		if (character.CharacterName(1) == playerToReset.CharacterName(1))
			return false;

		return true;
	}

	public bool AlreadyAddedClass(CharacterClass c)
	{
		if (c == playerToReset.characterClass)
			return false;

		return true;
	}
	public bool ConfirmAddPlayer(int index, int charIndex, int classIndex, int raceIndex)
	{
		// Gold is spent before anything changes; level, experience and a copy of the equipped
		// items are captured before the old character is destroyed and removed, then passed to the
		// replacement created at the same index.
		if (GameManager.Instance.SpendGold(Cost))
		{
			int level = playerToReset.Level;
			int exp = playerToReset.experience;
			List<Item> items = new List<Item>(playerToReset.EquippedItemsFilttered);
			if (GameManager.Instance.FormingInitialParty)
			{
				Object.Destroy(GameManager.Instance.players[index].gameObject);
				GameManager.Instance.players.Remove(index);
			}
			else
			{
				Object.Destroy(GameManager.Instance.tavernPlayers[index].gameObject);
				GameManager.Instance.tavernPlayers.RemoveAt(index);
			}
			GameManager.Instance.CreateResetNewPlayer(GameLibrary.Instance.playersTypes[charIndex], GameLibrary.Instance.playersClass[classIndex], GameLibrary.Instance.playersRaces[raceIndex], items, index, level, exp);
			if (!GameManager.Instance.FormingInitialParty)
			{
				TavernScreen.Populate();
			}
			
			return true;
		}
		else
		{
			// With too little gold nothing is replaced; the get-more-gold prompt shows and false
			// is returned.
			Helper.ShowGetMoreGoldQuestion(string.Empty);
			return false;
		}
	}

    public string ConfirmMessage
    {
		get
		{
			return "ResetPlayer_ConfirmResetingPlayer";
		}
    }

	public string ConfirmTitle
	{
		get
		{
			return "ResetPlayer_ConfirmResetingPlayer_Title";
		}
	}
	public bool ShowDeleteButton
	{
		get
		{
			return !GameManager.Instance.FormingInitialParty;
		}
	}
	public int Level
	{
		get
		{
			return playerToReset.Level;
		}
	}

	public int Experience
	{
		get
		{
			return playerToReset.experience;
		}
	}
}
