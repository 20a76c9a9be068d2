// Stand-in for the engine's Cursor and CursorMode (UnityEngine): there is no cursor to draw.
namespace UnityEngine
{
	public enum CursorMode
	{
		Auto = 0,
		ForceSoftware = 1
	}

	public static class Cursor
	{
		/// <summary>Sets the cursor's image (null: the system's arrow); nothing is drawn.</summary>
		public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
		{
		}
	}
}
