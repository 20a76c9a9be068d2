/*
 * Shows a chat balloon holding a vertical list of text options and sends the chosen index either
 * into quest progression or back into the current quest. Create instantiates the panel under the
 * screen helper and calls Init. Init spawns one item per string, wires each item's button to
 * SelectOption with its index, and lays the items out. While enabled, the balloon also takes
 * controller input: the first left-stick movement initializes the shared controller selector over
 * the option buttons, and the accept and cancel keys select an option or open the quit
 * confirmation.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;

public class ChatBalloonOption : MonoBehaviour, IInputListener, IInputKeyListener, IMovementAxisListener, IFullInputListener
{
    [SerializeField]
    OptionListItem _optionListItemPrefab;

    /// <summary>
    /// Holds the last index passed to SelectOption and stays -1 until one is chosen.
    /// </summary>
    public int _selection = -1;
    private List<OptionListItem> _instantiatedHelpers;
    /// <summary>
    /// When set, the quest-advancing branch of SelectOption is skipped.
    /// </summary>
    private bool _doNotUseForQuesting = false;
    /// <summary>
    /// When set, a selection resets the current quest to SAID_PROPOSE and replays its chat instead
    /// of advancing it.
    /// </summary>
    private bool _fakeOptions = false;

    public static ChatBalloonOption Create(List<string> options, bool DoNotUseForQuesting = false, bool fakeoptions = false) {

        GameObject newBalloon = Instantiate(MediaLibrary.Instance.panelChatBalloonOption) as GameObject;
        ChatBalloonOption newBalloonScript = (ChatBalloonOption)newBalloon.GetComponent(typeof(ChatBalloonOption));
        newBalloon.transform.parent = ScreenHelper.Instance.transform;
        newBalloon.transform.localPosition = Vector3.zero;
        newBalloon.transform.localScale = Vector3.one;
        
        newBalloonScript.Init(options, DoNotUseForQuesting, fakeoptions);
        
        return newBalloonScript;
    }

    /// <summary>
    /// The orientation argument is ignored. Items stack downward 50 units apart starting at y=120,
    /// so three options land at 120, 70 and 20.
    /// </summary>
    private void UpdatePosition(ScreenOrientation orientation)
    {
        int offset = 120;
        for (int i = 0; i < _instantiatedHelpers.Count; i++)
        {
            _instantiatedHelpers[i].transform.localPosition = new Vector3(0, offset - i * 50, 0.0f);
        }
    }

    public void Init(List<string> options, bool DoNotUseForQuesting = false, bool fakeOptions = false) {
        _doNotUseForQuesting = DoNotUseForQuesting;
        _fakeOptions = fakeOptions;
        _instantiatedHelpers = new List<OptionListItem>();
        int optionId = 0;
        foreach (string option in options)
        {
            OptionListItem optionGameObject = Instantiate(_optionListItemPrefab) as OptionListItem;
            optionGameObject.transform.SetParent(transform);
            optionGameObject.transform.localScale = Vector3.one;

            optionGameObject.SetOption(option);
            // Each button calls SelectOption by name with the index it got at creation, so the
            // first string maps to 0.
            optionGameObject.GetComponent<JalririaSimpleButton>().SetClickDelegate("SelectOption",this,new object[] { optionId });

            _instantiatedHelpers.Add(optionGameObject);
            optionId++;
        }
        UpdatePosition(ScreenOrientation.Unknown);
        // This subscription is removed again in OnDisable.
        JalririaResolutionChange.ScreenOrientationChanged.Listen(UpdatePosition);
    }

    public void SelectOption(int optionIndex) {
        
        if (!_doNotUseForQuesting && !_fakeOptions)
        {
            // An out-of-range index only logs an error and leaves followUp as it was.
            if (optionIndex >= 0 && optionIndex < GameManager.Instance.CurrentQuest.followUpOptions.Count)
            {
                GameManager.Instance.CurrentQuest.followUp = GameManager.Instance.CurrentQuest.followUpOptions[optionIndex];
            }
            else
            {
                Debug.LogError("Invalid option in " + this.name);
            }

            // Spawns a copy of the follow-up prefab and gives it the prefab's name without Unity's
            // clone suffix. It records the old quest as completed before replacing CurrentQuest,
            // because that step reads the old quest's name.
            Quest iGo = ((GameObject)Instantiate(GameManager.Instance.CurrentQuest.followUp.gameObject)).GetComponent<Quest>();
            iGo.name = GameManager.Instance.CurrentQuest.followUp.name;
            GameManager.Instance.AddQuestCompleted(GameManager.Instance.CurrentQuest.name);

            GameManager.Instance.CurrentQuest = iGo;
            GameManager.Instance.CurrentQuest.Startup();

            Destroy(gameObject);
        }

        if (_fakeOptions)
        {
            GameManager.Instance.CurrentQuest.questState = QuestState.SAID_PROPOSE;
            GameManager.Instance.CurrentQuest.ShowChatAndUpdateQuestState();

            Destroy(gameObject);
        }
        // This runs in every branch, even after Destroy was called, because Unity destroys the
        // object only at the end of the frame.
        _selection = optionIndex;
    }

    public void Destroy() {
        Destroy(this.gameObject);
    }
    void OnEnable()
    {
        JalririaInputManager.RegisterListener(this);
    }
    void OnDisable()
    {
        // Closes the shared controller selector along with the balloon.
        ControllerSelector.Instance.Close(false);
        JalririaInputManager.UnregisterListener(this);
        JalririaResolutionChange.ScreenOrientationChanged.Unlisten(UpdatePosition);
    }

    #region INPUT METHODS
    public void OnControllerChange()
    {
    }

    public void OnKeyPress(string evt, bool isPressed)
    {
        switch (evt)
        {
            case "Cancel / Close":
                ScreenHelper.Instance.ShowQuitConfirmation(false, false, null);
                break;
            case "Accept / Confirm":
                ControllerSelector.Instance.Select(false);
                break;
            default:
                // Unhandled keys return early, so only the two handled actions play the tap sound.
                return;
        }
        MediaLibrary.Instance.PlayTapSound();
    }
    public void OnAxisMovement(string evt, Vector2 movement)
    {
        switch (evt)
        {
            case "leftstick":
                // Initializes the selector on the first stick movement, with the option buttons in
                // list order.
                if (!ControllerSelector.Instance.Initialized)
                    ControllerSelector.Instance.Init(false, true, 0, _instantiatedHelpers.ConvertAll(x => x.GetComponent<JalririaSimpleButton>()).ToArray());

                ControllerSelector.Instance.Move(movement);
                break;
        }
    }
    #endregion
}
