// Stand-in for the localization package's Language class: string tables read from
// Resources/Languages/<CODE>.json (a flat JSON object {"key": "text"}), through the engine's
// Resources.Load<TextAsset>. The default language is EN; a key missing from the current table is
// looked up in EN. A key with no entry anywhere gives "#!#" followed by the key: the key shows, and
// the game's scripts test for the "#!#" marker to find where numbered keys end. The sheet names
// that callers pass are accepted; the tables are flat, so a key means the same in every sheet.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public static class Language
{
	/// <summary>
	/// Marks a text that has no entry in the tables.
	/// </summary>
	private const string MissingMarker = "#!#";

	private const LanguageCode DefaultLanguage = LanguageCode.EN;
	private const string TableFolder = "Languages/";

	private static LanguageCode currentLanguage = DefaultLanguage;
	private static readonly Dictionary<LanguageCode, Dictionary<string, string>> tables = new Dictionary<LanguageCode, Dictionary<string, string>>();

	public static LanguageCode CurrentLanguage()
	{
		return currentLanguage;
	}

	/// <summary>
	/// Makes code the current language (its table is read now if it was not yet).
	/// </summary>
	public static void SwitchLanguage(LanguageCode code)
	{
		currentLanguage = code;
		Table(code);
	}

	public static string Get(string key)
	{
		return Get(key, null);
	}

	/// <summary>
	/// The text for key in the current language (or EN), or "#!#" + key if there is none.
	/// </summary>
	public static string Get(string key, string sheet)
	{
		string text;
		if (TryGet(currentLanguage, key, out text)) {
			return text;
		}
		if (currentLanguage != DefaultLanguage && TryGet(DefaultLanguage, key, out text)) {
			return text;
		}
		return Missing(key);
	}

	/// <summary>
	/// The text for key in the table of code (no EN fallback), or "#!#" + key. Tables stay cached
	/// once read, whatever keepCached says.
	/// </summary>
	public static string GetFromCache(LanguageCode code, string key, string sheet, bool keepCached = true)
	{
		string text;
		return TryGet(code, key, out text) ? text : Missing(key);
	}

	/// <summary>
	/// The text for key with {0}, {1}, … replaced by args in order.
	/// </summary>
	public static string GetWithParams(string key, params object[] args)
	{
		return FillParams(Get(key), args);
	}

	/// <summary>
	/// As above, naming the sheet. A call with a single string and no further arguments, such as
	/// GetWithParams("Item_Found", itemName), binds here too; then that string is the parameter.
	/// </summary>
	public static string GetWithParams(string key, string sheet, params object[] args)
	{
		if (args == null || args.Length == 0) {
			return FillParams(Get(key), new object[] { sheet });
		}
		return FillParams(Get(key, sheet), args);
	}

	private static string FillParams(string text, object[] args)
	{
		if (args == null) {
			return text;
		}
		for (int i = 0; i < args.Length; i++) {
			string value = args[i] == null ? string.Empty : Convert.ToString(args[i], CultureInfo.InvariantCulture);
			text = text.Replace("{" + i + "}", value);
		}
		return text;
	}

	private static string Missing(string key)
	{
		return MissingMarker + key;
	}

	private static bool TryGet(LanguageCode code, string key, out string text)
	{
		text = null;
		if (key == null) {
			return false;
		}
		return Table(code).TryGetValue(key, out text);
	}

	/// <summary>
	/// The table for code, read from Resources on first use (empty if there is no file).
	/// </summary>
	private static Dictionary<string, string> Table(LanguageCode code)
	{
		Dictionary<string, string> table;
		if (tables.TryGetValue(code, out table)) {
			return table;
		}
		table = new Dictionary<string, string>();
		tables[code] = table;

		string path = TableFolder + code;
		TextAsset asset = Resources.Load<TextAsset>(path);
		if (asset == null || string.IsNullOrEmpty(asset.text)) {
			Debug.LogWarning("Language: no string table at Resources/" + path + ".json");
			return table;
		}
		Dictionary<string, object> entries = Facebook.MiniJSON.Json.Deserialize(asset.text) as Dictionary<string, object>;
		if (entries == null) {
			Debug.LogError("Language: Resources/" + path + ".json is not a JSON object");
			return table;
		}
		foreach (KeyValuePair<string, object> entry in entries) {
			table[entry.Key] = entry.Value == null ? string.Empty : Convert.ToString(entry.Value, CultureInfo.InvariantCulture);
		}
		return table;
	}
}
