/*
 * Runs an account screen whose prefab is used both for login and for registration. The login
 * screen creates the register screen and gets back the typed password through completeDel. The
 * login flow and CheckSession also use completeDel to learn whether the player logged in. The
 * handlers pass input to the account manager coroutines, show a message popup while a request
 * runs, and write the outcome into the shared save's account record. Controller input moves a
 * selector across the child buttons. Close clears both fields and destroys the object.
 */
using System.Collections;
using System.Collections.Generic;
using SaveData;
using UnityEngine;

public class ParadoxLoginPopup : MonoBehaviour, IInputListener, IInputKeyListener, IMovementAxisListener, IFullInputListener {

    public GameObject popup;
    public UILabel popupText;
    public UILabel popupLoading;
    public UISprite popupOkButton;
    
    public UIInput emailInput;
    public UIInput passwordInput;

    public GameObject registerPrefab;
    public GameObject holder;

    public GameObject loggedInNotice;
    public UILabel loggedInEmailLabel;

    public System.Action<bool> completeDel;

    void OnEnable() {
        JalririaInputManager.RegisterListener(this);
        // A player who is already logged in sees the notice with the stored email; anyone else
        // gets the stored email prefilled.
        if (SaveManager.Instance.SharedSave.ParadoxAccount.AccountSet) {
            ShowLoggedIn();
        } else {
            PrefillEmailField();
        }
    }

    /// <summary>
    /// Teardown here covers every way the popup goes away, because Close destroys the object.
    /// </summary>
    void OnDisable() {
        ControllerSelector.Instance.Close();
        JalririaInputManager.UnregisterListener(this);
    }

    public void OnControllerChange() {
    }

    public void OnKeyPress(string evt, bool isPressed) {
        switch (evt) {
            // After selecting, the selector is closed, so the next stick movement initializes it
            // again with the current buttons.
            case "Accept / Confirm":
                ControllerSelector.Instance.Select();
                ControllerSelector.Instance.Close();
                break;
            case "Cancel / Close":
            case "Menu":
                Cancel();
                break;
            default:
                // Unhandled events return before the tap sound, so only these keys make a sound.
                return;
        }
        MediaLibrary.Instance.PlayTapSound();
    }

    public void OnAxisMovement(string evt, Vector2 movement) {
        switch (evt) {
            case "leftstick":
                // The selector is built lazily on first stick input, starting on the button named
                // "email field".
                if (!ControllerSelector.Instance.Initialized) {
                    var buttons = GetButtons();
                    ControllerSelector.Instance.Init(false, true, buttons.FindIndex(x => x.name == "email field"), buttons.ToArray());
                }
                ControllerSelector.Instance.Move(movement);
                break;
        }
    }

    List<JalririaSimpleButton> GetButtons() {
        var buttons = new List<JalririaSimpleButton>();

        buttons.AddRange(transform.GetComponentsInChildren<JalririaSimpleButton>());

        return buttons;
    }

    void PrefillEmailField() {
        emailInput.value = SaveManager.Instance.SharedSave.ParadoxAccount.Email;
    }

    public void ForgotPasswordPressed() {
        string email = emailInput.value;

        // An empty email tints the field and sends no request.
        bool success = !string.IsNullOrEmpty(email);
        SetFieldError(success, emailInput.gameObject);
        
        if (!success) {
            return;
        }

        StartCoroutine(PasswordResetHandler(email));
    }

    void SetFieldError(bool isOk, GameObject objectWithSprite) {
        // Lerping halfway gives (1, 0.5, 0.5), a light red, for a field with an error.
        Color c = isOk ? Color.white : Color.Lerp(Color.red, Color.white, 0.5f);
        objectWithSprite.GetComponent<UISprite>().color = c;
    }

    public IEnumerator PasswordResetHandler(string email) {
        AsyncValue<ParadoxAccountManager.JsonResponse> response = new AsyncValue<ParadoxAccountManager.JsonResponse>();

        popupText.text = string.Empty;
        PopupShowing = true;
        popupLoading.gameObject.SetActive(true);
        popupOkButton.gameObject.SetActive(false);
        yield return StartCoroutine(ParadoxAccountManager.Instance.RequestPasswordReset(response, email));
        popupLoading.gameObject.SetActive(false);
        popupOkButton.gameObject.SetActive(true);
        // Only "invalid-request" gets the reset-specific error text. Every other failure shows the
        // connection message.
        bool success = response.data.result == "OK";
        string error = response.data.errorCode;

        if (success) {
            popupText.text = Language.GetWithParams("Account_Login_Screen_Reset_Sent", "Interface", email);
        } else if (error == "invalid-request") {
            popupText.text = Language.GetWithParams("Account_Login_Screen_Error_Reset", "Interface", email);
        } else {
            popupText.text = Language.Get("Account_Login_Screen_Error_Connection", "Interface");
        }
    }

    /// <summary>
    /// The message popup and the form holder are shown in turn. Setting one hides the other.
    /// </summary>
    public bool PopupShowing {
        get {
            return popup.activeInHierarchy;
        }
        set {
            popup.SetActive(value);
            holder.SetActive(!value);
        }
    }

