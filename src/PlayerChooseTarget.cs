/*
 * Shows a balloon prompting the player to pick a target for a skill, an item or a basic attack,
 * with an optional damage or use text and an optional cancel button. Each SetupFor method resets
 * the balloon to its default width, lays out the labels through EnableCancelButton, then sets the
 * texts, whose setters only ever widen the balloon. Cancel routes back to the battle screen's
 * skill or attack cancel and hides the balloon.
 */
using System.Linq;
using UnityEngine;

public class PlayerChooseTarget : MonoBehaviour {
  [SerializeField]
  private UILabel _targetLabel;             // A label that shows the possible target (enemy or ally).
  [SerializeField]
  private UILabel _dmgLabel;                // A label with the text of the damage.
  [SerializeField]
  private GameObject _button;               // A button to allow to cancel the selection.
  [SerializeField]
  private UISprite _balloon;                // The non default balloon

  /// <summary>
  /// Width the balloon returns to at the start of every setup, so it only grows within one setup
  /// and never keeps an earlier, wider text's size.
  /// </summary>
  int balloonDefaultWidth = 160;

  string TargetText {    
    set {
      _targetLabel.text = value;
      // The needed width is the label width plus its x offset on both sides plus 12. With width
      // 100 and offset 15 that is 142, below 160, so the balloon stays at 160.
      _balloon.width = Mathf.Max(_targetLabel.width + (int)_targetLabel.transform.localPosition.x * 2 + 12, _balloon.width);     
    }
  }
  string DamageText {
    set {
      _dmgLabel.text = value;
      _balloon.width = Mathf.Max(_dmgLabel.width + (int)_dmgLabel.transform.localPosition.x * 2 + 12, _balloon.width);

      bool hasDmgText = !string.IsNullOrEmpty(_dmgLabel.text);
      Vector3 targetPos = _targetLabel.transform.localPosition;
      // With no damage text the target label moves down 5 units. With damage text it sits at y 0.
      targetPos.y = hasDmgText ? 0 : -5;
      _targetLabel.transform.localPosition = targetPos;
    }
  }

  // Cancel the player selection.
  public void Cancel() {
    PlayerBattleScreen pbs = ScreenHelper.Instance.GetScreen<PlayerBattleScreen>("Panel-PlayerBattle");
    // An open skill confirm window takes priority, so a skill target choice cancels the skill
    // rather than an attack.
    if (pbs.skillConfirmWindow.activeSelf) {
      pbs.CancelUseSkill();
    } else if (gameObject.activeInHierarchy) {
      pbs.CancelAttack();
    }

    // Clear the selected player.
    new MessageChoosePlayer(-1);

    gameObject.SetActive(false);
  }

  public void SetupForSkill(Skill skill) {
    // Skills without a target never show the balloon and leave its state untouched.
    if (!skill.IsTargetable) {
      return;
    }
    _balloon.width = balloonDefaultWidth;
    // This is called before the texts are set, so the label offsets it sets count toward the
    // balloon width.
    EnableCancelButton(false);    
    transform.position = ScreenHelper.Instance.GetScreen < PlayerBattleScreen>("Panel-PlayerBattle").skillConfirmWindow.transform.position;
    // Places the balloon 60 local units above the skill confirm window.
    transform.localPosition += new Vector3(0, 60);
    TargetText = Language.Get(string.Format("NewBattle_Target_{0}", skill.TargetsParty ? "Friendly" : "Enemy"), "Interface");
    DamageText = skill.TargetsParty ? string.Empty : skill.DescriptionDamage;
    gameObject.SetActive(true);
  }

  public void SetupForItem(Item item) {
    _balloon.width = balloonDefaultWidth;
    EnableCancelButton(true);
    transform.localPosition = new Vector3(0f, -130f);
    // Enemy items ask for an enemy. Other items ask for a friendly target, or for a dead ally when
    // their Resurrect attribute is above zero.
    var targetText = (item.TargetType == ItemTargetType.TargetEnemies ? "NewBattle_Target_Enemy"
      : (item.GetIntAttribute(ItemAttributeType.Resurrect) <= 0 ? "NewBattle_Target_Friendly" : "ChooseTarget_AllyDead"));
    TargetText = Language.Get(targetText, "Interface");
    DamageText = item.UseDescription;
    gameObject.SetActive(true);
  }

  public void SetupForAttack(int min, int max) {
    _balloon.width = balloonDefaultWidth;

    EnableCancelButton(true);

    // The gameplay panel is hidden.
    PlayerBattleScreen pbs = ScreenHelper.Instance.GetScreen<PlayerBattleScreen>("Panel-PlayerBattle");
    pbs.bar.SetActive(false);

    transform.localPosition = new Vector3(0f, -130f);
    TargetText = Language.Get("NewBattle_Target_Enemy", "Interface");
    DamageText = Language.GetWithParams("ChooseTarget_Damage", "Interface", (min + " - " + max));
    gameObject.SetActive(true);
  }

  private void EnableCancelButton(bool enable) {
    NGUITools.SetActive(_button, enable);

    Vector3 pos = _targetLabel.transform.localPosition;
    // Moves both labels 15 units right when the cancel button shows, which makes room for it.
    pos.x = enable ? 15 : 0;
    _targetLabel.transform.localPosition = pos;

    pos = _dmgLabel.transform.localPosition;
    pos.x = enable ? 15 : 0;
    _dmgLabel.transform.localPosition = pos;
  }
}
