/*
 * Runs the rest sequence: a night-sky animation plays while a coroutine restores the party in
 * small steps and then closes the screen. Whether the current place has an inn decides the visuals
 * and the length of the rest. Camping adds a Senses party roll whose per-player results come back
 * through SetSuccesses; failed rollers heal half as much, and a roll with no successes ends the
 * rest in a random encounter. Close stops the coroutines, fades the sky, saves, and deactivates
 * the object after the fade, and OnDisable then stops the rest music.
 */
using System;
using UnityEngine;

using System.Collections;
using System.Collections.Generic;

using Discover.Elements;
using Discover.Enhancements;

public class RestScreen : MonoBehaviour
{
    private float specialBonus = 0f;
	public UISprite background;
	public UISprite stars1;
	public UISprite stars2;
	public UISprite moon;
	
	public Color skyStart;
	public Color skyEnd;
	
	private bool canClose = false;

	private float moonSpriteTimer = 0f;
	private float moonDirection = 0f;

	private MediaLibrary.ActionWrapper stopMusic;

    public UISprite restIndicatorAnimation;
    public UILabel restIndicatorLabel;
    
    /// <summary>
    /// Per-player roll results in the order of occupied player slots; they are only reset on enable
    /// when there is an inn.
    /// </summary>
    private List<bool> rollSuccesses;
    
	void OnEnable()
	{
		CanClose = false;

        if (GameManager.Instance.placeGO.elements.haveInn)
        {
            rollSuccesses = new List<bool>();

            restIndicatorAnimation.spriteName = "rest_bed01";
            restIndicatorAnimation.MakePixelPerfect();
            restIndicatorAnimation.GetComponent<UISpriteAnimation>().namePrefix = "rest_bed";
            restIndicatorLabel.text = Language.Get("Rest_Inn");
        }
        else
        {
            restIndicatorAnimation.spriteName = "rest_tent01";
            restIndicatorAnimation.MakePixelPerfect();
            restIndicatorAnimation.GetComponent<UISpriteAnimation>().namePrefix = "rest_tent";
            restIndicatorLabel.text = Language.Get("Rest_Camping");
        }

        background.GetComponent<TweenColor>().from = skyStart;
        background.GetComponent<TweenColor>().to = skyEnd;
		// The sky starts fully transparent; TweenSky raises only the alpha, while TweenColor
		// drives the colour from skyStart to skyEnd once StartRest enables it.
		background.color = new Color(skyStart.r, skyStart.g, skyStart.b, 0);

        iTween.ValueTo(this.gameObject, iTween.Hash(
				"from", 0f, 
				"to", 1f, 
				"time", 1f, 
                "easetype", iTween.EaseType.easeInOutQuad, 
				"onupdate", "TweenSky"));

		// The ping-pong loop keeps the two star layers cross-fading for as long as the screen is
		// open.
		iTween.ValueTo(this.gameObject, iTween.Hash(
				"from", 0f, 
				"to", 1f, 
				"time", 1f, 
				"easetype", iTween.EaseType.easeInOutQuad, 
				"onupdate", "TweenStars", 
				"looptype", iTween.LoopType.pingPong));

		// Moon frame runs 1 to 4 then back. Update counts up until the timer passes 4.75, then
		// counts down until it falls below 1, and repeats.
		moonSpriteTimer = 1f;
		moonDirection = 1f;
        moon.spriteName = "rest_moon-1";
		moon.GetComponent<AnimateTransform>().Play();

		StartCoroutine(StartRest());
	}

	void OnDisable()
	{
		// Ending the looping rest music here covers both a normal close and any other
		// deactivation.
		if (stopMusic != null && stopMusic.action != null)
		{
			stopMusic.action();
			stopMusic = null;
		}

		CanClose = true;

		moon.GetComponent<AnimateTransform>().Stop();

        background.GetComponent<TweenColor>().enabled = false;
		background.GetComponent<TweenColor>().ResetToBeginning();
	}

	void Update()
	{
		moonSpriteTimer += Time.deltaTime*moonDirection;

		if (moonSpriteTimer > 4.75f)
		{
			moonDirection = -1f;
		}
		else if (moonSpriteTimer < 1f)
		{
			moonSpriteTimer = 1f;
			moonDirection = 1f;
		}

		// Swaps the last character of the sprite name for the whole part of the timer; a timer of
		// 2.3 gives "rest_moon-2". This only works because the frame numbers stay single digits.
		moon.spriteName = moon.spriteName.Remove(moon.spriteName.Length - 1, 1) + Mathf.FloorToInt(moonSpriteTimer);
	}

	void OnKey(KeyCode keycode)
	{
		switch(keycode)
		{
		case KeyCode.Escape:
			if (CanClose)
			{
				Close();
			}
			break;
		}
    }
    
	#region Event Callbacks

	private void TweenMusic(float value)
	{
		MediaLibrary.Instance.SetMusicVolume(value);
	}
	
	/// <summary>
	/// Keeps the current RGB, which the colour tween owns, and fades only alpha, with the moon
	/// following.
	/// </summary>
	private void TweenSky(float value)
	{
        background.color = new Color(background.color.r, background.color.g, background.color.b, value);
        moon.alpha = value;
    }

	private void TweenSpriteAnim(float value)
	{
		moon.spriteName = moon.spriteName.Remove(moon.spriteName.Length-1, 1) + Mathf.FloorToInt(value);
	}

