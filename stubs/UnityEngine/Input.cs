// Stand-in for the engine's Input (UnityEngine): the keys, mouse buttons, mouse position, axes and
// typed text that the host sets for a frame. There is no touch screen: touches is always empty.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		/// <summary>Keys (mouse buttons as Mouse0..Mouse6) held as the host set them for the next frame.</summary>
		static readonly HashSet<KeyCode> _pending = new HashSet<KeyCode>();
		/// <summary>Keys held in this frame and in the frame before.</summary>
		static HashSet<KeyCode> _held = new HashSet<KeyCode>();
		static HashSet<KeyCode> _heldBefore = new HashSet<KeyCode>();
		static readonly Dictionary<string, float> _axes = new Dictionary<string, float>(StringComparer.OrdinalIgnoreCase);
		static string _pendingInputString = string.Empty;
		static string _inputString = string.Empty;
		static Vector3 _mousePosition;

		#region Keys
		public static bool GetKey(KeyCode key)
		{
			return _held.Contains(key);
		}

		/// <summary>True in the one frame in which the key went down.</summary>
		public static bool GetKeyDown(KeyCode key)
		{
			return _held.Contains(key) && !_heldBefore.Contains(key);
		}

		/// <summary>True in the one frame in which the key went up.</summary>
		public static bool GetKeyUp(KeyCode key)
		{
			return !_held.Contains(key) && _heldBefore.Contains(key);
		}

		public static bool GetKey(string name) { return GetKey(KeyFromName(name)); }
		public static bool GetKeyDown(string name) { return GetKeyDown(KeyFromName(name)); }
		public static bool GetKeyUp(string name) { return GetKeyUp(KeyFromName(name)); }

		public static bool anyKey { get { return _held.Count > 0; } }

		public static bool anyKeyDown {
			get {
				foreach (KeyCode k in _held)
					if (!_heldBefore.Contains(k))
						return true;
				return false;
			}
		}

		/// <summary>The text typed in this frame.</summary>
		public static string inputString { get { return _inputString; } }

		/// <summary>
		/// The key for an engine key name: "a", "1", "space", "escape", "return", "up", "left shift",
		/// "f1", "[1]" (keypad), "mouse 0", ...
		/// </summary>
		static KeyCode KeyFromName(string name)
		{
			string n = (name ?? string.Empty).Trim().ToLowerInvariant();
			if (n.Length == 1) {
				char c = n[0];
				if (c >= 'a' && c <= 'z') return KeyCode.A + (c - 'a');
				if (c >= '0' && c <= '9') return KeyCode.Alpha0 + (c - '0');
			}
			if (n.Length == 3 && n[0] == '[' && n[2] == ']' && n[1] >= '0' && n[1] <= '9')
				return KeyCode.Keypad0 + (n[1] - '0');
			if (n.StartsWith("mouse ") && int.TryParse(n.Substring(6), out int b) && b >= 0 && b <= 6)
				return KeyCode.Mouse0 + b;
			if (n.Length >= 2 && n[0] == 'f' && int.TryParse(n.Substring(1), out int f) && f >= 1 && f <= 15)
				return KeyCode.F1 + (f - 1);
			switch (n) {
				case "space": return KeyCode.Space;
				case "escape": return KeyCode.Escape;
				case "return": return KeyCode.Return;
				case "enter": return KeyCode.KeypadEnter;
				case "tab": return KeyCode.Tab;
				case "backspace": return KeyCode.Backspace;
				case "delete": return KeyCode.Delete;
				case "up": return KeyCode.UpArrow;
				case "down": return KeyCode.DownArrow;
				case "left": return KeyCode.LeftArrow;
				case "right": return KeyCode.RightArrow;
				case "left shift": return KeyCode.LeftShift;
				case "right shift": return KeyCode.RightShift;
				case "left ctrl": return KeyCode.LeftControl;
				case "right ctrl": return KeyCode.RightControl;
				case "left alt": return KeyCode.LeftAlt;
				case "right alt": return KeyCode.RightAlt;
				case "home": return KeyCode.Home;
				case "end": return KeyCode.End;
				case "page up": return KeyCode.PageUp;
				case "page down": return KeyCode.PageDown;
				case "insert": return KeyCode.Insert;
			}
			throw new ArgumentException("Input Key named: " + name + " is unknown");
		}
		#endregion

		#region Mouse
		public static bool GetMouseButton(int button) { return GetKey(MouseKey(button)); }
		public static bool GetMouseButtonDown(int button) { return GetKeyDown(MouseKey(button)); }
		public static bool GetMouseButtonUp(int button) { return GetKeyUp(MouseKey(button)); }

		/// <summary>The mouse position in pixels, (0, 0) at the bottom left of the screen.</summary>
		public static Vector3 mousePosition { get { return _mousePosition; } }

		static KeyCode MouseKey(int button)
		{
			if (button < 0 || button > 6)
				throw new ArgumentException("Invalid mouse button index.");
			return KeyCode.Mouse0 + button;
		}
		#endregion

		#region Axes and touches
		/// <summary>The axis value that the host set (0 for an axis never set); names ignore case.</summary>
		public static float GetAxis(string axisName)
		{
			float v;
			return _axes.TryGetValue(axisName, out v) ? v : 0f;
		}

		public static float GetAxisRaw(string axisName)
		{
			return GetAxis(axisName);
		}

		public static Touch[] touches { get { return new Touch[0]; } }

		public static int touchCount { get { return 0; } }
		#endregion

		#region Hooks for the host (through EngineHost)
		/// <summary>Holds or releases the key from the next frame on.</summary>
		internal static void __SetKey(KeyCode k, bool down)
		{
			if (down)
				_pending.Add(k);
			else
				_pending.Remove(k);
		}

		internal static void __SetMouseButton(int b, bool down)
		{
			__SetKey(MouseKey(b), down);
		}

		internal static void __SetMousePosition(Vector3 p)
		{
			_mousePosition = p;
		}

		internal static void __SetAxis(string a, float v)
		{
			_axes[a] = v;
		}

		/// <summary>Text typed for the next frame only.</summary>
		internal static void __SetInputString(string s)
		{
			_pendingInputString = s ?? string.Empty;
		}

		/// <summary>Called at the start of every frame: the keys set for it become the held ones.</summary>
		internal static void __BeginFrame()
		{
			_heldBefore = _held;
			_held = new HashSet<KeyCode>(_pending);
			_inputString = _pendingInputString;
			_pendingInputString = string.Empty;
		}

		/// <summary>Forgets every key, button, axis and text (the host's Reset).</summary>
		internal static void __Reset()
		{
			_pending.Clear();
			_held = new HashSet<KeyCode>();
			_heldBefore = new HashSet<KeyCode>();
			_axes.Clear();
			_pendingInputString = string.Empty;
			_inputString = string.Empty;
			_mousePosition = Vector3.zero;
		}
		#endregion
	}

	/// <summary>One finger on a touch screen (never reported on this desktop player).</summary>
	public struct Touch
	{
		public Vector2 deltaPosition { get; set; }
	}
}
