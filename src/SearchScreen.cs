/*
 * Lets the party spend gold to search the current place for its secrets, and shows one slot per
 * secret and the clue progress. OnEnable copies the place's secrets, takes the highest SuccessRate
 * as the clue maximum and builds the slots. Search pays SearchCost, then SearchStuff runs a Mind
 * roll on RollPartyDicesScreen, whose success count arrives through CluesFound. That count is
 * added to the place's stored clues, and each unfound secret whose SuccessRate is within the new
 * total is granted. _rolledClues doubles as a busy flag: -2 means idle, and Search and Close act
 * only then.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class SearchScreen : MonoBehaviour, IInputListener, IInputKeyListener, IMovementAxisListener, IFullInputListener 
{
    private enum SecretStatus
    {
        Remaining,
        NotEnoughCharacters,
        AllFound
    }

	/// <summary>
	/// Horizontal spacing, in local units, between neighbouring secret slots.
	/// </summary>
	private const int slotGapX = 52;
	
	/// <summary>
	/// Gold charged per search; also shown in the search button text.
	/// </summary>
	public static readonly int SearchCost = 5;
	
	public UILabel secretsStatusLabel;
	public UILabel secretDescriptionLabel;
	public UILabel secretName;
	public GameObject slotPrefab;
	public GameObject secretsNest;
	public UIAtlas itemAtlas;
	public UIAtlas searchAtlas;
	
    [SerializeField]
	private UIProgressBar _cluesBar;
    [SerializeField]
	private JalririaSimpleButton _startButton;
	[SerializeField]
	private GameObject _clueFoundEffectPrefab;
	[SerializeField]
	private GameObject _clueEffectNest;
	/// <summary>
	/// Five pooled effects made in Awake, one for each die that can succeed in a party roll.
	/// </summary>
	private List<GameObject> _clueFoundEffects;
	
	#region Clues
	
	/// <summary>
	/// Clues are stored per place in GameManager, so progress outlives this screen.
	/// </summary>
	private int CurrentClues
    {
		get
		{
			return GameManager.Instance.GetCluesFound(_place);
		}
		set
		{
			GameManager.Instance.UpdateCluesFound(_place, value);
		}
	}
    #endregion

    private List<SecretSlot> _secretSlots;
    private List<Secret> _secrets;
    private Place _place;
    private int _foundSecrets = 0;
    /// <summary>
    /// -2 while idle, -1 while a search is rolling, otherwise the success count from the last roll
    /// until SearchStuff resets it.
    /// </summary>
    private int _rolledClues;
    /// <summary>
    /// Counts DiceRolled events during one search to pick an effect from the pool.
    /// </summary>
    private int _diceIndex;
    /// <summary>
    /// Highest SuccessRate among the place's secrets; reaching it unlocks every secret.
    /// </summary>
    private int _maxClues;

    #region Initialization

    public UILabel controllerClose,
                   controllerConfirm;
    public GameObject buttonsBG,
                      controllerBG;

    private void Awake()
    {
        _secretSlots = new List<SecretSlot>();
        
        _clueFoundEffects = new List<GameObject>();
        for (int i = 0; i < 5; ++i)
        {
            GameObject effect = NGUITools.AddChild(_clueEffectNest, _clueFoundEffectPrefab);
            effect.name = "ClueFoundEffect" + i;
            NGUITools.SetActive(effect, false);
            _clueFoundEffects.Add(effect);
        }
    }

    private void UpdateSearchButton()
    {
        string buttonMessage = string.Empty;
        // Remaining shows the cost, NotEnoughCharacters a hint and AllFound an empty text; an
        // empty text hides both the button and the controller prompt.
        switch (this.GetSecretStatus())
        {
            case SecretStatus.Remaining:
                buttonMessage = string.Format(Language.Get("Search_Button_Search", "Interface"), SearchCost);
                break;
            case SecretStatus.NotEnoughCharacters:
                buttonMessage = Language.Get("Search_Button_MoreCharacters", "Interface");
                break;
            case SecretStatus.AllFound:
                buttonMessage = string.Empty;
                break;
        }
        this.controllerConfirm.text = "[icon_gamepad_a] " + buttonMessage;
        _startButton.Text = buttonMessage;
        _startButton.gameObject.SetActive(!string.IsNullOrEmpty(buttonMessage));
        // Pressable only while a secret remains, someone is alive and the party can pay.
        _startButton.IsEnabled = (this.GetSecretStatus() == SecretStatus.Remaining) && GameManager.Instance.CanAfford(SearchCost);
        this.controllerConfirm.gameObject.SetActive(!string.IsNullOrEmpty(buttonMessage));
    }

    private int _selectedButton = -1;
    private void OnEnable()
    {
        _place = GameManager.Instance.placeGO;
        
        _secrets = new List<Secret>(_place.secrets);
        _maxClues = 0;
        _selectedButton = -1;
        foreach(Secret secret in _secrets)
        {
            // For example, secrets with SuccessRate 2, 5 and 3 give _maxClues 5.
            if(secret.SuccessRate > _maxClues)
                _maxClues = secret.SuccessRate;
        }

        this.UpdateCluesBar(CurrentClues, false);
        this.CreateSecretSlots();
        this.ResetSecretTexts();

        // Deselects every slot after CreateSecretSlots, which may have selected found secrets
        // through UpdateInfo.
        for (int i = 0; i < _secretSlots.Count; i++)
        {
            this.SelectButton(i, false);
        }

        this.UpdateSearchButton();

        // Marks the screen idle so Search and Close are allowed.
        _rolledClues = -2;

		JalririaInputManager.RegisterListener(this);
        this.OnControllerChange();
	}

    private void OnDisable()
    {
        // Walks backwards so RemoveAt never shifts an entry still to be visited.
        for (int i = _secretSlots.Count - 1; i >= 0; i--)
        {
            Destroy(_secretSlots[i].gameObject);
            _secretSlots.RemoveAt(i);
        }
        ControllerSelector.Instance.Close(false);
        JalririaInputManager.UnregisterListener(this);
    }
    #endregion

    public void OnControllerChange()
    {
        this.buttonsBG.SetActive(!MasterManager.Instance.controllerPanels);
        this.controllerBG.SetActive(MasterManager.Instance.controllerPanels);
    }

    public void OnKeyPress(string evt, bool isPressed)
    {
        switch(evt)
        {
            case "Accept / Confirm":
                // Same conditions as the button's enabled state, so the controller cannot search
                // when the button could not.
                if ((this.GetSecretStatus() == SecretStatus.Remaining) && GameManager.Instance.CanAfford(SearchCost))
                    this.Search();
                break;
            case "Cancel / Close":
                this.Close();
                break;
            default:
                // Other events return before the tap sound, so only these two play it.
                return;
        }
        MediaLibrary.Instance.PlayTapSound();
    }

    public void OnAxisMovement(string evt, Vector2 movement)
    {
        switch(evt)
        {
            case "leftstick":
                // Built on the first stick move from slots whose collider is enabled, starting at
                // _selectedButton; once the selector is closed elsewhere, the next move rebuilds
                // it from the current slots.
                if (ControllerSelector.Instance.Initialized == false)
                {
                    List<JalririaSimpleButton> buttons = _secretSlots.ConvertAll(x => x.GetComponent<JalririaSimpleButton>());
                    buttons.RemoveAll(x => x.Collider.enabled == false);
                    ControllerSelector.Instance.Init(false, false, _selectedButton, buttons.ToArray());
                }
                ControllerSelector.Instance.Move(movement);
                break;
        }
    }

    #region Clues
    private void UpdateCluesBar(int count, bool animate)
    {
        // For example, 3 clues of a maximum of 6 give 0.5.
        float finalValue = (float)count / (float)_maxClues;

        if(animate)
        {
            // iTween calls the "onupdate" method by name on this gameObject, so
            // UpdateCluesBarCallback must keep its name and float parameter.
            iTween.ValueTo(gameObject, iTween.Hash("from", _cluesBar.value,
                                                   "to", finalValue,
                                                   "time", 0.5f,
                                                   "onupdate", "UpdateCluesBarCallback",
                                                   "easetype", iTween.EaseType.spring));
        }
        else
            UpdateCluesBarCallback(finalValue);
    }
    private void UpdateCluesBarCallback(float value)
    {
        _cluesBar.value = value;
    }

    #endregion

    #region Private Methods

    private void ResetSecretTexts()
    {
        secretDescriptionLabel.text = Language.Get("Search_Description", "Interface");
        secretName.text = string.Empty;
    }

    #region SecretSlots
    public void CreateSecretSlots()
    {
        // Centres the row on x = 0: with three secrets p is -52, so the slots sit at -52, 0 and
        // 52.
        float p = (_secrets.Count - 1) * slotGapX * -0.5f;

        _foundSecrets = 0;

        // Create SecretSlots
        for (int i = 0; i < _secrets.Count; i++)
        {
            SecretSlot slot = (Instantiate(slotPrefab) as GameObject).GetComponent<SecretSlot>();
            slot.transform.parent = secretsNest.transform;
            // Reparenting keeps world scale, so local scale is set back to 1 to match the nest.
            slot.transform.localScale = Vector3.one;
            slot.transform.localPosition = new Vector3(p + i * slotGapX, -2, 0);
            _secretSlots.Add(slot);
        }

        int id = 0;
        foreach (Secret secret in _secrets)
        {
            SecretSlot slot = _secretSlots[id];
            slot.Setup(secret, itemAtlas, searchAtlas);
            // The slot calls UpdateInfo by name with its index, so that method must stay public
            // and take a single int.
            slot.SetButtonCallback("UpdateInfo", this, new object[] { id });
            
            if(secret.Found)
            {
                _foundSecrets++;
                // Shows the found secret's text and selects its slot; with several found, the last
                // one wins.
                this.UpdateInfo(id);
            }

            id++;
        }

        // Clears the selection index that UpdateInfo set; the slots' selected look is left as it
        // is.
        _selectedButton = -1;
        this.UpdateCluesFoundLabel();
    }

    private IEnumerator AnimateSecretSlots()
    {
        int id = 0;
        _foundSecrets = 0;
        foreach (Secret secret in _secrets)
        {
            SecretSlot slot = _secretSlots[id];
            bool wasRevealed = slot.Revealed;
            // Only slots not yet revealed are touched, with a 0.3 s pause after each; the collider
            // is enabled only for a found secret, so only found slots can be clicked or reached by
            // the controller.
            if(wasRevealed == false)
            {
                slot.Reveal(secret.Found);
				slot.SetDifficulty(secret);
                slot.collider.enabled = secret.Found;
                if (secret.Found)
                {
                    _foundSecrets++;
                    this.UpdateInfo(id);
                    // Closes the controller selector so the next stick move rebuilds its list with
                    // the newly clickable slot.
                    ControllerSelector.Instance.Close(false);
                }
                yield return new WaitForSeconds(0.3f);
            }
            id++;
        }
        _startButton.IsEnabled = (this.GetSecretStatus() == SecretStatus.Remaining) && GameManager.Instance.CanAfford(SearchCost);
        _startButton.gameObject.SetActive(_startButton.IsEnabled);
        this.UpdateCluesFoundLabel();
        // UpdateSearchButton runs last and sets the final visibility from the status message.
        this.UpdateSearchButton();
    }

    private void UpdateCluesFoundLabel()
    {
        secretsStatusLabel.text = string.Format(Language.Get("Search_SecretsFound", "Interface"), CurrentClues, _maxClues);
    }
    #endregion
    
    /// <summary>
    /// Callback given to RollPartyDicesScreen.SetNumber; it receives the number of successful dice.
    /// </summary>
    public void CluesFound(int count)
    {
        _rolledClues = count;
    }

    /// <summary>
    /// Recounts found secrets on every call; a place with no secrets counts as AllFound, since 0
    /// &lt; 0 is false.
    /// </summary>
    private SecretStatus GetSecretStatus()
    {
        _foundSecrets = 0;
        foreach(Secret secret in _secrets)
        {
            if(secret.Found)
                _foundSecrets++;
        }
        if (_foundSecrets < _secrets.Count)
        {
            if (GameManager.Instance.PlayersAlive() > 0)
            {
                return SecretStatus.Remaining;
            }
            else
            {
                return SecretStatus.NotEnoughCharacters;
            }
        }
        else
        {
            return SecretStatus.AllFound;
        }
    }

    public void Search()
    {
        this.ResetSecretTexts();


        // A second press during a search finds -1 here and does nothing; if SpendGold fails the
        // screen stays idle.
        if (_rolledClues == -2)
        {
            if (GameManager.Instance.SpendGold(SearchCost) == true)
            {
                _rolledClues = -1;
                StartCoroutine(this.SearchStuff());
            }
        }

    }
    private IEnumerator SearchStuff()
    {
        // IsEnabled is false here, so both the button and the controller prompt are hidden during
        // the roll.
        _startButton.IsEnabled = false;
        _startButton.gameObject.SetActive(_startButton.IsEnabled && !MasterManager.Instance.controllerPanels);
        this.controllerConfirm.gameObject.SetActive(_startButton.IsEnabled && MasterManager.Instance.controllerPanels);

        _diceIndex = 0;
        RollPartyDicesScreen rollScreen = ScreenHelper.Instance.GetScreen<RollPartyDicesScreen>("Panel-RollPartyDices");
        // Mind roll with no fixed target, so each living member's die needs 20 minus their Mind
        // total.
        rollScreen.SetNumber(this.CluesFound, AttributeRollType.Mind);
        // Subscribed only for this roll and removed right after, so rolls made elsewhere play no
        // clue effects.
        rollScreen.DiceRolled += this.PlayClueFoundEffect;

        int[] rollBonuses = GameManager.Instance.GetBonusToInvestigateRoll();
        // returnlist false makes the roll screen report the success count to CluesFound before
        // this coroutine resumes; label effects are turned off.
        yield return StartCoroutine(rollScreen.RollPartyDices(rollBonuses, 0.4f, false, false));

        rollScreen.DiceRolled -= this.PlayClueFoundEffect;
        
        List<Secret> secrets = new List<Secret>(GameManager.Instance.placeGO.secrets);
        int clues = this.CurrentClues;
        
        clues += this._rolledClues;
        // For example, 3 stored clues plus 4 rolled with a maximum of 5 give 5.
        clues = Mathf.Clamp(clues, 0, this._maxClues);

        bool unlockedSomething = false;
        foreach(Secret secret in secrets)
        {
            // One search can unlock several secrets at once.
            if(clues >= secret.SuccessRate && !secret.Found)
            {
                this.GetSecret(secret);

                StatsCenter.Searched(secret.SecretKey);

                unlockedSomething = true;
            }
        }
        if(!unlockedSomething)
        {
            StatsCenter.Searched(null);
        }
        if(clues == _maxClues)
        {
            StatsCenter.AllSearchCluesFound();
        }

        this.UpdateCluesBar(clues, true);
        // The bar animates from its current displayed value; the new total is stored before
        // AnimateSecretSlots so its label shows it.
        this.CurrentClues = clues;
        
        yield return StartCoroutine(this.AnimateSecretSlots());

        // Back to idle only after the slot animation, so Close and Search stay blocked until then.
        this._rolledClues = -2;
    }

    private void PlayClueFoundEffect(DiceHelper dice, bool yes)
    {
        if(yes)
        {
            StartCoroutine(this.ClueFoundEffect(dice, _diceIndex));
        }
        // Raised for every rolled die, failed ones too, so each index matches one rolled die and
        // each pooled effect is used at most once per search.
        _diceIndex++;
    }

    private IEnumerator ClueFoundEffect(DiceHelper dice, int index)
    {
        GameObject go = _clueFoundEffects[index];

        // Moved onto the combat effects panel, placed at the die and raised 40 local units.
        go.transform.SetParentKeepingLocalScale(CombatEffectsPanel.Instance.transform);
        go.transform.position = dice.dice.transform.position;
        go.transform.localPosition += Vector3.up * 40f;
        
        // Starts invisible before activation; MoveFrom then carries it from the die up to the
        // raised spot while it fades in.
        TweenAlpha.Begin(go, 0f, 0f);
        NGUITools.SetActive(go, true);

        TweenAlpha.Begin(go, 0.1f, 1f);
        iTween.MoveFrom(go, iTween.Hash("position", dice.dice.transform.position,
                                        "time", 0.6f,
                                        "easetype", iTween.EaseType.spring));

        yield return new WaitForSeconds(1f);
        TweenAlpha.Begin(go, 0.2f, 0f);

        yield return new WaitForSeconds(0.2f);
        
        NGUITools.SetActive(go, false);
    }

    /// <summary>
    /// Grants one secret's reward and then records it as found. Unsupported types show an error
    /// popup and return before AddSecretFound, so they stay unfound and match again on the next
    /// search.
    /// </summary>
    private void GetSecret(Secret secret)
    {
        if(secret == null)
        {
            Debug.LogError("Secret was null! Doing nothing.");
            return;
        }

        switch(secret.Type)
        {
            case Secret.SecretType.treasure:
                Item item = secret.GetItem();

                GameManager.Instance.AddItemToInventory(item, secret.Amount);
                StatsCenter.PartyGainedNewItem(item, secret.Amount);

                break;
            case Secret.SecretType.recipe:
                GameManager.Instance.AddRecipeUnlocked(secret.Parameter);

                break;
            case Secret.SecretType.gold:
                GameManager.Instance.GainGold(secret.Amount, false);
                break;

            default:
                Popup.AlertOptions options = new Popup.AlertOptions();
                PopupAlert.Show(options
                    .Title("Error")
                    .Message(string.Format("Secret type '{0}' not implemented! Doing nothing.", secret.Type.ToString())));
                return;
        }
        GameManager.Instance.AddSecretFound(secret.SecretKey);
    }

    #region Secret descriptions
    /// <summary>
    /// Only a found secret changes the texts and selection; clicking an unfound slot leaves
    /// everything as it was.
    /// </summary>
    public void UpdateInfo(int index)
    {
        if(_secrets[index].Found)
        {
            secretDescriptionLabel.text = _secrets[index].SecretDescription;

            if(_secrets[index].Type == Secret.SecretType.gold)
                secretDescriptionLabel.text += " (" + _secrets[index].Amount + " " + Language.Get("Gold", "Interface") + ")";
				
            secretName.text = _secrets[index].SecretName;

            // Selects this slot and deselects the others.
            for (int i = 0; i < _secretSlots.Count; i++)
            {
                this.SelectButton(i, (i == index));
            }
        }
    }

    /// <summary>
    /// Shows one slot's texts without changing the selection; -1 restores the default description,
    /// and an unfound secret shows the clues it needs.
    /// </summary>
    private void Highlight(int index)
    {
        if (index == -1)
        {
            this.ResetSecretTexts();
            return;
        }
        if (_secrets[index].Found)
        {
            secretDescriptionLabel.text = _secrets[index].SecretDescription;
            
            if (_secrets[index].Type == Secret.SecretType.gold)
                secretDescriptionLabel.text += " (" + _secrets[index].Amount + " " + Language.Get("Gold", "Interface") + ")";

            secretName.text = _secrets[index].SecretName;
        }
        else
        {
            secretName.text = string.Empty;
            secretDescriptionLabel.text = string.Format(Language.Get("Search_CluesNotFound"), _secrets[index].SuccessRate);
        }
    }

    /// <summary>
    /// Restores the texts of the selected slot, or the default ones when none is selected.
    /// </summary>
    private void RemoveHighlight()
    {
        this.Highlight(_selectedButton);
    }

    /// <summary>
    /// Deselecting leaves _selectedButton unchanged, so it keeps the last selected index.
    /// </summary>
    private void SelectButton(int button, bool selected)
    {
        if(selected)
            _selectedButton = button;
        _secretSlots[button].SelectButton(selected);
    }
    #endregion

    #endregion

    #region Public Methods

    public void Close()
    {
        // Ignored while a search is running, so the screen cannot close mid-roll.
        if (_rolledClues == -2)
        {
            ScreenHelper.Instance.Trigger(PanelStates.Back);
        }
    }

    #endregion
}
