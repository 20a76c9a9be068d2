/*
 * Moves a random condition from the target to a random living player. It plays an appear animation
 * at the target's HUD icon for that condition and removes the condition. It then tweens a looping
 * idle animation, with looping audio, to the receiver's icon over 2 seconds and applies the same
 * condition there at the level the target had. Finally it plays a disappear animation, stops the
 * audio and destroys itself.
 */
using System.Collections;

using UnityEngine;

public class DragonAura_CustomAnimationEffect : MonoBehaviour, ICustomAnimationEffect 
{
    public UISpriteAnimation appear;
    public UISprite icon;

    IEnumerator ICustomAnimationEffect.DoCustomStuff(Character target, Effect effect, Character caster)
    {
        if (target != null)
        {
            UISprite apperaSprite = appear.GetComponent<UISprite>();

            Character to = GameManager.Instance.GetAlivePlayers().GetRandomItem();
            var cond = target.conditions.GetRandomItem();
            var condtype = cond.condition;
            // The level is read before RemoveCondition, so it can be given to the receiver
            // unchanged.
            var conditionLevel = target.ConditionDamages[cond];

            icon.spriteName = cond.Sprite;

            HUD hud = ScreenHelper.Instance.GetScreen<HUD>("Panel-HUD");
            
            transform.parent = ScreenHelper.Instance.GetScreen("Panel-CombatEffects").transform;
            transform.localScale = Vector3.one;
            transform.position = hud.GetIconPosition(target, condtype);

            var targetPosition = hud.GetIconPosition(to, condtype);
            appear.namePrefix = "terrain_dragonaura_appear-";
            apperaSprite.spriteName = "terrain_dragonaura_appear-01";
            appear.loop = false;
            appear.enabled = true;
            appear.ResetToBeginning();

            while (appear.isPlaying)
            {
                yield return null;
            }

            target.RemoveCondition(condtype);

            var stopAudio = MediaLibrary.Instance.PlayAudioUntilStopped("skill-fx/terrain-dragon-aura", false);

            TweenPosition.Begin(gameObject, 2f, targetPosition, true);

            appear.namePrefix = "terrain_dragonaura_idle-";
            apperaSprite.spriteName = "terrain_dragonaura_idle-01";
            appear.loop = true;
            appear.enabled = true;
            appear.ResetToBeginning();

            // Waits until the tween, which runs in world space, puts the object exactly on the
            // receiver's icon position.
            while(transform.position != targetPosition)
            {
                yield return null;
            }

            Condition.Create(to, GameLibrary.Instance.conditions.Find(X => X.condition == condtype), conditionLevel);

            appear.namePrefix = "terrain_dragonaura_disappear-";
            apperaSprite.spriteName = "terrain_dragonaura_disappear-01";
            appear.loop = false;
            appear.enabled = true;
            appear.ResetToBeginning();

            while (appear.isPlaying)
            {
                yield return null;
            }

            stopAudio.action();

            yield return null;
        }

        // Also reached when target is null, in which case the object is destroyed without doing
        // anything else.
        Destroy(gameObject);
    }
}
