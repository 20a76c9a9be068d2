// Stand-in for the engine's Resources (UnityEngine): loads assets by path from the Resources folder
// (beside the program, or the folder in the setting GAME_RESOURCES). A prefab is a JSON file read by
// PrefabReader; text files give TextAssets; a path with no file gives a blank placeholder of the type
// asked for (a JSON file for another asset type, such as a sound, sets that placeholder's members,
// a sound's length). Paths are matched without regard to case, as the engine does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class Resources
	{
		static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
		static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
		static Dictionary<string, List<string>> index;
		static string indexRoot;

		/// <summary>The Resources folder: GAME_RESOURCES if set, else "Resources" beside the program.</summary>
		internal static string RootFolder {
			get {
				string dir = Environment.GetEnvironmentVariable("GAME_RESOURCES");
				return string.IsNullOrEmpty(dir) ? Path.Combine(AppContext.BaseDirectory, "Resources") : dir;
			}
		}

		#region Load

		public static Object Load(string path)
		{
			return Load(path, typeof(Object));
		}

		public static T Load<T>(string path) where T : Object
		{
			return (T)Load(path, typeof(T));
		}

		public static Object Load(string path, Type systemTypeInstance)
		{
			path = Normalize(path);
			Type type = systemTypeInstance ?? typeof(Object);
			string key = path.ToLowerInvariant() + "|" + type.FullName;
			Object found;
			if (cache.TryGetValue(key, out found) && found != null)
				return found;
			found = LoadUncached(path, type);
			cache[key] = found;
			return found;
		}

		static Object LoadUncached(string path, Type type)
		{
			string json = FindFile(path, ".json");
			string text = FindFile(path, ".txt") ?? FindFile(path, ".bytes");
			if (typeof(TextAsset).IsAssignableFrom(type)) {
				string file = text ?? json;
				TextAsset asset = file == null ? new TextAsset() : new TextAsset(File.ReadAllBytes(file));
				asset.name = LastPart(path);
				return asset;
			}
			if (json != null) {
				if (typeof(ScriptableObject).IsAssignableFrom(type))
					return PrefabReader.ReadScriptableObject(json, type, LastPart(path));
				if (type == typeof(Object) || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
					return PrefabReader.Resolve(LoadPrefab(path), type);
			}
			if (type == typeof(Object) && text != null) {
				TextAsset asset = new TextAsset(File.ReadAllBytes(text));
				asset.name = LastPart(path);
				return asset;
			}
			Object placeholder = Placeholder(path, type);
			// Another asset type (a sound) named by a JSON file: the blank asset with the file's members.
			if (json != null && placeholder != null)
				PrefabReader.ReadAsset(json, placeholder, LastPart(path));
			return placeholder;
		}

		/// <summary>The prefab at the path as an asset GameObject (read once); a blank one if no file.</summary>
		internal static GameObject LoadPrefab(string path)
		{
			path = Normalize(path);
			string key = path.ToLowerInvariant();
			GameObject go;
			if (prefabs.TryGetValue(key, out go) && go != null)
				return go;
			string json = FindFile(path, ".json");
			if (json == null) {
				go = NewAsset(LastPart(path));
				prefabs[key] = go;
				return go;
			}
			return PrefabReader.ReadPrefab(json, LastPart(path), root => prefabs[key] = root);
		}

		/// <summary>A blank asset of the asked type: a GameObject, a GameObject holding the component,
		/// a new ScriptableObject, or a new object of that type (texture, sound, ...).</summary>
		static Object Placeholder(string path, Type type)
		{
			string name = LastPart(path);
			if (type == typeof(Object) || type == typeof(GameObject) || type == typeof(Transform) || type == typeof(RectTransform))
				return PrefabReader.Resolve(LoadPrefab(path), type);
			if (type.IsAbstract || type.IsInterface)
				return null;
			if (typeof(Component).IsAssignableFrom(type)) {
				bool was = Engine.CreatingAssets;
				Engine.CreatingAssets = true;
				try {
					GameObject go = new GameObject(name);
					Component c = go.AddComponent(type);
					Serializer.ApplyDefaults(c, true);
					return c;
				} finally {
					Engine.CreatingAssets = was;
				}
			}
			if (typeof(ScriptableObject).IsAssignableFrom(type)) {
				ScriptableObject so = ScriptableObject.CreateInstance(type);
				Serializer.ApplyDefaults(so);
				so.name = name;
				return so;
			}
			if (!typeof(Object).IsAssignableFrom(type))
				return null;
			Object o = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
				? (Object)Activator.CreateInstance(type, true)
				: (Object)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
			o.name = name;
			return o;
		}

		static GameObject NewAsset(string name)
		{
			bool was = Engine.CreatingAssets;
			Engine.CreatingAssets = true;
			try {
				return new GameObject(name);
			} finally {
				Engine.CreatingAssets = was;
			}
		}

		#endregion

		#region LoadAll

		public static Object[] LoadAll(string path)
		{
			return LoadAll(path, typeof(Object));
		}

		public static T[] LoadAll<T>(string path) where T : Object
		{
			return LoadAll(path, typeof(T)).Cast<T>().ToArray();
		}

		/// <summary>Every asset in the folder (and below) that has the type: prefabs whose root holds it,
		/// or text files for TextAsset.</summary>
		public static Object[] LoadAll(string path, Type systemTypeInstance)
		{
			string folder = Normalize(path).ToLowerInvariant();
			string prefix = folder.Length == 0 ? "" : folder + "/";
			bool text = typeof(TextAsset).IsAssignableFrom(systemTypeInstance);
			List<Object> result = new List<Object>();
			foreach (KeyValuePair<string, List<string>> entry in Index().OrderBy(e => e.Key, StringComparer.Ordinal)) {
				if (!entry.Key.StartsWith(prefix, StringComparison.Ordinal))
					continue;
				bool hasJson = entry.Value.Any(f => f.EndsWith(".json", StringComparison.OrdinalIgnoreCase));
				if (!text && !hasJson)
					continue;
				string assetPath = RelativePath(entry.Value[0]);
				Object o = Load(assetPath, systemTypeInstance);
				if (o != null)
					result.Add(o);
			}
			return result.ToArray();
		}

		#endregion

		public static AsyncOperation UnloadUnusedAssets()
		{
			return new AsyncOperation { isDone = true, progress = 1f };
		}

		/// <summary>Forgets loaded assets and the file index (EngineHost.Reset).</summary>
		internal static void ClearCache()
		{
			cache.Clear();
			prefabs.Clear();
			index = null;
		}

		#region Files

		static string Normalize(string path)
		{
			return (path ?? "").Replace('\\', '/').Trim().Trim('/');
		}

		static string LastPart(string path)
		{
			int slash = path.LastIndexOf('/');
			return slash < 0 ? path : path.Substring(slash + 1);
		}

		/// <summary>Files under the root by lower-case path without extension.</summary>
		static Dictionary<string, List<string>> Index()
		{
			string root = RootFolder;
			if (index != null && indexRoot == root)
				return index;
			index = new Dictionary<string, List<string>>();
			indexRoot = root;
			if (!Directory.Exists(root))
				return index;
			foreach (string file in Directory.GetFiles(root, "*", SearchOption.AllDirectories)) {
				string rel = Path.GetRelativePath(root, file).Replace('\\', '/');
				string ext = Path.GetExtension(rel);
				string key = (ext.Length > 0 ? rel.Substring(0, rel.Length - ext.Length) : rel).ToLowerInvariant();
				List<string> files;
				if (!index.TryGetValue(key, out files))
					index[key] = files = new List<string>();
				files.Add(file);
			}
			return index;
		}

		static string RelativePath(string file)
		{
			string rel = Path.GetRelativePath(indexRoot, file).Replace('\\', '/');
			string ext = Path.GetExtension(rel);
			return ext.Length > 0 ? rel.Substring(0, rel.Length - ext.Length) : rel;
		}

		static string FindFile(string path, string extension)
		{
			List<string> files;
			if (!Index().TryGetValue(path.ToLowerInvariant(), out files))
				return null;
			foreach (string f in files) {
				if (string.Equals(Path.GetExtension(f), extension, StringComparison.OrdinalIgnoreCase))
					return f;
			}
			return null;
		}

		#endregion
	}
}
