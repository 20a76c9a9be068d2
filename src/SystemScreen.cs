/*
 * Drives the system settings panel. While enabled, it pauses the game, loads the sound and music
 * volumes from the shared save into the sliders, marks the current language and fills labels with
 * localized text wrapped in NGUI color tags. Slider callbacks apply volume changes at once. The
 * Everyplay, immersion and language options each open a yes/no popup in a coroutine and write the
 * shared save only after the answer. Controller input arrives through the listener interfaces and
 * is routed to ControllerSelector, which is reset on enable and disable. Close saves the shared
 * save, may start a chat line depending on how the volumes compare, goes back a panel and
 * unpauses; each sub-screen opener calls Close before switching panels.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SystemScreen : MonoBehaviour, IInputListener, IInputKeyListener, IMovementAxisListener, IFullInputListener, OnLanguageChange
{
	public UISlider musicSlider;

	public UISlider soundSlider;

	/// <summary>
	/// These NGUI color tags match the literal prefixes used when building label text below, so
	/// changing a color means editing those strings too.
	/// </summary>
	private const string TAG_BLACK = "[000000]";

	private const string TAG_GREEN = "[5A8956]";

	private const string TAG_RED = "[CE2B37]";

	/// <summary>
	/// Scales the 0..1 volume to a percentage, e.g. 0.75 gives "75". Zero is special-cased because
	/// the "##" format prints an empty string for zero.
	/// </summary>
	public string SoundLevelText
	{
		get
		{
			return (this.currSound > 0f) ? (this.currSound * 100f).ToString("##") : "0";
		}
	}

	public string MusicLevelText
	{
		get
		{
			return (this.currMusic > 0f) ? (this.currMusic * 100f).ToString("##") : "0";
		}
	}

	public GameObject exitButton;

	public GameObject closeButton;

	[SerializeField]
	private GameObject controllerBG;

	[SerializeField]
	private UILabel controllerAccept;

	public Transform enButton;

	public Transform frButton;

	public Transform esButton;

	public Transform itButton;

	public Transform deButton;

	public Transform brButton;

	public Transform ruButton;

	public Transform selector;

	public UILabel sfxLevel;

	public UILabel musicLevel;

	public UILabel chosenLanguage;

	public GameObject codeField;

	public UISprite everyplayCheckBox;

	public GameObject everyplayField;

	public UISprite immersionCheckBox;

	public GameObject immersionField;

	public JalririaSimpleButton creditsButton;

	/// <summary>
	/// Holds the English language name used as a key suffix (for example "French" for
	/// "Language_French"), and also the value stored as LanguagePreference.
	/// </summary>
	private string langCode;

	private float currSound;

	private float currMusic;

	/// <summary>
	/// Non-null while the matching popup coroutine runs, so repeated taps cannot open a second
	/// popup.
	/// </summary>
	private IEnumerator _everyplaycoroutine;

	private IEnumerator _immersioncoroutine;

	/// <summary>
	/// The controller selection index restored when the selector is lazily rebuilt; OnEnable sets
	/// it to -1 each time the panel opens.
	/// </summary>
	private int lastSelected = -1;

	private void OnEnable()
	{
		this.lastSelected = -1;
		Helper.PauseGame(true);
		this.codeField.SetActive(false);
		this.currSound = SaveManager.Instance.SharedSave.SoundVolume;
		this.currMusic = SaveManager.Instance.SharedSave.MusicVolume;
		// Runs before the sliders are set so that the controller-only and touch-only widgets match
		// the current input mode from the first frame.
		this.OnControllerChange();
		this.musicSlider.value = this.currMusic;
		this.musicSlider.ForceUpdate();
		this.soundSlider.value = this.currSound;
		this.soundSlider.ForceUpdate();
		// Any language without its own branch falls back to English for both the selector position
		// and the label.
		if (Language.CurrentLanguage() == LanguageCode.FR)
		{
			this.selector.position = this.frButton.position;
			this.langCode = "French";
		}
		else if (Language.CurrentLanguage() == LanguageCode.ES)
		{
			this.selector.position = this.esButton.position;
			this.langCode = "Spanish";
		}
		else if (Language.CurrentLanguage() == LanguageCode.IT)
		{
			this.selector.position = this.itButton.position;
			this.langCode = "Italian";
		}
		else if (Language.CurrentLanguage() == LanguageCode.DE)
		{
			this.selector.position = this.deButton.position;
			this.langCode = "German";
		}
		else if (Language.CurrentLanguage() == LanguageCode.PT_BR)
		{
			this.selector.position = this.brButton.position;
			this.langCode = "Portuguese_Brazil";
		}
		else if (Language.CurrentLanguage() == LanguageCode.RU)
		{
			this.selector.position = this.ruButton.position;
			this.langCode = "Russian";
		}
		else
		{
			this.selector.position = this.enButton.position;
			this.langCode = "English";
		}
		// The whole label is black, and only the inserted value is green.
		this.sfxLevel.text = "[000000]" + Language.GetWithParams("System_Audio", null, new object[]
		{
			"[5A8956]" + this.SoundLevelText
		});
		this.musicLevel.text = "[000000]" + Language.GetWithParams("System_Music", null, new object[]
		{
			"[5A8956]" + this.MusicLevelText
		});
		string arg = Language.Get("Language_" + this.langCode);
		this.chosenLanguage.text = "[000000]" + Language.GetWithParams("System_Language", null, new object[]
		{
			"[5A8956]" + arg
		});
		this.everyplayField.gameObject.SetActive(true);
		if (SaveManager.Instance.SharedSave.UseEveryPlay)
		{
			this.everyplayCheckBox.spriteName = "settings_checkbox_on";
		}
		else
		{
			this.everyplayCheckBox.spriteName = "settings_checkbox_off";
		}
		// The immersion row is turned on only when the OS version is above 18; otherwise it keeps
		// whatever active state it already had.
		if (GameManager.Instance.androidOSVersion > 18)
		{
			this.immersionField.SetActive(true);
			if (SaveManager.Instance.SharedSave.UseImmersionMode)
			{
				this.immersionCheckBox.spriteName = "settings_checkbox_on";
			}
			else
			{
				this.immersionCheckBox.spriteName = "settings_checkbox_off";
			}
		}
		// Credits are enabled only when no battle, cutscene or chat is running.
		this.creditsButton.IsEnabled = (!MasterManager.Instance.IsInBattleMode && !GameManager.Instance.IsInCutScene && !ChatManager.Instance.IsInChat);
		// Registered here and unregistered in OnDisable, so key and stick events reach this panel
		// only while it is active.
		JalririaInputManager.RegisterListener(this);
		ControllerSelector.Instance.Reset();
	}

	private void OnDisable()
	{
		JalririaInputManager.UnregisterListener(this);
		ControllerSelector.Instance.Reset();
	}

	/// <summary>
	/// In controller mode, the background and the Accept hint are shown (the hint only with a
	/// campaign loaded) and the touch Close and Exit buttons are hidden; touch mode is the reverse.
	/// </summary>
	public void OnControllerChange()
	{
		NGUITools.SetActive(this.controllerBG, MasterManager.Instance.controllerPanels);
		NGUITools.SetActive(this.controllerAccept.gameObject, MasterManager.Instance.controllerPanels && GameManager.Instance.IsCampaignLoaded);
		NGUITools.SetActive(this.exitButton, !MasterManager.Instance.controllerPanels && GameManager.Instance.IsCampaignLoaded);
		NGUITools.SetActive(this.closeButton, !MasterManager.Instance.controllerPanels);
		this.controllerBG.GetComponent<ResizeChildLabelGreater>().OnControllerChange();
	}

	/// <summary>
	/// Only the three handled events play the tap sound; any other event returns early. The
	/// isPressed flag is not read.
	/// </summary>
	public void OnKeyPress(string evt, bool isPressed)
	{
		switch (evt)
		{
		case "Cancel / Close":
			this.Close();
			break;
		case "Accept / Confirm":
			// Remembering the index lets the selector reopen on this button after a sub-action
			// rebuilds it.
			this.lastSelected = ControllerSelector.Instance.CurrentIndex;
			ControllerSelector.Instance.Select(false);
			break;
		case "Action2":
			if (GameManager.Instance.IsCampaignLoaded)
			{
				this.SaveAndQuit();
			}
			break;
		default:
			return;
		}
		MediaLibrary.Instance.PlayTapSound();
	}

	/// <summary>
	/// The selector is built on the first left-stick move rather than in OnEnable, because OnEnable
	/// resets it.
	/// </summary>
	public void OnAxisMovement(string evt, Vector2 movement)
	{
		if (evt == "leftstick")
		{
			if (!ControllerSelector.Instance.Initialized)
			{
				List<JalririaSimpleButton> list = new List<JalririaSimpleButton>(base.GetComponentsInChildren<JalririaSimpleButton>());
				// Close and accept buttons are left out so the stick cycles only through the
				// settings controls; those actions have their own keys.
				list.RemoveAll((JalririaSimpleButton x) => x.name == "Close button" || x.name == "Button-Accept" || x.name == "Closer");
				ControllerSelector.Instance.Init(false, true, this.lastSelected, list.ToArray());
			}
			ControllerSelector.Instance.Move(movement);
		}
	}

	/// <summary>
	/// The volume is applied first, so the test sound below plays at the new level.
	/// </summary>
	public void OnChangeSound(float value)
	{
		MediaLibrary.Instance.SetSoundVolume(value);
		// The test sound plays only on a real change, which stops a forced slider update from
		// making noise.
		if (this.currSound != value)
		{
			MediaLibrary.Instance.PlayAudio("character-hit", 0f);
		}
		this.currSound = value;
		this.sfxLevel.text = "[000000]" + Language.GetWithParams("System_Audio", null, new object[]
		{
			"[5A8956]" + this.SoundLevelText
		});
	}

	public void OnChangeMusic(float value)
	{
		this.currMusic = value;
		this.musicLevel.text = "[000000]" + Language.GetWithParams("System_Music", null, new object[]
		{
			"[5A8956]" + this.MusicLevelText
		});
		MediaLibrary.Instance.SetMusicVolume(value);
	}

	/// <summary>
	/// Turning Everyplay on asks for confirmation through the coroutine. Turning it off happens at
	/// once: it stops any recording and flips the saved flag to false.
	/// </summary>
	public void EveryPlayToggle()
	{
		if (this._everyplaycoroutine != null)
		{
			return;
		}
		if (!SaveManager.Instance.SharedSave.UseEveryPlay)
		{
			this._everyplaycoroutine = this.EveryPlayToggleCoroutine();
			base.StartCoroutine(this._everyplaycoroutine);
		}
		else
		{
			if (Everyplay.IsRecording())
			{
				Everyplay.StopRecording();
			}
			this.everyplayCheckBox.spriteName = "settings_checkbox_off";
			SaveManager.Instance.SharedSave.UseEveryPlay = !SaveManager.Instance.SharedSave.UseEveryPlay;
		}
	}

	/// <summary>
	/// Waits for the popup answer. The saved flag is then set from that answer, not toggled, and
	/// the checkbox sprite is redrawn from the saved value.
	/// </summary>
	private IEnumerator EveryPlayToggleCoroutine()
	{
		PopupQuestion popup = PopupQuestion.Show(new Popup.QuestionOptions().Title("Everyplay")
			.Message(Language.Get("System_Everplay_Message")));
		yield return base.StartCoroutine(popup.Result.Wait);
		if (popup.Result.Value.data.yes)
		{
			SaveManager.Instance.SharedSave.UseEveryPlay = true;
			GameManager.Instance.InitEveryplay();
		}
		else
		{
			SaveManager.Instance.SharedSave.UseEveryPlay = false;
			if (GameManager.Instance.isEveryplaySupported && Everyplay.IsRecording())
			{
				Everyplay.StopRecording();
			}
		}
		if (SaveManager.Instance.SharedSave.UseEveryPlay)
		{
			this.everyplayCheckBox.spriteName = "settings_checkbox_on";
		}
		else
		{
			this.everyplayCheckBox.spriteName = "settings_checkbox_off";
		}
		// Clearing the handle reopens EveryPlayToggle for later taps.
		this._everyplaycoroutine = null;
		yield break;
	}

	public void ShowToolTip(string languagename)
	{
		ToolTip.ShowToolTip(string.Empty, Language.Get("Language_" + languagename));
	}

	public void HideToolTip()
	{
		ToolTip.HideToolTip();
	}

	/// <summary>
	/// Both enabling and disabling go through the confirmation popup. A "no" always leaves
	/// immersion mode off in the save.
	/// </summary>
	public void ImmersionToggle()
	{
		if (this._immersioncoroutine != null)
		{
			return;
		}
		this._immersioncoroutine = this.ImmersionToggleCoroutine();
		base.StartCoroutine(this._immersioncoroutine);
	}

	private IEnumerator ImmersionToggleCoroutine()
	{
		PopupQuestion popup = PopupQuestion.Show(new Popup.QuestionOptions().Title(Language.Get("System_Immersion_Title"))
			.Message(Language.Get("System_Immersion_Message")));
		yield return base.StartCoroutine(popup.Result.Wait);
		if (popup.Result.Value.data.yes)
		{
			MasterManager.Instance.EnableImmersion();
			SaveManager.Instance.SharedSave.UseImmersionMode = true;
		}
		else
		{
			SaveManager.Instance.SharedSave.UseImmersionMode = false;
		}
		if (SaveManager.Instance.SharedSave.UseImmersionMode)
		{
			this.immersionCheckBox.spriteName = "settings_checkbox_on";
		}
		else
		{
			this.immersionCheckBox.spriteName = "settings_checkbox_off";
		}
		this._immersioncoroutine = null;
		yield break;
	}

	/// <summary>
	/// Popup coroutines run on this MonoBehaviour, so disabling the panel stops any popup still
	/// waiting for an answer.
	/// </summary>
	public void LanguageButtonPressed(string lang)
	{
		base.StartCoroutine(this.LanguageButtonPressedCoroutine(lang));
	}

	private IEnumerator LanguageButtonPressedCoroutine(string lang)
	{
		// Choosing the already active language does nothing, with no popup.
		if (lang == this.langCode)
		{
			yield break;
		}
		// langCode is set before the popup so that ConfirmLanguageChange reads the new value. A
		// "no" answer restores it from the saved preference.
		this.langCode = lang;
		string name = Language.Get("Language_" + this.langCode);
		PopupQuestion popup = PopupQuestion.Show(new Popup.QuestionOptions().Title(Language.Get("System_ChangeLang_Title", "Interface"))
			.Message(Language.Get("System_ChangeLang", "Interface").Replace("[Language]", " [559911]" + name + "[-]")));
		yield return base.StartCoroutine(popup.Result.Wait);
		if (popup.Result.Value.data.yes)
		{
			this.ConfirmLanguageChange();
		}
		else
		{
			this.langCode = SaveManager.Instance.SharedSave.LanguagePreference;
		}
		yield break;
	}

	/// <summary>
	/// Maps langCode back to a LanguageCode, the reverse of the mapping in OnEnable; unknown names
	/// become English.
	/// </summary>
	private void ConfirmLanguageChange()
	{
		if (this.langCode == "French")
		{
			Language.SwitchLanguage(LanguageCode.FR);
		}
		else if (this.langCode == "Spanish")
		{
			Language.SwitchLanguage(LanguageCode.ES);
		}
		else if (this.langCode == "Italian")
		{
			Language.SwitchLanguage(LanguageCode.IT);
		}
		else if (this.langCode == "German")
		{
			Language.SwitchLanguage(LanguageCode.DE);
		}
		else if (this.langCode == "Russian")
		{
			Language.SwitchLanguage(LanguageCode.RU);
		}
		else if (this.langCode == "Portuguese_Brazil")
		{
			Language.SwitchLanguage(LanguageCode.PT_BR);
		}
		else
		{
			Language.SwitchLanguage(LanguageCode.EN);
		}
		string arg = Language.Get("Language_" + this.langCode);
		this.chosenLanguage.text = "[000000]" + Language.GetWithParams("System_Language", null, new object[]
		{
			"[5A8956]" + arg
		});
		SaveManager.Instance.SharedSave.LanguagePreference = this.langCode;
		SaveManager.Instance.SaveSharedToDisk(false);
		// After the switch, every OnLanguageChange component under each UIRoot refreshes its text,
		// including this panel.
		foreach (UIRoot uiroot in UIRoot.list)
		{
			// Passing true also includes inactive components, so hidden screens pick up the new
			// language as well.
			MonoBehaviour[] componentsInChildren = uiroot.GetComponentsInChildren<MonoBehaviour>(true);
			foreach (MonoBehaviour monoBehaviour in componentsInChildren)
			{
				if (monoBehaviour is OnLanguageChange)
				{
					OnLanguageChange onLanguageChange = monoBehaviour as OnLanguageChange;
					onLanguageChange.OnLanguageChange();
				}
			}
		}
		ScreenHelper.Instance.GetScreen<HUD>("Panel-HUD").UpdateHUD();
	}

	/// <summary>
	/// Re-runs the whole OnEnable setup so that every label and selector position is rebuilt in the
	/// new language.
	/// </summary>
	public void OnLanguageChange()
	{
		this.OnEnable();
	}

	/// <summary>
	/// Pushes the saved sound volume to every UIPlaySound, then at most one chat line fires. Music
	/// comparisons take priority, and the sound comparisons run only when the stored music volume
	/// equals currMusic.
	/// </summary>
	public void Close()
	{
		foreach (UIPlaySound uiplaySound in ScreenHelper.Instance.gameObject.GetComponentsInChildren<UIPlaySound>(true))
		{
			uiplaySound.volume = SaveManager.Instance.SharedSave.SoundVolume;
		}
		// Either "off" category fires only when the stored volume is exactly zero.
		if (SaveManager.Instance.SharedSave.MusicVolume > this.currMusic)
		{
			ChatManager.Instance.RandomChat(ChatCategory.IncreaseMusic, 1f);
		}
		else if (SaveManager.Instance.SharedSave.MusicVolume < this.currMusic)
		{
			if (SaveManager.Instance.SharedSave.MusicVolume == 0f)
			{
				ChatManager.Instance.RandomChat(ChatCategory.OffMusic, 1f);
			}
			else
			{
				ChatManager.Instance.RandomChat(ChatCategory.DecreaseMusic, 1f);
			}
		}
		else if (SaveManager.Instance.SharedSave.SoundVolume > this.currSound)
		{
			ChatManager.Instance.RandomChat(ChatCategory.IncreaseAudio, 1f);
		}
		else if (SaveManager.Instance.SharedSave.SoundVolume < this.currSound)
		{
			if (SaveManager.Instance.SharedSave.SoundVolume == 0f)
			{
				ChatManager.Instance.RandomChat(ChatCategory.OffAudio, 1f);
			}
			else
			{
				ChatManager.Instance.RandomChat(ChatCategory.DecreaseAudio, 1f);
			}
		}
		// The order matters: the selector closes and the save is written before the panel state
		// changes, then the object is deactivated, which runs OnDisable, and finally the game
		// unpauses.
		ControllerSelector.Instance.Close(false);
		SaveManager.Instance.SaveSharedToDisk(false);
		ScreenHelper.Instance.Trigger(PanelStates.Back);
		base.gameObject.SetActive(false);
		Helper.PauseGame(false);
	}

	/// <summary>
	/// Close runs first so that the pause and the selector are released before the next panel is
	/// triggered.
	/// </summary>
	public void OpenCheats()
	{
		this.Close();
		ScreenHelper.Instance.Trigger(PanelStates.Cheats);
	}

	public void OpenCredits()
	{
		this.Close();
		ScreenHelper.Instance.Trigger(PanelStates.Credits);
	}

	/// <summary>
	/// Close runs only when the quit confirmation callback reports true.
	/// </summary>
	public void SaveAndQuit()
	{
		ScreenHelper.Instance.ShowQuitConfirmation(false, false, delegate(bool X)
		{
			if (X)
			{
				this.Close();
			}
		});
	}

	/// <summary>
	/// Walks the prerequisites depth-first, so each prerequisite is added before the quest that
	/// needs it. A prerequisite reached by two paths is passed to AddQuestCompleted once per path.
	/// </summary>
	private void MarkAsDone(Quest q)
	{
		if (q.preRequisites != null && q.preRequisites.Count > 0)
		{
			q.preRequisites.ForEach(delegate(Quest X)
			{
				this.MarkAsDone(X);
			});
		}
		GameManager.Instance.AddQuestCompleted(q.name);
	}

	/// <summary>
	/// Like the other sub-screen openers, it closes this panel before triggering the target panel
	/// state.
	/// </summary>
	public void ScreenSettings()
	{
		this.Close();
		ScreenHelper.Instance.Trigger(PanelStates.ScreenSettings);
	}

	public void HotkeySettings()
	{
		this.Close();
		ScreenHelper.Instance.Trigger(PanelStates.HotkeySettings);
	}

	public void HudSettings()
	{
		this.Close();
		ScreenHelper.Instance.Trigger(PanelStates.HudSettings);
	}
}
