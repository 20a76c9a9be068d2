using UnityEngine;

namespace JalririaGames
{
	/// <summary>
	/// Common base of the game's plain (non-component) script classes such as MonsterManager, which
	/// is serialized as a field of GameManager. It gives them the engine's Instantiate and Destroy
	/// by their short names, as a MonoBehaviour has them.
	/// </summary>
	[System.Serializable]
	public abstract class JalririaScript
	{
		#region Object helpers
		/// <summary>
		/// A copy of the original (a GameObject is copied with its children and components).
		/// </summary>
		protected static Object Instantiate(Object original)
		{
			return Object.Instantiate(original);
		}

		/// <summary>
		/// Destroys the object at the end of the frame.
		/// </summary>
		protected static void Destroy(Object obj)
		{
			Object.Destroy(obj);
		}
		#endregion
	}
}
