/*
 * Sets up the tavern's customization screen for hiring a brand-new level-1 character. The button
 * text shows a price that grows with the cube of the total player count, capped at 250, and
 * reduced by the chosen character's passive. A "locked" text replaces the price when the party is
 * full. Confirming recomputes the price, spends the gold, then creates the player in the selected
 * chair and triggers a greeting chat.
 */
using UnityEngine;
using System;

public class NewPlayerCustomization : NewPlayerScreen.Customization {

	public int Cost{get;set;}

	public string AddButtonText(Character selectedChar){
		Cost = NewCharacterCost(selectedChar);
		// Without the five-player unlock, three or more current players lock the button. Cost is
		// still computed first.
		if(!MasterManager.Instance.canHave5Players && GameManager.Instance.players.Count >= 3) {
			return Language.Get("NewPlayer_Locked", "Interface");
		}
		if(Cost > 0) return Language.GetWithParams("NewPlayer_Add_Button","Interface",Helper.NumberToHuman(Cost));
		return Language.Get("NewPlayer_Add_Button_Free","Interface");
	}

	private int NewCharacterCost(Character selectedChar){
		// The price is (allPlayers - 1)^3 × 10, capped at 250. For example, 3 players give 80 and
		// 4 players give 270, capped to 250. A discount fraction of 0.25 then turns 80 into 60,
		// and Max keeps the result from going below 0.
		Cost = Mathf.Min (Mathf.RoundToInt(Mathf.Pow(
			GameManager.Instance.allPlayers.Count-1,3)*10),250);
		Cost = Mathf.Max(Mathf.RoundToInt(Cost - Cost*selectedChar.PassiveLessPlayerCost()),0);

		return Cost;
	}
	
	public int AddButtonWidth{
		get{return 66;}
	}
	
	public string AddButtonSprite{
		get{ return "window_button_green";}
	}
	
	public bool AlreadyAddedPlayer(Character character){
		return true;
	}
	
	public bool AlreadyAddedClass(CharacterClass c){
		return true;
	}
	
	public bool ConfirmAddPlayer(int tavernIndex, int charIndex, int classIndex, int raceIndex){
		int currentChair = MasterManager.Instance.lastSelectedChair;
		int currentPrice = NewCharacterCost(GameLibrary.Instance.playersTypes[charIndex]);
		// Nothing is created if the gold cannot be spent.
		if(GameManager.Instance.SpendGold(currentPrice)){
			GameManager.Instance.CreateNewPlayer(
				GameLibrary.Instance.playersTypes[charIndex],
				GameLibrary.Instance.playersClass[classIndex],
			    GameLibrary.Instance.playersRaces[raceIndex],
			    currentChair
			);
			// The chat category comes from the character's name with '-' replaced by '_'.
			// Enum.Parse throws if no ChatCategory member has that name.
			ChatManager.Instance.RandomChat(
				(ChatCategory)Enum.Parse(
					typeof(ChatCategory),
					GameLibrary.Instance.playersTypes[charIndex].name.Replace('-', '_')
				),
				1,
				currentChair
			);

			TavernScreen.Populate();
            return true;
		}
        return false;
	}
	
	public string ConfirmMessage{
		get{return "NewPlayer_Confirmation";}
	}
	
	public string ConfirmTitle{
		get{return "NewPlayer_Confirmation_Title";}
	}
	
	public void OnEnable(int tavernIndex){}
	
	public bool ShowDeleteButton{
		get{return false;}
	}
	
	public int Level{
		get{return 1;}
	}
	
	public int Experience{
		get{return 0;}
	}

	void NewPlayerScreen.Customization.UpdateButton (JalririaSimpleButton button, Character selectedChar)
	{
		button.Text = AddButtonText (selectedChar);
		button.ButtonSprite.spriteName = this.AddButtonSprite;
		button.ButtonSprite.width = this.AddButtonWidth;
		button.IsEnabled = true;
	}
}
