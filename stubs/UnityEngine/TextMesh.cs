// Stand-in for the engine's TextMesh (UnityEngine): keeps its text and looks; nothing is drawn.
namespace UnityEngine
{
	public class TextMesh : Component
	{
		public string text { get; set; } = string.Empty;

		public Color color { get; set; } = Color.white;
	}
}
