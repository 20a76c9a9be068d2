using UnityEngine;

namespace JalririaGames
{
	/// <summary>
	/// Base of MonsterManager, a plain (non-component) script class serialized as a field of
	/// GameManager. It gives it the engine's Instantiate and Destroy by their short names, as a
	/// MonoBehaviour has them.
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
