// Stand-in for the InControl controller library's InputDevice: a controller with one control per
// InputControlType and two sticks. The shared null device (no controller) reads 0/false and ignores
// any value set on it.
using System.Collections.Generic;

namespace InControl
{
	public class InputDevice
	{
		/// <summary>
		/// The device that stands for "no controller attached".
		/// </summary>
		public static readonly InputDevice Null = new InputDevice(true);

		private readonly Dictionary<InputControlType, InputControl> controls = new Dictionary<InputControlType, InputControl>();
		private readonly bool isNull;

		public TwoAxisInputControl LeftStick { get; private set; }

		public TwoAxisInputControl RightStick { get; private set; }

		/// <summary>
		/// A controller; the name is not kept (nothing reads it).
		/// </summary>
		public InputDevice(string name) : this(false)
		{
		}

		private InputDevice(bool isNull)
		{
			this.isNull = isNull;
			LeftStick = new TwoAxisInputControl(isNull);
			RightStick = new TwoAxisInputControl(isNull);
		}

		/// <summary>
		/// The control of that type on this device (made on first use).
		/// </summary>
		public InputControl GetControl(InputControlType type)
		{
			InputControl control;
			if (!controls.TryGetValue(type, out control)) {
				control = new InputControl(isNull);
				controls[type] = control;
			}
			return control;
		}
	}
}
