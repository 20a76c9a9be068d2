/// <summary>
/// Anything that registers with JalririaInputManager. Listeners must be MonoBehaviours: the
/// manager sorts them by the depth of their UIPanel or widget. Which events a listener gets
/// depends on the listener interfaces it also implements.
/// </summary>
public interface IInputListener
{
}
