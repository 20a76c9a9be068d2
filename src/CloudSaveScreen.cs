/*
 * Shows the local shared save next to the cloud copy fetched through ParadoxAccountManager, and
 * lets the player download it, upload over it, or opt out. Enabling the component registers it for
 * input, sets the close controls and calls UpdateInfo. UpdateInfo fills the local panel at once
 * and the cloud panel in a coroutine. Disabling unregisters input and clears CurrentCloudSave. The
 * download button is enabled only while a fetched cloud collection is held, and DownloadPressed
 * checks for null as well.
 */
using System.Collections;
using UnityEngine;

public class CloudSaveScreen : MonoBehaviour, IInputListener, IInputKeyListener, IMovementAxisListener, IFullInputListener
{
    #region Public Fields

    public SaveInfo localSave;

    public SaveInfo cloudSave;

    public JalririaSimpleButton downloadButton;

    public JalririaSimpleButton uploadButton;

    public UILabel cloudLabel;

    public UILabel localLabel;

    public GameObject _closeButton;

    public GameObject _closeLabel;

    #endregion Public Fields

    #region Private Fields

    private SaveManager.SaveFileCollection currentCloudSave;

    #endregion Private Fields

    #region Public Properties

    /// <summary>
    /// The setter keeps downloadButton.IsEnabled in step with whether a cloud collection is held,
    /// so assigning null (before each fetch and in OnDisable) turns downloading off.
    /// </summary>
    public SaveManager.SaveFileCollection CurrentCloudSave
    {
        get { return currentCloudSave; }
        set
        {
            currentCloudSave = value;
            downloadButton.IsEnabled = value != null;
        }
    }

    #endregion Public Properties

    #region Unity Methods

    private void OnEnable()
    {
        JalririaInputManager.RegisterListener(this);
        // Sets close button and label visibility from the current controllerPanels flag each time
        // the screen is shown.
        OnControllerChange();
        UpdateInfo();
    }

    private void OnDisable()
    {
        JalririaInputManager.UnregisterListener(this);
        CurrentCloudSave = null;
    }

    #endregion Unity Methods

    #region Public Methods

    /// <summary>
    /// With controllerPanels on, the close label is shown and the close button hidden; otherwise
    /// the reverse, so exactly one of the two is active.
    /// </summary>
    public void OnControllerChange()
    {
        NGUITools.SetActive(_closeButton, !MasterManager.Instance.controllerPanels);
        NGUITools.SetActive(_closeLabel, MasterManager.Instance.controllerPanels);
    }

    public void OnKeyPress(string evt, bool isPressed)
    {
        // ignore key releases
        if (!isPressed)
        {
            return;
        }

        // Only the two named events are handled; any other key returns before the tap sound plays.
        switch (evt)
        {
            case "Accept / Confirm":
                ControllerSelector.Instance.Select(false);
                break;
            case "Cancel / Close":
                Cancel();
                break;
            default:
                return;
        }

        // if we even get this far, do sound effect
        MediaLibrary.Instance.PlayTapSound();
    }

    public void OnAxisMovement(string evt, Vector2 movement)
    {
        switch (evt)
        {
            case "leftstick":
                // The selector is built lazily on the first left-stick movement, with the download
                // and upload buttons as its choices; later movements only move the selection.
                if(!ControllerSelector.Instance.Initialized)
                {
                    ControllerSelector.Instance.Init(false, true, 0, 
                        new JalririaSimpleButton[] {downloadButton, uploadButton});
                }
                ControllerSelector.Instance.Move(movement);
                break;
        }
    }

    #endregion Public Methods

    #region Private Methods

    private void UpdateInfo()
    {
        // Both labels are reset to their base text plus a space on every refresh, because a
        // successful fetch appends the newer or older tag to them.
        cloudLabel.text = Language.Get("CloudSave_Conflict_Label_Cloud") + " ";
        localLabel.text = Language.Get("CloudSave_Conflict_Label_Local") + " ";
        // The cloud fetch runs as a coroutine while the local panel fills synchronously, so local
        // info appears before the cloud result arrives.
        StartCoroutine(FillCloudInfo());
        FillLocalInfo();
    }

