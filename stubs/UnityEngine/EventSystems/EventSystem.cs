// Stand-in for the engine's EventSystem and input modules (UnityEngine.EventSystems): the built-in
// UI's input router. Nothing is routed here (the host presses UI buttons by invoking their events);
// these keep which event system is current.
namespace UnityEngine.EventSystems
{
	/// <summary>The base of the built-in UI's components.</summary>
	public class UIBehaviour : MonoBehaviour
	{
	}

	public class EventSystem : UIBehaviour
	{
		static EventSystem _current;

		/// <summary>The one set last, else the first enabled one on an active object, else null.</summary>
		public static EventSystem current {
			get {
				if (_current != null && _current.isActiveAndEnabled)
					return _current;
				foreach (EventSystem e in FindObjectsOfType<EventSystem>())
					if (e.isActiveAndEnabled)
						return e;
				return null;
			}
			set { _current = value; }
		}
	}

	public abstract class BaseInputModule : UIBehaviour
	{
	}

	public class StandaloneInputModule : BaseInputModule
	{
	}

	public class TouchInputModule : BaseInputModule
	{
	}
}
