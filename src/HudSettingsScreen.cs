/*
 * Settings panel for tooltip delay and battle hotkey display. Each change writes to MasterManager
 * and then calls UpdateGraphics, which mirrors the stored values in radio and checkbox sprites.
 * While enabled, the panel listens to the input manager for controller keys and stick movement.
 * OnControllerChange shows either the controller background or the clickable buttons, depending on
 * MasterManager.controllerPanels.
 */
using UnityEngine;
using System.Collections.Generic;

public class HudSettingsScreen : MonoBehaviour, IInputListener, IInputKeyListener, IMovementAxisListener, IFullInputListener{
	private void OnEnable(){
		UpdateGraphics();

		JalririaInputManager.RegisterListener(this);

		OnControllerChange();
	}

	public UISprite ratiooff;
	public UISprite ratiozero;
	public UISprite ratiohalf;
	public UISprite ratio1f;
	public UISprite ratio2f;
	public UISprite showBattleHotkeys;

	public GameObject buttons;
	public GameObject controllerBG;

	/// <summary>
	/// Turns on exactly one of the five radio sprites. With tooltips on, a delay other than exactly
	/// 0, 0.5, 1 or 2 leaves all radio sprites unchanged, since the values are compared with float
	/// equality.
	/// </summary>
	void UpdateGraphics() {
		if(!MasterManager.Instance.showToolTips){
			ratiooff.spriteName = "settings_radiobox_on";
			ratiozero.spriteName = "settings_radiobox_off";
			ratiohalf.spriteName = "settings_radiobox_off";
			ratio1f.spriteName = "settings_radiobox_off";
			ratio2f.spriteName = "settings_radiobox_off";
		}else if(MasterManager.Instance.toolTipDelay == 0f){
			ratiooff.spriteName = "settings_radiobox_off";
			ratiozero.spriteName = "settings_radiobox_on";
			ratiohalf.spriteName = "settings_radiobox_off";
			ratio1f.spriteName = "settings_radiobox_off";
			ratio2f.spriteName = "settings_radiobox_off";
		}else if(MasterManager.Instance.toolTipDelay == 0.5f){
			ratiooff.spriteName = "settings_radiobox_off";
			ratiozero.spriteName = "settings_radiobox_off";
			ratiohalf.spriteName = "settings_radiobox_on";
			ratio1f.spriteName = "settings_radiobox_off";
			ratio2f.spriteName = "settings_radiobox_off";
		}else if(MasterManager.Instance.toolTipDelay == 1f){
			ratiooff.spriteName = "settings_radiobox_off";
			ratiozero.spriteName = "settings_radiobox_off";
			ratiohalf.spriteName = "settings_radiobox_off";
			ratio1f.spriteName = "settings_radiobox_on";
			ratio2f.spriteName = "settings_radiobox_off";
		}else if(MasterManager.Instance.toolTipDelay == 2f){
			ratiooff.spriteName = "settings_radiobox_off";
			ratiozero.spriteName = "settings_radiobox_off";
			ratiohalf.spriteName = "settings_radiobox_off";
			ratio1f.spriteName = "settings_radiobox_off";
			ratio2f.spriteName = "settings_radiobox_on";
		}

		if(MasterManager.Instance.showHotkeys){
			showBattleHotkeys.spriteName = "settings_checkbox_on";
		}else{
			showBattleHotkeys.spriteName = "settings_checkbox_off";
		}
	}

	private void OnDisable(){
		JalririaInputManager.UnregisterListener(this);
	}

	public void SetDelay(float delay){
		MasterManager.Instance.toolTipDelay = delay;
		UpdateGraphics();
	}

	public void ToggleHotkeys(){
		MasterManager.Instance.showHotkeys = !MasterManager.Instance.showHotkeys;
		UpdateGraphics();
		// Notifies input listeners so displayed hotkeys refresh, which includes this panel's own
		// OnControllerChange.
		JalririaInputManager.Instance.SendOnControllerChange();		
	}

	/// <summary>
	/// Triggers Back and then Settings, in that order.
	/// </summary>
	public void Close(){
		ScreenHelper.Instance.Trigger(PanelStates.Back);
		ScreenHelper.Instance.Trigger(PanelStates.Settings);
	}

	public void OnKeyPress(string evt, bool isPressed){
		switch(evt){
			case "Cancel / Close":
				Close();
				break;
			case "Accept / Confirm":
				ControllerSelector.Instance.Select();
				break;
			// Unhandled keys return before the tap sound, so only cancel and accept play it.
			default:
				return;
		}
		MediaLibrary.Instance.PlayTapSound();
	}

	public void OnAxisMovement(string evt, Vector2 movement){
		switch(evt){
			case "leftstick":
				// Builds the selector lazily on the first stick movement from all child buttons
				// except the one named "Close button", with 0 passed as its starting argument.
				if(!ControllerSelector.Instance.Initialized){
					var buttons = new List<JalririaSimpleButton>(GetComponentsInChildren<JalririaSimpleButton>());
					buttons.RemoveAll(x => x.name == "Close button");
					ControllerSelector.Instance.Init(false, true, 0, buttons.ToArray());	
				}
				ControllerSelector.Instance.Move(movement);
				break;
		}
	}

    public void OnControllerChange()
    {
		// Exactly one of the two groups is active at a time, depending on controllerPanels.
		NGUITools.SetActive(controllerBG, MasterManager.Instance.controllerPanels);
		NGUITools.SetActive(buttons, !MasterManager.Instance.controllerPanels);
    }

}
