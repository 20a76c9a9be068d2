// Stand-in for the engine's Space (UnityEngine): whether a move is along the world's or the object's axes.
namespace UnityEngine
{
	public enum Space
	{
		World = 0,
		Self = 1
	}
}
