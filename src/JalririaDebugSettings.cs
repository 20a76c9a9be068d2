/*
 * Settings asset for the debug tool, loaded lazily from Resources as a singleton. It covers debug
 * button placement and size, the logger upload target and its limits, which log types are logged
 * or alerted, colors for each log type, and named content panels. Static helpers read the asset to
 * pick a color entry for a log type, and cache platform and device strings on the instance.
 */
using UnityEngine;

public class JalririaDebugSettings : ScriptableObject {

	public enum DebugButtonPosition { TopLeft, TopRight, BottomLeft, BottomRight };

	#region LogColor struct
	[System.Serializable]
	public struct LogColor
	{
		public LogType logType;
		public Color textColor;
		public Color m_NormalColor;
		public Color m_HighlightedColor;
		public Color m_PressedColor;
		public Color m_DisabledColor;
		public float colorMultiplier;
		public float fadeDuration;
	}
	#endregion

	#region ContentPanel struct
	[System.Serializable]
	public struct ContentPanel
	{
		public string name;
		public GameObject panel;
	}
	#endregion

	#region Common settings
	public DebugButtonPosition debugButtonPosition;
	[Range(0.01f, 1f)]
	public float debugButtonWidth = 0.07f; // in % of screen size
	[Range(0.01f, 1f)]
	public float debugButtonHeight = 0.05f; // in % of screen size
	#endregion

	#region Logger settings
	public string productName = "Product";
	public string loggerURL = "http://uploads.example/debug/upload.php";
	public int shownLogItems = 50;
	public int maxUploadedLogs = 1000;
	public LogType[] loggedTypes = new LogType[] {LogType.Assert, LogType.Error, LogType.Exception, LogType.Warning, LogType.Log};
	public LogType[] alertedLogTypes = new LogType[] {LogType.Assert, LogType.Error, LogType.Exception};

	/// <summary>
	/// Empty by default, so GetLogColorForType falls back to its built-in grey scheme until entries
	/// are added.
	/// </summary>
	public LogColor[] logColors = new LogColor[0];

	#endregion

	#region Content settings
	public ContentPanel[] contentPanels = new ContentPanel[0];

	#endregion

	#region Instance
	private static JalririaDebugSettings m_Instance;
	public static JalririaDebugSettings Instance{
		get {
			// Loaded on first access. A failed load outside the editor leaves the field null, so
			// every later access retries the load.
			if (m_Instance == null) {
				m_Instance = LoadSettings ();
			}
			return m_Instance;
		}
	}

	private static JalririaDebugSettings LoadSettings()
	{
		var settings = Resources.Load<JalririaDebugSettings> ("JalririaDebug/JalririaDebugSettings");
		// Only in the editor does a missing asset throw; in a player build null is returned.
		if (settings == null && Application.isEditor) {
			throw new System.Exception("DebugSettings could not be loaded from Resources, please run Tools/Debug/Setup Debugging!");
		}
		return settings;
	}

	#endregion

	public static LogColor GetLogColorForType (LogType logType)
	{
		// The first entry whose log type matches wins, so later entries for the same type are
		// never used.
		foreach (var logColor in Instance.logColors) {
			if (logType == logColor.logType)
				return logColor;
		}

		// Fallback for types with no entry: dark grey text, with white, light grey and
		// half-transparent grey button states.
		return new LogColor ()
		{
			textColor = new Color32(50,50,50,255),
			colorMultiplier = 1.0f,
			fadeDuration = 0.1f,
			m_NormalColor = new Color32(255,255,255,255),
			m_HighlightedColor = new Color32(245,245,245,255),
			m_PressedColor = new Color32(200,200,200,255),
			m_DisabledColor = new Color32(200,200,200,128)
		};
	}

	#region Platform
	private string m_Platform;
	public static string GetPlatform()
	{
		// The cache lives on the asset instance and is recomputed whenever it is null or empty.
		if (string.IsNullOrEmpty (Instance.m_Platform)) {
			Instance.m_Platform = DeterminePlatform ();
		}
		return Instance.m_Platform;
	}
	/// <summary>
	/// Determines the platform.
	/// </summary>
	private static string DeterminePlatform()
	{
		return Application.platform.ToString();
	}
	#endregion

	#region Device
	private string m_Device;

	/// <summary>
	/// Returns the device data of the device running the game.
	/// </summary>
	/// <returns> Platform spesific device info</returns>
	public static string GetDevice()
	{
		// Non-Android platforms give an empty string, which fails the empty check, so
		// DetermineDevice runs again on every call there.
		if (string.IsNullOrEmpty (Instance.m_Device)) {
			Instance.m_Device = DetermineDevice ();
		}
		return Instance.m_Device;
	}
	/// <summary>
	/// Determines the device.
	/// </summary>
	private static string DetermineDevice()
	{
		if (Application.platform == RuntimePlatform.Android) {
			return string.Format ("{0} - {1}", SystemInfo.deviceModel, SystemInfo.deviceName);
		}
		return string.Empty;
	}
	#endregion
}
