/*
 * Shows the reward summary after a battle, treasure, quest or secret encounter. Callers use the
 * static Show, or ShowAsync to wait until the panel is left; both fetch the panel and call
 * SetScreen, which fills the XP, gold, bonus and item labels, plays the jingle and picks the
 * title. Bonus lines are copies of hidden template labels stacked below one another and are
 * destroyed at the start of the next SetScreen. Closing by input is ignored during the first
 * second after SetScreen resets timerToClose.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using JalririaDebug;

public class VictoryScreen : MonoBehaviour, IInputListener, IInputKeyListener
{
    /// <summary>
    /// One bonus line: a translation key and the amount formatted into it.
    /// </summary>
    public class Bonus
    {
        public string translationKey;
        public int value;

        public Bonus(string key, int value)
        {
            translationKey = key;
            this.value = value;
        }
    }

    /// <summary>
    /// Label copies made by MakeLabelCopy, kept so the next SetScreen can destroy them.
    /// </summary>
    private List<GameObject> instantiatedLabels = new List<GameObject> (4);

    public GameObject titleVictory;
    public GameObject titleQuestDone;

    public UILabel xp;
    public UILabel xpBonusTemplate;

    public UILabel gold;
    public UILabel goldBonusTemplate;

    public UISprite item;
    public UILabel itemName;
    public UILabel itemDescription;

    /// <summary>
    /// Seconds since SetScreen, reset there and checked by Close.
    /// </summary>
    private float timerToClose = 0f;

    /// <summary>
    /// Time.time at enable, used by ShouldNotBeClosed.
    /// </summary>
    private float _timeEnabled;

    public UILabel continueLabel;
    public UILabel controllerLabel;

    void Update()
    {
        timerToClose += Time.deltaTime;
    }

    public void OnEnable()
    {
        _timeEnabled = Time.time;

        // Templates stay hidden; only their copies are shown.
        xpBonusTemplate.gameObject.SetActive (false);
        goldBonusTemplate.gameObject.SetActive (false);

        JalririaInputManager.RegisterListener(this);
        OnControllerChange();
    }

    void OnDisable()
    {
        JalririaInputManager.UnregisterListener(this);
    }

    public void OnControllerChange()
    {
        continueLabel.gameObject.SetActive(!MasterManager.Instance.controllerPanels);
        controllerLabel.gameObject.SetActive(MasterManager.Instance.controllerPanels);
    }

    /// <summary>
    /// Accept and cancel both try to close; any other event returns without the tap sound.
    /// </summary>
    public void OnKeyPress(string evt, bool isPressed)
    {
        switch (evt)
        {
            case "Accept / Confirm":
            case "Cancel / Close":Close();break;
            default: return;
        }
        MediaLibrary.Instance.PlayTapSound();
    }
    
    /// <summary>
    /// Reports that the panel must stay open during the first 0.25 seconds after enabling, or when
    /// the requested panel is Settings.
    /// </summary>
    public bool ShouldNotBeClosed(PanelStates trigger)
    {
        bool isSettings = trigger == PanelStates.Settings;
        
        // Minimal time to close this
        bool isActive = Time.time - _timeEnabled < 0.25f;
        return isActive || isSettings;
    }
    
    /// <summary>
    /// Keeps yielding while the panel or Settings opened from it is current, so a caller's
    /// coroutine resumes only after the player leaves.
    /// </summary>
    public static IEnumerator ShowAsync(int experience, List<Bonus> xpBonuses, int gold, List<Bonus> goldBonuses, List<Item> droppedItems, VictoryType type, VictoryJingle jingle = VictoryJingle.None)
    {
        Show(experience, xpBonuses,  gold, goldBonuses, droppedItems, type, jingle);
        while(ScreenHelper.Instance.CurrentPanelState == PanelStates.Victory || ScreenHelper.Instance.CurrentPanelState == PanelStates.Settings)
        {
            yield return null;
        }
    }
    
    public static void Show(int experience, List<Bonus> xpBonuses, int gold, List<Bonus> goldBonuses, List<Item> droppedItems, VictoryType type, VictoryJingle jingle = VictoryJingle.None)
    {
        VictoryScreen victoryChecker = (VictoryScreen)ScreenHelper.Instance.GetScreen<VictoryScreen> ("Panel-Victory");
        victoryChecker.SetScreen(experience, xpBonuses, gold, goldBonuses, droppedItems, type, jingle);

        ScreenHelper.Instance.Trigger (PanelStates.Victory);
    }

    /// <summary>
    /// Clears old bonus copies, then fills every field from the given rewards.
    /// </summary>
    private void SetScreen(int experience, List<Bonus> xpBonuses, int gold, List<Bonus> goldBonuses, List<Item> droppedItems, VictoryType type, VictoryJingle jingle)
    {
        Debug.Log("*** CurrentPanelState: " + ScreenHelper.Instance.CurrentPanelState);

        instantiatedLabels.ForEach(delegate(GameObject X) {
            Destroy(X);
        });
        instantiatedLabels.Clear ();

        gameObject.SetActive (true);
        timerToClose = 0f;
        // A total of zero or less leaves the line blank rather than showing zero.
        xp.text = experience > 0 ? Language.GetWithParams ("Victory_XpForParty", experience) : string.Empty;

        int counter = 0;
        if(xpBonuses != null)
        {
            foreach (Bonus xpBonus in xpBonuses)
            {
                // Only positive bonuses get a line, and the counter stacks them, e.g. the second
                // one drawn one template height below the first.
                if(xpBonus.value > 0) {
                    MakeLabelCopy (counter, xpBonus, xpBonusTemplate);
                    ++counter;
                }
            }
        }

        this.gold.text = gold > 0 ? Language.GetWithParams ("Victory_GoldForParty", gold) : string.Empty;

        // Gold bonuses start their own stack from 0 under their own template.
        counter = 0;

        if(goldBonuses != null)
        {
            foreach (Bonus goldBonus in goldBonuses)
            {
                if(goldBonus.value > 0)
                {
                    MakeLabelCopy (counter, goldBonus, goldBonusTemplate);
                    ++counter;
                }
            }
        }

        // Only the first dropped item is shown; a count above one adds a suffix, e.g. three items
        // gives " x3".
        if(droppedItems != null && droppedItems.Count > 0)
        {
            item.spriteName = droppedItems[0].SpriteName;
            item.MakePixelPerfect();
            itemName.text = droppedItems[0].ItemName(1) + (droppedItems.Count <= 1 ? string.Empty : " x" + droppedItems.Count.ToString());
            // Description width is half the screen minus 20, e.g. 620 on a 1280 wide screen.
            itemDescription.width = Mathf.RoundToInt(Screen.width / 2f) - 20;
            itemDescription.text = droppedItems[0].Description;
            // Items without a description fall back to their use description.
            if (itemDescription.text == string.Empty)
                itemDescription.text = droppedItems[0].UseDescription;
        }
        else
        {
            itemName.text = string.Empty;
            itemDescription.text = Language.Get("Victory_NoItemsFound");
            item.spriteName = string.Empty;
        }
        
        PlayVictoryMusic(jingle);

        // Quest and SecretEncounter use the quest title; every other type uses the victory title,
        // as Battle or else treasure.
        bool isQuest = type == VictoryType.Quest || type == VictoryType.SecretEncounter;
        titleQuestDone.SetActive(isQuest);
        titleVictory.SetActive(!isQuest);
        
        if(isQuest == false)
        {
            string identifier = type == VictoryType.Battle ? "Victory_Battle_Title" : "Victory_Treasure_Title";
            titleVictory.SetLabelTextRecursive(Language.Get(identifier));
        }
        else
        {
            string identifier = type == VictoryType.Quest ? "Victory_Quest_Title" : "Victory_SecretEncounter_Title";
            titleQuestDone.SetLabelTextRecursive(Language.Get(identifier));
        }
        StartCoroutine(AnimateScreen());
    }

    /// <summary>
    /// Maps a jingle to a track: None plays nothing, Treasure plays a sound effect instead of
    /// music, and any unlisted value plays the easy victory track.
    /// </summary>
    public void PlayVictoryMusic(VictoryJingle type)
    {
        string victoryTrack = string.Empty;
        switch(type)
        {
            case VictoryJingle.None: return;
            case VictoryJingle.Boss: victoryTrack = "music-victory-boss"; break;
            case VictoryJingle.Quest: victoryTrack = "music-victory-quest"; break;
            case VictoryJingle.Treasure: MediaLibrary.Instance.PlayAudio("chest-secret", 0f); return;
            default: victoryTrack = "music-victory-easy"; break;
        }
        MediaLibrary.Instance.PlayMusic(victoryTrack, false, true);
    }

    /// <summary>
    /// Clones a template label under the same parent, shifts its anchors down by counter template
    /// heights and fills in the bonus text.
    /// </summary>
    private void MakeLabelCopy(int counter, Bonus bonus, UILabel template)
    {
        // Positive amounts get a plus sign, e.g. 25 becomes "+25"; others keep their own sign and
        // are greyed below.
        string value = bonus.value > 0 ? "+" + bonus.value : bonus.value.ToString();
        string text = Language.GetWithParams (bonus.translationKey, value);
        GameObject label = Instantiate(template.gameObject) as GameObject;
        label.transform.SetParentKeepingLocalScale(template.transform.parent);
        UIWidget widget = label.GetComponent<UIWidget> ();
        // Moving top and bottom anchors by the same amount keeps the label height while stacking
        // it, e.g. counter 2 with height 30 moves it 60 down.
        widget.topAnchor.absolute -= template.height * counter;
        widget.bottomAnchor.absolute -= template.height * counter;
        widget.UpdateAnchors ();
        
        UILabel lb = label.GetComponent<UILabel>();
        lb.text = text;
        if (bonus.value < 1)
            lb.color = Color.gray;
        label.SetActive (true);
        
        instantiatedLabels.Add (label);
    }

    IEnumerator AnimateScreen()
    {
        yield break;
    }

    /// <summary>
    /// Ignored until more than one second has passed since SetScreen, so a press carried over from
    /// gameplay cannot skip the rewards.
    /// </summary>
    public void Close()
    {
        if(timerToClose > 1f)
        {
            ScreenHelper.Instance.Trigger (PanelStates.Back);
            gameObject.SetActive (false);
        }
    }
}
