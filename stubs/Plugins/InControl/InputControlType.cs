// Stand-in for the InControl controller library's InputControlType: the buttons and axes of a
// controller. The game lists every value when it waits for a button to rebind.
namespace InControl
{
	public enum InputControlType
	{
		None = 0,

		LeftStickUp,
		LeftStickDown,
		LeftStickLeft,
		LeftStickRight,
		LeftStickButton,

		RightStickUp,
		RightStickDown,
		RightStickLeft,
		RightStickRight,
		RightStickButton,

		DPadUp,
		DPadDown,
		DPadLeft,
		DPadRight,

		LeftTrigger,
		RightTrigger,
		LeftBumper,
		RightBumper,

		Action1,
		Action2,
		Action3,
		Action4,

		Back,
		Start,
		Select,
		Menu,
		Command
	}
}
