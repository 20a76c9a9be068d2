/*
 * Loads every chat line per category from the "Chat" language sheet at Start, then shows lines one
 * balloon at a time. RandomChat and ShowRandomChat show single lines through InstantiateBaloonPub.
 * AddChat queues a scripted conversation that ShowChat plays line by line through ShowChatBalloon.
 * Conversation lines wait for GoToNextChat, and their count in _callbackTime decides when the
 * callback object (a Quest, SecretEncounter, Dungeon or BattleManager holder) hears that the
 * conversation ended. The current balloon, the queue and IsInChat are shared by these coroutines
 * and keep them from overlapping, and IsInChat also drives MasterManager.IsAvailable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ChatManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake by the last instance to wake, and read through Instance.
    /// </summary>
    static ChatManager _instance;

    /// <summary>
    /// Category to every line found for it in the language sheet. It is built in CreateChatMap, so
    /// it is null before Start runs.
    /// </summary>
    public Dictionary<ChatCategory, List<Chat>> chatMap;

    ChatBalloon _currentChatBalloon;
    /// <summary>
    /// Lines of the conversation started by AddChat. ShowChat drains it, and RandomChat checks it
    /// so the same text is not queued twice.
    /// </summary>
    Queue<Chat> _chatQueue;
    /// <summary>
    /// Holder of the component that is told when the current conversation's last callback line is
    /// done.
    /// </summary>
    GameObject _callbackObj;
    /// <summary>
    /// Conversations added while an earlier one still had lines to show, with their callback
    /// objects and line counts; each takes over when the one before it reaches zero.
    /// </summary>
    Queue<KeyValuePair<GameObject, int>> _nextCallbacks = new Queue<KeyValuePair<GameObject, int>>();
    /// <summary>
    /// Set by GoToNextChat. Each balloon clears it before waiting, so only a press made while that
    /// balloon is up ends it.
    /// </summary>
    bool _goToNextChat;
    bool _inChat;
    public event Action<int> ChatUpdated = (a) => { };
    /// <summary>
    /// Position of the player whose balloon was placed last, so that random picks can skip them.
    /// </summary>
    int _lastPlayerThatTalked = 0;
    /// <summary>
    /// Callback lines left in the current conversation. ShowChatBalloon counts it down and notifies
    /// the callback object at zero.
    /// </summary>
    private int _callbackTime;

    /// <summary>
    /// Compares by reference, since Chat does not override Equals, so a clone of a queued line is
    /// not found. The queue exists only after Start.
    /// </summary>
    public bool HasChat(List<Chat> temp)
    {
        foreach (Chat chat in temp)
        {
            if (_chatQueue.Contains(chat) == true)
            {
                return true;
            }
        }
        return false;
    }

    [HideInInspector]
    public List<string> usedChatsInCurrentScene;

    public static ChatManager Instance
    {
        get
        {
            return _instance;
        }
    }

    public bool IsInChat
    {
        get
        {
            return _inChat;
        }
        // Writing it also sets MasterManager.IsAvailable to the opposite value, so the master is
        // unavailable while a conversation runs.
        private set 
        { 
            _inChat = value; 
            MasterManager.Instance.IsAvailable = !value; 
        }
    }

    void Awake()
    {
        _instance = this;
    }

    void AddNewChatMap(ChatCategory category)
    {
        chatMap.Add(category, new List<Chat>());
    }

    void Start()
    {
        CreateChatMap();
    }

    void CreateChatMap()
    {
        // The queue is created here as well, so AddChat, HasChat and RandomChat need Start to have
        // run.
        _chatQueue = new Queue<Chat>();
        chatMap = new Dictionary<ChatCategory, List<Chat>>();

        AddNewChatMap(ChatCategory.BattleEnded);
        AddNewChatMap(ChatCategory.BattleIsHard);
        AddNewChatMap(ChatCategory.BattlePeaceOfCake);
        AddNewChatMap(ChatCategory.Critical);
        AddNewChatMap(ChatCategory.HPLow);
        AddNewChatMap(ChatCategory.LevelUp);
        AddNewChatMap(ChatCategory.NewPlace);
        AddNewChatMap(ChatCategory.OldPlace);
        AddNewChatMap(ChatCategory.TooRested);
        AddNewChatMap(ChatCategory.TooTired);
        AddNewChatMap(ChatCategory.DungeonTrap);
        AddNewChatMap(ChatCategory.DungeonTrapFire);
        AddNewChatMap(ChatCategory.DungeonTrapPoison);
        AddNewChatMap(ChatCategory.DungeonTrapDisarm);
        AddNewChatMap(ChatCategory.DungeonTreasure);
        AddNewChatMap(ChatCategory.DungeonMonster);
        AddNewChatMap(ChatCategory.DungeonMonsterElite);
        AddNewChatMap(ChatCategory.DungeonBoss);
        AddNewChatMap(ChatCategory.DungeonKey);
        AddNewChatMap(ChatCategory.DungeonVendor);
        AddNewChatMap(ChatCategory.DungeonHeal);
        AddNewChatMap(ChatCategory.DungeonSuccess);
        AddNewChatMap(ChatCategory.DungeonFailure);
        AddNewChatMap(ChatCategory.BuyGold);
        AddNewChatMap(ChatCategory.DeletePlayer);
        AddNewChatMap(ChatCategory.TableChangedPosition);
        AddNewChatMap(ChatCategory.TablePlayersModified);
        AddNewChatMap(ChatCategory.ExitEnchanterAfterBuying);
        AddNewChatMap(ChatCategory.Master_Cientist);
        AddNewChatMap(ChatCategory.Master_ComicsGuy);
        AddNewChatMap(ChatCategory.Master_Dungeon);
        AddNewChatMap(ChatCategory.Master_KarateRat);
        AddNewChatMap(ChatCategory.Master_Yoga);
        AddNewChatMap(ChatCategory.IncreaseMusic);
        AddNewChatMap(ChatCategory.DecreaseMusic);
        AddNewChatMap(ChatCategory.OffMusic);
        AddNewChatMap(ChatCategory.IncreaseAudio);
        AddNewChatMap(ChatCategory.DecreaseAudio);
        AddNewChatMap(ChatCategory.OffAudio);
        AddNewChatMap(ChatCategory.NotPlayingForLongTime);
        AddNewChatMap(ChatCategory.RunFromBattleSuccess);
        AddNewChatMap(ChatCategory.RunFromBattleFailure);
        AddNewChatMap(ChatCategory.MiningSuccess);
        AddNewChatMap(ChatCategory.MiningFailure);
        AddNewChatMap(ChatCategory.GameOver);
        AddNewChatMap(ChatCategory.Player_Bookworm);
        AddNewChatMap(ChatCategory.Player_Cheerleader);
        AddNewChatMap(ChatCategory.Player_Exchangestudent);
        AddNewChatMap(ChatCategory.Player_Goth);
        AddNewChatMap(ChatCategory.Player_Hipster);
        AddNewChatMap(ChatCategory.Player_Jock);
        AddNewChatMap(ChatCategory.Player_Labrat);
        AddNewChatMap(ChatCategory.Player_Richkid);
        AddNewChatMap(ChatCategory.Player_Rocker);
        AddNewChatMap(ChatCategory.Player_Surfer);
        AddNewChatMap(ChatCategory.Barbarian_FrenziedStrike);
        AddNewChatMap(ChatCategory.Psion_RageInduction);
        AddNewChatMap(ChatCategory.Taunt);
        AddNewChatMap(ChatCategory.AntiRageQuit);
        AddNewChatMap(ChatCategory.Thief_GrapplingHook);
        AddNewChatMap(ChatCategory.PesteringJester);
        AddNewChatMap(ChatCategory.JakeGrim);
        AddNewChatMap(ChatCategory.FearOn);
        AddNewChatMap(ChatCategory.FearOff);
        AddNewChatMap(ChatCategory.DevJami);
        AddNewChatMap(ChatCategory.DevJuhaMatti);
        AddNewChatMap(ChatCategory.DevTero);
        AddNewChatMap(ChatCategory.DevVille);
        AddNewChatMap(ChatCategory.ImmortalOff);


        // For each category, probes keys Chat_<Category>_1, _2 and so on, and stops at the first
        // key whose lookup contains "#!#". A gap in the numbering therefore hides all later lines.
        // Example: if _1 and _2 resolve and _3 does not, the category holds two chats.
        foreach (KeyValuePair<ChatCategory, List<Chat>> kvp in chatMap)
        {
            int counter = 1;
            //We need to check if we reached the end of chats. (Add new chat until everything in the sheet is tried )
            string chatKey = "Chat_" + kvp.Key.ToString() + "_" + counter;

                while (!(Language.Get(chatKey, "Chat").Contains("#!#")))
                {
                    Chat newChat = new Chat();
                    newChat.key = chatKey;
                    newChat.sheet = "Chat";
                    newChat.category = kvp.Key;
                    // -1 means the line has no fixed speaker position, so RandomChat and
                    // GetChatBalloonOptions choose one.
                    newChat.index = -1;
                    // The speaker name is read from the LanguageCode.AA cache under the base key,
                    // even when a _PC variant is used below. An unknown name becomes Master.
                    string tempSpeaker = Language.GetFromCache(LanguageCode.AA, "Chat_" + kvp.Key.ToString() + "_" + counter, "Chat", false);

                    newChat.speaker = StringToSpeaker(tempSpeaker);

                    chatMap[kvp.Key].Add(newChat);

                    // If a _PC variant of the key resolves, the chat uses it instead. The key is
                    // rebuilt from counter afterwards, so probing stays on the base numbering.
                    string chatKey4PC = chatKey + "_PC";
                    if (Language.Get(chatKey4PC, "Chat").Contains("#!#") == false)
                    {
                        chatKey = chatKey4PC;
                        newChat.key = chatKey;
                    }
                    counter++;
                    chatKey = "Chat_" + kvp.Key.ToString() + "_" + counter;
                }
        }

        usedChatsInCurrentScene = new List<string>();

    }

    /// <summary>
    /// Stops every coroutine of this component, including waiting ShowChat and balloon loops, so no
    /// callback fires for the dropped conversation. Setting IsInChat to false makes the master
    /// available again.
    /// </summary>
    public void ClearAll()
    {
        StopAllCoroutines();
        if (_currentChatBalloon != null)
        {
            Destroy(_currentChatBalloon.gameObject);
        }
        _currentChatBalloon = null;
        ClearChats();
        _callbackTime = 0;
        _nextCallbacks.Clear();
        IsInChat = false;
    }

    public void ClearChats()
    {
        _chatQueue.Clear();
    }

    /// <summary>
    /// Marks each line as a callback line, which makes it wait for GoToNextChat and count toward
    /// _callbackTime. The Chat objects are changed in place, not copied. Every call starts a
    /// ShowChat coroutine, which waits while another one holds IsInChat.
    /// </summary>
    public void AddChat(List<Chat> chats, GameObject callbackObj = null)
    {
        chats.ForEach((obj) =>
        {
            _chatQueue.Enqueue(obj);
            obj.callbackType = true;
        });
        // An earlier conversation still under way keeps its callback; this one waits its turn.
        if (_callbackTime > 0 || _nextCallbacks.Count > 0)
        {
            // Example: a first AddChat of 3 lines sets the count to 3. A second AddChat of 2 lines
            // during it is queued as (object, 2) and takes over when the count reaches zero.
            _nextCallbacks.Enqueue(new KeyValuePair<GameObject, int>(callbackObj, chats.Count));
        }
        else
        {
            _callbackObj = callbackObj;
            _callbackTime = chats.Count;
        }
        StartCoroutine(ShowChat(_chatQueue));
    }

    public string GetRandomChatString(ChatCategory category)
    {
        // Returns an empty string for an unknown or empty category. The pick ignores
        // usedChatsInCurrentScene and shows nothing.
        if (chatMap.ContainsKey(category) == false || chatMap[category].Count == 0) { return string.Empty; }
        
        Chat chat = chatMap[category][JalririaExtensions.GetRandomIndex(chatMap[category])];

        return chat.Text;
    }

    public bool CheckIfPlayer(Speaker speaker)
    {
        int index = -1;
        return CheckIfPlayer(speaker, out index);
    }

    /// <summary>
    /// True for Player and Master, with index left at -1. For class and character speakers, index
    /// comes from GameManager lookups by the enum name, and -1 there means no such player, so the
    /// result is false. Every other speaker gives false.
    /// </summary>
    public bool CheckIfPlayer(Speaker speaker, out int index)
    {
        index = -1;
        switch (speaker)
        {
            case Speaker.Player:
            case Speaker.Master:
                return true;
            case Speaker.Barbarian:
            case Speaker.Cleric:
            case Speaker.Paladin:
            case Speaker.Ninja:
            case Speaker.Psion:
            case Speaker.Warrior:
            case Speaker.Rogue:
            case Speaker.Hunter:
            case Speaker.Knight:
            case Speaker.Monk:
            case Speaker.Warlock:
            case Speaker.Mage:
            case Speaker.Druid:
                index = GameManager.Instance.PlayersHasClass(speaker.ToString());
                return index > -1;
            case Speaker.Cheerleader:
            case Speaker.Bookworm:
            case Speaker.Exchangestudent:
            case Speaker.Goth:
            case Speaker.Hipster:
            case Speaker.Jock:
            case Speaker.Labrat:
            case Speaker.Richkid:
            case Speaker.Rocker:
            case Speaker.Surfer:
                index = GameManager.Instance.PlayersHasCharacter(speaker.ToString());
                return index > -1;
            default:
                return false;
        }
    }

    /// <summary>
    /// Matches the enum names exactly and case-sensitively. Any other string, null included, gives
    /// Master.
    /// </summary>
    public Speaker StringToSpeaker(string speakername)
    {
        foreach (Speaker speaker in Enum.GetValues(typeof(Speaker)))
        {
            if (speakername == speaker.ToString())
                return speaker;
        }
        return Speaker.Master;
    }

    public void RandomChat(ChatCategory category, float probability = 1f)
    {
        RandomChat(category, probability, -1);
    }

    /// <summary>
    /// Does nothing in any of these cases: a balloon is up, the category is unknown or empty, the
    /// roll fails, every line was already used this scene, a Master line is picked while the master
    /// is disabled, or the same text is already queued.
    /// </summary>
    public void RandomChat(ChatCategory category, float probability, int index)
    {
        if (_currentChatBalloon != null) { return; }
        if (chatMap.ContainsKey(category) == false || chatMap[category].Count == 0) { return; }

        //Probability of instantiating should be between 0.0 - 1.0
        if (UnityEngine.Random.Range(0f, 1f) >= probability) { return; }

        Chat newChat = null;

        List<Chat> possibilities = new List<Chat>(chatMap[category]);
        // Filters by localized text, so two keys with the same text count as one used line.
        usedChatsInCurrentScene.ForEach((X) => { possibilities.RemoveAll((Y) => { return Y.Text == X; }); });

        if (possibilities.Count < 1) { return; }
        newChat = possibilities.GetRandomItem();

        if (newChat.speaker == Speaker.Master)
        {
            if (GameManager.Instance.IsMasterEnabled == false)
            {
                return;
            }
        }

        if (category == ChatCategory.FearOn || category == ChatCategory.FearOff || category == ChatCategory.TooTired)
        {
            // This changes the shared entry in chatMap, so the flag stays set on later uses of
            // that line.
            newChat.sayEvenIfDead = true;
        }

        int playerIndex = -1;
        // An explicit index wins. Otherwise a present player speaker gets the position from
        // CheckIfPlayer, and any other speaker keeps the index stored on the entry.
        if (index > -1)
        {
            newChat.index = index;
        }
        else
        {
            if (CheckIfPlayer(newChat.speaker, out playerIndex))
            {
                newChat.index = playerIndex;
            }
        }

        if (_chatQueue.Any((X) => { return X.Text == newChat.Text; }) == true)
        {
            return;
        }

        // The text is recorded as used only once every skip check has passed.
        usedChatsInCurrentScene.Add(newChat.Text);
        StartCoroutine(InstantiateBaloonPub(newChat));
    }

    /// <summary>
    /// Unlike RandomChat, this skips the probability roll, the used-text filter and the Master
    /// check. It logs an error for an empty category and does nothing for an unknown one.
    /// </summary>
    public void ShowRandomChat(ChatCategory category)
    {
        if (chatMap.ContainsKey(category))
        {
            List<Chat> thisChat = chatMap[category];
            if (thisChat.Count == 0)
            {
                Debug.LogError("No chats for " + category.ToString());
                return;
            }
            Chat newChat = thisChat.GetRandomItem();
            StartCoroutine(InstantiateBaloonPub(newChat));
        }
    }

    public void GoToNextChat()
    {
        _goToNextChat = true;
    }

    /// <summary>
    /// Drops the line if a conversation is running. Otherwise it waits for the current balloon to
    /// go, so single lines never overlap.
    /// </summary>
    public IEnumerator InstantiateBaloonPub(Chat chat)
    {
        if (IsInChat == true)
        {
            Debug.Log("Cancelled Instante Balloon because of visible chat");
            yield break;
        }

        // A destroyed Unity object compares equal to null, so this loop ends once
        // ShowChatBalloon's Destroy takes effect.
        while (_currentChatBalloon != null)
        {
            yield return null;
        }

        yield return StartCoroutine(ShowChatBalloon(chat));
    }

    /// <summary>
    /// Waits for any balloon and any other conversation, then holds IsInChat while it shows queued
    /// lines one after another. The only caller passes _chatQueue itself, so lines added by AddChat
    /// during playback are shown by this same loop.
    /// </summary>
    IEnumerator ShowChat(Queue<Chat> chat)
    {
        while (_currentChatBalloon != null)
        {
            yield return null;
        }

        while (IsInChat == true)
        {
            yield return null;
        }

        IsInChat = true;

        while (_chatQueue.Count > 0)
        {
            while (_currentChatBalloon != null)
            {
                yield return null;
            }
            yield return StartCoroutine(ShowChatBalloon(chat.Dequeue()));
            // ShowChatBalloon sets MasterManager.IsAvailable to true after each callback line.
            // Setting IsInChat again makes the master unavailable until the queue is empty.
            IsInChat = true;
        }

        IsInChat = false;

        // Closes the NPC screen after every conversation, whether or not an NPC line was shown.
        NPCscreen.Instance.Close();

        // BattleManager holders are told here, when the whole queue is empty. Quest,
        // SecretEncounter and Dungeon holders are told in ShowChatBalloon, when their count
        // reaches zero.
        if (_callbackObj != null && _callbackObj.GetComponent<BattleManager>() != null)
        {
            StartCoroutine(_callbackObj.GetComponent<BattleManager>().ChatEnded());
        }
    }

    /// <summary>
    /// If a line's localized text exactly equals one of the bracketed commands, it runs an action
    /// and shows no balloon. Any other text gets a balloon, which stays until GoToNextChat for
    /// callback lines or for a timed span otherwise.
    /// </summary>
    IEnumerator ShowChatBalloon(Chat chat)
    {
        if (chat.Text == "[Hide]")
        {
            if (chat.speaker == Speaker.Master)
            {
                GameManager.Instance.IsMasterEnabled = false;
            }
            else
            {
                // For NPCs, the first flag picks the left side and the second tells whether the
                // sprite name contains dragon.
                NPCscreen.Instance.HideNpc(chat.speaker == Speaker.NPCLeft, chat.NPCSprite.Contains("dragon"));
            }
        }
        else if (chat.Text == "[Show]")
        {
            if (chat.speaker == Speaker.Master)
            {
                GameManager.Instance.IsMasterEnabled = true;
            }
            else
            {
                NPCscreen.Instance.ActivateNPC(chat.speaker == Speaker.NPCLeft, chat.NPCSprite, chat.NPCSprite.Contains("npc") == false);
            }
        }
        else if (chat.Text == "[highlight-handbook]")
        {
            StartCoroutine(StatusBar.Instance.HighlightPHB());
        }
        else if (chat.Text == "[highlight-attack]")
        {
            StartCoroutine(GameManager.Instance.HighlightAttack());
        }
        else if (chat.Text == "[highlight-escape]")
        {
            StartCoroutine(GameManager.Instance.HighlightEscape());
        }
        else if (chat.Text == "[highlight-consumable]")
        {
            StartCoroutine(GameManager.Instance.HighlightConsumable());
        }
        else if (chat.Text == "[hlEnchanterBtn]")
        {
            ScreenHelper.Instance.GetScreen<MasterMainMenu>("Panel-Master").enchanterBtn.Highlight = true;
        }
        else if (chat.Text == "[hlMapBtn]")
        {
            ScreenHelper.Instance.GetScreen<MasterMainMenu>("Panel-Master").mapBtn.Highlight = true;
        }
        else if (chat.Text == "[hlSearchBtn]")
        {
            ScreenHelper.Instance.GetScreen<MasterMainMenu>("Panel-Master").searchBtn.Highlight = true;
        }
        else if (chat.Text == "[hlStashBtn]")
        {
            ScreenHelper.Instance.GetScreen<MasterMainMenu>("Panel-Master").stashBtn.Highlight = true;
        }
        else if (chat.Text == "[ResurrectAll]")
        {
            GameManager.Instance.allPlayers.ForEach(X => X.Resurrect(100f));
        }
        else if (chat.Text == "[ClashOfEditions]")
        {
            // Unlike the highlight commands, which only start their coroutines, this command and
            // Shake hold up the next line until they finish.
            yield return StartCoroutine(GameManager.Instance.ClashOfEditions());
        }
        else if (chat.Text == "[Shake]")
        {
            yield return StartCoroutine(GameManager.Instance.Shake());
        }
        else
        {
            _currentChatBalloon = ChatBalloon.Create(GetChatBalloonOptions(chat));
            DungeonMasterAnimationController.Instance.ChangeMoodToDefault();

            // Master lines first play the chosen mood, if any, to its end, then switch to the
            // talking animation.
            if (chat.speaker == Speaker.Master)
            {
                if (chat.mood != null)
                {
                    yield return StartCoroutine(
                        DungeonMasterAnimationController.Instance.ShowMood(chat.mood.Value));
                }

                DungeonMasterAnimationController.Instance.ChangeMoodToTalking();
            }

            if (chat.callbackType == true)
            {
                // Cleared first so that a press made before this balloon appeared does not skip
                // it. There is no timeout: the conversation waits until GoToNextChat is called.
                _goToNextChat = false;
                while (_goToNextChat == false)
                {
                    yield return null;
                }

                ScreenHelper.Instance.GetScreen("Panel-GoToNextChat").SetActive(false);
            }
            else
            {
                float waitTime = 0f;
                // One second per 20 characters, kept between 1.5 and 4 seconds. Examples: 50
                // characters wait 2.5 s, 10 characters wait 1.5 s and 120 characters wait 4 s.
                waitTime = Mathf.Clamp(chat.Text.Length / 20f, 1.5f, 4f);
                _goToNextChat = false;
                while (waitTime > 0f && _goToNextChat == false)
                {
                    yield return null;
                    waitTime -= Time.deltaTime;
                }
            }
        }

        DungeonMasterAnimationController.Instance.ChangeMoodToDefault();

        if (_currentChatBalloon != null && _currentChatBalloon.gameObject != null)
        {
            Destroy(_currentChatBalloon.gameObject);
        }

        // ChatUpdated receives the count before it drops, so a 3-line conversation reports 3, 2,
        // then 1.
        if (chat.callbackType == true)
        {
            if (_callbackObj != null && ChatUpdated.Target != null)
            {
                ChatUpdated(_callbackTime);
            }
            _callbackTime--;
            MasterManager.Instance.IsAvailable = true;
        }

        if (chat.callbackType == true && _callbackTime == 0)
        {
            if (_callbackObj != null)
            {
                // Only the first of Quest, SecretEncounter and Dungeon found on the holder is
                // notified.
                if (_callbackObj.GetComponent<Quest>() != null)
                {
                    StartCoroutine(_callbackObj.GetComponent<Quest>().UpdateQuestState());
                }
                else if (_callbackObj.GetComponent<SecretEncounter>() != null)
                {
                    StartCoroutine(_callbackObj.GetComponent<SecretEncounter>().ChatEnded());
                }
                else if (_callbackObj.GetComponent<Dungeon>() != null)
                {
                    StartCoroutine(_callbackObj.GetComponent<Dungeon>().ChatEnded());
                }
            }
            // The next waiting conversation takes over with its own callback and count; else the
            // count restarts for lines still queued, so a follow-up batch reaches its own zero.
            if (_nextCallbacks.Count > 0)
            {
                KeyValuePair<GameObject, int> next = _nextCallbacks.Dequeue();
                _callbackObj = next.Key;
                _callbackTime = next.Value;
            }
            else
            {
                _callbackTime = _chatQueue.Count;
            }
        }

    }

    /// <summary>
    /// Chooses where the balloon points: the NPC screen for NPC speakers, the master sprite for
    /// Master or when no campaign is loaded, a player for player speakers and a monster for monster
    /// speakers. Any other speaker leaves target at its default.
    /// </summary>
    ChatBalloon.Options GetChatBalloonOptions(Chat chat)
    {
        ChatBalloon.Options options = new ChatBalloon.Options();
        options.text = chat.Text;
        options.showNextButton = chat.callbackType;

        if (chat.speaker == Speaker.NPCLeft || chat.speaker == Speaker.NPCRight)
        {
            options.npcSprite = chat.NPCSprite;
            // The third argument is true unless the sprite name contains npc or ending.
            options.target = NPCscreen.Instance.ShowNpc(chat.speaker == Speaker.NPCLeft, options.npcSprite,
                !chat.NPCSprite.Contains("npc") && !chat.NPCSprite.Contains("ending"));
        }
        else if (chat.speaker == Speaker.Master || GameManager.Instance.IsCampaignLoaded == false)
        {
            options.target = MasterManager.Instance.MasterSpriteWorldPos + new Vector3(0f, 0.15f, 0f);
        }
        else if (CheckIfPlayer(chat.speaker))
        {
            var index = chat.index;

            // In battle, a line can mark its index as an initiative slot, which is mapped to a
            // player position here.
            if (chat.indexFromInitiative == true && MasterManager.Instance.IsInBattleMode == true)
            {
                index = BattleManager.Instance.Initiative.GetInitiativePosition(index);
            }

            // Falls back to a random player when the line has no index or the position holds no
            // player. Dead players are candidates only for lines with sayEvenIfDead.
            if (chat.index < 0 || GameManager.Instance.players.ContainsKey(index) == false)
            {
                var randomPossibilities = new List<int>();

                if (chat.sayEvenIfDead == true)
                {
                    foreach (var player in GameManager.Instance.players.Values)
                    {
                        randomPossibilities.Add(player.Position);
                    }
                }
                else
                {
                    foreach (var alivePlayer in GameManager.Instance.GetAlivePlayers())
                    {
                        randomPossibilities.Add(alivePlayer.Position);
                    }
                }

                index = randomPossibilities.GetRandomItem();

                // Make sure the same player does not talk twice in row,
                // if not in cut scene and more than 1 player
                if (GameManager.Instance.IsInCutScene == false &&
                    GameManager.Instance.allPlayers.Count > 1)
                {
                    // Steps to the next player until the pick differs from the last speaker.
                    while (index == _lastPlayerThatTalked)
                    {
                        index = Helper.GetNextPlayer(index, true);
                    }
                }
            }

            _lastPlayerThatTalked = index; // Remember latest

            options.target = GameManager.Instance.players[index].transform.position + new Vector3(0f, 0.45f, 0f);
        }
        else
        {
            switch (chat.speaker)
            {
                case Speaker.Monster:
                    options.npcSprite = chat.NPCSprite;
                    // Outside battle chat, the monster appears on the NPC screen, on the left when
                    // the line's index is 0. In battle chat, the balloon points at a monster whose
                    // UI is enabled: the line's index if that monster is available, else a random
                    // one.
                    if (MasterManager.Instance.inBattleChat == false)
                    {
                        options.isEnemy = true;
                        options.target = NPCscreen.Instance.ShowNpc(chat.index == 0, options.npcSprite, true);
                    }
                    else
                    {
                        var chatIndex = 0;
                        var availableChatIndexes = new List<int>();
                        GameManager.Instance.monsterManager.GetAllMonsters(true).FindAll((x) => { return (x as MonsterCharacter).uis.enabled; }).ForEach((X) => { availableChatIndexes.Add((X as MonsterCharacter).ChatIndex); });
                        if (chat.index > -1 && availableChatIndexes.Contains(chat.index))
                        {
                            chatIndex = chat.index;
                        }
                        else
                        {
                            chatIndex = availableChatIndexes.GetRandomItem();
                        }
                        options.target = GameManager.Instance.monsterManager.GetMonsterChatPos(chatIndex, true, false) + new Vector3(0f, 0.325f, 0f);
                    }
                    break;
                case Speaker.Monster1:
                case Speaker.Monster2:
                case Speaker.Monster3:
                case Speaker.Monster4:
                case Speaker.Monster5:
                case Speaker.Monster6:
                case Speaker.Monster7:
                    // The digit after Monster becomes a zero-based slot, so Monster3 points at
                    // slot 2.
                    var index = int.Parse(chat.speaker.ToString().Replace("Monster", string.Empty)) - 1;
                    options.target = GameManager.Instance.monsterManager.GetMonsterPos(index, true, false) + new Vector3(0f, 0.325f, 0f);
                    break;
            }
        }
        return options;
    }
}
