// Stand-in for the engine's PlayerPrefs (UnityEngine): floats and strings by key, kept in memory
// and written to <Application.persistentDataPath>/PlayerPrefs.json on every change; the file is
// read on first use.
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
		public static float GetFloat(string key, float defaultValue) { return Get(s => s.floats, key, defaultValue); }

		public static void SetString(string key, string value)
		{
			lock (_lock) {
				Store s = Loaded;
				s.floats.Remove(key);
				s.strings[key] = value ?? string.Empty;
				Write();
			}
		}

		public static string GetString(string key, string defaultValue) { return Get(s => s.strings, key, defaultValue); }

		static T Get<T>(Func<Store, Dictionary<string, T>> table, string key, T defaultValue)
		{
			lock (_lock) {
				T v;
				return table(Loaded).TryGetValue(key, out v) ? v : defaultValue;
			}
		}
		#endregion

		#region The file
		/// <summary>Forgets what is in memory; the next use reads the file again (for tests).</summary>
		public static void __Reload()
		{
			lock (_lock) {
				_store = null;
			}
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
