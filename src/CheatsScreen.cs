/*
 * Runs a cheat-code panel: codes of the form keyword=value, typed into the input field or sent by
 * generated buttons, are parsed and applied directly to game, campaign and shared save state. Text
 * reaches RedeemCode, which gets a RedeemResult from ParseCheats and shows a popup chosen from
 * that result. ParseCheats uses SplitCheat to cut the code at '=' and Compare to pick a branch by
 * case-insensitive prefix, so the order of its else-if tests matters. Each Populate method clears
 * the shared nest container and fills it with buttons that call back into this class with a
 * prepared string. While enabled, the screen is registered with JalririaInputManager, so the left
 * stick moves a ControllerSelector over the visible buttons and the confirm and cancel keys redeem
 * or close.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Steamworks;

public class CheatsScreen : MonoBehaviour, IInputListener, IInputKeyListener, IMovementAxisListener, IFullInputListener
{
    /// <summary>
    /// Outcome of ParseCheats; RedeemCode picks the popup title and message from it, and for Gold
    /// it also reads the accompanying data value.
    /// </summary>
    private enum RedeemResult
    {
        None,
        Gold,
        Item,
        Cheat,
        ParameterError,
        Place
    }

    /// <summary>
    /// Bracketed colour tag put in front of label text; OnEnable puts it in front of the localized
    /// prompt it writes to codeResult.
    /// </summary>
    private const string TAG_BLACK = @"[" + "000000" + @"]";
    private const string TAG_GREEN = @"[" + "5A8956" + @"]";
    private const string TAG_RED = @"[" + "CE2B37" + @"]";
    [SerializeField]
    private JalririaSimpleButton _redeemButton;
    public UIInput codeField;
    public UILabel codeResult;

    public GameObject nest;
    public JalririaSimpleButton buttonPrefab;
    public UIScrollView scrollview;

    public GameObject leftSide;
    public GameObject rightSide;
    public UISprite bg;

    /// <summary>
    /// Resets the panel each time it is shown, so a code left from an earlier visit is gone and the
    /// redeem button starts disabled until OnPromoCodeChange sees text.
    /// </summary>
    public void OnEnable()
    {
        _redeemButton.IsEnabled = false;
        codeResult.text = TAG_BLACK + Language.GetWithParams("System_ApplyCode", null, new string[] { string.Empty });
        codeField.value = string.Empty;

        // Paired with UnregisterListener in OnDisable, so the screen receives key and axis events
        // only while it is active.
        JalririaInputManager.RegisterListener(this);

        // In portrait only the left half is shown: it is shifted 100 units, the right side is
        // hidden and the background narrows from 410 to 210.
        if (!JalririaResolutionChange.IsLandscape())
        {
            leftSide.gameObject.transform.localPosition = new Vector3(100, 0, 0);
            rightSide.gameObject.SetActive(false);
            bg.width = 210;
        }
        else
        {
            leftSide.gameObject.transform.localPosition = new Vector3(0, 0, 0);
            rightSide.gameObject.SetActive(true);
            bg.width = 410;
        }
    }

    /// <summary>
    /// Closes any open controller selection before unregistering, so no highlight stays behind once
    /// the panel is hidden.
    /// </summary>
    private void OnDisable()
    {
        ControllerSelector.Instance.Close(false);
        JalririaInputManager.UnregisterListener(this);
    }

    /// <summary>
    /// Collects only active child buttons (includeInactive is false), so hidden ones are never
    /// offered as controller targets.
    /// </summary>
    private List<JalririaSimpleButton> GetButtons()
    {
        List<JalririaSimpleButton> buttons = new List<JalririaSimpleButton>();
        buttons.AddRange(GetComponentsInChildren<JalririaSimpleButton>(false));
        return buttons;
    }

    /// <summary>
    /// Only "leftstick" is handled. The selector is built lazily on the first stick movement, from
    /// whatever buttons are active at that moment, and then moved by the stick vector.
    /// </summary>
    public void OnAxisMovement(string evt, Vector2 movement)
    {
        switch (evt)
        {
            case "leftstick":
                if (!ControllerSelector.Instance.Initialized)
                {
                    ControllerSelector.Instance.Init(false, true, 0, GetButtons().ToArray<JalririaSimpleButton>());
                }

                ControllerSelector.Instance.Move(movement);
                break;
        }
    }
    /// <summary>
    /// Bound to the input field's change event. Empty or null text disables the redeem button, and
    /// any other text enables it.
    /// </summary>
    public void OnPromoCodeChange(string text)
    {
        _redeemButton.IsEnabled = !string.IsNullOrEmpty(text);
    }

    public void OnControllerChange()
    {
    }

    /// <summary>
    /// Cancel closes the panel. Confirm redeems the typed code if there is one, and otherwise
    /// activates the highlighted button. Either way the selector is closed afterwards.
    /// </summary>
    public void OnKeyPress(string evt, bool isPressed)
    {
        switch (evt)
        {
            case "Cancel / Close":
                Close();
                break;
            case "Accept / Confirm":
                if (!string.IsNullOrEmpty(codeField.value))
                {
                    RedeemCode();
                }
                else
                {
                    ControllerSelector.Instance.Select(false);                    
                }

                ControllerSelector.Instance.Close(false);
                break;
            // Unhandled events return here, so only the two handled actions play the tap sound
            // below.
            default:
                return;
        }

        MediaLibrary.Instance.PlayTapSound();
    }

    /// <summary>
    /// Lists, in one column, only the places recorded in the campaign save as visited, each with
    /// its quest-completion percentage. It does nothing at all when no campaign save is loaded.
    /// </summary>
    public void PopulatePlacesComletionPercentages()
    {
        if (SaveManager.Instance.CampaignSave != null)
        {
            int j = 0;
            nest.transform.DestroyAllChildren();
            scrollview.verticalScrollBar.value = 0;
            scrollview.ResetPosition();

            List<Place> places = new List<Place>(GameLibrary.Instance.places);
            // Sorting a copy by internal name keeps the library's own list order unchanged.
            places.Sort((Place h, Place k) => h.name.CompareTo(k.name));

            foreach (Place p in places)
            {
                if (SaveManager.Instance.CampaignSave.PlacesVisited.ContainsKey(p.name))
                {
                    // A single column stepping 20 units down per visited place; j counts only the
                    // places actually shown, so no gaps are left for unvisited ones.
                    JalririaSimpleButton button = buttonPrefab.gameObject.Instantiate<JalririaSimpleButton>(nest.transform, new Vector3(0, - 20 * j, 0));
                    button.ButtonSprite.width = 160;
                    button.Label.width = 152;
                    // The fraction is scaled to a whole percentage with format "0", so 0.456 is
                    // shown as "46". "[-]" is label markup that ends a colour tag coming from
                    // placeName.
                    button.Label.text = p.placeName + "[-] " +  Language.GetWithParams("Map_QuestCompletionPct","Interface", (p.QuestCompletedPercentage * 100.0f).ToString("0"));
                    button.SetClickDelegate("Cheat", this, "place=" + p.name);
                    j += 1;
                }
            }
            // The scroll reset is repeated now that the new buttons exist, so the view starts at
            // the top of the rebuilt list.
            scrollview.verticalScrollBar.value = 0;
            scrollview.ResetPosition();
        }
    }
    /// <summary>
    /// Lists every library place, visited or not, in a three-column grid; each button sends
    /// "place=" plus the internal name to Cheat.
    /// </summary>
    public void PopulatePlaces()
    {
        int i = 0;
        int j = 0;
        nest.transform.DestroyAllChildren();
        scrollview.verticalScrollBar.value = 0;
        scrollview.ResetPosition();

        List<Place> places = new List<Place>(GameLibrary.Instance.places);
        places.Sort((Place h, Place k) => h.name.CompareTo(k.name));

        foreach(Place p in places)
        {
            // j cycles through columns 0–2 at x = -60, 0 and 60, and i counts rows 20 units apart.
            // For example, the seventh entry (index 6) has j=0 and i=2 and sits at (-60, -40).
            JalririaSimpleButton button = buttonPrefab.gameObject.Instantiate<JalririaSimpleButton>(nest.transform, new Vector3(-60 + 60 * j, -20 * i, 0));
            button.ButtonSprite.width = 60;
            button.Label.width = 56;
            button.Label.text = p.placeName;
            button.SetClickDelegate("Cheat", this, "place=" + p.name );
            j += 1;
            if (j == 3)
            {
                j = 0;
                i += 1;
            }
        }
        scrollview.verticalScrollBar.value = 0;
        scrollview.ResetPosition();
    }

    /// <summary>
    /// Builds the three-column grid of all quests; a click sends "undone=" plus the full quest
    /// name, so ParseCheats clears completion for every quest whose name contains it.
    /// </summary>
    public void PopulateMainQuestUndone()
    {
        int i = 0;
        int j = 0;
        nest.transform.DestroyAllChildren();
        scrollview.verticalScrollBar.value = 0;
        scrollview.ResetPosition();

        List<Quest> quests = GameLibrary.Instance.GetAllQuests();
        quests.Sort((Quest h, Quest k) => h.name.CompareTo(k.name));


        foreach (Quest q in quests)
        {
            JalririaSimpleButton button = buttonPrefab.gameObject.Instantiate<JalririaSimpleButton>(nest.transform, new Vector3(-60 + 60 * j, -20 * i, 0));
            button.ButtonSprite.width = 60;
            button.Label.width = 56;
            // Short labels keep the 56-wide text readable. A name like "abc_def" shows "abc", and
            // a name without an underscore is cut to its first 8 characters.
            if(q.name.Contains("_"))
            {
                button.Label.text = q.name.Substring(0, q.name.IndexOf("_"));
            }
            else
            {
                button.Label.text = (q.name.Length>8)? q.name.Substring(0, 8) : q.name;
            }
            // The label may be shortened, but the code always carries the full name.
            button.SetClickDelegate("Cheat", this, "undone=" + q.name);
            j += 1;
            if (j == 3)
            {
                j = 0;
                i += 1;
            }
        }
        scrollview.verticalScrollBar.value = 0;
        scrollview.ResetPosition();
    }

    /// <summary>
    /// Same grid as PopulateMainQuestUndone, but the buttons mark quests completed through the
    /// "done=" code.
    /// </summary>
    public void PopulateMainQuestDone()
    {
        int i = 0;
        int j = 0;
        nest.transform.DestroyAllChildren();
        scrollview.verticalScrollBar.value = 0;
        scrollview.ResetPosition();

        List<Quest> quests = GameLibrary.Instance.GetAllQuests();
        quests.Sort((Quest h, Quest k) => h.name.CompareTo(k.name));


        foreach (Quest q in quests)
        {
            JalririaSimpleButton button = buttonPrefab.gameObject.Instantiate<JalririaSimpleButton>(nest.transform, new Vector3(-60 + 60 * j, -20 * i, 0));
            button.ButtonSprite.width = 60;
            button.Label.width = 56;
            if (q.name.Contains("_"))
            {
                button.Label.text = q.name.Substring(0, q.name.IndexOf("_"));
            }
            else
            {
                button.Label.text = (q.name.Length > 8) ? q.name.Substring(0, 8) : q.name;
            }
            // ParseCheats matches this by substring, so any quest whose name contains this one's
            // is also marked done.
            button.SetClickDelegate("Cheat", this, "done=" + q.name);
            j += 1;
            if (j == 3)
            {
                j = 0;
                i += 1;
            }
        }
        scrollview.verticalScrollBar.value = 0;
        scrollview.ResetPosition();
    }

    /// <summary>
    /// Same quest grid, but a click calls SetQuestActive with the full quest name instead of going
    /// through the code parser.
    /// </summary>
    public void PopulateSetQuestActive()
    {
        int i = 0;
        int j = 0;
        nest.transform.DestroyAllChildren();
        scrollview.verticalScrollBar.value = 0;
        scrollview.ResetPosition();

        List<Quest> quests = GameLibrary.Instance.GetAllQuests();
        quests.Sort((Quest h, Quest k) => h.name.CompareTo(k.name));


        foreach (Quest q in quests)
        {
            JalririaSimpleButton button = buttonPrefab.gameObject.Instantiate<JalririaSimpleButton>(nest.transform, new Vector3(-60 + 60 * j, -20 * i, 0));
            button.ButtonSprite.width = 60;
            button.Label.width = 56;
            if (q.name.Contains("_"))
            {
                button.Label.text = q.name.Substring(0, q.name.IndexOf("_"));
            }
            else
            {
                button.Label.text = (q.name.Length > 8) ? q.name.Substring(0, 8) : q.name;
            }
            button.SetClickDelegate("SetQuestActive", this, q.name);
            j += 1;
            if (j == 3)
            {
                j = 0;
                i += 1;
            }
        }
        scrollview.verticalScrollBar.value = 0;
        scrollview.ResetPosition();
    }

    /// <summary>
    /// Lists monster types in the three-column grid; each button adds one kill to that monster's
    /// manual entry through MonsterManualIncrement.
    /// </summary>
    public void PopulateIncrementMonsters()
    {
        int i = 0;
        int j = 0;
        nest.transform.DestroyAllChildren();
        scrollview.verticalScrollBar.value = 0;
        scrollview.ResetPosition();

        List<Character> monsters = new List<Character>(GameLibrary.Instance.monstersTypes);
        // The list is sorted twice; the final order comes from the last sort, by Level.
        monsters.Sort((Character h, Character k) => h.CharacterName(1).CompareTo(k.CharacterName(1)));
        monsters.Sort((Character h, Character k) => h.Level.CompareTo(k.Level));

        foreach (Character m in monsters)
        {
            JalririaSimpleButton button = buttonPrefab.gameObject.Instantiate<JalririaSimpleButton>(nest.transform, new Vector3(-60 + 60 * j, -20 * i, 0));
            button.ButtonSprite.width = 60;
            button.Label.width = 56;
            button.Label.text = m.name;
            // Passes the monster's name, which ParseCheats later looks up through
            // GameLibrary.GetMonster.
            button.SetClickDelegate("MonsterManualIncrement", this, m.name);
            j += 1;
            if (j == 3)
            {
                j = 0;
                i += 1;
            }
        }
        scrollview.verticalScrollBar.value = 0;
        scrollview.ResetPosition();
    }

    /// <summary>
    /// Mirror of PopulateIncrementMonsters whose buttons remove one kill instead.
    /// </summary>
    public void PopulateDecrementMonsters()
    {
        int i = 0;
        int j = 0;
        nest.transform.DestroyAllChildren();
        scrollview.verticalScrollBar.value = 0;
        scrollview.ResetPosition();

        List<Character> monsters = new List<Character>(GameLibrary.Instance.monstersTypes);
        monsters.Sort((Character h, Character k) => h.CharacterName(1).CompareTo(k.CharacterName(1)));
        monsters.Sort((Character h, Character k) => h.Level.CompareTo(k.Level));

        foreach (Character m in monsters)
        {
            JalririaSimpleButton button = buttonPrefab.gameObject.Instantiate<JalririaSimpleButton>(nest.transform, new Vector3(-60 + 60 * j, -20 * i, 0));
            button.ButtonSprite.width = 60;
            button.Label.width = 56;
            button.Label.text = m.name;
            button.SetClickDelegate("MonsterManualDecrement", this, m.name);
            j += 1;
            if (j == 3)
            {
                j = 0;
                i += 1;
            }
        }
        scrollview.verticalScrollBar.value = 0;
        scrollview.ResetPosition();
    }

    /// <summary>
    /// Builds the four-part code "monstermanual=increment=&lt;name&gt;" without a count, so
    /// ParseCheats uses a count of 1.
    /// </summary>
    private void MonsterManualIncrement(string monsterName)
    {
        Cheat("monstermanual=increment=" + monsterName);
    }

    private void MonsterManualDecrement(string monsterName)
    {
        Cheat("monstermanual=decrement=" + monsterName);
    }

    public void UseCheat(string cheatname)
    {
    }

    /// <summary>
    /// Replaces the running quest with a fresh copy of the library quest named questname.
    /// </summary>
    public void SetQuestActive(string questname)
    {
        if (GameManager.Instance.CurrentQuest != null)
        {
            // Any current quest is abandoned first, so two quests are never active together.
            MasterManager.Instance.AbandonQuest();
        }

        Quest q = GameLibrary.Instance.GetQuest(questname);
        GameObject go = (GameObject)Instantiate(q.gameObject);
        Quest quest = go.GetComponent<Quest>();
        // Unity's Instantiate appends "(Clone)" to the copy's name, so the library name is
        // restored for later lookups by name.
        quest.name = q.name;
        GameManager.Instance.CurrentQuest = quest;
        GameManager.Instance.CurrentQuest.Startup();
    }

    /// <summary>
    /// Entry point for generated buttons: it sends the code straight to RedeemCode, skipping the
    /// input field.
    /// </summary>
    public void Cheat(string code)
    {
        RedeemCode(code);
    }
    /// <summary>
    /// Visited set for MarkAsDone. It is a field, so targetquest clears it before each run.
    /// </summary>
    List<Quest> markedAsDone = new List<Quest>();

    /// <summary>
    /// Depth-first walk over prerequisites. Each quest's prerequisites are marked completed before
    /// the quest itself, so the completions are recorded in dependency order.
    /// </summary>
    private void MarkAsDone(Quest q)
    {
        // The visited check stops repeated work when prerequisites are shared, and stops endless
        // recursion if prerequisites ever refer back to each other.
        if (markedAsDone.Contains(q))
        {
            return;
        }
        markedAsDone.Add(q);
        if (q.preRequisites != null && q.preRequisites.Count > 0)
        {
            q.preRequisites.ForEach(X => MarkAsDone(X));
        }
        GameManager.Instance.AddQuestCompleted(q.name);
    }
    /// <summary>
    /// Leaves through the screen helper's Back transition rather than deactivating itself.
    /// </summary>
    public void Close()
    {
        ScreenHelper.Instance.Trigger(PanelStates.Back);
    }

    /// <summary>
    /// Pressed the button to redeem a code.
    /// </summary>
    public void RedeemCode(string redeemcode = "")
    { 
        // An explicit argument wins over the input field. With both empty, redeem stays empty,
        // SplitCheat finds no '=', and the default failure popup is shown.
        string redeem = string.Empty;
        if(!string.IsNullOrEmpty(redeemcode))
        {
            redeem = redeemcode;
        }
        else if (codeField != null && !string.IsNullOrEmpty(codeField.value))
        {
            redeem = codeField.value;
        }
        // ParseCheats sets data only in some branches, for example to the gold amount in the Gold
        // case.
        object data;
        RedeemResult result = ParseCheats(redeem, out data);
        Popup.AlertOptions options = new Popup.AlertOptions();
        // A result of None, returned for unknown input or a known keyword with an unmatched
        // parameter, falls to the default failure message.
        switch (result)
        {
            case RedeemResult.Gold:
                // The gold amount is put into the localized text by replacing its "[X]"
                // placeholder.
                int gold = (int)data;
                options.Title(Language.Get("System_Redeem_Success"));
                options.Message(Language.Get("System_Success_Gold").Replace("[X]", gold.ToString()));
                break;
            case RedeemResult.Item:
                Item item = (Item)data;
                options.Title(Language.Get("System_Redeem_Success"));
                options.Message(Language.GetWithParams("System_Success_Item", item.ItemName(1)));
                options.ItemSpriteName(item.SpriteName);
                break;
            case RedeemResult.Cheat:
                options.Title(Language.Get("System_Redeem_Success"));
                options.Message("Your cheat has been used, enjoy.");
                break;
            case RedeemResult.ParameterError:
                options.Title("Error");
                options.Message("Cheat has incorrent parameter(s)");
                break;
            // The Place result returns before PopupAlert.Show, so no popup appears.
            case RedeemResult.Place:
                return;
            default:
                options.Title(Language.Get("System_Redeem_Fail"));
                options.Message("The code you entered was invalid, please try again.");
                break;
        }
        PopupAlert.Show(options);
    }
    
    /// <summary>
    /// Returns the result that tells RedeemCode which popup to show. Branches are tested in order
    /// by prefix of the whole code, and a code whose keyword matches no branch gives
    /// ParameterError.
    /// </summary>
    private RedeemResult ParseCheats(string code, out object data)
    {
        string[] split;
        data = null;

        // Without at least one '=' nothing is parsed, and the method drops to its final None.
        if (SplitCheat(code, out split))
        {
            // "credits=show" starts the campaign's end quest directly, the same way SetQuestActive
            // starts a quest, but without abandoning a quest already running.
            if (Compare(code, "credits"))
            {
                string parameter = split[1];
                if (parameter.Contains("show"))
                {
                    Quest q = GameManager.Instance.currentCampaign.endQuest;
                    if (q == null)
                    {
                        Debug.Log("QUEST NOT FOUND");
                        return RedeemResult.ParameterError;
                    }
                    GameObject go = (GameObject)Instantiate(q.gameObject);
                    Quest quest = go.GetComponent<Quest>();
                    quest.name = q.name;
                    GameManager.Instance.CurrentQuest = quest;
                    quest.Startup();
                    // Returns None even on success, so RedeemCode falls to its default popup
                    // afterwards.
                    return RedeemResult.None;
                }
            }
            else if (Compare(code, "gold"))
            {
                // Gold is zeroed before GainGold, so the balance afterwards equals the parameter.
                // Non-numeric text skips the branch and ends as None.
                if (int.TryParse(split[1], out int gold))
                {
                    SaveManager.Instance.SharedSave.Gold = 0; //test 
                    GameManager.Instance.GainGold(gold, true);
                    data = gold;
                    return RedeemResult.Gold;
                }
            }
            else if (Compare(code, "level"))
            {
                // Sets every party character to the same level and saves characters so the change
                // persists.
                if (int.TryParse(split[1], out int level))
                {
                    foreach(KeyValuePair<int, Character> p in GameManager.Instance.players)
                    {
                        p.Value.Level = level;
                    }
                    SaveManager.Instance.SaveCharacters();

                    return RedeemResult.Cheat;
                }
            }
            else if (Compare(code, "place"))
            {
                // Exact, case-insensitive match on the internal name. The travel happens only if a
                // place is found, but Cheat is returned in both cases.
                Place place = GameLibrary.Instance.places.Find(X => X.name.ToLower() == split[1].ToLower());
                if (place != null)
                {
                    GameManager.Instance.ChangePlace(place.name, true, false);
                }
                return RedeemResult.Cheat;
            }

            else if (Compare(code, "undone"))
            {
                // Substring match, so "undone=fire" affects every quest whose name contains
                // "fire". The special word "all" then replaces the match list with every quest.
                List<Quest> res = GameLibrary.Instance.GetAllQuests().FindAll(X => X.name.ToLower().Contains(split[1].ToLower()));
                if(split[1].Equals("all",StringComparison.OrdinalIgnoreCase))
                {
                    res = GameLibrary.Instance.GetAllQuests();
                }
                if (res.Count < 1)
                {
                    return RedeemResult.None;
                }
                foreach (Quest q in res)
                {
                    GameManager.Instance.RemoveQuestCompleted(q.name);
                    // Each matched quest's previousQuest chain is also un-completed, back to the
                    // start of that chain.
                    for (Quest def = q.previousQuest; def != null; def = def.previousQuest)
                    {
                        GameManager.Instance.RemoveQuestCompleted(def.name);
                        
                    }
                }
                return RedeemResult.Cheat;
            }
            else if (Compare(code, "done"))
            {
                // Null quests are filtered out here. The word "main" instead selects every
                // campaign quest.
                List<Quest> res = GameLibrary.Instance.GetAllQuests().FindAll(X => X != null && X.name.ToLower().Contains(split[1].ToLower()));
                if (split[1].Equals("main", StringComparison.OrdinalIgnoreCase))
                {
                    res = new List<Quest>(GameLibrary.Instance.GetAllQuests().FindAll(X => X.isCampaignQuest));
                }
                if (res.Count < 1)
                {
                    return RedeemResult.None;
                }
                res.ForEach(X =>
                {
                    if (!GameManager.Instance.IsQuestCompleted(X.name))
                    {
                        GameManager.Instance.AddQuestCompleted(X.name);

                    }
                });
                // Walks the followUp chain from the first match only. Each quest reached that has
                // a followUp is added to the completed list.
                for (Quest i = res[0]; i.followUp != null;  i = i.followUp)
                {
                    GameManager.Instance.AddQuestCompleted(i.name);
                }

                return RedeemResult.Cheat;
            }
            else if (Compare(code, "skills"))
            {
                // "divide" adds a quarter of each character's unspent points to every skill, using
                // integer division: 10 unspent points gives share 2, and 3 gives 0.
                if (split[1].Equals("divide", StringComparison.OrdinalIgnoreCase))
                {
                   foreach(KeyValuePair<int, Character> p in GameManager.Instance.players)
                    {
                        int skillpoints = p.Value.skillPoints - p.Value.UsedSkillPoints;

                        // The same share is added to every skill in the loop below, whatever
                        // number of skills the character has.
                        int share = skillpoints / 4;
                        foreach(Skill s in p.Value.skills)
                        {
                            s.level += share;
                            skillpoints -= share;
                            if (s.PermanentEffect && s.level > 0)
                            {
                                s.CreatePermanentVisualEffect();
                            }
                        }
                    }
                    SaveManager.Instance.SaveCharacters();

                    return RedeemResult.Cheat;
                }
                else if (split[1].Equals("clear", StringComparison.OrdinalIgnoreCase))
                {
                    foreach(KeyValuePair<int, Character> p in GameManager.Instance.players)
                    {
                        foreach (Skill s in p.Value.skills)
                        {
                            // Clearing sets every skill to level 0 and removes the visuals of
                            // permanent-effect skills, mirroring the creation of those visuals in
                            // "divide".
                            s.level = 0;
                            if (s.PermanentEffect)
                            {
                                s.RemovePermanentVisualEffect();
                            }
                        }
                    }
                    SaveManager.Instance.SaveCharacters();

                    return RedeemResult.Cheat;
                }
            }
            else if (Compare(code, "health"))
            {
                if (int.TryParse(split[1], out int amount))
                {
                    foreach (KeyValuePair<int, Character> p in GameManager.Instance.players)
                    {
                        // The parameter is a percentage of max HP, rounded down: "health=50" with
                        // maxHP 37 gives floor(18.5) = 18. Non-numeric text changes nothing but
                        // still reports Cheat.
                        p.Value.SetHealth(Mathf.FloorToInt(p.Value.maxHP * ((float)amount / 100.0f)), true);
                    }
                }
                return RedeemResult.Cheat;
            }
            else if (Compare(code, "energy"))
            {
                if (int.TryParse(split[1], out int amount))
                {
                    foreach (KeyValuePair<int, Character> p in GameManager.Instance.players)
                    {
                        p.Value.SetMana(Mathf.FloorToInt(p.Value.maxMP * ((float)amount / 100f)), true);
                    }
                }
                return RedeemResult.Cheat;
            }

            else if (Compare(code, "encounters"))
            {
                // Only the "clear" parameter acts, emptying the campaign's completed secret
                // encounters; other values still return Cheat.
                if (split[1].Equals("clear", StringComparison.OrdinalIgnoreCase))
                {
                    SaveManager.Instance.CampaignSave.SecretEncountersCompleted.Clear();
                }
                return RedeemResult.Cheat;
            }

            else if (Compare(code, "itemcode"))
            {
                // This branch must stay ahead of "item": Compare tests prefixes, so "itemcode=..."
                // would otherwise be taken by the "item" branch.
                string itemcode = split[1];
                int count = 1;
                // StringToItem decodes both the item and its count from the serialized code.
                // Nothing is added when it returns null.
                Item i = SaveManager.Instance.StringToItem(itemcode, out count);
                if (i != null)
                {
                    GameManager.Instance.AddItemToInventory(i, count);
                    StatsCenter.PartyGainedNewItem(i, count);
                }
                return RedeemResult.Cheat;
            }
            else if (Compare(code, "item"))
            {
                string itemName = split[1];
                // The item is found by case-insensitive prefix on its name, so a short name picks
                // the first library item beginning with it. An optional third part sets the count.
                Item i = GameLibrary.Instance.items.Find(X => Compare(X.name, itemName));
                int count = 1;
                // If the count text does not parse, TryParse leaves count at 0.
                if (split.Length > 2)
                {
                    int.TryParse(split[2], out count);
                }
                if (i != null)
                {
                    GameManager.Instance.AddItemToInventory(i, count);
                    StatsCenter.PartyGainedNewItem(i, count);
                }
                return RedeemResult.Cheat;
            }
            else if (Compare(code, "dice"))
            {
                string  dice = split[1];
                // Uses int.Parse, so non-numeric text throws FormatException instead of returning
                // a result.
                MasterManager.Instance.cheatRolls = int.Parse(dice);
                return RedeemResult.Cheat;
            }
            else if (Compare(code, "timescale"))
            {
                string timescale = split[1];
                // float.Parse sets the global time scale; 0 pauses scaled time and 2 doubles its
                // speed. Text that does not parse throws.
                Time.timeScale = float.Parse(timescale);
                return RedeemResult.Cheat;
            }
            else if (Compare(code, "chairs"))
            {
                // The parameter is only checked to be an integer before available chairs are
                // enabled.
                if (int.TryParse(split[1], out int battle))
                {
                    GameManager.Instance.EnableAvailableChairs(true);
                }
                return RedeemResult.Cheat;
            }
            else if (Compare(code, "daily"))
            {
                if(Compare(split[1], "clear"))
                {
                    // Resets the daily challenge data: the active list is set to null and both
                    // check times to DateTime.MinValue.
                    SaveManager.Instance.SharedSave.ActiveDailyChallenges = null;
                    SaveManager.Instance.SharedSave.FirstDailyChallengeCheck = DateTime.MinValue;
                    SaveManager.Instance.SharedSave.LastDailyChallengeCheck = DateTime.MinValue;
                }
                return RedeemResult.Cheat;
            }
            else if (Compare(code, "xp"))
            {
                if (int.TryParse(split[1], out int amount))
                {
                    // Goes through allPlayers rather than the players dictionary used by the other
                    // party cheats.
                    foreach(Character c in GameManager.Instance.allPlayers)
                    {
                        c.GainExp(amount);
                    }
                }
                return RedeemResult.Cheat;
            }
            else if (Compare(code, "targetquest"))
            {
                // The first quest whose name contains the parameter becomes the target; no match
                // returns None.
                Quest q = GameLibrary.Instance.GetAllQuests().Find(X => X.name.ToLower().Contains(split[1].ToLower()));
                if (q == null)
                {
                    return RedeemResult.None;
                }
                else
                {
                    // The visited list is cleared so marks left from an earlier targetquest run do
                    // not cut this walk short.
                    markedAsDone.Clear();
                    MarkAsDone(q);
                }
                return RedeemResult.Cheat;
            }
            else if (Compare(code, "achievements"))
            {
                if (Compare(split[1], "show"))
                {
                    Social.Active.ShowAchievementsUI();
                }
                else if (Compare(split[1],"clearsteam"))
                {
                    // With its argument true, this Steamworks call resets achievements as well as
                    // stats; the leaderboards branch makes the same call.
                    SteamUserStats.ResetAllStats(true);
                }
                return RedeemResult.Cheat;
            }

            else if (Compare(code, "leaderboards"))
            {
                if (Compare(split[1], "show"))
                {
                    Social.Active.ShowLeaderboardUI();
                }
                else if (Compare(split[1], "clearsteam"))
                {
                    SteamUserStats.ResetAllStats(true);
                }
                return RedeemResult.Cheat;
            }

            else if (Compare(code, "torvatra"))
            {
                if (Compare(split[1], "clear"))
                {
                    // Clears the shared unlocks always, and the campaign-side provisioned list
                    // only when a campaign save is loaded, then writes both saves to disk.
                    SaveManager.Instance.SharedSave.MagazineContentUnlocked.Clear();
                    if (SaveManager.Instance.CampaignSave != null)
                    {
                        SaveManager.Instance.CampaignSave.MagazineContentProvisioned.Clear();
                    }
                    SaveManager.Instance.SaveSharedToDisk    (false);
                    SaveManager.Instance.SaveCampaignToDisk(false);
                    return RedeemResult.Cheat;
                }
                else if (Compare(split[1], "expansion1"))
                {
                    MagazineScreen ms = ScreenHelper.Instance.GetScreen<MagazineScreen>("Panel-Magazine");
                    // Finds the article whose first content entry is that exact literal. The
                    // unlock is recorded and applied only when the article exists.
                    MagazineInfo.Article article = ms.GetMagazines().Find(X => X.content[0] == "expansion005");
                    if (article != null)
                    {
                        GameManager.Instance.AddMagazineContentUnlocked(article.id);
                        article.Unlocked();
                    }
                    SaveManager.Instance.SaveSharedToDisk(false);
                    SaveManager.Instance.SaveCampaignToDisk(false);

                    return RedeemResult.Cheat;
                }
            }

            else if (Compare(code, "monstermanual"))
            {
                if (Compare(split[1], "clear"))
                {
                    // "clear" resets through the manual screen, and "all" adds 250 kills to every
                    // monster type.
                    ScreenHelper.Instance.GetScreen<MonsterManualScreen>("Panel-MonsterManual").ResetMonsterManual();
                    return RedeemResult.Cheat;
                }
                else if (Compare(split[1], "all"))
                {
                    foreach (Character m in GameLibrary.Instance.monstersTypes)
                    {
                        MonsterManual.Instance.IncrementKillCountCheat(m, 250);
                    }
                    return RedeemResult.Cheat;
                }
                else if (Compare(split[1], "increment"))
                {
                    // Code shape is monstermanual=increment=<name>[=count]: four parts give count
                    // int.Parse(split[3]), fewer give 1. A missing name part makes split[2] throw.
                    MonsterManual.Instance.IncrementKillCountCheat(GameLibrary.Instance.GetMonster(split[2]), split.Length <= 3 ? 1 : int.Parse(split[3]));
                    return RedeemResult.Cheat;
                }
                else if (Compare(split[1], "decrement"))
                {
                    MonsterManual.Instance.DecrementKillCountCheat(GameLibrary.Instance.GetMonster(split[2]), split.Length <= 3 ? 1 : int.Parse(split[3]));
                    return RedeemResult.Cheat;
                }
            }

            else if (Compare(code, "goodies"))
            {
                if (Compare(split[1], "clear"))
                {
                    ScreenHelper.Instance.GetScreen<GoodieShopScreen>("Panel-GoodieShop").ResetWindow();
                    SaveManager.Instance.SharedSave.Goodies.ActiveGoodies.Clear();
                    SaveManager.Instance.SharedSave.Goodies.UnlockedGoodies.Clear();
                    SaveManager.Instance.SaveSharedToDisk(false);
                    return RedeemResult.Cheat;
                }
            }


            else if (Compare(code, "cloud"))
            {
                if (Compare(split[1], "clear"))
                {
                    ParadoxAccountManager.Instance.DeleteCloudSave();
                    return RedeemResult.Cheat;
                }
            }

            else if (Compare(code, "searches"))
            {
                if (Compare(split[1], "clear"))
                {
                    // Empties the clues and secrets in memory only; unlike recipes, no disk save
                    // follows.
                    SaveManager.Instance.CampaignSave.CluesFound.Clear();
                    SaveManager.Instance.CampaignSave.SecretsFound.Clear();
                    return RedeemResult.Cheat;
                }
            }

            else if(Compare (code, "recipes"))
            {
                if (Compare(split[1],"clear"))
                {
                    // Clears unlocked recipes and writes the campaign save to disk at once.
                    SaveManager.Instance.CampaignSave.UnlockedRecipes.Clear();
                    SaveManager.Instance.SaveCampaignToDisk(false);

                    return RedeemResult.Cheat;
                }
            }

            else if (Compare(code,"visitedplaces"))
            {
                if(Compare(split[1],"clear"))
                {
                    // Empties the visited places, which also empties the list built by
                    // PopulatePlacesComletionPercentages.
                    SaveManager.Instance.CampaignSave.PlacesVisited.Clear();
                    return RedeemResult.Cheat;
                }
            }
            else if(Compare(code, "copy"))
            {
                // Runs CreateFalseSaves whatever follows the '='.
                SaveManager.Instance.CreateFalseSaves();
                return RedeemResult.Cheat;
            }
            else
            {
                // Only unknown keywords reach this branch. Known keywords whose parameter matches
                // nothing instead fall through to None.
                return RedeemResult.ParameterError;
            }
        }

        // Reached when the code has no '=', or when a matched branch neither acted nor returned.
        return RedeemResult.None;
    }
    
    /// <summary>
    /// Case-insensitive prefix test on the whole string, so "gold=5" matches "gold", and a longer
    /// keyword beginning with a shorter one also matches the shorter one. A null code never
    /// matches.
    /// </summary>
    private bool Compare(string code, string keyword)
    {
        return code != null && code.StartsWith(keyword, StringComparison.OrdinalIgnoreCase);
    }

    private bool SplitCheat(string code, out string[] split)
    {
        // The one-element default makes a null code report false.
        split = new string[1];

        if (code != null)
        {    
            split = code.Split(new char[] { '=' });
        }

        // True only when at least one '=' was present; split[0] is the keyword and later elements
        // are the parameters.
        return (split.Length > 1);
    }
}
