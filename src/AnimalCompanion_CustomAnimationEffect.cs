/*
 * Places an animal companion sprite on the scene's Table at a fixed offset, then keeps it cycling
 * random idle animations after random pauses of up to 5 seconds. Jump suspends that idle loop and
 * plays a jump animation whose frames loop for as long as battle mode lasts and the target holds
 * the turn. After that it resumes the idle loop.
 */
using System.Collections;

using UnityEngine;

public class AnimalCompanion_CustomAnimationEffect : MonoBehaviour, ICustomAnimationEffect
{
    private UISpriteAnimation anim;

    private Transform table;
    private Character target;

    private string idle1 = "druid_animal_companion_idle_1";
    private string idle2 = "druid_animal_companion_idle_2";
    private string idle3 = "druid_animal_companion_idle_3";
    private string jump = "druid_animal_companion_jump";

    private Vector3 offset = new Vector3(-66, 38, 0);
    private int jumpLoopStart = 6;
    private int jumpLoopEnd = 10;

    IEnumerator ICustomAnimationEffect.DoCustomStuff(Character target, Effect effect, Character caster)
    {
        anim = GetComponent<UISpriteAnimation>();

        table = ScreenHelper.Instance.GetScreen("Panel-Scene").transform.FindChild("Table");
        this.target = target;
        effect.transform.SetParentKeepingLocalScale(table);
        effect.transform.localPosition = offset;
        anim.Pause();


        idleCoroutine = IdleCoroutine(effect.gameObject);
        StartCoroutine(idleCoroutine);

        yield return 0;
    }

    IEnumerator idleCoroutine;
    IEnumerator IdleCoroutine(GameObject go)
    {
        while (go != null)
        {
            while (anim.isPlaying)
            {
                yield return null;
            }
            anim.namePrefix = idle1;
            anim.RebuildSpriteList();
            anim.ResetToBeginning();
            anim.Pause();

            var randomTime = Random.Range(0f, 5f);
            yield return new WaitForSeconds(randomTime);

            var randomAnimation = Random.value;
            // Random.value lies in [0,1]. Below 0.33 picks idle1, below 0.66 picks idle2, and
            // anything else picks idle3. For example, 0.5 gives idle2.
            anim.namePrefix = randomAnimation < 0.33f ? idle1 : (randomAnimation < 0.66f ? idle2 : idle3);
            anim.RebuildSpriteList();
            anim.Play();

            yield return null;
        }
    }

    public void Jump()
    {
        if (idleCoroutine != null)
        {
            StopCoroutine(idleCoroutine);
        }

        StartCoroutine(JumpCorotuine());
    }

    IEnumerator JumpCorotuine()
    {
        anim.namePrefix = jump;
        anim.RebuildSpriteList();
        anim.ResetToBeginning();

        while (MasterManager.Instance.IsInBattleMode && BattleManager.Instance.Initiative.CharWithTurn == target)
        {
            if (anim.CurrentFrame == jumpLoopEnd)
            {
                // When frame jumpLoopEnd (10) is reached, the frame is set back to one before
                // jumpLoopStart (6), so frames 6 to 10 keep repeating while the turn lasts.
                anim.CurrentFrame = jumpLoopStart - 1;
            }

            yield return null;
        }

        // Restarts the same enumerator that DoCustomStuff stored. It continues from where it was
        // stopped instead of starting again from the top.
        StartCoroutine(idleCoroutine);
    }
}
