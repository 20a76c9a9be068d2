/*
 * Lazily creates and hands out one scene instance of component T, either from a Resources prefab
 * or on a new empty GameObject named after T. The instance and creation settings are static per
 * closed type T, so every wrapper for the same T shares them, and constructing a new wrapper
 * overwrites the settings for later creations.
 */
using UnityEngine;

public class GenericSingleton<T> where T: Component
{	
	#region -- Private Variables --
	
	/// <summary>
	/// Compared with Unity's overloaded null check, so a destroyed component also counts as null
	/// and Get then builds a new one.
	/// </summary>
	private static T __sceneInstance;
	private static string _pathToPrefab;
	private static bool _dontDestroy;
	
	#endregion
	
	#region -- Construction --
	
	public GenericSingleton(bool dontDestroyOnLoad = true) {
		GenericSingleton<T>._dontDestroy = dontDestroyOnLoad;
	}
	
	/// <summary>
	/// The other constructor never resets the path, so once set it stays for this T.
	/// </summary>
	public GenericSingleton(string pathToPrefab, bool dontDestroyOnLoad = true) : this(dontDestroyOnLoad) { 
		GenericSingleton<T>._pathToPrefab = pathToPrefab;
	}
	#endregion
	
	/// Create and initialize an instance of 'T'
	private static void CreateSceneInstance() {
		GameObject go;
		if (GenericSingleton<T>._pathToPrefab != null) { 
			GameObject prefab = Resources.Load(GenericSingleton<T>._pathToPrefab) as GameObject;
			go = GameObject.Instantiate (prefab) as GameObject;
			go.name = "GenericSingleton<" + typeof(T).Name + ">";
			GenericSingleton<T>.__sceneInstance = go.GetComponent<T>();
		} else {
			go = new GameObject("GenericSingleton<" + typeof(T).Name + ">");
		}
		// Reached when no prefab is used, or when the prefab has no T and GetComponent returned
		// null.
		if (GenericSingleton<T>.__sceneInstance == null) { 
			GenericSingleton<T>.__sceneInstance = go.AddComponent<T>();
		}
		if (GenericSingleton<T>._dontDestroy) {
			GameObject.DontDestroyOnLoad(go);
		}
	}
	
	public void EnsureExists() {
		if (GenericSingleton<T>.__sceneInstance == null) {
			GenericSingleton<T>.CreateSceneInstance();
		}
	}
	
	#region -- Properties --
	
	public T Get {
		get { 
			// If we do not already have an instance, create one
			if (GenericSingleton<T>.__sceneInstance == null) {
				GenericSingleton<T>.CreateSceneInstance();
			}
			
			return GenericSingleton<T>.__sceneInstance;
		}
	}
	
	#endregion
	
	#region -- Public Methods --
	
	public void Destroy() {
		GameObject.Destroy(GenericSingleton<T>.__sceneInstance.gameObject);
		// Clearing the field makes the next Get or EnsureExists create a fresh instance.
		GenericSingleton<T>.__sceneInstance = null;
	}
	
	void OnDestroy() {
		GenericSingleton<T>.__sceneInstance = null;
	}
	
	#endregion
}
