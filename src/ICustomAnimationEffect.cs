using System.Collections;

/// <summary>
/// A script on an effect's prefab that animates the effect itself. Character starts
/// DoCustomStuff as a coroutine on each such script when the effect is shown; a terrain effect is
/// run with no target and no caster.
/// </summary>
public interface ICustomAnimationEffect
{
	IEnumerator DoCustomStuff(Character target, Effect effect, Character caster);
}
