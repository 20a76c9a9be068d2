using UnityEngine;

/// <summary>
/// Gets stick, D-pad and movement key input from JalririaInputManager as an axis event
/// ("leftstick", "rightstick") with its movement.
/// </summary>
public interface IMovementAxisListener : IInputListener
{
	/// <summary>
	/// A zero movement is sent to clear any held movement.
	/// </summary>
	void OnAxisMovement(string evt, Vector2 movement);
}
