using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Keeps the battle turn order, rolls initiative and counts rounds. Call Reset before adding
/// characters, since the list starts unset.
/// </summary>
public class InitiativeRoll
{
	#region instance fields
	
	List<Character> initiative;
	
	#endregion
	
	#region instance properties
	
    public int roundNumber {get; private set;}
    public bool roundOver {get; private set;}

    /// <summary>
    /// Throws while currentTurn is still -1, that is, before the first NextTurn after Reset.
    /// </summary>
    public Character CharWithTurn
    {
	    get
	    {
	        return initiative[currentTurn];
	    }
    }
    /// <summary>
    /// Loops forever if every character is dead or feared.
    /// </summary>
    public Character NextCharWithTurn
    {
	    get
	    {
		    Character nextTurnCharacter = initiative[GetNextTurnNumber()];
		    return nextTurnCharacter;
	    }
    }
	
	#endregion
	
	#region instance interface	
    /// <summary>
    /// Replaces the character that has the current turn with a new instance.
    /// </summary>
    /// <param name="newcharacter">New character.</param>
    public void ReplaceCharacter(Character newcharacter)
    {
        initiative[currentTurn] = newcharacter;
    }
    /* Advance the turn, and if we have a new round increase roundNumber
     * 
     * Returns new turn
     */
    public int NextTurn()
    {
        int old_turn = currentTurn;

        currentTurn = GetNextTurnNumber();
        // A wrap to a lower index means the end of the list was passed, so a new round begins.
        // With three characters, going from turn 2 to turn 0 ends the round.
        if(old_turn > currentTurn)
        {
            roundOver = true;
            roundNumber ++;
        } else {
            roundOver = false;
        }
        ScreenHelper.Instance
                    .GetScreen<HUD>( "Panel-HUD" )
                    .UpdateBattleHUDs(CharWithTurn);
        return currentTurn;
    }

    /// <summary>
    /// Skips dead and feared characters. Starting from -1 it checks index 0 first.
    /// </summary>
    private int GetNextTurnNumber()
    {
        int nextTurn = currentTurn;
        do { // continue until a character that is neither dead nor feared
            // Repeat wraps into the range from 0 to Count, so with a Count of 4, index 3 + 1
            // becomes 0.
            nextTurn = Mathf.RoundToInt(Mathf.Repeat(nextTurn + 1, initiative.Count));
        } while(initiative[nextTurn].isDead || initiative[nextTurn].isFeared);
        
        return nextTurn;
    }

    int currentTurn = -1;
	/// <summary>
	/// Reset the initiative and turn order
	/// </summary>
	public void Reset()
	{
		initiative = new List<Character>();
        currentTurn = -1;
        roundNumber = 1;
	}

	/// <summary>
	/// Add the specified characters to initiative.
	/// </summary>
	public void AddCharacters(IEnumerable<Character> chars)
	{		
        initiative.AddRange(chars);
	}
    public void AddCharacter(Character character)
    {
        initiative.Add(character);
    }
	
	/// <summary>
	/// Roll!
	/// </summary>
	public void Roll()
	{
        initiative.ForEach(c1 => {
            // Range with ints excludes the upper bound, so the random bonus is 1 to 12.
            c1.auxInitiative = c1.initiative + UnityEngine.Random.Range(1, 13);
        });
        // Sorts from highest to lowest auxInitiative. List.Sort is not stable, so ties end up in
        // no fixed order.
        initiative.Sort((c1, c2) => c2.auxInitiative - c1.auxInitiative);
	}
	
	/// <summary>
	/// The player character standing in 'position'
	/// </summary>
	public Character GetInitiativeCharacterAt(int position)
	{
		foreach(Character character in initiative)
			if(character is PlayerCharacter && character.Position == position)
				return character;
		
		return null;
	}

	/// <summary>
	/// Maps the index of a player character in turn order to its Position. Non-player characters
	/// are not counted, and -1 means there are fewer players than that.
	/// </summary>
	public int GetInitiativePosition(int position)
	{
		int r =  0; 
		foreach(Character entity in initiative)
		{
		    if(entity is PlayerCharacter)
		    {
		    	if(r == position)
		    		return entity.Position;
		    	r ++;
		    }
		}
		return -1;
	}
	
	public IEnumerable<Character> Characters { get { return initiative; } }
	#endregion
}
