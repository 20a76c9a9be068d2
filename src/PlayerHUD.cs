/*
 * Drives the player's HUD bars: energy, experience and previews of the energy and health a skill
 * would cost. It also handles death and level-up graphics, the initiative highlight, and the
 * layout of condition icons. Energy and experience bars animate in coroutines that redraw each
 * frame until values set by the character reach their targets. UpdatingXP keeps one XP animation
 * running at a time, and ClearXPBar resets it.
 */
using System.Collections;
using JalririaGames;
using UnityEngine;
using System.Collections.Generic;

public class PlayerHUD : CharacterHUD {

    public UILabel levelText;
	public UISlider energy;
	public UISlider energyHighlight;

    public GameObject dead;
    public GameObject levelUp;

    public UISlider xpSlider;
    public UISlider xpSliderHighlight;

	[SerializeField]
	private UISlider _energyLossHighlight;
	[SerializeField]
	private UISlider _healthLossHighlight;

	protected UISpriteAnimation _energyHighlightAnimation;
	protected UISpriteAnimation _deathAnimation;
    protected UISprite _deathSprite;

    public bool UpdatingXP { get; private set; }

	protected override void Awake () {
		base.Awake();
		// Caches the animation and sprite components once, so the toggles below need no lookups.
		_energyHighlightAnimation = energyHighlight.foregroundWidget.GetComponent<UISpriteAnimation>();
		_deathAnimation = dead.GetComponent<UISpriteAnimation>();
        _deathSprite = dead.GetComponent<UISprite>();
	}

    public void EnableDeadAnimation(bool enabled)
    {
        // Set to default sprite before animation starts
        if (enabled == false && _deathAnimation.enabled)
        {
            _deathSprite.spriteName = "tabletop_playerdeath_01";
        }
        _deathAnimation.gameObject.SetActive(enabled);
        _deathAnimation.enabled = enabled;
    }

    public void EnableLevelUpAnimation(bool enabled)
    {
        levelUp.SetActive(enabled);
    }

    /// <summary>
    /// Skipped when the HUD object is inactive, since Unity cannot start a coroutine there, or when
    /// the player is dead.
    /// </summary>
    public void UpdateMP(Character player) {
        if(!this.gameObject.activeSelf || player.isDead)
			return;

		StartCoroutine(UpdateMPCoroutine(player));
	}

	// co-routine that updates energy bar
	private IEnumerator UpdateMPCoroutine(Character player) {
		// turn on highlight that shows we are gaining MP
		if(player.mpTarget > player.mp) {
			_energyHighlightAnimation.ResetToBeginning();
			SetActive(energyHighlight.gameObject, true);
		}

		// maxMP is read once for the first and last draw; with 0 both bars are set empty. For
		// example, mp 30 of 120 gives 0.25.
		int maxMp = player.maxMP;
		if(maxMp > 0) {
			energy.value = (float)player.mp / (float)maxMp;	
	    }
		else {
			energy.value = 0f;	
			energyHighlight.value = 0f;
		}

		energy.ForceUpdate();


		// loop until we reach target mp
		while(player.mp != player.mpTarget) {
			energy.value = (float)player.mp / (float)player.maxMP;	
			energy.ForceUpdate();
			energyHighlight.value = (float)player.mp / (float)player.maxMP;	
			energyHighlight.ForceUpdate();
			yield return null;
		}

		// update values one last time
		energy.value = maxMp > 0 ? (float)player.mp / (float)maxMp : 0f;	
		energy.ForceUpdate();
		energyHighlight.value = maxMp > 0 ? (float)player.mp / (float)maxMp : 0f;	
		energyHighlight.ForceUpdate();
	}

	public override void EnableInitiativeHighlight(bool enabled) {
		// Enabled places the highlight at local y 6. Disabled parks it at y 700 and hides
		// turnHighlight directly instead of calling the base.
		float offset = enabled ? 6 : 700;
		initiativeHighlight.transform.localPosition = new Vector3(0, offset, 0);

		if(enabled) {
			base.EnableInitiativeHighlight(enabled);
		}
        else
        {
			NGUITools.SetActive(turnHighlight.gameObject, false);
        }
	}

	/// <summary>
	/// A cost above current mp fills the whole energy preview and spills the remainder onto health.
	/// For example, mp 10, cost 20, maxHP 100 gives manaValue 1 and hpValue 0.1. The health preview
	/// is drawn only when CanUseHpAsMp holds.
	/// </summary>
	public void UpdateEnergyUsageIndicator(PlayerCharacter player, int manaCost) {
		float manaValue = (float)manaCost / (float)player.maxMP;
		float hpValue = 0f;
		bool hasEnoughMana = player.CanUseHpAsMp;
		if(player.mp < manaCost) {
			manaValue = 1f;
			hpValue = (float)(manaCost - player.mp) / (float)player.maxHP;
		}

		UpdateValueLossIndicator(energy, _energyLossHighlight, player, manaValue);

		if(hasEnoughMana)
			UpdateValueLossIndicator(health, _healthLossHighlight, player, hpValue);
	}

