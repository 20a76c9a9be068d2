/*
 * Lets the player advance to the next chat, either by clicking the child "Button", whose click
 * goes to ChatManager.Instance, or with the confirm key while enabled; the cancel key opens the
 * quit confirmation instead.
 */
using UnityEngine;

public class GoToNextChat : MonoBehaviour, IInputListener, IInputKeyListener
{
	void Start ()
	{
		var buttonObject = transform.FindChild("Button").gameObject;
		var button = buttonObject.GetComponent<JalririaSimpleButton>();
		if (button == null)
		{
			button = buttonObject.AddComponent<JalririaSimpleButton>();
		}
		
		button.SetClickDelegate("GoToNextChat", ChatManager.Instance);
	}
	
	void OnEnable()
	{
		JalririaInputManager.RegisterListener(this);
	}
	
	private void OnDisable()
	{
		JalririaInputManager.UnregisterListener(this);
	}

	public void OnControllerChange()
	{}

	public void OnKeyPress(string evt, bool isPressed)
	{
		switch (evt)
		{
			case "Accept / Confirm":
				ChatManager.Instance.GoToNextChat();
				break;
			case "Cancel / Close":
				ScreenHelper.Instance.ShowQuitConfirmation();
				break;
			default:
				// Unhandled events return here, so only the two handled keys play the tap sound.
				return;
		}
		MediaLibrary.Instance.PlayTapSound();
	}
}
