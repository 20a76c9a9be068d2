/*
 * Shows a bestiary of monsters the player has killed, with two views: an index page listing
 * monsters in level bands of ten, and a content page detailing one monster. OnEnable builds the
 * sorted, filtered monster list that every other method indexes into, finds the top band, and
 * builds the index. levelCap and monsterIndex track the current band and monster, and OnDisable
 * resets both. NextPage and PreviousPage step through bands or through monsters, depending on
 * which view is active. Input comes through the input manager callbacks, and index buttons open a
 * monster page by calling Init by name.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MonsterManualScreen : MonoBehaviour, IInputListener, IInputKeyListener, IMovementAxisListener, IFullInputListener
{
	[Serializable]
	private class SpecialLabel
	{
		public UILabel Label;

		public UISprite Icon;
	}

	public Color questionMarkColor;

	[SerializeField]
	private UILabel _levelValue;

	[SerializeField]
	private UILabel _titleLabel;

	[SerializeField]
	private UILabel _sizeValue;

	[SerializeField]
	private UILabel _softSpotValue;

	[SerializeField]
	private UILabel _damageValue;

	[SerializeField]
	private UILabel _criticalValue;

	[SerializeField]
	private UILabel _healthValue;

	[SerializeField]
	private UILabel _defenceValue;

	[SerializeField]
	private UILabel _vulnerabilitiesValue;

	[SerializeField]
	private UILabel _bodyValue;

	[SerializeField]
	private UILabel _sensesValue;

	[SerializeField]
	private UILabel _mindValue;

	[SerializeField]
	private SpecialLabel[] _abilitySlots;

	[SerializeField]
	private UISprite _sprite;

	[SerializeField]
	private UILabel _descriptionLabel;

	[SerializeField]
	private UILabel _slayedLabel;

	[SerializeField]
	private UISlider _xpSlider;

	[SerializeField]
	private GameObject _monstermanualButtonPrefab;

	[SerializeField]
	private GameObject nest;

	[SerializeField]
	private GameObject content;

	[SerializeField]
	private GameObject index;

	[SerializeField]
	private UISlider indexScrollBar;

	[SerializeField]
	private UIScrollView _scrollView;

	[SerializeField]
	private UILabel _indexButtonLabel;

	[SerializeField]
	private GameObject leftArrow;

	[SerializeField]
	private GameObject rightArrow;

	/// <summary>
	/// Data for the monster currently on the content page; the Show* description methods read it,
	/// so one must have been built first.
	/// </summary>
	private MonsterManualPage _monsterPage;

	/// <summary>
	/// Filtered and level-sorted in OnEnable; monsterIndex and the page arrows refer to positions
	/// in this list.
	/// </summary>
	private List<Character> monsters;

	private List<JalririaSimpleButton> _indexButtons = new List<JalririaSimpleButton>();

	/// <summary>
	/// Lowest level of the index band on show; it moves in steps of ten, from 0 up to
	/// monsterMaxLevel.
	/// </summary>
	private int levelCap;

	private int monsterIndex;

	public GameObject controllerBG;

	public GameObject closeButton;

	[SerializeField]
	private UICenterOnChild _centerOn;

	/// <summary>
	/// Highest monster level rounded down to a multiple of ten, which is the largest value levelCap
	/// may reach.
	/// </summary>
	private int monsterMaxLevel;

	private void OnEnable()
	{
		StatsCenter.BestiaryAccessed();
		JalririaInputManager.RegisterListener(this);
		UpdateIndexTitle();
		OnControllerChange();
		// The list is sorted by name and then by level, so levels set the final order. Monsters
		// that are hidden or have a kill count of 0 are then dropped.
		monsters = new List<Character>(GameLibrary.Instance.monstersTypes);
		monsters.Sort((Character x, Character y) => x.CharacterName().CompareTo(y.CharacterName()));
		monsters.Sort((Character x, Character y) => x.Level.CompareTo(y.Level));
		monsters.RemoveAll((Character x) => !x.showInMonsterManual);
		monsters.RemoveAll((Character x) => MonsterManual.Instance.GetMonsterInfo(x.name).KillCount == 0);
		// Building an entry for each monster leaves the content page on the last one. Because the
		// list is level-sorted, monsterMaxLevel ends as the highest level.
		for (int i = 0; i < monsters.Count; i++)
		{
			CreateMonsterManualEntry(monsters[i].name);
			monsterMaxLevel = monsters[i].Level;
		}
		// For example, a highest level of 27 gives 20; an empty list gives 0, so the index has a
		// single band.
		monsterMaxLevel = ((monsters.Count > 0) ? (Mathf.FloorToInt(monsterMaxLevel / 10f) * 10) : 0);
		CreateMonsterIndex();
		// CreateMonsterManualEntry changed monsterIndex during the loop, so it is reset here so
		// that the content page opens on the first monster.
		monsterIndex = 0;
	}

	/// <summary>
	/// Leaves the screen on the index at band 0, so the next OnEnable starts fresh.
	/// </summary>
	private void OnDisable()
	{
		index.SetActive(true);
		content.SetActive(false);
		monsterIndex = 0;
		levelCap = 0;
		JalririaInputManager.UnregisterListener(this);
		ControllerSelector.Instance.Close();
	}

	public void NextPage()
	{
		if (content.activeSelf)
		{
			monsterIndex++;
			// Clamped so the last monster stays shown instead of running past the end of the list.
			monsterIndex = Mathf.Min(monsterIndex, monsters.Count - 1);
			Init(monsters[monsterIndex].name);
			return;
		}
		levelCap += 10;
		// For example, with monsterMaxLevel 20, a levelCap of 20 would become 30, which is clamped
		// back to 20, and the same index is rebuilt.
		levelCap = Mathf.Clamp(levelCap, 0, monsterMaxLevel);
		CreateMonsterIndex();
	}

	public void PreviousPage()
	{
		if (content.activeSelf)
		{
			monsterIndex--;
			monsterIndex = Mathf.Max(monsterIndex, 0);
			Init(monsters[monsterIndex].name);
			return;
		}
		levelCap -= 10;
		levelCap = Mathf.Clamp(levelCap, 0, monsterMaxLevel);
		CreateMonsterIndex();
	}

	private void UpdateIndexTitle()
	{
		// Band 0 is shown as "1-9" and band 10 as "10-19", since no monster is level 0.
		string arg = Mathf.Max(levelCap, 1) + "-" + (levelCap + 9);
		_titleLabel.text = Language.Get("Bestiary_Title") + ": " + Language.GetWithParams("Character_Level_Short", "Interface", string.Empty) + " " + arg;
	}

	private void CreateMonsterIndex()
	{
		indexScrollBar.value = 0f;
		// Old buttons are destroyed before the new band's buttons are created, so bands never mix.
		nest.transform.DestroyAllChildren();
		_scrollView.ResetPosition();
		int num = 0;
		UpdateIndexTitle();
		foreach (Character monster in monsters)
		{
			// Only monsters with levelCap <= Level < levelCap + 10 are shown. Each button sits 32
			// units below the one before it.
			if (monster.showInMonsterManual && levelCap <= monster.Level && monster.Level < levelCap + 10)
			{
				JalririaSimpleButton entryButton = _monstermanualButtonPrefab.Instantiate<JalririaSimpleButton>(nest.transform, new Vector3(0f, num, 0f));
				MonsterManualButton component = entryButton.GetComponent<MonsterManualButton>();
				component.monster.spriteName = monster.spriteName + "-idle-1";
				component.monsterName.text = monster.CharacterName();
				component.monster.MakePixelPerfect();
				// Each monster here must be a MonsterCharacter, because the cast result is used to
				// read the index offset.
				component.monster.transform.localPosition = (monster as MonsterCharacter).MonsterManualIndexOffset;
				component.monsterLevel.text = Language.Get("Creature_Level") + " " + monster.Level;
				component.completion.text = Mathf.FloorToInt(MonsterManual.Instance.GetMonsterInfo(monster.name).OverAllProgress() * 100f) + "%";
				component.completionSlider.value = MonsterManual.Instance.GetMonsterInfo(monster.name).OverAllProgress();
				// Clicking calls Init with the monster's name, looked up by method name, so
				// renaming Init breaks the buttons.
				entryButton.SetClickDelegate("Init", this, monster.name);
				_indexButtons.Add(entryButton);
				num -= 32;
			}
		}
		_scrollView.ResetPosition();
		ControllerSelector.Instance.Reset();
		// The arrows are hidden at the first and last band.
		leftArrow.SetActive(levelCap != 0);
		rightArrow.SetActive(levelCap != monsterMaxLevel);
	}

	public void OnControllerChange()
	{
		// The button reads as an index button while a monster page is open and as a back button on
		// the index; in controller mode it gets a gamepad icon prefix.
		if (content.activeInHierarchy)
		{
			_indexButtonLabel.text = ((!MasterManager.Instance.controllerPanels) ? Language.Get("Handbook_IndexButton", "Handbook") : ("[icon_gamepad_x]" + Language.Get("Handbook_IndexButton", "Handbook")));
		}
		else
		{
			_indexButtonLabel.text = ((!MasterManager.Instance.controllerPanels) ? Language.Get("Handbook_BackButton", "Handbook") : ("[icon_gamepad_x]" + Language.Get("Handbook_BackButton", "Handbook")));
		}
		// Controller mode shows the controller background and hides the close button.
		controllerBG.SetActive(MasterManager.Instance.controllerPanels);
		closeButton.gameObject.SetActive(!MasterManager.Instance.controllerPanels);
		_centerOn.enabled = false;
		// The selector is reset so that the next stick movement rebuilds it from the buttons now
		// visible.
		ControllerSelector.Instance.Reset();
	}

	public void OnKeyPress(string evt, bool isPressed)
	{
		switch (evt)
		{
		case "Previous":
			PreviousPage();
			break;
		case "Next":
			NextPage();
			break;
		case "Accept / Confirm":
			ControllerSelector.Instance.Select();
			break;
		case "Cancel / Close":
			Close();
			break;
		case "Action2":
			OpenIndex();
			break;
		// Unrecognised events return here, so the tap sound plays only for the handled ones.
		default:
			return;
		}
		MediaLibrary.Instance.PlayTapSound();
	}

	public void OnAxisMovement(string evt, Vector2 movement)
	{
		switch (evt)
		{
		case "leftstick":
		{
			// The selector is filled lazily from the buttons of whichever view is active.
			if (!ControllerSelector.Instance.Initialized)
			{
				List<JalririaSimpleButton> list = new List<JalririaSimpleButton>();
				if (_scrollView.gameObject.activeInHierarchy)
				{
					list = new List<JalririaSimpleButton>(_scrollView.GetComponentsInChildren<JalririaSimpleButton>());
				}
				else
				{
					list = new List<JalririaSimpleButton>(content.GetComponentsInChildren<JalririaSimpleButton>());
				}
				ControllerSelector.Instance.Init(false, true, 0, list.ToArray());
			}
			// The scroll view is centred on the current selection before the move, and only when
			// the list is tall enough to scroll.
			if (_scrollView.gameObject.activeInHierarchy && ControllerSelector.Instance.CurrentSelection != null && _scrollView.shouldMoveVertically)
			{
				_centerOn.CenterOn(ControllerSelector.Instance.CurrentSelection.transform);
			}
			ControllerSelector.Instance.Move(movement);
			break;
		}
		case "rightstick":
			if (_scrollView.gameObject.activeInHierarchy)
			{
				Helper.ControllerScroll(_scrollView, 0f, movement.y);
			}
			break;
		}
	}

	/// <summary>
	/// Switches views. From the index, it reopens the monster at monsterIndex, which is the last
	/// one viewed or the first; with no monsters the index stays.
	/// </summary>
	public void OpenIndex()
	{
		if (content.activeSelf)
		{
			content.SetActive(false);
			index.SetActive(true);
			UpdateIndexTitle();
			OnControllerChange();
			leftArrow.SetActive(levelCap != 0);
			rightArrow.SetActive(levelCap != monsterMaxLevel);
		}
		else if (monsters.Count > 0)
		{
			content.SetActive(true);
			index.SetActive(false);
			Init(monsters[monsterIndex].name);
		}
	}

	/// <summary>
	/// Does nothing unless a campaign is loaded; otherwise it shows the content page and titles it
	/// with the monster's name.
	/// </summary>
	public void Init(string monsterName)
	{
		if (GameManager.Instance.IsCampaignLoaded)
		{
			content.SetActive(true);
			index.SetActive(false);
			CreateMonsterManualEntry(monsterName);
			_titleLabel.text = _monsterPage.Name;
			OnControllerChange();
		}
	}

	private void CreateMonsterManualEntry(string monsterName)
	{
		if (GameManager.Instance.IsCampaignLoaded)
		{
			_monsterPage = new MonsterManualPage(monsterName);
			// monsterName must be in monsters, because the FindIndex result is used directly as a
			// list index below.
			monsterIndex = monsters.FindIndex((Character X) => X.name == monsterName);
			_xpSlider.value = _monsterPage.LevelProgress;
			_slayedLabel.text = string.Format(Language.Get("Bestiary_Kills"), _monsterPage.KillCount);
			_sprite.spriteName = _monsterPage.Picture + "-idle-1";
			_sprite.transform.localPosition = (monsters[monsterIndex] as MonsterCharacter).MonsterManualOffset;
			_sprite.MakePixelPerfect();
			_sprite.color = Color.white;
			_sizeValue.text = _monsterPage.Size;
			_levelValue.text = Language.GetWithParams("Character_Level_Short", "Interface", _monsterPage.Level);
			_healthValue.text = _monsterPage.Health;
			_damageValue.text = _monsterPage.Damage;
			_criticalValue.text = _monsterPage.Critical;
			_defenceValue.text = _monsterPage.DamageResistance;
			_bodyValue.text = _monsterPage.Body;
			_sensesValue.text = _monsterPage.Senses;
			_mindValue.text = _monsterPage.Mind;
			_vulnerabilitiesValue.text = _monsterPage.Vulnerabilities;
			_descriptionLabel.text = FormatDescriptionText(_monsterPage.Name, _monsterPage.Description);
			_softSpotValue.text = ((!_monsterPage.CanShowSoftSpot) ? MonsterManualPage.__Unrevealed : Language.Get("MonsterManual_Unlocked"));
			// Values that come back as "???" are still hidden, so they take questionMarkColor;
			// known values are drawn in black.
			_healthValue.color = ((_monsterPage.Health != "???") ? Color.black : questionMarkColor);
			_damageValue.color = ((_monsterPage.Damage != "???") ? Color.black : questionMarkColor);
			_criticalValue.color = ((_monsterPage.Critical != "???") ? Color.black : questionMarkColor);
			_defenceValue.color = ((_monsterPage.DamageResistance != "???") ? Color.black : questionMarkColor);
			_bodyValue.color = ((_monsterPage.Body != "???") ? Color.black : questionMarkColor);
			_sensesValue.color = ((_monsterPage.Senses != "???") ? Color.black : questionMarkColor);
			_mindValue.color = ((_monsterPage.Mind != "???") ? Color.black : questionMarkColor);
			_vulnerabilitiesValue.color = ((_monsterPage.Vulnerabilities != "???") ? Color.black : questionMarkColor);
			_softSpotValue.color = ((!_monsterPage.CanShowSoftSpot) ? questionMarkColor : Color.black);
			// Fills one slot for each ability and hides the rest. For example, with four slots and
			// two abilities, slots 2 and 3 are hidden.
			for (int i = 0; i < _abilitySlots.Length; i++)
			{
				if (i < _monsterPage.SpecialAbilities.Count)
				{
					SpecialLabel specialLabel = _abilitySlots[i];
					AbilityEntry abilityEntry = _monsterPage.SpecialAbilities[i];
					specialLabel.Icon.transform.parent.gameObject.SetActive(true);
					specialLabel.Label.text = abilityEntry.VisualName;
					specialLabel.Label.color = ((abilityEntry.VisualName != "???") ? Color.black : questionMarkColor);
					specialLabel.Icon.spriteName = abilityEntry.SpriteName;
				}
				else
				{
					_abilitySlots[i].Icon.transform.parent.gameObject.SetActive(false);
				}
			}
			// The arrows hide at the ends of the whole monster list, not of a level band.
			leftArrow.SetActive(monsters[0].name != monsterName);
			rightArrow.SetActive(monsters[monsters.Count - 1].name != monsterName);
		}
	}

	public void ShowAbilityDescription(int i)
	{
		// An out-of-range slot leaves the description unchanged.
		if (i < _monsterPage.SpecialAbilities.Count)
		{
			AbilityEntry abilityEntry = _monsterPage.SpecialAbilities[i];
			string empty = string.Empty;
			// Conditions and skills take their names from different key patterns. Any other
			// non-null type logs an error, and the label is cleared.
			if (abilityEntry.Type == typeof(Condition))
			{
				string content = Language.Get(string.Format("Condition_{0}_Name", abilityEntry.TranslationKey));
				string description = Language.Get(string.Format("Condition_{0}_Description", abilityEntry.TranslationKey));
				empty = FormatDescriptionText(content, description);
			}
			else if (abilityEntry.Type == typeof(Skill) || abilityEntry.Type == typeof(AbilityEntry.SpecialType))
			{
				string content2 = Language.Get(string.Format("Skill_Name_{0}", abilityEntry.TranslationKey), "Skills");
				string description2 = abilityEntry.SkillDescription;
				empty = FormatDescriptionText(content2, description2);
			}
			else if (abilityEntry.Type != null)
			{
				Debug.LogError("Unknown type '" + abilityEntry.Type + "' not implemented!");
			}
			_descriptionLabel.text = empty;
		}
	}

	public void ShowMonsterDescription()
	{
		ShowDescription(null);
	}

	public void ShowSoftSpotDescription()
	{
		_descriptionLabel.text = FormatDescriptionText(Language.Get("Bestiary_SoftSpot"), _monsterPage.SoftSpotText);
	}

	/// <summary>
	/// A null key falls back to the current monster's own name and description.
	/// </summary>
	public void ShowDescription(LocalisationKey loc)
	{
		if (loc != null)
		{
			string content = Language.Get(loc.keyTitle, loc.sheet);
			string description = Language.Get(loc.key, loc.sheet);
			_descriptionLabel.text = FormatDescriptionText(content, description);
		}
		else
		{
			_descriptionLabel.text = FormatDescriptionText(_monsterPage.Name, _monsterPage.Description);
		}
	}

	public void ShowVulnerabilities()
	{
		string content = Language.Get("CharacterStats_Title_Vulnerabilities");
		string description = _monsterPage.VulnerabilitiesDesc;
		_descriptionLabel.text = FormatDescriptionText(content, description);
	}

	/// <summary>
	/// Wraps the title and body in NGUI colour tags so the two render in different colours,
	/// separated by a blank line.
	/// </summary>
	private string FormatDescriptionText(string title, string content)
	{
		return string.Format("[000000]{0}\n\n[FFFFFF]{1}", title, content);
	}

	public void Close()
	{
		ScreenHelper.Instance.Trigger(PanelStates.Back);
	}

	/// <summary>
	/// Always returns the constant "index", whichever view is showing.
	/// </summary>
	public string ShowingMonster()
	{
		return "index";
	}

	/// <summary>
	/// Clears all kill records; the list shown here is only rebuilt on the next OnEnable.
	/// </summary>
	public void ResetMonsterManual()
	{
		MonsterManual.Instance.ResetRecords();
	}
}
