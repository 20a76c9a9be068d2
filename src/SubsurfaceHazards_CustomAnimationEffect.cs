/*
 * Sinks the scene's table, the player characters under the helper, and every chair by five units
 * over two seconds. It then waits for battle mode to end, raises them back, and destroys itself
 * three seconds later. The helper comes from the "Panel-Scene" screen.
 */
using System.Collections;
using UnityEngine;

public class SubsurfaceHazards_CustomAnimationEffect : MonoBehaviour, ICustomAnimationEffect
{
	private SubsurfaceHazards_Helper _helper;
	/// <summary>
	/// Negated to sink and used as is to rise, so the two moves cancel when both tweens complete.
	/// </summary>
	private Vector3 _offset = Vector3.up * 5f;

	IEnumerator ICustomAnimationEffect.DoCustomStuff(Character target, Effect effect, Character caster)
	{
		Debug.Log((object)"*** SubsurfaceHazards: Begin");
		_helper = ScreenHelper.Instance.GetScreen<SubsurfaceHazards_Helper>("Panel-Scene");
		TweenWithOffset(-_offset);
		// The three-second wait lets the two-second sink finish before the rise can start.
		yield return (object)new WaitForSeconds(3f);
		((MonoBehaviour)this).StartCoroutine(WaitForBattleEnd());
	}

	private IEnumerator WaitForBattleEnd()
	{
		while (MasterManager.Instance.IsInBattleMode)
		{
			yield return null;
		}
		TweenWithOffset(_offset);
		yield return (object)new WaitForSeconds(3f);
		UnityEngine.Object.Destroy((UnityEngine.Object)((Component)this).gameObject);
	}

	private void TweenWithOffset(Vector3 offset)
	{
		// Each target is the object's current local position plus the offset, not its
		// StartPosition.
		TweenPosition.Begin(_helper.TableHelper.GameObject, 2f, _helper.TableHelper.LocalPosition + offset);
		PlayerCharacter[] componentsInChildren = ((Component)_helper).GetComponentsInChildren<PlayerCharacter>();
		foreach (PlayerCharacter playerCharacter in componentsInChildren)
		{
			TweenPosition.Begin(((Component)playerCharacter).gameObject, 2f, ((Component)playerCharacter).transform.localPosition + offset);
		}
		SubsurfaceHazards_HelperData[] chairHelpers = _helper.ChairHelpers;
		foreach (SubsurfaceHazards_HelperData subsurfaceHazards_HelperData in chairHelpers)
		{
			TweenPosition.Begin(subsurfaceHazards_HelperData.GameObject, 2f, subsurfaceHazards_HelperData.LocalPosition + offset);
		}
	}
}
