/*
 * Rolls up to five party dice, or one generic die, against a target number for each die and shows
 * each result on its die. A caller first picks how results come back with SetNumber or
 * SetNumberReturnList, which store a callback and run Roll. Roll and SetupPartyDices fill _dices
 * and _rollingAtributeValues in step, with one target per die index. A coroutine (RollPartyDices,
 * RollPartyDicesDamageWhenFailed or RollSingleDie) then rolls each die in turn through RollDie,
 * gathers outcomes through small callbacks, reports them and hides the panel through Close, while
 * DiceRolled lets other code react to each settled die.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class RollPartyDicesScreen : MonoBehaviour 
{
	/// <summary>
	/// The single die used for GenericOneDie rolls; RollSingleDie reads its target from index 0 of
	/// _rollingAtributeValues.
	/// </summary>
	public DiceHelper genericDice;
	/// <summary>
	/// dice1 to dice5 become _dices[0] to _dices[4], and SetupPartyDices pairs die i with
	/// GameManager.Instance.players key i.
	/// </summary>
	public DiceHelper dice1;
	public DiceHelper dice2;
	public DiceHelper dice3;
	public DiceHelper dice4;
	public DiceHelper dice5;
	
	public GameObject partyDiceHolder;
	public Color changeLabelTextColor;

	/// <summary>
	/// Raised exactly once for each die that is actually rolled, with its final success after any
	/// bonus; it starts as an empty delegate so handlers can be added and removed with += and -=.
	/// </summary>
	public Action<DiceHelper, bool> DiceRolled = delegate { };
	
    /// <summary>
    /// Parallel lists: entry i of _rollingAtributeValues is the target for _dices[i], and hidden
    /// dice get 0 so the indexes stay aligned.
    /// </summary>
    private List<DiceHelper> _dices = new List<DiceHelper>();
	private List<int> _rollingAtributeValues = new List<int>();

	/// <summary>
	/// Set by SetNumberReturnList and called only when RollPartyDices runs with returnlist true.
	/// </summary>
	private Action<List<bool>> _listCallback;
	/// <summary>
	/// Set by SetNumber; it receives the success count, or in RollSingleDie the rolled value
	/// whether it succeeded or not.
	/// </summary>
	private Action<int> _callback;

	private AttributeRollType _rollType;
	
	private void Roll(AttributeRollType rollType, int targetNumber = -1) 
	{
		// The cast truncates to whole seconds, so Rolls started within the same second start from
		// the same seed.
		UnityEngine.Random.seed = (int) Time.realtimeSinceStartup;
        transform.localScale = Vector3.one;
        // Fresh lists each time, so SetupPartyDices appends exactly five entries, or SetupDie
        // exactly one for the generic die.
        _dices = new List<DiceHelper>();
		_rollingAtributeValues = new List<int>();
		_rollType = rollType;

		if(rollType == AttributeRollType.GenericOneDie)
        {
			SetupDie(genericDice, targetNumber, true);
		}
        else
        {
			SetupPartyDices(targetNumber);
		}
	}

	private void SetupPartyDices(int targetNumber = -1)
    {
		_dices.Add(dice1);
		_dices.Add(dice2);
		_dices.Add(dice3);
		_dices.Add(dice4);
		_dices.Add(dice5);

		for (int i = 0; i < 5; i++) 
		{
			DiceHelper curDice = _dices[i];
			
			Character character = null;
			
			// An explicit targetNumber (>= 0) is used as is; otherwise the target comes from the
			// member's attribute.
			int target = targetNumber;
			
			bool playerActive = false;
			// A seat counts only if players has key i and that character is alive; otherwise its
			// die is hidden and gets target 0.
			if(GameManager.Instance.players.TryGetValue(i, out character) && !character.isDead)
			{
				if(targetNumber < 0)
				{
					// An attribute total becomes a d20 target: for a Mind roll with mindtotal 8
					// the die needs 20 - 8 = 12 or more; a roll type other than Body, Senses or
					// Mind gives 20 - 0 = 20.
					target = _rollType == AttributeRollType.Body ? character.bodytotal : _rollType == AttributeRollType.Senses ? character.sensestotal : _rollType == AttributeRollType.Mind ? character.mindtotal : 0;
					target = 20 - target;
				}
				playerActive = true;
			}
			
			SetupDie(curDice, target, playerActive);
		}
	}

	private void SetupDie(DiceHelper dice, int attributeValue, bool playerActive)
    {
		dice.changeLabel.color = changeLabelTextColor;
		
		// Active dice get the roll type's sprite set and a clamped target; inactive dice are
		// hidden, which makes RollDie skip them.
		if(playerActive)
        {
			string spriteName = string.Empty;
			string namePrefix = string.Empty;
			switch(_rollType)
            {
				case AttributeRollType.Senses:
					spriteName = "dice";
					namePrefix = "dice-";
					break;
				case AttributeRollType.Body:
					spriteName = "dice_red";
					namePrefix = "dice_red-";
					break;
				case AttributeRollType.Mind:
					spriteName = "dice_blue";
					namePrefix = "dice_blue-";
					break;
				case AttributeRollType.GenericOneDie:
					spriteName = "dice_neutral";
					namePrefix = "dice_neutral-";
					break;
			}

			// Clamping to 1..20 keeps the label a reachable range: a target of 23 shows "20-20"
			// and a target of -3 shows "1-20".
			attributeValue = Mathf.Max(1, attributeValue);
			attributeValue = Mathf.Min(20, attributeValue);
			dice.changeLabel.text = attributeValue + "-20";
			
			_rollingAtributeValues.Add(attributeValue);

			dice.dice.spriteName = spriteName;
			// The animation prefix matches the sprite family, so the spinning frames use the same
			// colour as the resting die.
			dice.dice.GetComponent<UISpriteAnimation>().namePrefix = namePrefix;
			dice.diceNumberLabel.gameObject.SetActive(false);
			// The spin stays off until a roll coroutine turns it on, and the number label stays
			// hidden until RollDie shows the result.
			dice.dice.GetComponent<UISpriteAnimation>().enabled = false;
			dice.dice.GetComponent<UISprite>().color = Color.white;
			
			dice.shine.SetActive(false);
			dice.gameObject.SetActive(true);
		}
		else
        {
            dice.gameObject.SetActive(false);
			_rollingAtributeValues.Add(0);
		}
	}
    #region Custom Functions

	/// <summary>
	/// The callback later gets one bool for each die that rolled, but only when RollPartyDices runs
	/// with returnlist true; call this before that coroutine so the targets exist.
	/// </summary>
	public void SetNumberReturnList(Action<List<bool>> callback, AttributeRollType rollType, int targetNumber = -1)
    {
		_listCallback = callback;
		Roll(rollType, targetNumber);
	}
	
	/// <summary>
	/// Stores the callback for the success count, or for RollSingleDie's rolled value, then sets up
	/// the dice for rollType.
	/// </summary>
	public void SetNumber(Action<int> callback, AttributeRollType rollType, int targetNumber = -1)
    {
		_callback = callback;
		Roll(rollType, targetNumber);
	}
	
	public void SetColliderActive()
    {
		GetComponent<BoxCollider>().enabled = true;
	}
	
	public void DisableColliderActive()
    {
		GetComponent<BoxCollider>().enabled = false;
	}

    /// <summary>
    /// Filled by the success and failure callbacks during a party roll; a hidden die adds no entry,
    /// so the list can be shorter than five.
    /// </summary>
    private List<bool> _successList = null;
    #region RollFail

    /// <summary>
    /// Rolls the five party dice like RollPartyDices, but each failed die of a living member
    /// triggers an attack on that member by a random alive, unstunned monster before the next die
    /// rolls. rollBonuses is read at indexes 0 to 4 and is not replaced when null, so it needs five
    /// entries.
    /// </summary>
    public IEnumerator RollPartyDicesDamageWhenFailed(int[] rollBonuses, float singleDieDuration = 0.4f, bool useLabelEffects = true)
    {
        _successList = new List<bool>();

        //GENERATES DIE OR UPDATES THE DIE LIST
        if (_dices.Count == 0) //this means I came without setting the die first
        {
            this.SetupPartyDices();
        }
        
        // Input stays off for the whole sequence and comes back just before Close.
        UICamera.list[0].SetInputEnabled(false);

        partyDiceHolder.SetActive(true);

        genericDice.gameObject.SetActive(false);

        if(!this.gameObject.activeSelf)
        {
            this.gameObject.SetActive(true);
        }

        Action<int> successCallback = null;
        Action<int> failsCallback = null;
        int count = 0;
        for (int i = 0; i < 5; i++)
            _dices[i].dice.GetComponent<UISpriteAnimation>().enabled = true;

        successCallback = (X) => 
        {
            _successList.Add(true);
        };
        failsCallback = (X) => 
        {
            _successList.Add(false);
        };

        for (int i = 0; i < 5; i++)
        {
            DiceHelper curDice = _dices[i];
            // The entry count before the roll tells a hidden die, which adds no entry, apart from
            // a failed one.
            int rolls = _successList.Count;
            // Roll
            yield return StartCoroutine(RollDie(curDice,
                                                _rollingAtributeValues[i],
                                                rollBonuses[i],
                                                singleDieDuration,
                                                useLabelEffects,
                                                successCallback,
                                                failsCallback));

            if(_successList.Count != rolls)
            {
                if (_successList[_successList.Count - 1] == false)
                {
                    if (GameManager.Instance.players[i].isDead == false)
                    {
                        yield return new WaitForSeconds(0.1f);
                        if (GameManager.Instance.monsterManager.MonstersAlive > 0)
                        {
                            Character monster = GameManager.Instance.monsterManager.GetRandomAliveUnStunnedMonster();
                            if (monster != null)
                            {
                                // The attack runs to its end before the next die rolls, so a death
                                // shows up in the check below.
                                yield return StartCoroutine((monster as MonsterCharacter).Attack(GameManager.Instance.players[i]));
                            }
                        }
                        if (GameManager.Instance.players[i].isDead == true)
                        {
                            curDice.gameObject.SetActive(false);
                        }
                    }
                }
            }

            yield return new WaitForSeconds(0.1f);
            
        }
        // count is never raised in this method, so _callback, if set, is given 0; _listCallback is
        // not called here.
        if(_callback != null)
            _callback(count);

        yield return new WaitForSeconds(1f);

        UICamera.list[0].SetInputEnabled(true);
        Close();
    }

    #endregion

    #region Roll

    /// <summary>
    /// Rolls the five party dice one after another and reports either the success count to
    /// _callback or, with returnlist true, one bool per rolled die to _listCallback. A null
    /// rollBonuses means no bonus on any die.
    /// </summary>
    public IEnumerator RollPartyDices(int[] rollBonuses, float singleDieDuration = 0.4f, bool returnlist = false, bool useLabelEffects = true)
    {
		if(rollBonuses == null)
			rollBonuses = new int[5];

        _successList = new List<bool>();

        //GENERATES DIE OR UPDATES THE DIE LIST
        if (_dices.Count == 0) //this means I came without setting the die first
        {
            this.SetupPartyDices();
        }
        
        UICamera.list[0].SetInputEnabled(false);

        partyDiceHolder.SetActive(true);

        genericDice.gameObject.SetActive(false);

        if(!this.gameObject.activeSelf)
        {
            this.gameObject.SetActive(true);
        }
        
        Action<int> successCallback = null;
        Action<int> failsCallback = null;
        int count = 0;
        for (int i = 0; i < 5; i++)
            _dices[i].dice.GetComponent<UISpriteAnimation>().enabled = true;
        // In count mode no failure callback is passed, so failures add nothing and only successes
        // raise count.
        if(returnlist)
        {
            successCallback = (X) => 
            {
                _successList.Add(true);
            };
            failsCallback = (X) => 
            {
                _successList.Add(false);
            };
        }
        else 
        {
            successCallback = (X) => 
            {
                count++;
            };
        }
        for (int i = 0; i < 5; i++)
        {
            DiceHelper curDice = _dices[i];

            // Roll
            yield return StartCoroutine(RollDie(curDice,
                                                _rollingAtributeValues[i],
                                                rollBonuses[i],
                                                singleDieDuration,
                                                useLabelEffects,
                                                successCallback,
                                                failsCallback));

            yield return new WaitForSeconds(0.1f);
        }
        
        if(returnlist)
        {
            if(_listCallback != null)
                _listCallback(_successList);
        }
        else
        {
            if(_callback != null)
                _callback(count);
        }

        // The last results stay on screen for one second before input returns and the panel
        // closes.
        yield return new WaitForSeconds(1f);

        UICamera.list[0].SetInputEnabled(true);
        Close();
	}

    /// <summary>
    /// Rolls one die against target and reports the final value through succeeded or failed; a
    /// hidden die ends at once with neither called.
    /// </summary>
    private IEnumerator RollDie(DiceHelper die,
                                int target,
                                int rollBonus,
                                float time_s,
                                bool labelEffects,
                                Action<int> succeeded,
                                Action<int> failed)
    {
        if(!die.gameObject.activeSelf)
            yield break;

        MediaLibrary.Instance.PlayAudio("dice-roll");
        // time_s is how long the spin animation runs before the value is drawn.
        yield return new WaitForSeconds(time_s);
        die.dice.GetComponent<UISpriteAnimation>().enabled = false;

        // Integer Range excludes its upper bound, so this yields 1 to 20.
        int playerRoll = UnityEngine.Random.Range(1, 21);
        if(MasterManager.Instance.cheatRolls > 0)
        {
            playerRoll = MasterManager.Instance.cheatRolls;
        }

        // Checked after the cheat value, so in the tutorial the 1-to-6 roll replaces it.
        if(GameManager.Instance.IsReallyInTutorial)
        {
            playerRoll = UnityEngine.Random.Range(1, 7);
        }

        die.diceNumberLabel.text = playerRoll.ToString();
        die.diceNumberLabel.gameObject.SetActive(true);

        bool success = playerRoll >= target;

        // When a bonus will be applied, the first event is skipped; the event fires once after the
        // bonus. A natural 1 gets no bonus, so its event fires here.
        if((rollBonus <= 0 || playerRoll == 1) && DiceRolled != null)
            DiceRolled(die, success);

        Color diceColor = Color.white;
        // This sprite shows the unmodified result; when a bonus follows, it is replaced below.
        die.dice.GetComponent<UISprite>().spriteName = GetDiceSprite(success, _rollType, out diceColor);

        // When a bonus is still to come, the sound waits for the final result; a natural 1 takes
        // no bonus and sounds now.
        if(rollBonus < 1 || playerRoll == 1)
        {
            if(success)
                MediaLibrary.Instance.PlayAudio("dice-roll-success");
            else
                MediaLibrary.Instance.PlayAudio("dice-roll-fail");
        }

        yield return new WaitForSeconds(0.4f);

        // Bonus example: a 15 with +3 against target 18 becomes 18 and turns a failure into a
        // success; 19 + 3 is clamped to 20.
        if(rollBonus > 0 && playerRoll > 1)
        {
            playerRoll += rollBonus;
            playerRoll = Mathf.Clamp(playerRoll, 1, 20);
            
            die.diceNumberLabel.text = playerRoll.ToString();
            success = playerRoll >= target;

            if(DiceRolled != null)
                DiceRolled(die, success);

            die.dice.GetComponent<UISprite>().spriteName = GetDiceSprite(success, _rollType, out diceColor);

            if(success)
                MediaLibrary.Instance.PlayAudio("dice-roll-success");
            else
                MediaLibrary.Instance.PlayAudio("dice-roll-fail");
            
            yield return new WaitForSeconds(0.1f);
        }

        if(labelEffects)
        {
            string label = (!success) ? "MISS" : "OK!";
            Helper.LabelEffect(label,
                               die.transform.position, 1.5f,
                               new Vector3(0, 0.5f, 0), diceColor, true);
        }
        
        // Stats receive the final value, after any bonus.
        StatsCenter.RolledDice(playerRoll);

        if (success)
        {
            if(succeeded != null)
                succeeded(playerRoll);
        }
        else
        {
            if (failed != null)
                failed(playerRoll);
        }
    }

    /// <summary>
    /// Failed rolls always get the grey "dice_bw" sprite and gray colour; successes take the roll
    /// type's sprite and a matching label colour, with Senses shown green.
    /// </summary>
    private string GetDiceSprite(bool success, AttributeRollType rollType, out Color color)
    {
        string sprite = "dice_bw";
        color = Color.gray;
        if(success)
        {
            switch(rollType)
            {
                case AttributeRollType.Body:
                    sprite = "dice_red";
                    color = Color.red;
                    break;
                case AttributeRollType.Senses:
                    sprite = "dice";
                    color = Color.green;
                    break;
                case AttributeRollType.Mind:
                    sprite = "dice_blue";
                    color = Color.blue;
                    break;
                case AttributeRollType.GenericOneDie:
                    sprite = "dice_neutral";
                    color = Color.white;
                    break;
            }
        }
        return sprite;
    }

    /// <summary>
    /// Rolls genericDice against the target stored by Roll, so Roll must have run with
    /// GenericOneDie first. _callback is passed for both outcomes and so receives the rolled value
    /// either way; input is not disabled here.
    /// </summary>
    public IEnumerator RollSingleDie(bool labelEffects, int rollBonus, float rollAnimDuration = 1f, float totalTimeVisible = 2f)
    {
		//show the genericDice
        partyDiceHolder.SetActive(false);
        genericDice.gameObject.SetActive(true);

        if(!this.gameObject.activeSelf)
        {
            this.gameObject.SetActive(true);
        }

        genericDice.dice.GetComponent<UISpriteAnimation>().enabled = true;
        
		// Roll die
		yield return StartCoroutine(RollDie(genericDice,
                                 _rollingAtributeValues[0], // Target number
                                 rollBonus,
                                 rollAnimDuration, labelEffects, _callback, _callback));
        
        // The delay counts from the end of RollDie, so with the default values the die stays up
        // one more second.
        JalririaExtensions.DelayedAction(this, () => 
        {
            Close();
        }, totalTimeVisible - rollAnimDuration);
    }

    #endregion

    /// <summary>
    /// Deactivating the object also stops coroutines running on this component, so each roll
    /// coroutine calls this only as its last step.
    /// </summary>
    private void Close()
    {
        DisableColliderActive();
        gameObject.SetActive(false);
    }
    #endregion
}
