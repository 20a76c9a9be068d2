// Stand-in for the engine's Screen, Resolution and ScreenOrientation (UnityEngine): a desktop
// window, 1280x720 and windowed at start, on a 1920x1080 monitor. Nothing is drawn; the values
// only change when the game (or the host) sets them.
using System;

namespace UnityEngine
{
	public struct Resolution
	{
		public int width;
		public int height;
		public int refreshRate;

		public override string ToString()
		{
			return string.Format("{0} x {1} @ {2}Hz", width, height, refreshRate);
		}
	}

	public enum ScreenOrientation
	{
		Unknown = 0,
		Portrait = 1,
		PortraitUpsideDown = 2,
		LandscapeLeft = 3,
		LandscapeRight = 4,
		AutoRotation = 5,
		Landscape = 3
	}

	public static class Screen
	{
		const int DefaultWidth = 1280;
		const int DefaultHeight = 720;

		static int _width = DefaultWidth;
		static int _height = DefaultHeight;
		static bool _fullScreen;
		static bool _showCursor = true;
		static ScreenOrientation _orientation = ScreenOrientation.LandscapeLeft;

		/// <summary>The window's size in pixels.</summary>
		public static int width { get { return _width; } }
		public static int height { get { return _height; } }

		public static bool fullScreen {
			get { return _fullScreen; }
			set { _fullScreen = value; }
		}

		public static void SetResolution(int width, int height, bool fullscreen)
		{
			_width = width;
			_height = height;
			_fullScreen = fullscreen;
		}

		/// <summary>The monitor's modes, smallest first; the last is the monitor's own.</summary>
		public static Resolution[] resolutions {
			get {
				return new[] {
					Make(800, 600), Make(1024, 768), Make(1280, 720), Make(1280, 800),
					Make(1366, 768), Make(1600, 900), Make(1920, 1080)
				};
			}
		}

		/// <summary>The monitor's current mode (the desktop's, whatever size the window has).</summary>
		public static Resolution currentResolution { get { return Make(1920, 1080); } }

		public static ScreenOrientation orientation {
			get { return _orientation; }
			set { _orientation = value; }
		}

		/// <summary>Whether the system's cursor is shown (the engine's older name for Cursor.visible).</summary>
		public static bool showCursor {
			get { return _showCursor; }
			set { _showCursor = value; }
		}

		static Resolution Make(int w, int h)
		{
			return new Resolution { width = w, height = h, refreshRate = 60 };
		}

		/// <summary>Back to the start: 1280x720, windowed, landscape, cursor shown (the host's Reset).</summary>
		internal static void __Reset()
		{
			_width = DefaultWidth;
			_height = DefaultHeight;
			_fullScreen = false;
			_showCursor = true;
			_orientation = ScreenOrientation.LandscapeLeft;
		}
	}
}
