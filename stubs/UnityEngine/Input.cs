// Stand-in for the engine's Input (UnityEngine): the keys that the host presses for a frame; the
// mouse and the axes do not move. The host's clicks go through UICamera, so no finger touches the
// screen: touches is always empty.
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
		public static bool anyKeyDown {
			get {
				foreach (KeyCode k in _held)
					if (!_heldBefore.Contains(k))
						return true;
				return false;
			}
		}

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

		/// <summary>The mouse position in pixels: the host moves no mouse, so it stays at (0, 0).</summary>
		public static Vector3 mousePosition { get { return Vector3.zero; } }

		static KeyCode MouseKey(int button)
		{
			if (button < 0 || button > 6)
				throw new ArgumentException("Invalid mouse button index.");
			return KeyCode.Mouse0 + button;
		}
		#endregion

		#region Axes and touches
		/// <summary>The host moves no axis, so every axis reads 0.</summary>
		public static float GetAxis(string axisName)
		{
			return 0f;
		}

		public static Touch[] touches { get { return new Touch[0]; } }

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

		/// <summary>Called at the start of every frame: the keys set for it become the held ones.</summary>
		internal static void __BeginFrame()
		{
			_heldBefore = _held;
			_held = new HashSet<KeyCode>(_pending);
		}

		/// <summary>Forgets every key (the host's Reset).</summary>
		internal static void __Reset()
		{
			_pending.Clear();
			_held = new HashSet<KeyCode>();
			_heldBefore = new HashSet<KeyCode>();
		}
		#endregion
	}

	/// <summary>One finger on a touch screen (never reported: no finger touches the screen).</summary>
	public struct Touch
	{
		public Vector2 deltaPosition { get; set; }
	}
}
