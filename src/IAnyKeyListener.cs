using UnityEngine;

/// <summary>
/// Wants any key that is pressed, not only bound events (the hotkey rebinding popup).
/// JalririaInputManager keeps these listeners in their own list, in registration order.
/// </summary>
public interface IAnyKeyListener : IInputListener
{
	void OnAnyKeyPress(KeyCode keycode);
}
