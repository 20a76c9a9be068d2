// Stand-in for the InControl controller library's InputManager: no controller is attached on this
// machine, so ActiveDevice is a null device whose controls read 0/false. Tests attach a device of
// their own with AttachDevice. Only the calls that the game's scripts make, plus that test hook.
using System;
using System.Collections.Generic;

namespace InControl
{
	public static class InputManager
	{
		private static readonly List<InputDevice> devices = new List<InputDevice>();
		private static InputDevice activeDevice;

		/// <summary>
		/// Raised when ActiveDevice changes (a device attached or detached).
		/// </summary>
		public static event Action<InputDevice> OnActiveDeviceChanged;

		/// <summary>
		/// The device last attached, or InputDevice.Null when none is.
		/// </summary>
		public static InputDevice ActiveDevice
		{
			get { return activeDevice ?? InputDevice.Null; }
		}

		/// <summary>
		/// Test hook: attaches a device and makes it the active one.
		/// </summary>
		public static void AttachDevice(InputDevice device)
		{
			if (device == null || devices.Contains(device)) {
				return;
			}
			devices.Add(device);
			SetActiveDevice(device);
		}

		/// <summary>
		/// Test hook: detaches a device; the last one still attached (or the null device) becomes
		/// active.
		/// </summary>
		public static void DetachDevice(InputDevice device)
		{
			if (!devices.Remove(device)) {
				return;
			}
			if (activeDevice == device) {
				SetActiveDevice(devices.Count > 0 ? devices[devices.Count - 1] : null);
			}
		}

		private static void SetActiveDevice(InputDevice device)
		{
			activeDevice = device;
			if (OnActiveDeviceChanged != null) {
				OnActiveDeviceChanged(ActiveDevice);
			}
		}
	}
}