	/// <summary>
	/// The highlight is sized to the filled part of the bar, and its value is the cost as a share
	/// of that part. For example, a bar at 0.8 of 200 px gives a 160 px highlight; a cost of 0.4
	/// sets it to 0.5, which is 80 px.
	/// </summary>
	private void UpdateValueLossIndicator(UISlider valueSlider, UISlider highlightSlider, PlayerCharacter player, float value) {
		bool enableHighlight = value > 0;
		NGUITools.SetActive(highlightSlider.gameObject, enableHighlight);

		if(enableHighlight) {
			int hpLossWidth = Mathf.CeilToInt(valueSlider.value * valueSlider.foregroundWidget.width);
			highlightSlider.foregroundWidget.width = hpLossWidth;
			highlightSlider.value = value / valueSlider.value;
		}
	}

	public void EnableHighlights(bool enabled) {
		NGUITools.SetActive(_energyLossHighlight.gameObject, enabled);
		NGUITools.SetActive(_healthLossHighlight.gameObject, enabled);
	}

   /// <summary>
   /// Ignored while an XP animation runs, so calls during it start nothing.
   /// </summary>
   public void UpdateXP(Character player) {
        if (UpdatingXP == false)
            StartCoroutine(UpdateXPBarCoroutine(player));
    }

    public void ClearXPBar() {
        UpdatingXP = false;
        NGUITools.SetActive(xpSlider.gameObject, false);
        NGUITools.SetActive(xpSliderHighlight.gameObject, false);
    }

    private IEnumerator UpdateXPBarCoroutine(Character player) {
        // With no XP gained, both bars are hidden and UpdatingXP stays false.
        if (player.gainedXP == 0) {
            NGUITools.SetActive(xpSliderHighlight.gameObject, false);
            NGUITools.SetActive(xpSlider.gameObject, false);
            yield break;
        }

        UpdatingXP = true;
        // update the experience bar
        NGUITools.SetActive(xpSlider.gameObject, true);
        // reset value to original value

        xpSlider.value = Mathf.Min((float)player.experience / (float)Helper.ExpToNextLevel(player.Level), 1);

        // start highlight effect
        xpSliderHighlight.value = xpSlider.value;
        xpSliderHighlight.foregroundWidget.GetComponent<UISpriteAnimation>().ResetToBeginning();
        // activate xp slider highlight
        yield return new WaitForSeconds(0.2f);
        NGUITools.SetActive(xpSliderHighlight.gameObject, true);
        // activate an xp effect

        player.CreateEffect("restorationXP");
        // go until the slider finishes
        while (player.gainedXP > 0) {
            xpSlider.value = Mathf.Min((float)player.experience / (float)Helper.ExpToNextLevel(player.Level), 1);
            yield return null;
        }

        // The bar stays up for 2 seconds before both parts hide; ClearXPBar hides them at once.
        yield return new WaitForSeconds(2f);
        NGUITools.SetActive(xpSliderHighlight.gameObject, false);
        NGUITools.SetActive(xpSlider.gameObject, false);
        UpdatingXP = false;
    }
	
	/// <summary>
	/// Lays icons out in rows of three, starting at corner 3 of the background. Column loop%3 steps
	/// left by one width, and row loop/3 steps down by one height, plus 3. For example, the fifth
	/// icon (loop 4) lands at (-w, -h+3).
	/// </summary>
	protected override void PositionConditionGraphics() {

        var bgPos = background.worldCorners[3];
        int loop = 0;
        foreach (var pair in _condDict) {
            UISprite condSprite = pair.Value;
            condSprite.transform.position = bgPos;
            int x_it = loop / 3; //x_iteration
            int y_it = loop % 3; //y_iteration

            float y = -x_it * condSprite.height + 3;
            float x = -y_it * condSprite.width;

            condSprite.transform.localPosition += new Vector3(x, y);

            loop++;
        }

        // All icons then shift by a term set by min(count,3). One icon moves -w/2-2, two icons
        // move -2, and three or more move w/6+2.
        foreach(var pair in _condDict) {
            UISprite condSprite = pair.Value;
            int x_it = Mathf.Min(_condDict.Count, 3); //x_iteration
            float temp = 1.0f / x_it;
            temp = temp - 0.5f;
            condSprite.transform.localPosition += new Vector3(
                -condSprite.width * temp + (temp < 0 ? 2 : -2),
                0);
        }
    }

    // same position as PositionConditionGraphics, but with one more sprite, for mouseover purposes
    protected override Vector3 GetConditionPositionSample(Condition.ConditionType type) {
        // type must not already be in _condDict, because SortedDictionary.Add throws on a
        // duplicate key. Sorting the copy gives the new icon the index it would get.
        var tempDict = new SortedDictionary<Condition.ConditionType, UISprite>(_condDict);
        tempDict.Add(type, null);
        var localPos = this.transform.InverseTransformPoint(background.worldCorners[3]);
        int loop = 0;
        foreach(var pair in tempDict) {
            if(pair.Key == type) {
                int x_it = loop / 3; //x_iteration
                int y_it = loop % 3; //y_iteration

                // Icon width and height are taken as 12 here. The sum is built in this HUD's local
                // space and converted back to world space at the end.
                float y = -x_it * 12 + 3;
                float x = -y_it * 12;
                localPos += new Vector3(x, y);
            }
            loop++;
        }

            int xIt = Mathf.Min(tempDict.Count, 3); //x_iteration
            float temp = 1.0f / xIt;
            temp = temp - 0.5f;
            localPos += new Vector3(
                -12 * temp + (temp < 0 ? 2 : -2),
                0);

        Vector3 globalPos = this.transform.TransformPoint(localPos);
        return globalPos; 

    }


}
