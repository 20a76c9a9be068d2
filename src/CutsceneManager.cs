/*
 * Runs the game's scripted story sequences as Unity coroutines on one singleton component: the
 * campaign intro and outro, two staged battles, a sign-in side quest and three expansion-unlock
 * quests. Each sequence drives shared managers such as GameManager, ChatManager, BattleManager,
 * ScreenHelper and SaveManager step by step. Chat lines are looked up by key in a sheet named
 * after the current campaign and queued with AddChat. The sequence then polls ChatManager.IsInChat
 * once per frame until the player has read them. Callers must start these methods with
 * StartCoroutine, and most of them end by changing quest state or the active panel. The only
 * instance state is the singleton reference and the handle of a pending purchase listener, which
 * the three unlock methods and ListenForPurchase share.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using ProtoBuf;


/// <summary>
/// Singleton host for the cutscene coroutines. Nested steps are started with this component's own
/// StartCoroutine, so in Unity they run on this GameObject and stop if that object is destroyed or
/// deactivated.
/// </summary>
public class CutsceneManager : MonoBehaviour
{
    /* --------------------------- Singleton Instance ---------------------------------- */
    private static CutsceneManager _instance;
    /// <summary>
    /// Handle of the ListenForPurchase coroutine that is still waiting, or null when none is
    /// pending. The UnlockExpansion methods read it to tell a repeat call after a purchase from a
    /// first call. ListenForPurchase sets it back to null when it finishes, and so does the unlock
    /// method that completes the quest.
    /// </summary>
    private IEnumerator _waitForExpansionUnlock;



    /* --------------------------- Getters & Setters ---------------------------------- */
    public static CutsceneManager Instance
    {
        get
        {
            // Returns the first manager whose Awake ran; it is null until then, so code that reads
            // it from another Awake depends on Unity's script execution order.
            return _instance;
        }
    }



    /* --------------------------- Init ---------------------------------- */
    private void Awake()
    {
        // A manager that wakes after the first one destroys its own GameObject and returns early,
        // so Instance keeps pointing at the original.
        if (_instance != null)
        {
            Destroy(this.gameObject);
            return;
        }
        else
        {
            _instance = this;
        }
    }



    /* --------------------------- Main Cutscene ---------------------------------- */
    public IEnumerator Intro()
    {
        // Empties the party before anything else: each character's GameObject is destroyed, then
        // the dictionary is cleared. Iterating and destroying first, then clearing once, avoids
        // changing the dictionary while enumerating it.
        foreach (Character c in GameManager.Instance.players.Values)
        {
            Destroy(c.gameObject);
            
        }
        GameManager.Instance.players.Clear();
        // Chair visuals and chair colliders are turned off for the whole sequence.
        // SetChairColliders(true) near the end of the campaign-loaded branch turns the colliders
        // back on.
        StartCoroutine(GameManager.Instance.EnableChairs(5, false));
        GameManager.Instance.SetChairColliders(false);
        Helper.FadeToBlack(1, 0.5f);
        // Every GetChatEntry call below passes this sheet name, so all dialogue keys are resolved
        // against the current campaign.
        string sheet = GameManager.Instance.currentCampaign.name;

        yield return new WaitForSeconds(1f);

        GameManager.Instance.ChangePlace("Place_ThroneRoom", true, true);

        // The instantiated prefab only serves as the source for CreateNewPlayer in slot 2 and is
        // destroyed a few lines later. All later steps reach the created character through
        // allPlayers[0] and players[2], never through newPlayer.
        Character newPlayer = (Instantiate(Resources.Load("Player-PaperKnight")) as GameObject).GetComponent<Character>();
        // Instantiate appends "(Clone)" to the object name; removing it leaves the prefab's plain
        // name on the object.
        newPlayer.name = newPlayer.name.Replace("(Clone)", string.Empty);
        newPlayer.Equipment.EquipItem(GameLibrary.Instance.GetItem("Greatsword"));
        GameManager.Instance.CreateNewPlayer(newPlayer, newPlayer.characterClass, newPlayer.characterRace, 2);
        GameManager.Instance.allPlayers[0].Level = 99;
        GameManager.Instance.allPlayers[0].FullHeal();
        GameManager.Instance.allPlayers[0].CreateEffect("flashheal");
        // Hides the ClassSprite child of the created player's transform for the rest of the
        // cutscene.
        GameManager.Instance.allPlayers[0].transform.FindChild("ClassSprite").gameObject.SetActive(false);
        Destroy(newPlayer.gameObject);

        HUD.UpdatePlayerHudVisibility();
        // HUD colliders stay off for the whole intro and are turned back on at its end or by a skip.
        ScreenHelper.Instance.GetScreen<HUD>("Panel-HUD").ActivateColliders(false);

        yield return new WaitForSeconds(1f);

        // The coroutine waits exactly the 4 seconds passed here before any dialogue is queued.
        Helper.FadeToBlack(0, 4);
        yield return new WaitForSeconds(4f);

        // One list is reused for every dialogue batch. It is cleared before each refill, handed to
        // AddChat, and then the sequence waits until IsInChat turns false before it moves on.
        List<Chat> introchat = new List<Chat>();

        introchat.Add(GameManager.Instance.GetChatEntry("Campaign01_Cinematic01_1", sheet, Speaker.Master));
        introchat.Add(GameManager.Instance.GetChatEntry("Campaign01_Cinematic01_2", sheet, Speaker.Player));
        introchat.Add(GameManager.Instance.GetChatEntry("Campaign01_Cinematic01_3", sheet, Speaker.Master));
        introchat.Add(GameManager.Instance.GetChatEntry("Campaign01_Cinematic01_4", sheet, Speaker.Player));
        introchat.Add(GameManager.Instance.GetChatEntry("Campaign01_Cinematic01_5", sheet, Speaker.Master));

        ChatManager.Instance.AddChat(introchat);

        // Polling starts half a second after AddChat. After that the loop yields one frame at a
        // time until the chat reports it is closed.
        yield return new WaitForSeconds(0.5f);

        while (ChatManager.Instance.IsInChat)
            yield return 0;

        introchat.Clear();
        introchat.Add(GameManager.Instance.GetChatEntry("Campaign01_Cinematic01_6", sheet, Speaker.Master));

        ChatManager.Instance.AddChat(introchat);

        yield return new WaitForSeconds(0.5f);

        // The highlight runs in the background while the sixth line is shown. This coroutine does
        // not wait for it or stop it.
        StartCoroutine(StatusBar.Instance.HighlightPHB());

        while (ChatManager.Instance.IsInChat)
            yield return 0;

        introchat.Clear();

        yield return new WaitForSeconds(0.5f);


        GameManager.Instance.ChangePlace("Place_SteamFlats", true);

        yield return new WaitForSeconds(1.3f);


        // The Tarraskyy prefab instance gets a UIPanel at depth 2 and is added to a freshly reset
        // monster manager, then the instance itself is destroyed. Because Reset leaves it as the
        // only monster, GetAllMonsters(true)[0] afterwards is the managed Tarraskyy, and the local
        // variable is rebound to it.
        Character tarraskyy = (Instantiate(Resources.Load("Tarraskyy")) as GameObject).GetComponent<Character>();
        tarraskyy.name = "Tarraskyy";
        UIPanel tarraskyyPanel = tarraskyy.gameObject.AddComponent<UIPanel>();
        tarraskyyPanel.depth = 2;
        GameManager.Instance.monsterManager.Reset();
        GameManager.Instance.monsterManager.AddMonster(tarraskyy);
        GameManager.Instance.monsterManager.UpdateAllPositions(true);
        HUD hud = FindObjectOfType<HUD>();
        hud.UpdateHUD();
        Destroy(tarraskyy.gameObject);
        tarraskyy = GameManager.Instance.monsterManager.GetAllMonsters(true)[0];
        // Placement: the sprite is centred on its parent, and the parent is moved to x 0 at the
        // top edge of the main camera's view (NGUI's GetWorldCorners index 1 is the top-left
        // corner). It is then shifted down in local units by the sprite height, so a 300-high
        // sprite ends 300 units below that edge.
        UISprite tarraskyySprite = tarraskyy.GetComponentInChildren<UISprite>();
        tarraskyySprite.transform.localPosition = Vector3.zero;
        tarraskyy.transform.position = new Vector3(0, NGUITools.GetWorldCorners(Camera.main)[1].y);
        tarraskyy.transform.localPosition += new Vector3(0, -tarraskyySprite.height);

        yield return new WaitForSeconds(3f);

        introchat.Clear();
        // The inBattleChat flag stays set through the battle chats. It is set again before the
        // post-battle line and cleared once the scene is back in the throne room.
        MasterManager.Instance.inBattleChat = true;
        introchat.Add(GameManager.Instance.GetChatEntry("Campaign01_Cinematic01_7", sheet, Speaker.Master));
        introchat.Add(GameManager.Instance.GetChatEntry("Campaign01_Cinematic01_8", sheet, Speaker.Player));
        introchat.Add(GameManager.Instance.GetChatEntry("Campaign01_Cinematic01_9", sheet, Speaker.Monster));
        introchat.Add(GameManager.Instance.GetChatEntry("Campaign01_Cinematic01_10", sheet, Speaker.Master));
        introchat.Add(GameManager.Instance.GetChatEntry("Campaign01_Cinematic01_11", sheet, Speaker.Player));
        introchat.Add(GameManager.Instance.GetChatEntry("Campaign01_Cinematic01_12", sheet, Speaker.Monster));

        ChatManager.Instance.AddChat(introchat);

        yield return new WaitForSeconds(0.5f);

        while (ChatManager.Instance.IsInChat)
            yield return 0;

        // IntroBattle runs on its own without being awaited; this coroutine only watches its
        // progress through the loop below.
        StartCoroutine(BattleManager.Instance.IntroBattle());

        bool playerSaid = false;
        bool tarraskyySaid = false;
        IEnumerator highlightAttack = null;
        hud.UpdateHUD();

        // The watch loop runs once per frame for as long as battle mode lasts. Each of its two
        // reactions fires at most once, guarded by playerSaid and tarraskyySaid.
        while (MasterManager.Instance.IsInBattleMode)
        {

		// The first time the player's hp differs from maxHP, normally after the first hit, the
		// sequence waits a second and plays two lines. It then starts the attack-button highlight
		// and keeps its handle so the highlight can be stopped after the battle.
		if(GameManager.Instance.allPlayers[0].hp != GameManager.Instance.allPlayers[0].maxHP && !playerSaid)
		{
            yield return new WaitForSeconds(1f);

			playerSaid=true;
			introchat.Clear();
            introchat.Add(GameManager.Instance.GetChatEntry("Campaign01_Cinematic01_13", sheet, Speaker.Player));
            introchat.Add(GameManager.Instance.GetChatEntry("Campaign01_Cinematic01_14", sheet, Speaker.Monster));
            ChatManager.Instance.AddChat(introchat);

            yield return new WaitForSeconds(0.5f);

            while (ChatManager.Instance.IsInChat)
                yield return 0;
            
            highlightAttack = GameManager.Instance.HighlightAttack();
            StartCoroutine(highlightAttack);

		}

		// Fires once when the first monster's hp drops below half its maximum, e.g. below 50 when
		// maxHP is 100, and switches the panels to Background. The Count check keeps the [0] index
		// from reading an empty list once the monster has been removed.
		if (GameManager.Instance.monsterManager.GetAllMonsters(false).Count > 0 && GameManager.Instance.monsterManager.GetAllMonsters(false)[0].hp < GameManager.Instance.monsterManager.GetAllMonsters(false)[0].maxHP / 2f && !tarraskyySaid)
            {
                tarraskyySaid = true;
                ScreenHelper.Instance.Trigger(PanelStates.Background);
                hud.UpdateHUD();
                yield return new WaitForSeconds(1f);
            }
            
            // Yields every pass so the loop waits a frame between checks instead of spinning
            // inside one frame.
            yield return 0;
        }

        // highlightAttack stays null when the player was never damaged, so the stop is skipped in
        // that case.
        if (highlightAttack != null)
            StopCoroutine(highlightAttack);

        // The rest of the intro, including restoring chair and HUD colliders and saving, runs only
        // while a campaign is loaded. Otherwise the coroutine simply ends here.
        if (GameManager.Instance.IsCampaignLoaded)
        {
            yield return new WaitForSeconds(0.5f);

            MasterManager.Instance.inBattleChat = true;

            introchat.Clear();
            introchat.Add(GameManager.Instance.GetChatEntry("Campaign01_Cinematic01_15", sheet, Speaker.Monster));

            ChatManager.Instance.AddChat(introchat);

            yield return new WaitForSeconds(0.5f);

            while (ChatManager.Instance.IsInChat)
                yield return 0;

            ScreenHelper.Instance.Trigger(PanelStates.Background);
            // The blink effect below runs only when GetRandomAliveMonster returns a monster.
            Character monster = GameManager.Instance.monsterManager.GetRandomAliveMonster();

            if (monster != null)
            {
                // Collects the UISprite components found under this component's own GameObject.
                List<UISprite> sprites = new List<UISprite>();
                sprites.AddRange(GetComponentsInChildren<UISprite>());

                // Six blink cycles: the sprites are off for 0.05 s, then on for 0.05 × aux. The
                // on-times shrink through 0.30, 0.25, 0.20, 0.15, 0.10 and 0.05 s, so the blinking
                // lasts about 1.35 s in total. The sprites are left disabled afterwards. The null
                // checks skip sprites destroyed during the waits.
                int aux = 6; // number of blinks
                while (aux > 0)
                {
                    sprites.ForEach(delegate(UISprite obj)
                    {
                        if (obj != null)
                            obj.enabled = false;
                    });
                    yield return new WaitForSeconds(0.05f);
                    sprites.ForEach(delegate(UISprite obj)
                    {
                        if (obj != null)
                            obj.enabled = true;
                    });
                    yield return new WaitForSeconds(0.05f * aux);

                    aux--;
                }

                sprites.ForEach(delegate(UISprite obj)
                {
                    if (obj != null)
                        obj.enabled = false;
                });

            }

            (GameManager.Instance.players[2] as PlayerCharacter).transform.localPosition = Vector2.zero;
            (GameManager.Instance.players[2] as PlayerCharacter).ShowBattleMenu(false); 
            // This runs after the slot-2 player has been moved back to its local origin and its
            // battle menu hidden, and clears every monster from the manager.
            GameManager.Instance.monsterManager.Reset();

            yield return new WaitForSeconds(1.5f);

            // The throne room is loaded first, then music for the current place is played a second
            // later.
            GameManager.Instance.ChangePlace("Place_ThroneRoom", true);

            yield return new WaitForSeconds(1f);

            MediaLibrary.Instance.PlayMusicFromPlace(true);

            yield return new WaitForSeconds(1f);

            MasterManager.Instance.inBattleChat = false;

            introchat.Clear();
            introchat.Add(GameManager.Instance.GetChatEntry("Campaign01_Cinematic01_16", sheet, Speaker.Player));
            introchat.Add(GameManager.Instance.GetChatEntry("Campaign01_Cinematic01_17", sheet, Speaker.Master));
            introchat.Add(GameManager.Instance.GetChatEntry("Campaign01_Cinematic01_18", sheet, Speaker.Player));

            ChatManager.Instance.AddChat(introchat);

            yield return new WaitForSeconds(0.5f);

            while (ChatManager.Instance.IsInChat)
                yield return 0;

            // The slot-2 character is taken out of the players dictionary and the HUD is refreshed
            // before its GameObject is destroyed.
            Character newCharacter = GameManager.Instance.players[2];
            GameManager.Instance.players.Remove(2);
            hud.UpdateHUD();
            Destroy(newCharacter.gameObject);
            GameManager.Instance.EnableAvailableChairs(false);

            yield return new WaitForSeconds(0.5f);

            introchat.Clear();
            introchat.Add(GameManager.Instance.GetChatEntry("Campaign01_Cinematic01_19", sheet, Speaker.Master));
            introchat.Add(GameManager.Instance.GetChatEntry("Campaign01_Cinematic01_20", sheet, Speaker.Master));
    
            ChatManager.Instance.AddChat(introchat);

            yield return new WaitForSeconds(0.5f);

            while (ChatManager.Instance.IsInChat)
                yield return 0;

            introchat.Clear();

            MasterManager.Instance.inBattleChat = false;
            // The intro is marked as shown and characters are saved before control goes back to
            // the menu. Chair and HUD colliders are restored, the DungeonMasterMenu panel opens,
            // and Place_SteamFlats is taken off the visited list.
            SaveManager.Instance.IntroShown = true;
			SaveManager.Instance.SaveCharacters();
            GameManager.Instance.SetChairColliders(true);
            ScreenHelper.Instance.GetScreen<HUD>("Panel-HUD").ActivateColliders(true);
            ScreenHelper.Instance.Trigger(PanelStates.DungeonMasterMenu);
            SaveManager.Instance.CampaignSave.PlacesVisited.Remove("Place_SteamFlats");
            yield break;
        }
    }

    public IEnumerator Outro()
    {
        // Stages a throne-room scene in which Tarraskyy appears, makes one scripted attack and
        // leaves. The current quest is then marked completed; no battle loop runs.
        string sheet = GameManager.Instance.currentCampaign.name;
        ScreenHelper.Instance.Trigger(PanelStates.Background);
        GameManager.Instance.ChangePlace("Place_ThroneRoom", true, false);

        yield return new WaitForSeconds(1f);

        List<Chat> introchat = new List<Chat>();
        // The master is enabled before the first batch of lines is queued.
        GameManager.Instance.IsMasterEnabled = true;

        introchat.Add(GameManager.Instance.GetChatEntry("C6MQ01_Battle_FollowUp2_CutScene_1", sheet, Speaker.Master));
        introchat.Add(GameManager.Instance.GetChatEntry("C6MQ01_Battle_FollowUp2_CutScene_2", sheet, Speaker.Master));

        ChatManager.Instance.AddChat(introchat);

        yield return new WaitForSeconds(0.5f);

        while (ChatManager.Instance.IsInChat)
            yield return 0;

        // Spawns Tarraskyy with the same pattern and placement as in Intro. The prefab instance is
        // destroyed, and the local variable is rebound to the managed monster at
        // GetAllMonsters(true)[0].
        Character tarraskyy = (Instantiate(Resources.Load("Tarraskyy")) as GameObject).GetComponent<Character>();
        tarraskyy.name = "Tarraskyy";
        UIPanel tarraskyyPanel = tarraskyy.gameObject.AddComponent<UIPanel>();
        tarraskyyPanel.depth = 2;
        GameManager.Instance.monsterManager.Reset();
        GameManager.Instance.monsterManager.AddMonster(tarraskyy);
        GameManager.Instance.monsterManager.UpdateAllPositions(true);
        Destroy(tarraskyy.gameObject);
        tarraskyy = GameManager.Instance.monsterManager.GetAllMonsters(true)[0];
        UISprite tarraskyySprite = tarraskyy.GetComponentInChildren<UISprite>();
        tarraskyySprite.transform.localPosition = Vector3.zero;
        tarraskyy.transform.position = new Vector3(0, NGUITools.GetWorldCorners(Camera.main)[1].y);
        tarraskyy.transform.localPosition += new Vector3(0, -tarraskyySprite.height);

        yield return new WaitForSeconds(1f);

        MasterManager.Instance.inBattleChat = true;

        introchat.Clear();
        introchat.Add(GameManager.Instance.GetChatEntry("C6MQ01_Battle_FollowUp2_CutScene_3", sheet, Speaker.Master));
        introchat.Add(GameManager.Instance.GetChatEntry("C6MQ01_Battle_FollowUp2_CutScene_4", sheet, Speaker.Monster));
        introchat.Add(GameManager.Instance.GetChatEntry("C6MQ01_Battle_FollowUp2_CutScene_5", sheet, Speaker.Master));
        introchat.Add(GameManager.Instance.GetChatEntry("C6MQ01_Battle_FollowUp2_CutScene_6", sheet, Speaker.Monster));

        ChatManager.Instance.AddChat(introchat);

        yield return new WaitForSeconds(0.5f);

        while (ChatManager.Instance.IsInChat)
            yield return 0;

        // The attack animation runs with a null target and is awaited. The hit sound and a red
        // floating "1" label at the world origin follow it.
        yield return StartCoroutine((tarraskyy as MonsterCharacter).PlayAttackAnimation(null, true, string.Empty));
        MediaLibrary.Instance.PlayCharacterHitSound();
        Helper.LabelEffect("1", Vector3.zero, 1.5f, new Vector3(0, 0.5f, 0), Color.red, false, null);

        introchat.Clear();
        introchat.Add(GameManager.Instance.GetChatEntry("C6MQ01_Battle_FollowUp2_CutScene_7", sheet, Speaker.Master));
        introchat.Add(GameManager.Instance.GetChatEntry("C6MQ01_Battle_FollowUp2_CutScene_8", sheet, Speaker.Monster));

        ChatManager.Instance.AddChat(introchat);

        yield return new WaitForSeconds(0.5f);

        while (ChatManager.Instance.IsInChat)
            yield return 0;

        introchat.Clear();
        // Removes Tarraskyy from the monster manager before the closing dialogue.
        GameManager.Instance.monsterManager.Reset();

        introchat.Add(GameManager.Instance.GetChatEntry("C6MQ01_Battle_FollowUp2_CutScene_9", sheet, Speaker.Master));
        introchat.Add(GameManager.Instance.GetChatEntry("C6MQ01_Battle_FollowUp2_CutScene_10", sheet, Speaker.Master));
        introchat.Add(GameManager.Instance.GetChatEntry("C6MQ01_Battle_FollowUp2_CutScene_11", sheet, Speaker.Player));
        introchat.Add(GameManager.Instance.GetChatEntry("C6MQ01_Battle_FollowUp2_CutScene_12", sheet, Speaker.Master));
        introchat.Add(GameManager.Instance.GetChatEntry("C6MQ01_Battle_FollowUp2_CutScene_13", sheet, Speaker.Player));

        ChatManager.Instance.AddChat(introchat);

        yield return new WaitForSeconds(0.5f);

        while (ChatManager.Instance.IsInChat)
            yield return 0;

        // The state is set to Completed first, so ShowChatAndUpdateQuestState runs with the quest
        // already completed.
        GameManager.Instance.CurrentQuest.questState = QuestState.Completed;
        GameManager.Instance.CurrentQuest.ShowChatAndUpdateQuestState();
    }

    public IEnumerator PKFight()
    {
        // Three pools of battle lines. Each entry is a one-line list that ShowBattleChat can take
        // directly. Knight lines are used in order from the front, while player and gangster lines
        // are drawn at random and removed so none repeats.
        List<List<Chat>> monsterAttackChat = new List<List<Chat>>();
        List<List<Chat>> playerAttackChat = new List<List<Chat>>();
        List<List<Chat>> gangsterAttackChat = new List<List<Chat>>();
        string sheet = GameManager.Instance.currentCampaign.name;

        // Setup waits until any open chat has ended and the panel state has reached Background.
        while (ChatManager.Instance.IsInChat)
            yield return null;

        while (ScreenHelper.Instance.CurrentPanelState != PanelStates.Background)
            yield return null;

        MediaLibrary.Instance.PlayMusic("music-battle-boss");
        GameManager.Instance.monsterManager.Reset();
        BattleManager.Instance.Initiative.Reset();

        List<Chat> chat = new List<Chat>(); //1-3
        Chat aux;
        // i runs 1 to 3, giving three knight lines; the two loops below run 1 to 4, giving four
        // player lines and four gangster lines.
        for (int i = 1; i < 4; i++)
        {
            chat = new List<Chat>();
            aux = GameManager.Instance.GetChatEntry("C3MQ07_Battle_Attack_Knight_" + i, sheet, Speaker.Monster1);
            chat.Add(aux);
            monsterAttackChat.Add(chat);
        }

        for (int i = 1; i < 5; i++)
        {
            chat = new List<Chat>();
            aux = GameManager.Instance.GetChatEntry("C3MQ07_Battle_Fight_Player_" + i, sheet, Speaker.Player);
            chat.Add(aux);
            playerAttackChat.Add(chat);
        }

        for (int i = 1; i < 5; i++)
        {
            chat = new List<Chat>();
            aux = GameManager.Instance.GetChatEntry("C3MQ07_Battle_Fight_Gangster_" + i, sheet, Speaker.Monster);
            chat.Add(aux);
            gangsterAttackChat.Add(chat);
        }

        GameManager.Instance.monsterManager.Reset();
        // The opponents come from the current quest's battle list.
        foreach (Character c in GameManager.Instance.CurrentQuest.battle)
            GameManager.Instance.monsterManager.AddMonster(c);

        MasterManager.Instance.runFromBattle = false;
        GameManager.Instance.monsterManager.UpdateDepths();

        // Clears the level-up notice and death mark on every party member before the fight starts.
        foreach (Character p in GameManager.Instance.players.Values)
        {
            p.levelUpNotice = false;
            p.HasDeathMark = false;
        }
        
        // Initiative is reset again once the monsters exist. Players are then added before
        // monsters, and Roll decides the turn order.
        BattleManager.Instance.Initiative.Reset();
        BattleManager.Instance.Initiative.AddCharacters(GameManager.Instance.players.Values);
        BattleManager.Instance.Initiative.AddCharacters(GameManager.Instance.monsterManager.GetAllMonsters(false));
        BattleManager.Instance.Initiative.Roll();
        ScreenHelper.Instance.Trigger(PanelStates.BattleMode);

        // Terrain effects are set up and awaited before slot depths and monster positions are
        // updated.
        yield return StartCoroutine(BattleManager.Instance.InitTerrainEffects(false));

        BattleManager.Instance.UpdateMonsterSlotDepths(true);
        GameManager.Instance.monsterManager.UpdateAllPositions(true);

        // Waits for the end of the frame so the layout changes above are applied before the HUDs
        // are initialised.
        yield return new WaitForEndOfFrame();
        yield return StartCoroutine(ScreenHelper.Instance.GetScreen<HUD>("Panel-HUD").InitHUDs());

        HUD battleHUD = ScreenHelper.Instance.GetScreen("Panel-HUD").GetComponent<HUD>();
        // These counters cap the battle lines at two player lines and two opponent lines per
        // round. They return to 0 whenever roundOver is reported.
        int countPlayer = 0;
        int countOpponent = 0;

        // Each pass plays one turn. The loop ends when either side has no one alive or
        // runFromBattle is true when the condition is checked.
        while (GameManager.Instance.monsterManager.MonstersAlive > 0 && GameManager.Instance.PlayersAlive() > 0 && !MasterManager.Instance.runFromBattle)
        {
            battleHUD.UpdateHUD();

            if (MasterManager.Instance.IsInBattleMode)
            {
                // Clears the UI selection before the next turn is handed out.
                UICamera.selectedObject = null;
                BattleManager.Instance.Initiative.NextTurn();
                battleHUD.GetComponent<HUD>().UpdateBattleHUDs();

                if (BattleManager.Instance.Initiative.roundOver)
                {
                    yield return StartCoroutine(BattleManager.Instance.ApplyAllTerrainEffects());
                    
                    countPlayer = 0;
                    countOpponent = 0;
                }

                if (BattleManager.Instance.Initiative.CharWithTurn.name == "PaperKnight_Level99")
                {
                    // The line's index is set to the knight's ChatIndex, so the balloon is tied to
                    // the knight's slot.
                    monsterAttackChat[0][0].index = (BattleManager.Instance.Initiative.CharWithTurn as MonsterCharacter).ChatIndex;
                    yield return StartCoroutine(BattleManager.Instance.ShowBattleChat(monsterAttackChat[0]));
                    monsterAttackChat.RemoveAt(0);

                    if (monsterAttackChat.Count == 2)
                    {
                        (BattleManager.Instance.Initiative.CharWithTurn as MonsterCharacter).cantusekill = true;
                    }
                    else if (monsterAttackChat.Count == 1)
                    {
                        (BattleManager.Instance.Initiative.CharWithTurn as MonsterCharacter).cantusekill = false;
                        (BattleManager.Instance.Initiative.CharWithTurn as MonsterCharacter).useskill = true;
                        (BattleManager.Instance.Initiative.CharWithTurn as MonsterCharacter).useSkillIndex = 0;
                    }
                    else if (monsterAttackChat.Count == 0)
                    {
                        (BattleManager.Instance.Initiative.CharWithTurn as MonsterCharacter).cantusekill = false;
                        (BattleManager.Instance.Initiative.CharWithTurn as MonsterCharacter).useskill = true;
                        (BattleManager.Instance.Initiative.CharWithTurn as MonsterCharacter).useSkillIndex = 1;
                        yield return new WaitForSeconds(DelayManager.Instance.CharacterPreActionDelay);
                        yield return StartCoroutine(BattleManager.Instance.Initiative.CharWithTurn.Action());
                        battleHUD.UpdateHUD();
                        GameManager.Instance.monsterManager.ResizeColliders();
                        yield return new WaitForSeconds(DelayManager.Instance.CharacterPostActionDelay);
                        break;
                    }
                }
                else if (BattleManager.Instance.Initiative.CharWithTurn.isPlayer)
                {
                    // Random.Range with int bounds excludes the upper bound, giving 0 to 99. The
                    // check "> 50" therefore passes for 49 of 100 values, and then only while
                    // fewer than two player lines have played this round and the pool is not
                    // empty.
                    if (Random.Range(0, 100) > 50 && countPlayer < 2 && playerAttackChat.Count > 0)
                    {
                        List<Chat> auxPlayer = playerAttackChat.GetRandomItem();
                        // Each chosen player line is indexed by the acting player's Position, so
                        // it appears at that character.
                        auxPlayer.ForEach(delegate (Chat c) { c.index = BattleManager.Instance.Initiative.CharWithTurn.Position; });
                        yield return StartCoroutine(BattleManager.Instance.ShowBattleChat(auxPlayer));
                        playerAttackChat.Remove(auxPlayer);
                        countPlayer++;
                    }
                }
                else
                {
                    if (Random.Range(0, 100) > 50 && countOpponent < 2 && gangsterAttackChat.Count > 0)
                    {
                        List<Chat> auxGangster = gangsterAttackChat.GetRandomItem();
                        // Gangster lines are indexed by the acting monster's ChatIndex instead of
                        // a player position.
                        auxGangster.ForEach(delegate (Chat c) { c.index = (BattleManager.Instance.Initiative.CharWithTurn as MonsterCharacter).ChatIndex; });
                        yield return StartCoroutine(BattleManager.Instance.ShowBattleChat(auxGangster));
                        gangsterAttackChat.Remove(auxGangster);
                        countOpponent++;
                    }
                }

                yield return new WaitForSeconds(DelayManager.Instance.CharacterPreActionDelay);
                // Ordinary turns, for players, gangsters, and the knight's first two turns, run
                // through PlayCharacterTurn between the shared pre-action and post-action delays.
                yield return StartCoroutine(BattleManager.Instance.Initiative.CharWithTurn.PlayCharacterTurn());
                battleHUD.UpdateHUD();
                GameManager.Instance.monsterManager.ResizeColliders();
                yield return new WaitForSeconds(DelayManager.Instance.CharacterPostActionDelay);
            }
            else
            {
                // If battle mode ends during the fight, the whole coroutine stops here, and the
                // scripted ending and quest completion below do not run.
                yield break;
            }

            if (MasterManager.Instance.runFromBattle)
            {
                MasterManager.Instance.runFromBattle = false;
            }
        }

        // Reached once the loop ends, including by the knight's third-turn break.
        List<Chat> introchat = new List<Chat>();
        introchat.Add(GameManager.Instance.GetChatEntry("C3MQ07_Battle_Middle_1", sheet, Speaker.Master));
        introchat.Add(GameManager.Instance.GetChatEntry("C3MQ07_Battle_Middle_2", sheet, Speaker.Master));
        introchat.Add(GameManager.Instance.GetChatEntry("C3MQ07_Battle_Middle_3", sheet, Speaker.NPCLeft, true));

        ChatManager.Instance.AddChat(introchat);

        yield return new WaitForSeconds(0.25f);

        while (ChatManager.Instance.IsInChat)
            yield return new WaitForSeconds(Time.deltaTime);

        // The terrain-effect prefab is instantiated and applied twice: once awaited and once in
        // the background.
        GameObject tempTerrainFX = (Instantiate(Resources.Load("Clash Of Editions")) as GameObject);
        tempTerrainFX.name = tempTerrainFX.name.Replace("(Clone)", string.Empty);
		// Enforces at least 1.5 s between the starts of the two applications. If the first takes
		// 0.9 s, remainder becomes 0.6 and the sequence waits that long; if it takes 2 s,
		// remainder is -0.5 and there is no wait.
		float remainder=1.5f;
		float startTime=Time.time;

        battleHUD.terrainEffectHud.AddEffect(tempTerrainFX.GetComponent<TerrainEffect>());
        yield return StartCoroutine(BattleManager.Instance.ApplyTerrainEffect(tempTerrainFX.GetComponent<TerrainEffect>(), true));
		
		remainder += startTime-Time.time;
		if(remainder>0)
            yield return new WaitForSeconds(remainder);
			
        // The second application is not awaited; the 0.25 s wait and the smoke effects below
        // overlap it.
        StartCoroutine(BattleManager.Instance.ApplyTerrainEffect(tempTerrainFX.GetComponent<TerrainEffect>(), true));

        yield return new WaitForSeconds(0.25f);
		
        // Every remaining monster gets a smokebomb effect, and the Reset a quarter second later
        // removes them all.
        GameManager.Instance.monsterManager.GetAllMonsters(false).ForEach(delegate (Character X) { X.CreateEffect("skill-fx/smokebomb"); });
        yield return new WaitForSeconds(0.25f);
        GameManager.Instance.monsterManager.Reset();
        battleHUD.HideMonsterHUDs();
        battleHUD.HidePlayerInitiatives();
        yield return new WaitForSeconds(1f);

		
        // Terrain HUD and character states are cleared and slot depths restored before the panels
        // go back to Background.
        battleHUD.terrainEffectHud.ClearAndHide();

        BattleManager.Instance.ClearCharHudAndStates();
        
        BattleManager.Instance.UpdateMonsterSlotDepths(false);
        ScreenHelper.Instance.Trigger(PanelStates.Background);
        battleHUD.UpdateHUD();

        introchat.Clear();
        introchat.Add(GameManager.Instance.GetChatEntry("C3MQ07_Battle_Middle_4", sheet, Speaker.NPCLeft, true));
        introchat.Add(GameManager.Instance.GetChatEntry("C3MQ07_Battle_Middle_5", sheet, Speaker.NPCLeft, true));

        ChatManager.Instance.AddChat(introchat);

        while (ChatManager.Instance.IsInChat)
            yield return null;

        // The quest is completed and delivered once the last lines are read, and the quest menu
        // opens.
        GameManager.Instance.CurrentQuest.QuestCompleteAndDelivered();
        ScreenHelper.Instance.Trigger(PanelStates.QuestMenu);
        yield return 0;
    }
	/// <summary>
	/// Runs a tutorial battle that the player may decline. If it is played, six combatants act in a
	/// fixed order with scripted targets and damage. Each player turn waits on TutorialTakeAction
	/// while a specific button is highlighted.
	/// </summary>
	public IEnumerator TutorialFight()
    {
        string sheet = GameManager.Instance.currentCampaign.name;

        // Waits for any open chat to close before the opening lines are queued.
        while (ChatManager.Instance.IsInChat)
            yield return null;

        List<Chat> introchat = new List<Chat>();

		introchat = new List<Chat>();
		introchat.Add(GameManager.Instance.GetChatEntry("Campaign01_Tutorial_1", sheet, Speaker.Monster1,true));
		introchat.Add(GameManager.Instance.GetChatEntry("Campaign01_Tutorial_2", sheet, Speaker.Monster2,true));
		introchat.Add(GameManager.Instance.GetChatEntry("Campaign01_Tutorial_3", sheet, Speaker.Player));
		
        ChatManager.Instance.AddChat(introchat);

        while (ChatManager.Instance.IsInChat)
            yield return 0;

        // The two choice labels are the Text of chat entries rather than full chat lines.
        List<string> balloonOptions = new List<string>();

        balloonOptions.Add(GameManager.Instance.GetChatEntry("Campaign01_Tutorial_Option_1", sheet, Speaker.Player).Text);
        balloonOptions.Add(GameManager.Instance.GetChatEntry("Campaign01_Tutorial_Option_2", sheet, Speaker.Player).Text);

        ChatBalloonOption chatballoon = ChatBalloonOption.Create(balloonOptions, true);

        // _selection stays -1 until a choice is made. Choice 0 plays the tutorial, and any other
        // choice takes the skip branch.
        while (chatballoon._selection == -1)
            yield return 0;

        if (chatballoon._selection == 0)
        {
			Destroy (chatballoon.gameObject);
		}	
		else
		{
			// Skip path: one master line plays, the quest is completed and delivered, and
			// TutorialShown is set. HasShownTutorial is set only at the end of a full run.
			Destroy (chatballoon.gameObject);

            introchat.Clear();
            introchat.Add(GameManager.Instance.GetChatEntry("Campaign01_Tutorial_Skip", sheet, Speaker.Master));

            ChatManager.Instance.AddChat(introchat);

            while (ChatManager.Instance.IsInChat)
                yield return 0;

            GameManager.Instance.CurrentQuest.QuestCompleteAndDelivered();
            ScreenHelper.Instance.Trigger(PanelStates.QuestMenu);
            SaveManager.Instance.TutorialShown = true;
            yield break;
        }

        MediaLibrary.Instance.PlayMusic("music-battle-easy");
        GameManager.Instance.monsterManager.Reset();
        BattleManager.Instance.Initiative.Reset();
        GameManager.Instance.monsterManager.Reset();
        // Four tutorial gangster monsters are added to a monster manager that has just been reset.
        GameManager.Instance.monsterManager.AddMonster(GameLibrary.Instance.GetMonster("PaperGanster1_Tutorial"));
        GameManager.Instance.monsterManager.AddMonster(GameLibrary.Instance.GetMonster("PaperGanster2_Tutorial"));
        GameManager.Instance.monsterManager.AddMonster(GameLibrary.Instance.GetMonster("PaperGanster3_Tutorial"));
        GameManager.Instance.monsterManager.AddMonster(GameLibrary.Instance.GetMonster("PaperGanster4_Tutorial"));
        MasterManager.Instance.runFromBattle = false;
        GameManager.Instance.monsterManager.UpdateDepths();

        foreach (Character p in GameManager.Instance.players.Values)
        {
            p.levelUpNotice = false;
            p.HasDeathMark = false;
        }

        HUD hud = ScreenHelper.Instance.GetScreen<HUD>("Panel-HUD");
        // Needs at least two players. Index 0 of the initiative ordering becomes fastPlayer and
        // index 1 becomes slowPlayer.
        Character fastPlayer = GameManager.Instance.GetPlayersByInitiative()[0];
        Character slowPlayer = GameManager.Instance.GetPlayersByInitiative()[1];
        BattleManager.Instance.Initiative.Reset();
        // Fixed order with no Roll: slot 1, fastPlayer, slot 2, slowPlayer, slot 3, slot 4. The
        // steps below cast the turn holder to MonsterCharacter or drive a player action at fixed
        // points, so reordering these calls desynchronises the script.
        BattleManager.Instance.Initiative.AddCharacter(GameManager.Instance.monsterManager.GetMonster(MonsterManager.FirstSlot));
        BattleManager.Instance.Initiative.AddCharacter(fastPlayer);
        BattleManager.Instance.Initiative.AddCharacter(GameManager.Instance.monsterManager.GetMonster(MonsterManager.SecondSlot));
        BattleManager.Instance.Initiative.AddCharacter(slowPlayer);
        BattleManager.Instance.Initiative.AddCharacter(GameManager.Instance.monsterManager.GetMonster(MonsterManager.ThirdSlot));
        BattleManager.Instance.Initiative.AddCharacter(GameManager.Instance.monsterManager.GetMonster(MonsterManager.FourthSlot));
        ScreenHelper.Instance.Trigger(PanelStates.BattleMode);

        BattleManager.Instance.UpdateMonsterSlotDepths(true);
        GameManager.Instance.monsterManager.UpdateAllPositions(false);
        HUD battleHUD = ScreenHelper.Instance.GetScreen<HUD>("Panel-HUD").GetComponent<HUD>();
        yield return new WaitForEndOfFrame();
        hud.UpdateHUD();
        yield return StartCoroutine(hud.InitHUDs());

        BattleManager.Instance.Initiative.NextTurn();
        // After the first NextTurn the player battle, target and item panels are hidden. Player
        // turns are then driven by the scripted TutorialTakeAction calls below.
        ScreenHelper.Instance.GetScreen("Panel-PlayerBattle").SetActive(false);
        ScreenHelper.Instance.GetScreen("Panel-PlayerChooseTarget").SetActive(false);
        ScreenHelper.Instance.GetScreen("Panel-PlayerUseItem").SetActive(false);
        

		// Monster graphics are darkened for the start of the scripted fight.
		GameManager.Instance.monsterManager.SetMonsterGraphicsDarkening(true);
		
		yield return new WaitForSeconds(0.4f);

		MasterManager.Instance.inBattleChat = true;
		introchat.Clear();
		introchat.Add(GameManager.Instance.GetChatEntry("Campaign01_Tutorial_4", sheet, Speaker.Monster1));

		ChatManager.Instance.AddChat(introchat);
		while (ChatManager.Instance.IsInChat)
			yield return 0;
		MasterManager.Instance.inBattleChat = false;

		// The first turn holder attacks fastPlayer for 4 damage in cinematic mode.
		yield return StartCoroutine((BattleManager.Instance.Initiative.CharWithTurn as MonsterCharacter).TutorialActionAttack(fastPlayer, 4, cinematicMode:true));

		battleHUD.HideInitiative(BattleManager.Instance.Initiative.CharWithTurn.Position, BattleManager.Instance.Initiative.CharWithTurn.isPlayer);

		MasterManager.Instance.inBattleChat = true;
		introchat.Clear();
		introchat.Add(GameManager.Instance.GetChatEntry("Campaign01_Tutorial_5", sheet, Speaker.Monster2));

		ChatManager.Instance.AddChat(introchat);

        // A poison highlight runs in the background while this line is shown.
        StartCoroutine(GameManager.Instance.HighlightPoison());

        while (ChatManager.Instance.IsInChat)
			yield return 0;
		
        StopCoroutine(GameManager.Instance.HighlightPoison());
        MasterManager.Instance.inBattleChat = false;

		BattleManager.Instance.Initiative.NextTurn();
		battleHUD.GetComponent<HUD>().UpdateBattleHUDs();

		// fastPlayer's turn: rolls first, then two lines, then TutorialTakeAction runs while the
		// attack button is highlighted. The handle is kept so that exact highlight can be stopped
		// afterwards.
		yield return StartCoroutine(BattleManager.Instance.Initiative.CharWithTurn.TutorialTakeActionRolls(true));
        yield return new WaitForSeconds(0.25f);

		MasterManager.Instance.inBattleChat = true;
		introchat.Clear();
		introchat.Add(GameManager.Instance.GetChatEntry("Campaign01_Tutorial_6", sheet, Speaker.Player1, false, true));
		introchat.Add(GameManager.Instance.GetChatEntry("Campaign01_Tutorial_7", sheet, Speaker.Monster1));

		ChatManager.Instance.AddChat(introchat);
		while (ChatManager.Instance.IsInChat)
			yield return 0;
		MasterManager.Instance.inBattleChat = false;


        battleHUD.PlayInitiative(BattleManager.Instance.Initiative.CharWithTurn.Position, BattleManager.Instance.Initiative.CharWithTurn.isPlayer);
        IEnumerator tutorialHighlight = GameManager.Instance.HighlightAttack();
        StartCoroutine(tutorialHighlight);
        yield return StartCoroutine(BattleManager.Instance.Initiative.CharWithTurn.TutorialTakeAction());
        StopCoroutine(tutorialHighlight);
        // Removes the tutorial button highlights left after the player's action.
        GameManager.Instance.DestroyTutorialButtonHighlights();
        battleHUD.HideInitiative(BattleManager.Instance.Initiative.CharWithTurn.Position, BattleManager.Instance.Initiative.CharWithTurn.isPlayer);

		BattleManager.Instance.Initiative.NextTurn();
		battleHUD.GetComponent<HUD>().UpdateBattleHUDs();

		MasterManager.Instance.inBattleChat = true;
		introchat.Clear();
		introchat.Add(GameManager.Instance.GetChatEntry("Campaign01_Tutorial_8", sheet, Speaker.Monster2));

		ChatManager.Instance.AddChat(introchat);
		while (ChatManager.Instance.IsInChat)
			yield return 0;
		MasterManager.Instance.inBattleChat = false;

		yield return new WaitForSeconds(0.25f);

		MasterManager.Instance.inBattleChat = true;
		introchat.Clear();
		introchat.Add(GameManager.Instance.GetChatEntry("Campaign01_Tutorial_9", sheet, Speaker.Monster2));

		ChatManager.Instance.AddChat(introchat);
		while (ChatManager.Instance.IsInChat)
			yield return 0;
		MasterManager.Instance.inBattleChat = false;

		// The next monster attacks the first player in the threat ordering with its
		// GetRandomAttackValue. target is kept so the following line can be tied to that player's
		// Position.
		MonsterCharacter monster = BattleManager.Instance.Initiative.CharWithTurn as MonsterCharacter;
		Character target = GameManager.Instance.GetPlayersByThreat()[0];
		int damage = monster.GetRandomAttackValue;
        yield return StartCoroutine(monster.TutorialActionAttack(target, damage));

		battleHUD.HideInitiative(BattleManager.Instance.Initiative.CharWithTurn.Position, BattleManager.Instance.Initiative.CharWithTurn.isPlayer);

		BattleManager.Instance.Initiative.NextTurn();
		battleHUD.GetComponent<HUD>().UpdateBattleHUDs();

		MasterManager.Instance.inBattleChat = true;
		introchat.Clear();
		introchat.Add(GameManager.Instance.GetChatEntry("Campaign01_Tutorial_10", sheet, Speaker.Player, false, false, target.Position));
		introchat.Add(GameManager.Instance.GetChatEntry("Campaign01_Tutorial_11", sheet, Speaker.Monster2));

		ChatManager.Instance.AddChat(introchat);
		while (ChatManager.Instance.IsInChat)
			yield return 0;
		MasterManager.Instance.inBattleChat = false;

		// One Carrot is added before the next player turn, so the consumable highlight has an item
		// to point at.
		GameManager.Instance.AddItemToInventory (GameLibrary.Instance.GetItem("Carrot"), 1);
		
		
		battleHUD.PlayInitiative(BattleManager.Instance.Initiative.CharWithTurn.Position, BattleManager.Instance.Initiative.CharWithTurn.isPlayer);
		yield return StartCoroutine(BattleManager.Instance.Initiative.CharWithTurn.TutorialTakeActionRolls(true));
		
		// The consumable highlight runs while the player takes the scripted action.
		StartCoroutine(GameManager.Instance.HighlightConsumable());
		yield return StartCoroutine(BattleManager.Instance.Initiative.CharWithTurn.TutorialTakeAction());
		StopCoroutine(GameManager.Instance.HighlightConsumable());
		GameManager.Instance.DestroyTutorialButtonHighlights();
		
		battleHUD.HideInitiative(BattleManager.Instance.Initiative.CharWithTurn.Position, BattleManager.Instance.Initiative.CharWithTurn.isPlayer);



		BattleManager.Instance.Initiative.NextTurn();
		battleHUD.GetComponent<HUD>().UpdateBattleHUDs();

		battleHUD.PlayInitiative(BattleManager.Instance.Initiative.CharWithTurn.Position, BattleManager.Instance.Initiative.CharWithTurn.isPlayer);
		monster = BattleManager.Instance.Initiative.CharWithTurn as MonsterCharacter;
		// This monster and the next two each deal exactly 2 damage to whichever player has the
		// highest HP at the moment of their attack.
		target = GameManager.Instance.GetPlayerWithHighestHP();
		damage = 2;
        yield return StartCoroutine(monster.TutorialActionAttack(target, damage));

		battleHUD.HideInitiative(BattleManager.Instance.Initiative.CharWithTurn.Position, BattleManager.Instance.Initiative.CharWithTurn.isPlayer);

		BattleManager.Instance.Initiative.NextTurn();
		battleHUD.GetComponent<HUD>().UpdateBattleHUDs();

		battleHUD.PlayInitiative(BattleManager.Instance.Initiative.CharWithTurn.Position, BattleManager.Instance.Initiative.CharWithTurn.isPlayer);
		monster = BattleManager.Instance.Initiative.CharWithTurn as MonsterCharacter;
		target = GameManager.Instance.GetPlayerWithHighestHP();
		damage = 2;
        yield return StartCoroutine(monster.TutorialActionAttack(target, damage));

		battleHUD.HideInitiative(BattleManager.Instance.Initiative.CharWithTurn.Position, BattleManager.Instance.Initiative.CharWithTurn.isPlayer);

		BattleManager.Instance.Initiative.NextTurn();
		battleHUD.GetComponent<HUD>().UpdateBattleHUDs();

		battleHUD.PlayInitiative(BattleManager.Instance.Initiative.CharWithTurn.Position, BattleManager.Instance.Initiative.CharWithTurn.isPlayer);
		monster = BattleManager.Instance.Initiative.CharWithTurn as MonsterCharacter;
		target = GameManager.Instance.GetPlayerWithHighestHP();
		damage = 2;
        yield return StartCoroutine(monster.TutorialActionAttack(target, damage));

		battleHUD.HideInitiative(BattleManager.Instance.Initiative.CharWithTurn.Position, BattleManager.Instance.Initiative.CharWithTurn.isPlayer);

		BattleManager.Instance.Initiative.NextTurn();
		battleHUD.GetComponent<HUD>().UpdateBattleHUDs();

		battleHUD.PlayInitiative(BattleManager.Instance.Initiative.CharWithTurn.Position, BattleManager.Instance.Initiative.CharWithTurn.isPlayer);
		// The last player turn rolls and acts with no highlight coroutine; the
		// DestroyTutorialButtonHighlights call after it still clears any left over.
		yield return StartCoroutine(BattleManager.Instance.Initiative.CharWithTurn.TutorialTakeActionRolls(true));

		yield return StartCoroutine(BattleManager.Instance.Initiative.CharWithTurn.TutorialTakeAction());

		GameManager.Instance.DestroyTutorialButtonHighlights();

		battleHUD.HideInitiative(BattleManager.Instance.Initiative.CharWithTurn.Position, BattleManager.Instance.Initiative.CharWithTurn.isPlayer);

		battleHUD.GetComponent<HUD>().UpdateBattleHUDs();

		MasterManager.Instance.inBattleChat = true;
		introchat.Clear();
		introchat.Add(GameManager.Instance.GetChatEntry("Campaign01_Tutorial_12", sheet, Speaker.Monster1));
		introchat.Add(GameManager.Instance.GetChatEntry("Campaign01_Tutorial_13", sheet, Speaker.Monster2));
		introchat.Add(GameManager.Instance.GetChatEntry("Campaign01_Tutorial_14", sheet, Speaker.Monster3));
		introchat.Add(GameManager.Instance.GetChatEntry("Campaign01_Tutorial_15", sheet, Speaker.Monster4));
		ChatManager.Instance.AddChat(introchat);
		while (ChatManager.Instance.IsInChat)
			yield return 0;
		MasterManager.Instance.inBattleChat = false;
		// Same double application of the terrain effect as in PKFight. The icon's colliders are
		// switched off until the master's closing line has been read.
		GameObject tempTerrainFX = Instantiate(Resources.Load("Clash Of Editions")) as GameObject;
		tempTerrainFX.name = tempTerrainFX.name.Replace("(Clone)", string.Empty);
		float remainder=1.5f;
		float startTime = Time.time;
		hud.terrainEffectHud.SetIconCollidersActive(false);
		hud.terrainEffectHud.AddEffect(tempTerrainFX.GetComponent<TerrainEffect>());
		yield return StartCoroutine(BattleManager.Instance.ApplyTerrainEffect(tempTerrainFX.GetComponent<TerrainEffect>(), true));

		// The same minimum 1.5 s gap as in PKFight: with 1.1 s elapsed the sequence waits 0.4 s,
		// and with 1.5 s or more it does not wait.
		remainder -= Time.time - startTime;
		if(remainder > 0) yield return new WaitForSeconds(remainder); 

		StartCoroutine(BattleManager.Instance.ApplyTerrainEffect(tempTerrainFX.GetComponent<TerrainEffect>(), true));

		yield return new WaitForSeconds(0.5f);

		GameManager.Instance.monsterManager.GetAllMonsters(false).ForEach(delegate (Character X) { X.CreateEffect("skill-fx/smokebomb"); });
		yield return new WaitForSeconds(0.25f);

		GameManager.Instance.monsterManager.Reset();
		hud.HideMonsterHUDs();
		hud.HidePlayerInitiatives();
		yield return new WaitForSeconds(0.75f);

		introchat.Clear();
		introchat.Add(GameManager.Instance.GetChatEntry("Campaign01_Tutorial_16", sheet, Speaker.Master));

		ChatManager.Instance.AddChat(introchat);
		while (ChatManager.Instance.IsInChat)
			yield return 0;

		// The icon's colliders are re-enabled and its description opened. After 0.25 s the
		// sequence waits until the player closes it.
		hud.terrainEffectHud.SetIconCollidersActive(true);
		hud.terrainEffectHud.ShowDescription(tempTerrainFX.GetComponent<TerrainEffect>().EffectName, tempTerrainFX.GetComponent<TerrainEffect>().EffectDescription);
		yield return new WaitForSeconds(0.25f);

		while (hud.terrainEffectHud.isDescriptionOpen)
			yield return null;

		BattleManager.Instance.ClearCharHudAndStates();

		hud.terrainEffectHud.ClearAndHide();
		
		ScreenHelper.Instance.Trigger(PanelStates.Background);

		introchat.Clear();
		introchat.Add(GameManager.Instance.GetChatEntry("Campaign01_Tutorial_17", sheet, Speaker.Player));

		ChatManager.Instance.AddChat(introchat);
		while (ChatManager.Instance.IsInChat)
			yield return 0;
		BattleManager.Instance.UpdateMonsterSlotDepths(false);

		GameManager.Instance.CurrentQuest.QuestCompleteAndDelivered();
		ScreenHelper.Instance.Trigger(PanelStates.QuestMenu);

        // Both tutorial flags are set only on a full run.
        SaveManager.Instance.TutorialShown = true;
        SaveManager.Instance.HasShownTutorial = true;
        hud.UpdateHUD();
		yield return null;
    }

    public IEnumerator ParadoxLogIn()
    {
        // Offers a sign-in choice. Declining, or a failed or cancelled login, goes to
        // CancelAccountAntQuest. An account already set, or a successful login, goes to
        // GiveReward.
        string sheet = GameManager.Instance.currentCampaign.name;

        List<string> balloonOptions = new List<string>();

        // These option labels come straight from Language.Get instead of chat entries.
        balloonOptions.Add(Language.Get("C1SQ06_Sign_Option_1", sheet));
        balloonOptions.Add(Language.Get("C1SQ06_Sign_Option_2", sheet));

        ChatBalloonOption chatballoon = ChatBalloonOption.Create(balloonOptions, true);
        // Waits 0.15 s after creating the balloon before its selection is polled.
        yield return new WaitForSeconds(0.15f);

        while (chatballoon._selection == -1)
            yield return 0;

        List<Chat> introchat = new List<Chat>();
        GameManager.Instance.IsMasterEnabled = true;

        // Option 1 declines. The helper destroys the balloon itself, which is why the Destroy
        // below comes only after this branch.
        if (chatballoon._selection == 1)
        {
            yield return StartCoroutine(CancelAccountAntQuest(chatballoon, introchat, sheet));
            yield break;
        }

        Destroy(chatballoon.gameObject);

        // If an account is already set, the reward is given without opening the popup.
        if (SaveManager.Instance.SharedSave.ParadoxAccount.AccountSet)
        {
            yield return StartCoroutine(GiveReward(introchat, sheet));
            yield break;
        }

        introchat.Clear();
        introchat.Add(GameManager.Instance.GetChatEntry("C1SQ06_Sign_Option_1_Initial_1", sheet, Speaker.Master));

        ChatManager.Instance.AddChat(introchat);

        yield return new WaitForSeconds(0.5f);

        while (ChatManager.Instance.IsInChat)
            yield return 0;

        balloonOptions.Clear();

        balloonOptions.Add(Language.Get("C1SQ06_Sign_Option_1_Option_1", sheet));
        balloonOptions.Add(Language.Get("C1SQ06_Sign_Option_1_Option_2", sheet));

        chatballoon = ChatBalloonOption.Create(balloonOptions, true);
        yield return new WaitForSeconds(0.15f);

        while (chatballoon._selection == -1)
            yield return 0;
        bool loggedIn = false;
        // Any choice other than 1 opens the popup as is; choice 1 opens it and calls
        // RegisterPressed on it.
        if (chatballoon._selection != 1)
        {
            ParadoxLoginPopup popup = JalririaExtensions.Instantiate<ParadoxLoginPopup>(GameLibrary.Instance.paradoxLoginPopupPrefab, ScreenHelper.Instance.transform, Vector3.zero);
            // The nullable flag stays null until the popup calls completeDel, and the loop yields
            // frames until that happens. The true or false result then decides between reward and
            // cancel.
            bool? success = null;
            popup.completeDel = delegate (bool X) { success = X; };
            while (success == null) { yield return null; }
            loggedIn = (bool)success;
        }
        else
        {
            ParadoxLoginPopup popup = JalririaExtensions.Instantiate<ParadoxLoginPopup>(GameLibrary.Instance.paradoxLoginPopupPrefab, ScreenHelper.Instance.transform, Vector3.zero);
            bool? success = null;
            popup.completeDel = delegate (bool X) { success = X; };
            popup.RegisterPressed();
            while (success == null) { yield return null; }
            loggedIn = (bool)success;
        }
        

		Destroy(chatballoon.gameObject);

        // A false result leads to the same cancel path as declining at the first prompt.
        if(!loggedIn) 
        {
            yield return StartCoroutine(CancelAccountAntQuest(chatballoon, introchat, sheet));
            yield break;
        }
        
        yield return StartCoroutine(GiveReward(introchat, sheet));
    }

    /// <summary>
    /// Destroys the balloon and plays a closing NPC line. The quest is then set back to Accepted
    /// and UpdateQuestState is started as a coroutine.
    /// </summary>
    private IEnumerator CancelAccountAntQuest(ChatBalloonOption chatballoon, List<Chat> introchat, string sheet)
    {
        Destroy(chatballoon.gameObject);
        introchat.Clear();
        introchat.Add(GameManager.Instance.GetChatEntry("C1SQ06_Sign_Option_2_End_1", sheet, Speaker.NPCLeft, true));

        ChatManager.Instance.AddChat(introchat);

        yield return new WaitForSeconds(0.5f);

        while (ChatManager.Instance.IsInChat)
            yield return 0;

        GameManager.Instance.CurrentQuest.questState = QuestState.Accepted;
        StartCoroutine(GameManager.Instance.CurrentQuest.UpdateQuestState());
    }

    /// <summary>
    /// Plays the reward line, then completes and delivers the current quest and calls
    /// UpdateQuestState.
    /// </summary>
    private IEnumerator GiveReward(List<Chat> introchat, string sheet)
    {
        introchat.Clear();
        introchat.Add(GameManager.Instance.GetChatEntry("C1SQ06_Sign_Option_1_End_1", sheet, Speaker.NPCLeft, true));

        ChatManager.Instance.AddChat(introchat);

        yield return new WaitForSeconds(0.5f);

        while (ChatManager.Instance.IsInChat)
            yield return 0;

        GameManager.Instance.CurrentQuest.QuestCompleteAndDelivered();
        GameManager.Instance.CurrentQuest.UpdateQuestState();
    }


    /// <summary>
    /// Waits one frame first. If a listener handle exists and the expansion is now unlocked, the
    /// quest completes and the handle is cleared. If the expansion is still locked, a listener
    /// starts and then the GetGold panel opens; starting the listener first means it is already
    /// waiting when that panel appears. If the expansion was already unlocked with no handle, the
    /// quest completes straight away.
    /// </summary>
    public IEnumerator UnlockExpansion1()
    {
        yield return null;


        if (_waitForExpansionUnlock != null && GameManager.Instance.IsExpansion1Unlocked)
        {
            GameManager.Instance.CurrentQuest.QuestCompleteAndDelivered();
            GameManager.Instance.CurrentQuest.UpdateQuestState();
            _waitForExpansionUnlock = null;
            yield break;
        }

        if (!GameManager.Instance.IsExpansion1Unlocked)
        {
            _waitForExpansionUnlock = ListenForPurchase(1);
            StartCoroutine(_waitForExpansionUnlock);
            ScreenHelper.Instance.Trigger(PanelStates.GetGold);
        }
        else
        {
            GameManager.Instance.CurrentQuest.QuestCompleteAndDelivered();
            GameManager.Instance.CurrentQuest.UpdateQuestState();
        }
    }

    /// <summary>
    /// Same steps as UnlockExpansion1, checking IsExpansion2Unlocked and listening for purchase 2.
    /// </summary>
    public IEnumerator UnlockExpansion2()
    {
        yield return null;

        if (_waitForExpansionUnlock != null && GameManager.Instance.IsExpansion2Unlocked)
        {
            GameManager.Instance.CurrentQuest.QuestCompleteAndDelivered();
            GameManager.Instance.CurrentQuest.UpdateQuestState();
            _waitForExpansionUnlock = null;
            yield break;
        }

        if (!GameManager.Instance.IsExpansion2Unlocked)
        {
            _waitForExpansionUnlock = ListenForPurchase(2);
            StartCoroutine(_waitForExpansionUnlock);
            ScreenHelper.Instance.Trigger(PanelStates.GetGold);
        }
        else
        {
            GameManager.Instance.CurrentQuest.QuestCompleteAndDelivered();
            GameManager.Instance.CurrentQuest.UpdateQuestState();
        }
    }

    /// <summary>
    /// Same steps as UnlockExpansion1, checking IsExpansion3Unlocked and listening for purchase 3.
    /// </summary>
    public IEnumerator UnlockExpansion3()
    {
        yield return null;

        if (_waitForExpansionUnlock != null && GameManager.Instance.IsExpansion3Unlocked)
        {
            GameManager.Instance.CurrentQuest.QuestCompleteAndDelivered();
            GameManager.Instance.CurrentQuest.UpdateQuestState();
            _waitForExpansionUnlock = null;
            yield break;
        }

        if (!GameManager.Instance.IsExpansion3Unlocked)
        {
            _waitForExpansionUnlock = ListenForPurchase(3);
            StartCoroutine(_waitForExpansionUnlock);
            ScreenHelper.Instance.Trigger(PanelStates.GetGold);
        }
        else
        {
            GameManager.Instance.CurrentQuest.QuestCompleteAndDelivered();
            GameManager.Instance.CurrentQuest.UpdateQuestState();
        }
    }


    /// <summary>
    /// Listens for a unlock purchase and gives reward
    /// </summary>
    private IEnumerator ListenForPurchase(int expansionID)
    {
        // Three waits in order: until GetGold opens, until it is left, and until DungeonMasterMenu
        // is showing. The unlock check below therefore runs only after the player is back at that
        // menu.
        while (ScreenHelper.Instance.CurrentPanelState != PanelStates.GetGold)
            yield return null;

        while (ScreenHelper.Instance.CurrentPanelState == PanelStates.GetGold)
            yield return null;

        while (ScreenHelper.Instance.CurrentPanelState != PanelStates.DungeonMasterMenu)
            yield return null;

        // For ids 1 to 3 the matching unlock flag decides the outcome: still locked sets the quest
        // back to Accepted, and unlocked completes and delivers it. Any other id changes nothing
        // and only clears the handle.
        if (expansionID == 1)
        {
            if (!GameManager.Instance.IsExpansion1Unlocked)
            {
                GameManager.Instance.CurrentQuest.questState = QuestState.Accepted;
                GameManager.Instance.CurrentQuest.UpdateQuestState();
            }
            else
            {
                GameManager.Instance.CurrentQuest.QuestCompleteAndDelivered();
                GameManager.Instance.CurrentQuest.UpdateQuestState();
            }
        }
        else if (expansionID == 2)
        {
            if (!GameManager.Instance.IsExpansion2Unlocked)
            {
                GameManager.Instance.CurrentQuest.questState = QuestState.Accepted;
                GameManager.Instance.CurrentQuest.UpdateQuestState();
            }
            else
            {
                GameManager.Instance.CurrentQuest.QuestCompleteAndDelivered();
                GameManager.Instance.CurrentQuest.UpdateQuestState();
            }
        }
        else if (expansionID == 3)
        {
            if (!GameManager.Instance.IsExpansion3Unlocked)
            {
                GameManager.Instance.CurrentQuest.questState = QuestState.Accepted;
                GameManager.Instance.CurrentQuest.UpdateQuestState();
            }
            else
            {
                GameManager.Instance.CurrentQuest.QuestCompleteAndDelivered();
                GameManager.Instance.CurrentQuest.UpdateQuestState();
            }
        }

        // Clearing the handle lets the next UnlockExpansion call treat the purchase as settled.
        _waitForExpansionUnlock = null;
    }
}
