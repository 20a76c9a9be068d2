using System.Collections;

public partial class Displacement_CustomAnimationEffect
{
	/// <summary>
	/// The effect keeps the place and play time that Character gives it; there is nothing more to
	/// animate.
	/// </summary>
	IEnumerator ICustomAnimationEffect.DoCustomStuff(Character target, Effect effect, Character caster)
	{
		yield break;
	}
}
