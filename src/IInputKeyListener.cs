using UnityEngine;

/// <summary>
/// Gets the bound key events (such as "Accept / Confirm" or "Cancel / Close") and the switch
/// between mouse and controller from JalririaInputManager.
/// </summary>
public interface IInputKeyListener : IInputListener
{
	/// <summary>
	/// A bound key event; Escape always sends "Cancel / Close" to the topmost listener.
	/// </summary>
	void OnKeyPress(string evt, bool isPressed);

	/// <summary>
	/// The active input device changed, so controller hints may need to be shown or hidden.
	/// </summary>
	void OnControllerChange();
}
