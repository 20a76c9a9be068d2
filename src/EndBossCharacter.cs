/*
 * Runs the end boss's turn as a coroutine. It hides the player panels, then waits the attack
 * delay, then attacks numberOfAttacks times. After that it keeps using skills while the monster
 * count is below its maximum. The turn ends early if enemy AI is disabled or the boss is dead.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class EndBossCharacter : MonsterCharacter {
   public override IEnumerator Action() {
      GameManager.Instance.monsterManager.SetMonsterGraphicsDarkening(true);

      turnCounter++;

      ScreenHelper.Instance.GetScreen("Panel-PlayerBattle").SetActive(false);
      ScreenHelper.Instance.GetScreen("Panel-PlayerChooseTarget").SetActive(false);
      ScreenHelper.Instance.GetScreen("Panel-PlayerUseItem").SetActive(false);

      if(Cheats.DisableEnemyAI || isDead) {
         yield break;
      }

      // The frame rate is quadrupled only during the attack delay, then restored, e.g. 10 becomes
      // 40 and back to 10.
      int oldFps = uisa.framesPerSecond;
      uisa.framesPerSecond *= 4;
      yield return new WaitForSeconds(DelayManager.Instance.MonsterAttackDelay);
      uisa.framesPerSecond = oldFps;

      int attacksCounter = numberOfAttacks;
      while(attacksCounter > 0) {
         yield return StartCoroutine(Attack(null));

         attacksCounter--;

         // Skips the remaining attacks once every player is down or the boss has died.
         if(GameManager.Instance.PlayersAlive() <= 0 || isDead) {
            break;
         }
      }

      if(skills.Count > 0 && !HasCondition(Condition.ConditionType.Rage) && !cantusekill) {
         MonsterManager mm = GameManager.Instance.monsterManager;
         // The inner check ends this loop if skills run out, Rage is applied or cantusekill
         // becomes set mid-turn.
         while(mm.MonstersAlive < mm.TrueMaxMonsterCount) {
            if(skills.Count > 0 && !HasCondition(Condition.ConditionType.Rage) && !cantusekill) {
               yield return StartCoroutine(UseSkill());
            } else {
               break;
            }
         }
      }
   }
}
