/*
 * Static helpers shared across the game: input scrolling, number formatting, screen layout,
 * party-seat cycling, gold and damage maths, and floating text labels. Most members read
 * singletons such as GameManager, ScreenHelper and MediaLibrary, so those instances must exist
 * first. The label methods create an EffectLabel prefab, parent it under a UI screen and set its
 * text, depth, velocity and colour. The EffectLabel then moves, fades and removes itself.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public static class Helper
{
    #region Properties
    public static float GoldPct
    {
        get
        {
            return 0.75f;
        }
    }
    #endregion
    
	/// <summary>
	/// Adds each touch's vertical movement times 0.001, then subtracts the mouse-wheel axis; one
	/// touch moving 200 pixels with no wheel input returns 0.2.
	/// </summary>
	public static float TouchScroll()
	{
		float ret = 0f;
		foreach (Touch t in Input.touches)
		{
			ret += t.deltaPosition.y * 0.001f;
		}
		ret -= Input.GetAxis("Mouse ScrollWheel");
		
		return ret;
	}
	
	public static PlatformHelper GetPlatform()
	{
		return PlatformHelper.GooglePlay;
	}
	
	/// <summary>
	/// Time scale 0 stops deltaTime-driven movement and scaled waits; 1 restores normal speed.
	/// </summary>
	public static void PauseGame(bool pause)
	{
		Time.timeScale = pause ? 0 : 1;
	}
	
	/// <summary>
	/// If the view disables dragging when content fits, axes it cannot scroll along are zeroed. The
	/// remaining axes are scaled by 8, a SpringPanel is disabled so it does not pull back, and the
	/// view is clamped within its bounds.
	/// </summary>
	public static void ControllerScroll(UIScrollView scrollView, float xAxis, float yAxis)
	{
		const float controllerScrollSpeed = 8;
		
		if (scrollView.disableDragIfFits)
		{
		    if (!scrollView.shouldMoveHorizontally) xAxis = 0;
		    if (!scrollView.shouldMoveVertically) yAxis = 0;
		}
		
		Vector3 movement = new Vector3(xAxis, yAxis) * controllerScrollSpeed;
		
		if (movement != Vector3.zero)
		{
			SpringPanel springPanel = scrollView.GetComponent<SpringPanel>();
			if (springPanel != null)
			{
				springPanel.enabled = false;	
			}
			
			scrollView.MoveRelative(movement);
	    	scrollView.RestrictWithinBounds(true);
		}
	}

	/// <summary>
	/// Arguments are fractions of the screen; (0.1, 0.2, 0.5, 0.5) on an 800x600 screen gives x 80,
	/// y 120 and size 400x300.
	/// </summary>
	public static Rect DynamicRect(float left, float top, float width, float height)
	{
		Rect rect = new Rect(Screen.width * left, Screen.height * top, Screen.width * width, Screen.height * height);
		return rect;
	}

	/// <summary>
	/// Values up to 999 print plainly; larger ones get group separators, so 12345 becomes 12,345 in
	/// a culture using commas.
	/// </summary>
	public static string NumberToHuman(int f)
	{
		return f <= 999 ? f.ToString() : f.ToString("0,000");
	}

	public static string NumberToHuman(float f)
	{
		return f <= 999 ? f.ToString("0.00") : f.ToString("0,000.00");
	}

	/// <summary>
	/// Quadratic curve: level 0 needs 30, level 1 needs 60 and level 3 needs 300.
	/// </summary>
	public static int ExpToNextLevel(int level)
	{
		return level * level * 30 + 30;
	}

	/// <summary>
	/// Odd indices step right of x 0.3 and even ones step left, in steps of 0.12; indices 1, 2, 5
	/// and 6 are raised by 0.06. Index 3 gives (0.54, 0.1) and index 2 gives (0.18, 0.16).
	/// </summary>
	public static Vector2 MonsterScreenPosition(int index)
	{
		return new Vector3 {
            x = 0.3f + ((index % 2 != 0) ? ((index + 1) / 2) * 0.12f : -(index / 2) * 0.12f), 
            y = 0.1f + ((index != 6 && index != 2 && index != 1 && index != 5) ? 0.0f : 0.06f) 
		};
	}

	public static float PlayerScreenPosition(int index)
	{
		return 0.2f * index;
	}

    /// <summary>
    /// PC shows an information dialog with only OK. Other platforms ask yes or no, and yes opens
    /// the get-gold panel; a custom message applies only there.
    /// </summary>
    public static PopupQuestion ShowGetMoreGoldQuestion(string message = null)
    {
        Popup.QuestionOptions options = new Popup.QuestionOptions();
        options.Title(Language.Get("GetGoldDialog_Title"));

        if (GameManager.Instance.IsPC)
        {
            options.Message(Language.Get("GetGoldDialog_Message_PC", "Interface"));
            options.cancelButton = false;
            options.OkButtonText(Language.Get("Alert_Ok"));
        }
        else
        {
            options.Message(!string.IsNullOrEmpty(message)? message: Language.Get("GetGoldDialog_Message"));
            options.OkButtonText(Language.Get("GetGoldDialog_YesButton"));
            options.responseDelegate = X => { if (X) ScreenHelper.Instance.Trigger(PanelStates.GetGold); };
            options.CancelButtonText(Language.Get("GetGoldDialog_NoButton"));
        }

        return PopupQuestion.Show(options); 
    }

	/// <summary>
	/// Indices 0 to 4 are party seats: the index steps forward or back, wrapping modulo 5, until a
	/// seat is occupied, and returns 0 once more than five steps fail. Higher indices are tavern
	/// characters offset by 5 and wrapped over the tavern count; with three tavern players, 7
	/// moving forward becomes 5.
	/// </summary>
	public static int GetNextPlayer(int playerSelected, bool isNext = true)
	{
		bool firstLoop = playerSelected < 5;
		if (firstLoop)
		{
			int safeWallSpam = 0;
			do
			{
				playerSelected = Mathf.RoundToInt(Mathf.Repeat(playerSelected + (!isNext ? -1 : 1), 5));
				safeWallSpam++;
				if (safeWallSpam > 5)
				{
					Debug.LogError("No player characters!");
					return 0;
				}

			} while (!GameManager.Instance.players.ContainsKey(playerSelected));
		}
		else
		{
			int index = playerSelected - 5;
			index = Mathf.RoundToInt(Mathf.Repeat(index + (!isNext ? -1 : 1), GameManager.Instance.tavernPlayers.Count));
			playerSelected = 5 + index;
		}

		return playerSelected;
	}

	/// <summary>
	/// With only the selected seat occupied, cycling wraps back to the same index, so this returns
	/// false.
	/// </summary>
	public static bool CanCyclePlayer(int playerSelected)
	{
		int next = GetNextPlayer(playerSelected, true);
		return next != playerSelected;
	}

    /// <summary>
    /// Seats are tried in the fixed order 2, 3, 1, 4, 0; -1 means all five are taken.
    /// </summary>
    public static int GetFirstEmptyChair()
    {
        if (!GameManager.Instance.players.ContainsKey(2))
        {
            return 2;
        }
        else if (!GameManager.Instance.players.ContainsKey(3))
        {
            return 3;
        }
        else if (!GameManager.Instance.players.ContainsKey(1))
        {
            return 1;
        }
        else if (!GameManager.Instance.players.ContainsKey(4))
        {
            return 4;
        }
        else if (!GameManager.Instance.players.ContainsKey(0))
        {
            return 0;
        }

        return -1;
    }

	/// <summary>
	/// Sums each party member's passive gold bonus, the group bonus and, only in battle round 1,
	/// the first-round bonus, then floors gold times that total. 100 gold with bonuses totalling
	/// 0.15 yields 15.
	/// </summary>
	public static void CalculateCharacterGoldBonuses(float goldGained, out int totalGoldItemBonusAmount)
	{
		float totalGoldItemBonusPercent = 0;

		foreach (Character c in GameManager.Instance.players.Values)
		{
			totalGoldItemBonusPercent += c.PassiveExtraGold();
		}
		
		float goldOnFirstRoundBonus = (MasterManager.Instance.IsInBattleMode && BattleManager.Instance.Initiative.roundNumber == 1) ? GoodieManager.Instance.GetPassiveBonus(ItemAttributeType.BattleGoldXpBonusOnFirstRound, false) : 0;
		totalGoldItemBonusPercent += GoodieManager.Instance.GetPassiveBonus(ItemAttributeType.GroupGoldBonus, false) + goldOnFirstRoundBonus;
		totalGoldItemBonusAmount = Mathf.FloorToInt(goldGained * totalGoldItemBonusPercent);
	}

	/// <summary>
	/// Returns the target's share of total aggro among living, unfeared party members; non-player
	/// targets get 0, and a zero total gives 1. With sample set, the entry equal to
	/// playerSelectedGO is skipped and the target's aggro is counted instead, so 10 out of a total
	/// of 40 gives 0.25.
	/// </summary>
	public static float Exposure(Character target, bool sample = false)
	{
		if (!(target is PlayerCharacter))
		{
			return 0;
		}
		
		float totalAggroOfPartyIncludingSelf = sample ? target.aggro : 0;
		foreach (Character c in GameManager.Instance.players.Values)
		{
			if (!c.isDead && !c.isFeared)
			if (!sample || (sample && c != MasterManager.Instance.playerSelectedGO))
			{
				totalAggroOfPartyIncludingSelf += c.aggro;
			}
		}
		
		if (totalAggroOfPartyIncludingSelf == 0)
		{
			return 1;
		}
		
		return target.aggro / totalAggroOfPartyIncludingSelf;
	}

	public static GameObject LabelEffect(string text, Vector3 position, float size, bool useHalfBold)
	{
		return LabelEffect(text, position, size, new Vector3(0, 0.7f, 0), Color.clear, useHalfBold, null);
	}

    /// <summary>
    /// Parents the label under the combat-effects screen, or under the ScreenHelper root if that
    /// screen is missing. It can turn on the prefab's SuperEffectiveColorTweener.
    /// </summary>
    public static GameObject CombatLabelEffect(string text, Vector3 position, Vector3 offset, float size, Color color, bool useHalfBold, bool enableColorTween)
    {
        Transform parent = ScreenHelper.Instance.GetScreen("Panel-CombatEffects").transform;

        GameObject newbie = null;
        if (useHalfBold)
        {
            newbie = (GameObject)GameObject.Instantiate(MediaLibrary.Instance.GetEffectByName("EffectLabel"));
        }
        else
        {
            newbie = (GameObject)GameObject.Instantiate(MediaLibrary.Instance.GetEffectByName("EffectLabelHalf"));
        }
        newbie.transform.parent = parent != null ? parent : ScreenHelper.Instance.transform;

        newbie.GetComponent<EffectLabel>().velocity = new Vector3(0, 0.5f, 0);

        if (enableColorTween)
        {
            newbie.GetComponent<SuperEffectiveColorTweener>().enabled = true;
        }

        UILabel label = newbie.GetComponent<UILabel>();
        label.text = text;
        label.depth = 105;
        label.MakePixelPerfect();
        newbie.transform.localScale = Vector3.one;

        newbie.transform.position = position;
        // The offset is added after the world position is set, so it is measured in the parent's
        // local space.
        newbie.transform.localPosition += offset;

        if (color != Color.clear)
        {
            label.color = color;
        }

        return newbie;
    }
	
	/// <summary>
	/// With a parent, position is local to it; without one, the label goes under the ScreenHelper
	/// root and position is in world space. Color.clear keeps the prefab's own colour.
	/// </summary>
	public static GameObject LabelEffect(string text, Vector3 position, float size, Vector3 velocity, Color color, bool useHalfBold = false, Transform parent = null)
	{
		GameObject newbie = null;
		if (useHalfBold)
		{
			newbie = (GameObject)GameObject.Instantiate(MediaLibrary.Instance.GetEffectByName("EffectLabelHalf"));
		}
		else
		{
			newbie = (GameObject)GameObject.Instantiate(MediaLibrary.Instance.GetEffectByName("EffectLabel"));
		}
        
        newbie.transform.parent = parent != null ? parent : ScreenHelper.Instance.transform;
        
		newbie.GetComponent<EffectLabel>().velocity = velocity;

		UILabel label = newbie.GetComponent<UILabel>();
		label.text = text;
		label.depth = 105;
		label.MakePixelPerfect();
		newbie.transform.localScale = Vector3.one;
        
        if (parent != null)
        {
            newbie.transform.localPosition = position;
        }
        else
        {
            newbie.transform.position = position;
        }

		if (color != Color.clear)
		{
			label.color = color;
		}
		
		return newbie;
	}

	/// <summary>
	/// Lifetime is set right after instantiation, before EffectLabel.Start reads it, so the fade
	/// and destruction use the new value.
	/// </summary>
	public static GameObject LabelEffect(string text, Vector3 position, float size, Vector3 velocity, Color color, float lifeTime, bool useHalfBold)
	{
		GameObject newbie = LabelEffect(text, position, size, velocity, color, useHalfBold);
		newbie.GetComponent<EffectLabel>().Lifetime = lifeTime;
		
		return newbie;
	}

	/// <summary>
	/// Falls back to s when the looked-up text is empty or contains the #!# marker.
	/// </summary>
	public static string Translate(string key, string s)
	{
		string chars = Language.Get(key);
		if (!chars.Contains("#!#") && chars.Length > 0)
		{
			return chars;
		}
		
		return s;
	}

	public static string Translate(string key)
	{
		return Language.Get(key);
	}

	/// <summary>
	/// A positive alpha shows the overlay before fading in; otherwise a coroutine hides it after
	/// the fade time. That wait uses scaled time, so it stalls while the game is paused.
	/// </summary>
	public static void FadeToBlack(float alpha, float time)
	{
		if (alpha > 0)
		{
			GameManager.Instance.fadeToBlack.gameObject.SetActive(true);
		}
		else
		{
			GameManager.Instance.StartCoroutine(Disable(time));
		}
		TweenAlpha.Begin(GameManager.Instance.fadeToBlack.gameObject, time, alpha);
	}
	
	private static IEnumerator Disable(float time)
	{
		yield return new WaitForSeconds(time);
		GameManager.Instance.fadeToBlack.gameObject.SetActive(false);
	}
	
	public static string EmptySprite
	{
		get
		{
			return "__120984_asdfoir";
		}
	}


	/// <summary>
	/// Takes the larger of the flat reduction and the capped floor damage * (1 - drCap), with a
	/// minimum of 1. Damage 100, resistance 90 and cap 0.75 give max(10, 25) = 25.
	/// </summary>
	public static int GetResistedDamage(int damage, int damageResistance, float drCap)
	{
		int resitedDamage = damage - damageResistance;

		float weightedDR = 1f - drCap;

		return Mathf.Max(1, Mathf.Max(Mathf.RoundToInt(damage * weightedDR), resitedDamage));
	}
	
	/// <summary>
	/// Builds a holder under the combat-effects panel with a bottom-pivoted sprite named after the
	/// monster plus "-idle-1", moved 4 units right.
	/// </summary>
	public static GameObject GetMonsterSprite(UIAtlas atlas, Character monster)
	{
		GameObject go = new GameObject("MonsterSprite");
		go.transform.SetParentKeepingLocalScale(CombatEffectsPanel.Instance.transform);
		go.transform.localPosition = Vector3.zero;

        UISprite sprite = NGUITools.AddSprite(go, atlas, monster.SpriteName + "-idle-1");
        sprite.pivot = UIWidget.Pivot.Bottom;
        sprite.transform.localPosition = new Vector3(4, 0);
        sprite.MakePixelPerfect();
		return go;
	}
	
	// Recursively sees if we have parentand if it's the first part of recursive test
	public static bool CheckParentRecursively(this Transform surface, string parent)
	{
		// Checks surface and then each ancestor by name. It returns false at a transform with no
		// parent, so a root never matches, and at "UI Root (2D)".
		if (surface == null || surface.parent == null)
		{
			return false;
		}

		if (surface.name == parent)
		{
			return true;
		}

		if (surface.name == "UI Root (2D)")
		{
			return false;
		}

		return CheckParentRecursively(surface.parent, parent);
	}	
}
