/*
 * Shows the controller or button background of a terrain effect description, following
 * MasterManager. While enabled, it listens for input and closes through its TerrainEffectHud on
 * the cancel key event.
 */
using UnityEngine;
using JalririaGames;

public class TerrainEffectDescription : MonoBehaviour, IInputListener, IInputKeyListener {

	[SerializeField]
	private TerrainEffectHud manager = null;
    public GameObject buttonsBG;
    public GameObject controllerBG;

    private void OnEnable() {
        JalririaInputManager.RegisterListener(this);
        OnControllerChange();
    }

    private void OnDisable() {
        JalririaInputManager.UnregisterListener(this);
    }

	public void OnControllerChange() {
        controllerBG.SetActive(MasterManager.Instance.controllerPanels);
        buttonsBG.SetActive(!MasterManager.Instance.controllerPanels);
    }
    /// <summary>
    /// Only "Cancel / Close" is handled; any other event returns before the tap sound.
    /// </summary>
    public void OnKeyPress(string evt, bool isPressed) {
        switch (evt) {
            case "Cancel / Close":
                manager.ToggleDescriptionContainer();
                break;
            default:
                return;
        }
        MediaLibrary.Instance.PlayTapSound();
    }
}
