/*
 * Stages a mob that charges across the screen and drops a summoned character into the monster
 * line. DoCustomStuff parks the object to the right and subscribes to BattleManager's
 * SummonCharacter event. The first call then either destroys the mob for a null character or
 * starts the charge, and _charging makes later calls do nothing. The charge tweens the mob
 * leftward and jumps a sprite of the summoned character into the first free monster slot. It adds
 * the character there, then unsubscribes and destroys the mob.
 */
using System.Collections;
using UnityEngine;

public class Mob_TerrainEffect : MonoBehaviour, ICustomAnimationEffect
{
	[SerializeField]
	private UIAtlas _monsterAtlas;
	private bool _charging;

	IEnumerator ICustomAnimationEffect.DoCustomStuff(Character target, Effect effect, Character caster)
	{
		((Component)this).transform.localPosition = new Vector3(500f, -100f);
		BattleManager.Instance.SummonCharacter += HandleSummon;
		yield return null;
	}

	private void HandleSummon(Character character)
	{
		if (!_charging)
		{
			if ((UnityEngine.Object)character == (UnityEngine.Object)null)
			{
				Debug.Log((object)"Summon is null, destroying.");
				DestroyMob();
			}
			else
			{
				Debug.Log((object)"Summoning enemy.");
				((MonoBehaviour)this).StartCoroutine(MobCharge(character));
			}
		}
	}

	private void DestroyMob()
	{
		// Unsubscribing before destruction stops BattleManager from calling HandleSummon on a
		// destroyed object.
		BattleManager.Instance.SummonCharacter -= HandleSummon;
		UnityEngine.Object.Destroy((UnityEngine.Object)((Component)this).gameObject);
	}

	private IEnumerator MobCharge(Character character)
	{
		_charging = true;
		TweenPosition.Begin(((Component)this).gameObject, 2f, new Vector3(-500f, -100f)).ignoreTimeScale = false;
		// The summon jump starts one second into the two-second run, about halfway across.
		yield return (object)new WaitForSeconds(1f);
		yield return ((MonoBehaviour)this).StartCoroutine(MoveSummonToSlot(character));
		DestroyMob();
	}

	private IEnumerator MoveSummonToSlot(Character character)
	{
		MonsterManager mm = GameManager.Instance.monsterManager;
		int monsterIndex = mm.FirstFreeSlot;
		Debug.Log((object)("Thief to slot " + monsterIndex));
		GameObject go = Helper.GetMonsterSprite(_monsterAtlas, character);
		((Object)go).name = "MobSummon";
		go.transform.localPosition = new Vector3(0f, -100f);
		Vector3 startPos = go.transform.localPosition;
		Vector3 monsterPos = mm.GetMonsterPos(monsterIndex, true, true);
		// The peak lies 75% of the way toward the slot on x and 50 units above it. A slot at (200,
		// -40) gives a peak of (150, 10).
		Vector3 peakPos = new Vector3(Mathf.Lerp(0f, monsterPos.x, 0.75f), monsterPos.y + 50f);
		yield return ((MonoBehaviour)this).StartCoroutine(go.JumpToPosition(startPos, peakPos, monsterPos, 0.5f, 0.3f));
		// The character joins the battle only after the jump has landed. The temporary sprite is
		// removed one frame later.
		mm.AddMonsterMidBattle(character, -1);
		yield return (object)new WaitForEndOfFrame();
		UnityEngine.Object.Destroy((UnityEngine.Object)go);
	}
}
