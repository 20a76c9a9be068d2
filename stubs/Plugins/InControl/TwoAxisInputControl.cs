// Stand-in for the InControl controller library's TwoAxisInputControl: a stick with X and Y in
// [-1, 1]. A test sets it with SetValue; the null device's sticks stay at 0.
namespace InControl
{
	public class TwoAxisInputControl
	{
		private readonly bool readOnly;

		public float X { get; private set; }

		public float Y { get; private set; }

		internal TwoAxisInputControl(bool readOnly)
		{
			this.readOnly = readOnly;
		}

		/// <summary>
		/// Test hook: moves the stick.
		/// </summary>
		public void SetValue(float x, float y)
		{
			if (!readOnly) {
				X = x;
				Y = y;
			}
		}
	}
}
