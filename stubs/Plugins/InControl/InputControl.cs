// Stand-in for the InControl controller library's InputControl: one button or axis of a device.
// A test sets its value with SetValue; the value is seen from the next frame the game reads it,
// and WasPressed is true on that one frame.
using UnityEngine;

namespace InControl
{
	public class InputControl
	{
		private const float PressThreshold = 0.5f;

		private readonly bool readOnly;
		private float pendingValue;
		private float value;
		private float previousValue;
		private int seenFrame = -1;

		internal InputControl(bool readOnly)
		{
			this.readOnly = readOnly;
		}

		/// <summary>
		/// Test hook: sets the control's raw value (1 or 0 for a button).
		/// </summary>
		public void SetValue(float newValue)
		{
			if (!readOnly) {
				pendingValue = newValue;
			}
		}

		/// <summary>
		/// Test hook: presses or releases the button.
		/// </summary>
		public void SetPressed(bool pressed)
		{
			SetValue(pressed ? 1f : 0f);
		}

		public bool IsPressed
		{
			get { Refresh(); return value > PressThreshold; }
		}

		public bool WasPressed
		{
			get { Refresh(); return value > PressThreshold && previousValue <= PressThreshold; }
		}

		/// <summary>
		/// Once per frame: the value set since the last frame becomes the current one.
		/// </summary>
		private void Refresh()
		{
			int frame = Time.frameCount;
			if (frame == seenFrame) {
				return;
			}
			seenFrame = frame;
			previousValue = value;
			value = pendingValue;
		}
	}
}
