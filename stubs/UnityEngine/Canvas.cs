// Stand-in for the engine's Canvas (UnityEngine): the root of the built-in UI; nothing is drawn.
namespace UnityEngine
{
	public class Canvas : Behaviour
	{
		/// <summary>Brings every canvas's layout up to date (nothing to lay out here).</summary>
		public static void ForceUpdateCanvases()
		{
		}
	}
}
