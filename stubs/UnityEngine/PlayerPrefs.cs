// Stand-in for the engine's PlayerPrefs (UnityEngine): ints, floats and strings by key, kept in
// memory and written to <Application.persistentDataPath>/PlayerPrefs.json on every change; the
// file is read on first use.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		/// <summary>The file's shape: one table per value type; a key is in at most one of them.</summary>
		class Store
		{
			public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
			public Dictionary<string, float> floats { get; set; } = new Dictionary<string, float>();
			public Dictionary<string, string> strings { get; set; } = new Dictionary<string, string>();
		}

		static readonly object _lock = new object();
		static Store _store;
		static readonly JsonSerializerOptions _options = new JsonSerializerOptions {
			WriteIndented = true,
			Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
			NumberHandling = System.Text.Json.Serialization.JsonNumberHandling.AllowNamedFloatingPointLiterals
		};

		static string FilePath {
			get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); }
		}

		static Store Loaded {
			get {
				if (_store == null) {
					_store = new Store();
					string path = FilePath;
					if (File.Exists(path)) {
						try {
							Store read = JsonSerializer.Deserialize<Store>(File.ReadAllText(path), _options);
							if (read != null) {
								_store.ints = read.ints ?? _store.ints;
								_store.floats = read.floats ?? _store.floats;
								_store.strings = read.strings ?? _store.strings;
							}
						} catch (JsonException) {
							// An unreadable file counts as empty, as a damaged store would be.
						}
					}
				}
				return _store;
			}
		}

		#region Get and set
		public static void SetInt(string key, int value)
		{
			lock (_lock) {
				Store s = Loaded;
				Remove(s, key);
				s.ints[key] = value;
				Write();
			}
		}

		public static int GetInt(string key, int defaultValue)
		{
			lock (_lock) {
				int v;
				return Loaded.ints.TryGetValue(key, out v) ? v : defaultValue;
			}
		}

		public static int GetInt(string key) { return GetInt(key, 0); }

		public static void SetFloat(string key, float value)
		{
			lock (_lock) {
				Store s = Loaded;
				Remove(s, key);
				s.floats[key] = value;
				Write();
			}
		}

		public static float GetFloat(string key, float defaultValue)
		{
			lock (_lock) {
				float v;
				return Loaded.floats.TryGetValue(key, out v) ? v : defaultValue;
			}
		}

		public static float GetFloat(string key) { return GetFloat(key, 0f); }

		public static void SetString(string key, string value)
		{
			lock (_lock) {
				Store s = Loaded;
				Remove(s, key);
				s.strings[key] = value ?? string.Empty;
				Write();
			}
		}

		public static string GetString(string key, string defaultValue)
		{
			lock (_lock) {
				string v;
				return Loaded.strings.TryGetValue(key, out v) ? v : defaultValue;
			}
		}

		public static string GetString(string key) { return GetString(key, string.Empty); }
		#endregion

		#region Keys and the file
		public static bool HasKey(string key)
		{
			lock (_lock) {
				Store s = Loaded;
				return s.ints.ContainsKey(key) || s.floats.ContainsKey(key) || s.strings.ContainsKey(key);
			}
		}

		public static void DeleteKey(string key)
		{
			lock (_lock) {
				if (Remove(Loaded, key))
					Write();
			}
		}

		public static void DeleteAll()
		{
			lock (_lock) {
				_store = new Store();
				Write();
			}
		}

		/// <summary>Writes the file (it is also written on every change).</summary>
		public static void Save()
		{
			lock (_lock) {
				if (_store != null)
					Write();
			}
		}

		/// <summary>Forgets what is in memory; the next use reads the file again (for tests and the host's Reset).</summary>
		public static void __Reload()
		{
			lock (_lock) {
				_store = null;
			}
		}

		static bool Remove(Store s, string key)
		{
			bool removed = s.ints.Remove(key);
			removed |= s.floats.Remove(key);
			removed |= s.strings.Remove(key);
			return removed;
		}

		static void Write()
		{
			string path = FilePath;
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			string json = JsonSerializer.Serialize(_store, _options);
			File.WriteAllText(path, json);
		}
		#endregion
	}
}
