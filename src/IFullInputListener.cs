/// <summary>
/// A screen that takes both the key events and the axis movement of JalririaInputManager.
/// </summary>
public interface IFullInputListener : IInputKeyListener, IMovementAxisListener
{
}
