/*
 * Shows one load button per save slot, rebuilt on each enable, and handles continuing, starting,
 * deleting and New Game Plus upgrading of campaign saves. Each button gets the DeleteSave callback
 * and a choose callback, both called with the slot index. The choose callback is GamePlus when the
 * slot's save has New Game Plus available and ChooseButton otherwise. Deleting and upgrading ask
 * for confirmation through popups in coroutines, and ignoreInput blocks other choices while an
 * upgrade is pending. Key and axis events arrive from JalririaInputManager between OnEnable and
 * OnDisable, and ControllerSelector drives gamepad navigation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using SaveData;

using JalririaUnity;

public class LoadGameScreen : MonoBehaviour, IInputListener, IInputKeyListener, IMovementAxisListener, IFullInputListener
{
    [SerializeField]
    private GameObject _loadGameButtonPrefab;
    [SerializeField]
    private Transform _buttonNest;
    /// <summary>
    /// Y position of the first slot button; each later slot steps down by the button's ButtonHeight
    /// plus _buttonPadding.
    /// </summary>
    [SerializeField]
    private int _buttonStartHeight = -10;
    [SerializeField]
    private int _buttonPadding = 50;

    /// <summary>
    /// Slot chosen for a pending New Game Plus upgrade; it is set to -1 after the upgrade is
    /// declined or applied.
    /// </summary>
    private int currentSelectedGame;
    /// <summary>
    /// Set while the New Game Plus popup is open or being applied. Choosing, deleting and a second
    /// upgrade all return early while it is set, and OnEnable clears it.
    /// </summary>
    private bool ignoreInput;

    [SerializeField]
    private GameObject _closeButton;

    [SerializeField]
    private GameObject _confirmLabel;

    [SerializeField]
    private GameObject _closeLabel;

	[SerializeField]
	private GameObject controllerBG;

    void OnEnable()
    {
        ignoreInput = false;
		OnControllerChange();
        // Existing buttons are destroyed from the last child down. Every enable, including the
        // refresh after a delete, rebuilds the whole list.
        for (int i = _buttonNest.childCount; i > 0; i--)
        {
            Destroy(_buttonNest.GetChild(i - 1).gameObject);
        }

        for (int i = 0; i < SaveManager.MAX_SAVE_SLOTS; ++i)
        {
            SaveData.Campaign campaignData = null;

            // A slot whose save throws while loading is logged and keeps campaignData null, so it
            // still gets a button.
            try
            {
                campaignData = SaveManager.Instance.GetCampaignSave(i);
            }
            catch
            {
                Debug.LogWarning("Corrupted save data at slot " + i + ", could not be loaded.");
            }

            GameObject buttonInstance = Instantiate(_loadGameButtonPrefab) as GameObject;
            LoadGameButton button = buttonInstance.GetComponent<LoadGameButton>();

            buttonInstance.transform.parent = _buttonNest;
            buttonInstance.transform.localScale = Vector3.one;

            // Null save data falls back to ChooseButton, so empty and unreadable slots both take
            // that path.
            button.Setup(campaignData, i, campaignData != null && campaignData.NewGamePlusAvailable ? GamePlus : ChooseButton, DeleteSave, this);

            // With the defaults -10 and 50 and a button height of 40, slot 0 sits at y = -10, slot
            // 1 at -100 and slot 2 at -190.
            buttonInstance.transform.localPosition = new Vector3(0,
            _buttonStartHeight + (-i * button.ButtonHeight) + (-i * _buttonPadding));
        }
        JalririaInputManager.RegisterListener(this);
    }

    public void ShowToolTip()
    {
        ToolTip.ShowToolTip(string.Empty, Language.Get("LoadGame_DeleteSave"));
    }

    public void RemoveToolTip()
    {
        ToolTip.HideToolTip();
    }

    void OnDisable()
    {
        ControllerSelector.Instance.Close(false);
        JalririaInputManager.UnregisterListener(this);
    }

	public void OnControllerChange()
	{
		NGUITools.SetActive(_closeButton, !MasterManager.Instance.controllerPanels);
		NGUITools.SetActive(_confirmLabel, MasterManager.Instance.controllerPanels);
		NGUITools.SetActive(_closeLabel, MasterManager.Instance.controllerPanels);
		NGUITools.SetActive(controllerBG, MasterManager.Instance.controllerPanels);
	}

    public void OnKeyPress(string evt, bool isPressed)
    {
        // Key events are ignored during a cutscene.
        if (GameManager.Instance.IsInCutScene)
        {
            return;
        }
        switch (evt)
        {
        case "Cancel / Close":
			Close();
            break;
        case "Accept / Confirm":
            ControllerSelector.Instance.Select(false);
            break;
        default:
            return;
        }
		MediaLibrary.Instance.PlayTapSound ();
    }

    public void OnAxisMovement(string evt, Vector2 movement)
    {
        switch(evt)
        {
        case "leftstick":
            // The selector is built lazily from child buttons named "Button" or "DeleteButton",
            // starting at index 0; other child buttons are left out.
            if (!ControllerSelector.Instance.Initialized)
            {
                List<JalririaSimpleButton> buttons = new List<JalririaSimpleButton>(GetComponentsInChildren<JalririaSimpleButton>());
                buttons.RemoveAll(x => x.name != "Button" && x.name != "DeleteButton");
                ControllerSelector.Instance.Init(false, true, 0, buttons.ToArray());
            }
            ControllerSelector.Instance.Move(movement);
            break;
        }
    }

    private void DeleteSave(int index)
    {
        StartCoroutine(DeleteSaveCoroutine(index));
    }

    /// <summary>
    /// Only a slot that holds a save gets the confirmation popup. An empty slot, or a pending
    /// upgrade, makes the delete do nothing.
    /// </summary>
    private IEnumerator DeleteSaveCoroutine(int index)
    {
        if (ignoreInput)
        {
            yield break;
        }

        if (SaveManager.Instance.HasSaveWithIndex(index))
        {
            // Slot already has a save
            string title = Language.Get("GameManager_Override_Title", "Interface");
            string message = Language.Get("GameManager_Override", "Interface");
            string noButtonText = Language.Get("OverrideSavedGame_Cancel", "Interface");
            string yesButtonText =Language.Get("ResetPlayer_Delete_Button", "Interface");

            Popup.QuestionOptions option = new Popup.QuestionOptions();
            PopupQuestion popup = PopupQuestion.Show(option.Title(title)
                                                            .Message(message)
                                                            .OkButtonText(yesButtonText)
                                                            .CancelButtonText(noButtonText));

            yield return StartCoroutine(popup.Result.Wait);
            if(popup.Result.Value.data.yes)
            {
                ConfirmDeleting(true, index);
            }
        }
    }

    /// <summary>
    /// Continues the slot's save if there is one and otherwise starts a new game in that slot. If
    /// continuing throws, ExitGame(false) is called instead.
    /// </summary>
    public void ChooseButton(int index)
    {
        if (ignoreInput)
        {
            return;
        }
        if (SaveManager.Instance.HasSaveWithIndex(index))
        {
            try
            {
                SaveManager.Instance.ContinueSavedGame(index);
            }
            catch (Exception)
            {
                GameManager.Instance.ExitGame(false);
            }
        }
        else
        {
            GameManager.Instance.CreateNewGame(index);
        }

    }

    private void ConfirmOverride()
    {
        GameManager.Instance.CreateNewGame(0);
    }

    /// <summary>
    /// Deletes the slot's save and rebuilds the buttons; a false flag does nothing.
    /// </summary>
    private void ConfirmDeleting(bool delete, int index)
    {
        if (!delete)
        {
            return;
        }

        SaveManager.Instance.DeleteSave(index);
        // Refresh list of saved games
        OnEnable();
    }

    private void GamePlus(int index)
    {
        StartCoroutine(GamePlusCoroutine(index));
    }

    /// <summary>
    /// Locks input and asks whether to upgrade. On yes, ConfirmGamePlus applies the upgrade and
    /// continues the slot; on no, the lock and the chosen slot are cleared.
    /// </summary>
    private IEnumerator GamePlusCoroutine(int index)
    {
        if (ignoreInput)
        {
            yield break;
        }
        currentSelectedGame = index;
        ignoreInput = true;

        Popup.QuestionOptions option = new Popup.QuestionOptions();
        PopupQuestion popup = PopupQuestion.Show(option.Title(Language.Get("GamePlus_Upgrade_Title", "Interface"))
                                                        .Message(Language.Get("GamePlus_Upgrade", "Interface")));

        yield return StartCoroutine(popup.Result.Wait);
        if(popup.Result.Value.data.yes)
        {
            ConfirmGamePlus();
        }
        else
        {
            currentSelectedGame = -1;
            ignoreInput = false;
        }
    }

    private void ConfirmGamePlus()
    {
        // A value of -1 means no upgrade is pending.
        if (currentSelectedGame < 0)
            return;

        int index = currentSelectedGame;
        // Upgrades the chosen slot's save on disk, which ChooseButton then continues.
        SaveData.Campaign newSave = SaveManager.Instance.GetCampaignSave(index);
        // The upgrade raises the New Game Plus count by one, clears quest progress and moves the
        // save to the first campaign's starting place. If the flag is already off, the save is
        // continued unchanged.
        if (newSave.NewGamePlusAvailable)
        {
            newSave.NewGamePlusAvailable = false;
            newSave.NewGamePlus += 1;
            newSave.CompletedQuests.Clear();
            newSave.CurrentQuest = null;
            newSave.InitialQuestCompleted = false;
            newSave.Place = GameLibrary.Instance.campaigns[0].initialPlace;
            FileFunctions.SaveToDisk(newSave);
        }

        // Input is unlocked before ChooseButton, which would otherwise return early because
        // ignoreInput is still set.
        ignoreInput = false;
        currentSelectedGame = -1;
        ChooseButton(index);
    }

    /// <summary>
    /// Way to trigger the close method from UI.
    /// </summary>
    public void Close()
    {
        ScreenHelper.Instance.Trigger(PanelStates.MainMenu);
    }
}