    private IEnumerator FillCloudInfo()
    {
        // Clearing first disables download and blanks gold and save count, so values from an
        // earlier fetch aren't shown while waiting.
        CurrentCloudSave = null;

        cloudSave.gold.text = string.Empty;
        cloudSave.numSaves.text = string.Empty;

        AsyncValue<ParadoxAccountManager.GetCloudSaveResult> result =
            new AsyncValue<ParadoxAccountManager.GetCloudSaveResult>();

        // Waits until GetCloudSave has finished and filled result.data.
        yield return StartCoroutine(ParadoxAccountManager.Instance.GetCloudSave(result));

        var data = result.data;

        // Only a status result of "OK" counts as success; otherwise errorCode picks one of the
        // branches below.
        bool success = data.status.result == "OK";
        string error = data.status.errorCode;

        if (success)
        {
            CurrentCloudSave = data.files;
            FillInfo(cloudSave, data.files.general);

            // Only a strictly later cloud time marks the cloud as newer (green) and local as older
            // (red); equal times mark the cloud as older. The bracketed hex values are NGUI color
            // tags.
            bool cloudIsNewer = data.files.general.LastPlayedTime > SaveManager.Instance.SharedSave.LastPlayedTime;
            string olderTxt = "[FF0000]" + Language.Get("CloudSave_Conflict_Older");
            string newerTxt = "[00FF00]" + Language.Get("CloudSave_Conflict_Newer");

            cloudLabel.text += cloudIsNewer ? newerTxt : olderTxt;
            localLabel.text += cloudIsNewer ? olderTxt : newerTxt;
        }
        else if (error == "not-authorized" || error == "session-does-not-exist")
        {
            // Authorization errors open a login popup under this screen; LoginCompleted retries
            // the fetch if login succeeds.
            var popup = JalririaExtensions.Instantiate<ParadoxLoginPopup>(GameLibrary.Instance.paradoxLoginPopupPrefab,
                                                                     transform, default(Vector3));
            popup.completeDel = LoginCompleted;
        }
        else if (error == "not-found")
        {
            // Not-found, too-new and corrupt saves keep the screen open with download disabled and
            // show the reason in the cloud date label.
            cloudSave.date.text = Language.Get("CloudSave_Conflict_SaveNotFound", "Interface");
        }
        else if (error == "save-too-new")
        {
            cloudSave.date.text = Language.Get("CloudSave_Conflict_SaveIsNewer", "Interface");
        }
        else if (error == "save-is-corrupt")
        {
            cloudSave.date.text = Language.Get("CloudSave_Conflict_SaveIsCorrupt", "Interface");
        }
        else
        {
            // show some sort of generic error
            var options = new Popup.AlertOptions();
            var popup = PopupAlert.Show(options.Title(Language.Get("Error_Popup_Title", "Interface"))
                                               .Message(Language.Get("Account_Login_Screen_Error_Connection", "Interface")));

            // Any other error waits for the alert to be dismissed, then closes the screen.
            yield return StartCoroutine(popup.Result.Wait);

            Close();
            yield break;
        }
    }

    /// <summary>
    /// A failed login retries nothing, so the cloud panel stays blank and download stays disabled.
    /// </summary>
    private void LoginCompleted(bool success)
    {
        if (success)
        {
            StartCoroutine(FillCloudInfo());
        }
    }

    private void FillLocalInfo()
    {
        var shared = SaveManager.Instance.SharedSave;

        FillInfo(localSave, shared);
    }

    /// <summary>
    /// Fills one panel's three labels; the save-slot text receives the count of save game names and
    /// the fixed value 3 as its parameters.
    /// </summary>
    private void FillInfo(SaveInfo saveInfo, SaveData.General shared)
    {
        saveInfo.date.text = shared.LastPlayedTime.ToString();

        saveInfo.gold.text = Language.GetWithParams("CloudSave_Conflict_Gold",
                                                    shared.Gold);
        saveInfo.numSaves.text = Language.GetWithParams("CloudSave_Conflict_SaveSlots",
                                                         shared.SaveGameNames.Count,
                                                         3);
    }

    public void DownloadPressed()
    {
        // Does nothing until a cloud collection has been fetched.
        if (CurrentCloudSave == null)
        {
            return;
        }

        // keep a copy of our account
        var account = SaveManager.Instance.SharedSave.ParadoxAccount;

        // The account read before ReplaceSaves is assigned back afterwards, so the shared save
        // keeps the account it had rather than the one in the cloud copy.
        SaveManager.Instance.ReplaceSaves(CurrentCloudSave);
        SaveManager.Instance.SharedSave.ParadoxAccount = account;

        // The current game is exited after the cloud saves are loaded, and only then is the screen
        // closed.
        GameManager.Instance.ExitGame(false);

        Close();
    }

    public void UploadPressed()
    {
        StartCoroutine(UploadSave());
    }

    private IEnumerator UploadSave()
    {
        AsyncValue<ParadoxAccountManager.JsonResponse> result =
            new AsyncValue<ParadoxAccountManager.JsonResponse>();

        yield return StartCoroutine(
            ParadoxAccountManager.Instance.UploadSavesToCloud(result));

        // A missing response is treated the same as a non-OK result.
        if (result.data == null || result.data.result != "OK")
        {
            var options = new Popup.AlertOptions();
            var popup = PopupAlert.Show(options.Title(Language.Get("Error_Popup_Title", "Interface"))
                                               .Message(Language.Get("Account_Login_Screen_Error_Connection", "Interface")));

            // Stay open after the alert so the player can try again or choose another option.
            yield return StartCoroutine(popup.Result.Wait);
            yield break;
        }

        UpdateInfo();

        Close();
    }

    public void Cancel()
    {
        StartCoroutine(CancelRoutine());
    }

    /// <summary>
    /// Asks for confirmation; yes sets OptOut on the account and closes, while no leaves the screen
    /// open.
    /// </summary>
    private IEnumerator CancelRoutine()
    {
        var options = new Popup.QuestionOptions();

        var popup = PopupQuestion.Show(options.Title(Language.Get("CloudSave_Conflict_Warning_Title", "Interface"))
                                              .Message(Language.Get("CloudSave_Conflict_Warning_Message", "Interface")));

        yield return StartCoroutine(popup.Result.Wait);

        if (popup.Result.Value.data.yes)
        {
            SaveManager.Instance.SharedSave.ParadoxAccount.OptOut = true;
            Close();
        }
    }

    #endregion Private Methods

    #region Nested Types

    /// <summary>
    /// Serializable so the three labels of each panel can be assigned in the inspector.
    /// </summary>
    [System.Serializable]
    public class SaveInfo
    {
        public UILabel date;
        public UILabel numSaves;
        public UILabel gold;
    }

    #endregion Nested Types

    #region Public Methods

    /// <summary>
    /// Deactivating the object runs OnDisable, which unregisters input and clears the cloud save.
    /// </summary>
    public void Close()
    {
        ScreenHelper.Instance.Trigger(PanelStates.Back);
        gameObject.SetActive(false);
    }

    #endregion Public Methods
}
