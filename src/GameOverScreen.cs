/*
 * Game-over panel: on enable it shows the keyboard or the controller prompt and listens for input.
 * Accept or Cancel opens a yes/no popup through ContinueCoroutine. Yes revives every player before
 * closing, and both answers end in Close, which shows a game-over chat and switches to the dungeon
 * master menu.
 */
using System.Collections;
using UnityEngine;


public class GameOverScreen : MonoBehaviour, IInputListener, IInputKeyListener
{
    public GameObject gameover;

    public UILabel continueLabel;
    public UILabel controllerLabel;
    
    private void OnEnable()
    {
        this.OnControllerChange();
        JalririaInputManager.RegisterListener(this);
    }

    private void OnDisable()
    {
        JalririaInputManager.UnregisterListener(this);
    }

    /// <summary>
    /// Shows exactly one of the two prompt labels, matching the input mode.
    /// </summary>
    public void OnControllerChange()
    {
        continueLabel.gameObject.SetActive(!MasterManager.Instance.controllerPanels);
        controllerLabel.gameObject.SetActive(MasterManager.Instance.controllerPanels);
    }

    //Input
    public void OnKeyPress(string evt, bool isPressed)
    {
        switch (evt)
        {
            case "Accept / Confirm":
            case "Cancel / Close":
                this.Continue();
                break;
            default:
                return;
        }
        MediaLibrary.Instance.PlayTapSound();
    }
	
    public void Continue()
    {
        this.StartCoroutine(this.ContinueCoroutine());
    }



    private IEnumerator ContinueCoroutine()
    {
        var options = new Popup.QuestionOptions();
        options.Title(Language.Get("GameOver_Continue_Title", "Interface"))
            .Message(Language.Get("GameOver_Continue", "Interface"));
        var popup = PopupQuestion.Show(options);
        // Waits for the popup's answer before acting on it.
        yield return StartCoroutine(popup.Result.Wait);
        if (popup.Result.Value.data.yes)
            this.ConfirmContinue();
        else
            Close();
    }

    private void ConfirmContinue()
    {
        // Each player loses all experience and the death mark and is revived with 1 health; the
        // resurrect sound plays once per player.
        foreach (Character value in GameManager.Instance.players.Values)
        {
            MediaLibrary.Instance.PlayAudio("resurrect");
            value.gainedXP = 0;
            value.experience = 0;
            value.isDead = false;
            value.HasDeathMark = false;
            value.Heal(1);
        }
        // Characters are saved after reviving, before any place change.
        SaveManager.Instance.SaveCharacters();
        // Only once the initial quest is done does continuing move the game to the campaign's
        // game-over place.
        if (GameManager.Instance.isInitialQuestCompleted())
        {
            GameManager.Instance.ChangePlace(GameManager.Instance.currentCampaign.gameOverPlace, true, false);
        }
        Close();
    }

    private void Close()
    {
        ChatManager.Instance.ShowRandomChat(ChatCategory.GameOver);
        ScreenHelper.Instance.Trigger(PanelStates.DungeonMasterMenu);
    }

    private void BuyGold()
    {
        ScreenHelper.Instance.GetScreen("Panel-GetGold").SetActive(true);
        Close();
    }
}
