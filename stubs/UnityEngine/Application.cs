// Stand-in for the engine's Application (UnityEngine) on an Android device, the platform of this
// build: log callbacks, the data folder (GAME_DATA_DIR), level loading through the scenes that the
// host registered, Quit and OpenURL.
using System;
using System.Linq;
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXEditor = 0,
		OSXPlayer = 1,
		WindowsPlayer = 2,
		WindowsEditor = 7,
		IPhonePlayer = 8,
		Android = 11,
		LinuxPlayer = 13,
		LinuxEditor = 16,
		WebGLPlayer = 17
	}

	public enum SystemLanguage
	{
		Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English,
		Estonian, Faroese, Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian,
		Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian,
		Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified,
		ChineseTraditional, Unknown
	}

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		static LogCallback registeredCallback;
		static bool inLogCallback;

		/// <summary>Every log message, after the one callback set by RegisterLogCallback.</summary>
		public static event LogCallback logMessageReceived;

		/// <summary>Sets the one log callback (null removes it).</summary>
		public static void RegisterLogCallback(LogCallback handler)
		{
			registeredCallback = handler;
		}

		internal static void Emit(string message, LogType type)
		{
			bool wanted = registeredCallback != null || logMessageReceived != null;
			Emit(message, type, wanted && type != LogType.Log ? Environment.StackTrace : "");
		}

		internal static void Emit(string message, LogType type, string stackTrace)
		{
			string prefix = type == LogType.Log ? "" : "[" + type + "] ";
			Console.Error.WriteLine(prefix + message);
			if (type == LogType.Exception && !string.IsNullOrEmpty(stackTrace))
				Console.Error.WriteLine(string.Join("\n", stackTrace.Split('\n').Take(4)));
			if (inLogCallback)
				return;
			inLogCallback = true;
			try {
				if (registeredCallback != null)
					registeredCallback(message, stackTrace, type);
				if (logMessageReceived != null)
					logMessageReceived(message, stackTrace, type);
			} catch (Exception e) {
				Console.Error.WriteLine("[Exception] in a log callback: " + e);
			} finally {
				inLogCallback = false;
			}
		}

		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
		public static bool isEditor { get { return false; } }
		public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }

		/// <summary>The setting GAME_DATA_DIR, or a folder under the system temp folder; created if missing.</summary>
		public static string persistentDataPath {
			get {
				string dir = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
				if (string.IsNullOrEmpty(dir))
					dir = Path.Combine(Path.GetTempPath(), "game-data");
				Directory.CreateDirectory(dir);
				return dir;
			}
		}

		#region Levels

		public static string loadedLevelName { get { return Engine.LoadedScene ?? ""; } }

		/// <summary>Loads the scene at the end of the current frame (at once outside a frame).</summary>
		public static void LoadLevel(string name)
		{
			Engine.RequestLoad(name, null);
		}

		public static void LoadLevel(int index)
		{
			Engine.RequestLoad(Engine.SceneName(index), null);
		}

		/// <summary>Loads the scene over the next frame(s); waits while allowSceneActivation is false.</summary>
		public static AsyncOperation LoadLevelAsync(string name)
		{
			AsyncOperation op = new AsyncOperation();
			op.sceneName = name;
			Engine.RequestLoad(name, op);
			return op;
		}

		public static AsyncOperation LoadLevelAsync(int index)
		{
			return LoadLevelAsync(Engine.SceneName(index));
		}

		#endregion

		public static void Quit()
		{
			Debug.Log("Application.Quit");
			EngineHost.QuitRequested = true;
		}

		/// <summary>Opens nothing: the URL is logged.</summary>
		public static void OpenURL(string url)
		{
			Debug.Log("OpenURL: " + url);
		}
	}
}