    public void ShowLoggedIn() {
        loggedInEmailLabel.text = SaveManager.Instance.SharedSave.ParadoxAccount.Email;
        loggedInNotice.SetActive(true);
        popup.SetActive(false);
        holder.SetActive(false);
    }

    public void ShowLogin() {
        holder.SetActive(true);
        popup.SetActive(false);
        loggedInNotice.SetActive(false);
    }

    public void ClosePopup() {
        PopupShowing = false;
    }

    public void RegisterPressed() {
        holder.SetActive(false);
        // The register screen is a second instance of this class, placed under the same parent,
        // while this form is hidden.
        var popup = GameLibrary.Instance.paradoxRegisterPopupPrefab.Instantiate<ParadoxLoginPopup>(transform.parent, Vector3.zero);
        // The password is read when the callback fires, which happens before the register screen's
        // Close clears its fields.
        popup.completeDel = X => RegisterScreenClosed(X, popup.passwordInput.value);
    }

    private void RegisterScreenClosed(bool registered, string password) {
        // The email is read back from the shared save, which RegisterHandler fills on success.
        PrefillEmailField();
        passwordInput.value = password;
        holder.SetActive(true);
    }

    /// <summary>
    /// The register popup's button: registers the account; on success the login popup that opened
    /// this one gets the e-mail and password filled in.
    /// </summary>
    public void CreateAccountPressed() {
        string email = emailInput.value;
        string password = passwordInput.value;

        if (string.IsNullOrEmpty(email) || string.IsNullOrEmpty(password)) {
            return;
        }

        StartCoroutine(RegisterHandler(email, password));
    }

    IEnumerator RegisterHandler(string email, string password) {
        AsyncValue<ParadoxAccountManager.RegisterResponse> response = new AsyncValue<ParadoxAccountManager.RegisterResponse>();

        popupText.text = string.Empty;
        PopupShowing = true;
        popupLoading.gameObject.SetActive(true);
        popupOkButton.gameObject.SetActive(false);
        yield return StartCoroutine(ParadoxAccountManager.Instance.Register(response, email, password));
        popupLoading.gameObject.SetActive(false);
        popupOkButton.gameObject.SetActive(true);

        // On success only the email is stored. The account is not marked set until a login
        // succeeds.
        if (response.data.result == "OK") {
            StatsCenter.RegisteredForParadoxAccount();
            SaveManager.Instance.SharedSave.ParadoxAccount.Email = email;
            PopupShowing = false;
            if (completeDel != null) {
                completeDel(true);
            }
            Close();
        } else {
            popupText.text = Language.Get("Account_Register_Screen_Error", "Interface");
        }
    }

    public void LoginPressed() {
        string email = emailInput.value;
        string password = passwordInput.value;

        if (string.IsNullOrEmpty(email) || string.IsNullOrEmpty(password)) {
            return;
        }

        StartCoroutine(LoginHandler(email, password));
    }

    IEnumerator LoginHandler(string email, string password) {
        AsyncValue<ParadoxAccountManager.LoginResponse> response = new AsyncValue<ParadoxAccountManager.LoginResponse>();

        popupText.text = string.Empty;
        PopupShowing = true;
        popupLoading.gameObject.SetActive(true);
        popupOkButton.gameObject.SetActive(false);
        yield return StartCoroutine(ParadoxAccountManager.Instance.Login(email, password, false, response));
        popupLoading.gameObject.SetActive(false);
        popupOkButton.gameObject.SetActive(true);
        bool success = response.data.result == "OK";
        string error = response.data.errorCode;

        string message = null;
        if (success) {
            // A successful login clears the opt-out, so Update in the account manager resumes
            // automatic cloud sync.
            SaveManager.Instance.SharedSave.ParadoxAccount.OptOut = false;
            SaveManager.Instance.SharedSave.ParadoxAccount.AccountSet = true;
            if (completeDel != null) {
                completeDel(true);
            }
            Close();
        } else if (error == "not-authorized" || error == "invalid-email" || error == "account-missing") {
            message = Language.Get("Account_Login_Screen_Error", "Interface");
        } else {
            message = Language.Get("Account_Login_Screen_Error_Connection", "Interface");
        }

        if (message != null) {
            popupText.text = message;
            PopupShowing = true;
        } else {
            PopupShowing = false;
        }
    }

    public void SignOut() {
        // A fresh record drops the stored email, hash and token, so later session errors will open
        // this popup again.
        SaveManager.Instance.SharedSave.ParadoxAccount = new SaveData.ParadoxAccount();
        ShowLogin();
    }

    public void Cancel() {
        // Cancel is ignored while the message popup is up, so a back press during a request does
        // not close the screen under it.
        if (PopupShowing) {
            return;
        }

        if (completeDel != null) {
            // The opener is told "false" before the screen is destroyed, so CheckSession ends its
            // wait without a retry.
            completeDel(false);
        }

        if (!SaveManager.Instance.SharedSave.ParadoxAccount.AccountSet) {
            // if not logged in, being nice, user will be asked again after next session on
            // whether he/she wants to login
            SaveManager.Instance.SharedSave.ParadoxAccount.OptOut = true;
        }

        Close();
    }

    public void Close() {
        emailInput.value = string.Empty;
        passwordInput.value = string.Empty;
        Destroy(gameObject);
    }
}