	private void TweenStars(float value)
	{
		// The two layers' alphas always add up to 1.
		stars1.alpha = value;
		stars2.alpha = 1f - value;
	}

	#endregion

	public bool CanClose
	{
		get { return canClose; }
		// Turns the world's chair colliders and the HUD colliders off while resting and back on
		// when closing is allowed, so nothing behind the screen can be clicked mid-rest.
		set
		{
			canClose = value;
			GameManager.Instance.SetChairColliders(canClose);
			ScreenHelper.Instance.GetScreen<HUD>("Panel-HUD").ActivateColliders(canClose);
		}
	}

	public void Close()
	{
		// Stops StartRest and any running Rest step, so no further healing happens after a close,
		// including one from Escape.
		StopAllCoroutines();

        background.GetComponent<TweenColor>().enabled = false;

		iTween.ValueTo(this.gameObject, iTween.Hash(
				"from", 0.8f, 
				"to", 0f, 
				"time", 0.5f, 
                "easetype", iTween.EaseType.easeInOutQuad, 
				"onupdate", "TweenSky"));

        ChatManager.Instance.RandomChat(ChatCategory.TooRested, 0.5f);
        SaveManager.Instance.SaveCharacters();
        // Deactivating after 0.65 seconds lets the 0.5-second sky fade finish first.
        Invoke("CloseScreen", 0.65f);
	}
	
    private void CloseScreen()
    {
        ScreenHelper.Instance.Trigger(PanelStates.Back);
        gameObject.SetActive(false);
    }

    public void SetSuccesses(List<bool> list)
    {
        // Copies the list, so later changes to the caller's list do not affect the healing.
        rollSuccesses = new List<bool>(list);
    }

    private IEnumerator StartRest()
	{
        GameManager.Instance.IncreaseCampaignDuration(1);

        // Tavern players get a full rest of 1 at once, while the party is healed step by step
        // below.
        GameManager.Instance.tavernPlayers.ForEach(x => x.Rest(1f));


        background.GetComponent<TweenColor>().enabled = true;

		int restCount = 10;

		stopMusic = MediaLibrary.Instance.PlayAudioUntilStopped("rest-loop", true);

        if (!GameManager.Instance.placeGO.elements.haveInn)
        {
            // Camping allows 7 conditional steps after 3 fixed ones, for up to 10 in total, the
            // same as an inn's 10.
            restCount = 7;

            yield return new WaitForSeconds(1f);

            RollPartyDicesScreen rollScreen = ScreenHelper.Instance.GetScreen<RollPartyDicesScreen>("Panel-RollPartyDices");
            // The roll screen reports its per-player results through SetSuccesses, which fills
            // rollSuccesses before the check below.
            rollScreen.SetNumberReturnList(SetSuccesses, AttributeRollType.Senses, -1);
            int[] rollBonuses = GameManager.Instance.GetBonusToRestRoll();

            yield return StartCoroutine(rollScreen.RollPartyDices(rollBonuses, 0.4f, true, true));

            for (int i = 0; i < 3; ++i)
            {
                yield return StartCoroutine(Rest());
            }

            // A random encounter starts only when nobody succeeded, and only after the three fixed
            // rest steps have already healed the party.
            if (rollSuccesses.FindAll(new Predicate<bool>(x => x)).Count == 0)
            {
                PopupAlert popup = PopupAlert.Show(new Popup.AlertOptions().Title(Language.Get("Rest_RandomEncounter_Title", "Interface")).Message(Language.Get("Rest_RandomEncounter", "Interface")));

                yield return StartCoroutine(popup.Result.Wait);

                MasterManager.Instance.IsAvailable = false;

                BattleManager.Instance.StartRandomEncounter(string.Empty, 0.25f);

                Close();

                yield break;
            }
        }

        // Stops early once every living player has full HP and MP; dead players are ignored, so a
        // party of only dead or full players ends the loop at once.
        for (int i = 0; i < restCount; ++i)
		{
            bool heal = false;
            
            foreach (Character pc in GameManager.Instance.players.Values)
            {
                PlayerCharacter p = (PlayerCharacter)pc;
                if (!p.isDead)
                {
                    if (p.hp < p.maxHP || p.mp < p.maxMP)
                    {
                        heal = true;
                    }
                }
            }

            if (heal)
            {
                yield return StartCoroutine(Rest());
            }
            else
            {
                break;
            }
        }

        yield return new WaitForSeconds(1f);

        Close();
    }

    /// <summary>
    /// One healing step after half a second. Slots 0 to 4 are checked, and ii counts only occupied
    /// slots to index rollSuccesses. For example, with players at slots 0, 2 and 3 and results
    /// [true, false, true], slot 0 rests 0.1, slot 2 rests 0.05 and slot 3 rests 0.1.
    /// </summary>
    private IEnumerator Rest()
    {
        yield return new WaitForSeconds(0.5f);

        bool isInn = GameManager.Instance.placeGO.elements.haveInn;

        int ii = 0;
        for (int i = 0; i < 5; ++i)
        {
            if (GameManager.Instance.players.ContainsKey(i))
            {
                if (isInn)
                {
                    GameManager.Instance.players[i].Rest(0.1f);
                }
                else if (rollSuccesses != null && rollSuccesses.Count > ii && rollSuccesses[ii])
                {
                    GameManager.Instance.players[i].Rest(0.1f);
                }
                else
                {
                    GameManager.Instance.players[i].Rest(0.05f);
                }

                ii++;
            }
        }
    }
}
