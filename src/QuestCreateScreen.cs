/*
 * Runs a quest-picking panel. When enabled, it either starts the campaign's initial quest at once
 * and hides itself, or fills a list box with the current place's quests. Those are sorted with
 * campaign quests first and then by computed level, and at most four are kept. A selection updates
 * the type icon, the description and the start button. Confirming by button, double-click or the
 * accept key clones the selected quest, makes the clone the current quest, starts it, saves and
 * closes the panel. Input listeners are registered in OnEnable and unregistered in OnDisable.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

#endregion

public class QuestCreateScreen : MonoBehaviour, IInputListener, IInputKeyListener, IMovementAxisListener, IFullInputListener
{

    #region Fields

    // Inspector Fields

    public bool QuestMode;

    //For description and icon
    public UILabel descriptionLabel;
    public UISprite questTypeIcon;
    public UISpriteAnimation questTypeIconAnim;
	public GameObject questPanelHelperPrefab;
	public List<ListBoxButton> availableQuests;

	public GameObject listBoxPrefab;
	public Vector3 listBoxPosition;

    #endregion

    [SerializeField]
    private JalririaSimpleButton _createButton;

    [SerializeField]
	private GameObject _closeButton;

	[SerializeField] private UILabel _controllerCreate;

	[SerializeField]
	private GameObject controllerBG;
	private ListBox listBox;

    ChatBalloon chatBalloon = null;

	private List<Quest> chooseFrom = null;
	private List<Quest> quests;

	private void Awake()
	{
		// The list box is built once, in Awake, which Unity runs before the first OnEnable. Its
		// selection and double-click events are wired here so that every later fill in OnEnable
		// reaches UpdateSelectedIndex and Create.
		listBox = listBoxPrefab.Instantiate<ListBox>(transform, listBoxPosition);
		listBox.Initialize(Language.Get("Quest_AvailableQuests"));
		listBox.ItemSelectionChangedEvent += UpdateSelectedIndex;
		listBox.ItemDoubleClickedEvent += HelperDoubleClick;
	}

    void OnEnable()
    {
		// The animation component is looked up again on every enable, which overwrites any
		// inspector value. The icon stays hidden until UpdateSelectedIndex is called with a
		// non-negative index.
		questTypeIconAnim = questTypeIcon.gameObject.GetComponent<UISpriteAnimation>();
        questTypeIcon.gameObject.SetActive(false);
		//Show initial quest if has one
		if (!GameManager.Instance.isInitialQuestCompleted())
		{
			// Initial-quest path: a clone of the campaign's initial quest is started and saved,
			// and the panel disables itself without building the list or registering input.
			var campInitQuest =
				Instantiate(GameManager.Instance.currentCampaign.initialQuest.gameObject).GetComponent<Quest>();
			// Copying the prefab's name keeps Unity's "(Clone)" suffix off the running quest.
			campInitQuest.name = GameManager.Instance.currentCampaign.initialQuest.gameObject.name;
			GameManager.Instance.CurrentQuest = campInitQuest;
			campInitQuest.Startup();
			SaveManager.Instance.SaveCurrentQuest();
			gameObject.SetActive(false);
			return;
		}

		quests = new List<Quest>(GameManager.Instance.placeGO.GetQuests());

		// Campaign quests come before side quests, then levels ascend. For example, side Lv3,
		// campaign Lv7 and side Lv1 sort to campaign Lv7, side Lv1, side Lv3. List.Sort is not
		// stable, so quests with equal rank may swap.
		quests.Sort(
			(x, y) =>
			{
				if (x.isCampaignQuest && !y.isCampaignQuest)
				{
					return -1;
				}

				if (!x.isCampaignQuest && y.isCampaignQuest)
				{
					return 1;
				}

				return GetLevel(x) - GetLevel(y);
			});

		// Trimming runs after sorting, so the dropped quests are the highest-level side quests, or
		// the highest-level campaign quests once no side quests are left.
		if (quests.Count > 4)
		{
			quests.RemoveRange(4, quests.Count - 4);
			Debug.Log("Removed some Quests");
		}

		// Each adapter wraps the quest at the same position, so list box indices can be used
		// directly as indices into quests, which UpdateSelectedIndex and Create rely on.
		listBox.SetItems(quests.ConvertAll<ListBox.IListBoxItem>(QuestListItemAdapter.Converter));
		if (quests.Count > 0)
		{
			listBox.UpdateSelectedIndex(0);
		}
		else
		{
			// With no quests only the description is cleared; the create button's state is left as
			// it was.
			descriptionLabel.text = string.Empty;
		}

		OnControllerChange();

		JalririaInputManager.RegisterListener(this);
	}

	public void OnControllerChange()
	{
		// With controller panels on, the mouse buttons are hidden and the controller background
		// and create hint are shown; with them off it is the reverse.
		NGUITools.SetActive(_createButton.gameObject, !MasterManager.Instance.controllerPanels);
		NGUITools.SetActive(_closeButton, !MasterManager.Instance.controllerPanels);

		NGUITools.SetActive(controllerBG, MasterManager.Instance.controllerPanels);
		NGUITools.SetActive(_controllerCreate.gameObject, MasterManager.Instance.controllerPanels);
	}



	/// <summary>
	/// Accept creates a quest only while none is running. The tap sound plays for both recognised
	/// events, even when accept creates nothing, while any other event returns before the sound.
	/// </summary>
	public void OnKeyPress(string evt, bool isPressed)
	{
		switch (evt)
		{
			case "Accept / Confirm":
				if (GameManager.Instance.CurrentQuest == null)
				{
					Create();
				}
				break;
			case "Cancel / Close":
				Close();
				break;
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
				// The controller selector is set up on the first left-stick movement after the
				// list box has buttons, using those buttons as its targets.
				if (!ControllerSelector.Instance.Initialized && listBox.buttons.Count > 0)
				{
					ControllerSelector.Instance.Init(false, false, 0, listBox.buttons.ConvertAll(x => x.button).ToArray());
				}

				ControllerSelector.Instance.Move(movement);
				break;
		}
	}

	/// <summary>
	/// Presents a Quest to the list box. The animation prefix is the sprite name without its
	/// trailing frame number, which is campaign versus side quest.
	/// </summary>
	public class QuestListItemAdapter : ListBox.IListBoxItem
	{
		public QuestListItemAdapter(Quest quest)
		{
			this.quest = quest;
		}

		public static ListBox.IListBoxItem Converter(Quest quest)
		{
			return new QuestListItemAdapter(quest);
		}

		/// <summary>
		/// A quest named "Goblins" at level 5 shows as "Goblins (Lv. 5)".
		/// </summary>
		public string Text { get { return quest.questName + " (" + GetLevelText(quest) + ")"; } }
		public string Progress { get { return string.Empty; } }
		
		private string GetLevelText(Quest quest)
		{
			return "Lv. " + GetLevel(quest);
		}

		public string SpriteName
		{
			get
			{
				if (quest.isCampaignQuest)
				{
					return "quest_mainquest-1";
				}
				else
				{
					return "quest_sidequest-1";
				}
			}
		}

		public string SpriteAnimPrefix
		{
			get {
				if (quest.isCampaignQuest)
				{
					return "quest_mainquest-";
				}
				else
				{
					return "quest_sidequest-";
				}
			}
		}
		private Quest quest;
	}

	/// <summary>
	/// The first matching rule wins: a positive manual level, then monster, battle, waves, Collect,
	/// Travel, what and Dungeon. A quest matching none gets level 0.
	/// </summary>
	private static int GetLevel(Quest quest)
	{
		var level = 0;

		if (quest.ManualLevel > 0)
		{
			level = quest.ManualLevel;
		}

		else if (quest.hasMonster)
		{
			level = GameLibrary.Instance.dicMonster[quest.what].Level;
		}
		else if (quest.hasBattle)
		{
			level = quest.battle[0].Level;
		}
		else if (quest.hasWaves)
		{
			// Positive manual levels were taken earlier, so this branch handles a manual level of
			// 0, and the else branch handles negative ones.
			if (quest.ManualLevel == 0)
			{
				level = 0;
				var charCount = 0;
				foreach (var b in quest.waves)
				{
					charCount += b.battle.Count;
					b.battle.ForEach(X => level += X.Level);
				}

				// Integer average followed by a wave bonus. Two waves with levels {4,6} and {8}
				// give 18/3 = 6, then floor(6 × 1.6) = 9.
				level /= charCount;
				level = Mathf.FloorToInt(level * (1 + quest.waves.Count * 0.3f));
			}
			else
			{
				level = quest.ManualLevel;
			}
		}
		//Create table from monsters the quests drop here and get the smallest monster lvl
		else if (quest.questType == QuestType.Collect)
		{
			List<Character> monstersThatDrop = new List<Character>();
			quest.monstersThatDrop.ForEach(obj1 => { monstersThatDrop.Add(GameLibrary.Instance.GetMonster(obj1)); });
			// Sorted in ascending order, so index 0 holds the lowest-level dropping monster.
			monstersThatDrop.Sort((x, y) => x.Level - y.Level);
			level = monstersThatDrop[0].Level;
		}
		else if (quest.questType == QuestType.Travel)
		{
			level = GameLibrary.Instance.GetPlace(quest.wherePlaceName).Level;
		}
		else if (quest.hasWhat) level = GameLibrary.Instance.GetPlace(quest.wherePlaceName).GetHigherLevelOfMonster();
		else if (quest.questType == QuestType.Dungeon)
		{
			level = GameLibrary.Instance.GetPlace(quest.wherePlaceName).Level;
		}
		return level;
	}

	/// <summary>
	/// Options, and Travel quests with follow-ups, share the branched icon. Waves, CutScene,
	/// Deliver and Bribe share the slay icon, and Craft uses collect. An index out of range other
	/// than -1 leaves the labels unchanged but still sets the icon's visibility by sign.
	/// </summary>
	private void UpdateSelectedIndex(int questIndex)
	{
		//Set Description and type based on quest
		if (questIndex > -1 && questIndex < quests.Count)
		{
			//Branches are Option or Travel quests
			if ( (quests[questIndex].questType == QuestType.Travel && quests[questIndex].followUpOptions != null &&
			      quests[questIndex].followUpOptions.Count > 0) ||
			     quests[questIndex].questType == QuestType.Option)
			{
				questTypeIcon.spriteName = "quest_branched-1";
				questTypeIcon.MakePixelPerfect();
				questTypeIconAnim.namePrefix = "quest_branched-";
			}
			else if (quests[questIndex].questType == QuestType.Waves ||
			         quests[questIndex].questType == QuestType.CutScene || 
			         quests[questIndex].questType == QuestType.Deliver ||
			         quests[questIndex].questType == QuestType.Bribe)
			{
				questTypeIcon.spriteName = "quest_slay-1";
				questTypeIcon.MakePixelPerfect();
				questTypeIconAnim.namePrefix = "quest_slay-";
			}
			else if (quests[questIndex].questType == QuestType.Craft)
			{
				questTypeIcon.spriteName = "quest_collect-1";
				questTypeIcon.MakePixelPerfect();
				questTypeIconAnim.namePrefix = "quest_collect-";
			}
			else
			{
				// A Travel quest without follow-ups gets "quest_travel-1" and the prefix
				// "quest_travel-".
				questTypeIcon.spriteName = "quest_" + quests[questIndex].questType.ToString().ToLower() + "-1";
				questTypeIcon.MakePixelPerfect();
				questTypeIconAnim.namePrefix = "quest_" + quests[questIndex].questType.ToString().ToLower() + "-";
			}

			//CUTSCENE have no language, swap with battle
			string descriptionStr;
			if (quests[questIndex].questType == QuestType.CutScene)
			{
				// CutScene descriptions borrow the Battle type's localized name.
				descriptionStr = Language.Get("Quest_Type_" + QuestType.Battle, "Interface") + ": " + quests[questIndex].typeDescription;
			}
			else
			{
				descriptionStr = Language.Get("Quest_Type_" + quests[questIndex].questType, "Interface") + ": " + quests[questIndex].typeDescription;
			}

            descriptionLabel.text = descriptionStr;
            //If quest can be picked. Else quest button should be grey
            if (GameManager.Instance.CurrentQuest == null)
            {
                // The start button is only enabled while no quest is running.
                _createButton.IsEnabled = true;
                _createButton.Text = Language.Get("CreateQuest_Start_Button", "Interface");
            }
            else _createButton.IsEnabled = false;
        }
        
		else if (questIndex == -1)
		{
			descriptionLabel.text = string.Empty;
		}

		questTypeIcon.gameObject.SetActive(questIndex >= 0);
	}

	private void HelperDoubleClick(int value)
	{
		Create();
	}

	public void Close()
	{
		ScreenHelper.Instance.Trigger(PanelStates.DungeonMasterMenu);
	}

    /// <summary>
    /// Reads listBox.SelectedIndex straight into quests, which works because the two lists share
    /// order. An empty list only logs and returns.
    /// </summary>
    public void Create()
    {
        Quest createdQuest = null;

        if (quests.Count > 0)
        {
            createdQuest = quests[listBox.SelectedIndex];
        }
        else
        {
            Debug.Log("QUEST NOT FOUND");
            return;
        }

        //Instantiates the a copy of the chosen quest
        var newQuestGO = (GameObject)Instantiate(createdQuest.gameObject);
        var newQuest = newQuestGO.GetComponent<Quest>();
        // The same name copy as the initial-quest path, so both kinds of start give a clone name
        // without the suffix.
        newQuest.name = createdQuest.name;

        //Sets the new quest to the current quest
        GameManager.Instance.CurrentQuest = newQuest;

        //Run actual quest...will delete the old quest
        newQuest.Startup();

        // Saving happens after Startup, so the save holds the started quest.
        SaveManager.Instance.SaveCurrentQuest();

        //And close this panel
        gameObject.SetActive(false);
    }

	/// <summary>
	/// Every disable, including the early one on the initial-quest path, resets the mood, destroys
	/// any chat balloon, closes the controller selector and unregisters input.
	/// </summary>
	void OnDisable()
	{
		DungeonMasterAnimationController.Instance.ChangeMoodToDefault();
		if(chatBalloon != null)
		{
			chatBalloon.Destroy();
			chatBalloon = null;
		}

		ControllerSelector.Instance.Close(false);

		JalririaInputManager.UnregisterListener(this);
	}
}
