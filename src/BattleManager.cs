/*
 * Runs the battle loop and turns each fight's outcome into rewards. BattleMode is the centre: it
 * resets the per-battle tallies, builds turn order, collects terrain effects and then plays turns
 * until one side falls or the party runs. During play, MonsterKilled adds experience, gold, quest
 * kills and drops into those shared tallies, and BattleMode pays them out on a win. Terrain
 * effects sit in one list that is read by the rule properties and applied by the
 * ApplyTerrainEffect coroutines. The encounter builders fill the monster manager first and must
 * finish before BattleMode runs, because it reads the monsters already placed there.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class BattleManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake and returned by Instance; if several managers wake, the last one to run Awake
    /// is the one that stays.
    /// </summary>
    private static BattleManager _instance;
    public bool currentBattleIsQuestBattle;

	/// <summary>
	/// Replaced with a new list when each battle starts; MonsterKilled adds to it, and on a win
	/// each entry goes to the inventory after the victory screen.
	/// </summary>
	public List<Item>    itemsDropped;
    public int           biggestEnemy;
    [SerializeField] private bool          _forceTerrainEffectsOn;
    [SerializeField] private UIPanel       _monsterSlots;

    /// <summary>
    /// Starts as an empty delegate, so ApplyTerrainEffect can call it with no listener attached; it
    /// passes null when there is no free monster slot.
    /// </summary>
    public  Action<Character> SummonCharacter   = delegate (Character a) { };
    public  Action<Character> ResurrectCharacter = delegate (Character a) { };
    /// <summary>
    /// Raw per-battle tallies from MonsterKilled, reset to zero at battle start; gold is scaled by
    /// Helper.GoldPct and experience rounded only when paid out.
    /// </summary>
    private float _battleGoldGained;
    private float _battleExpGained;
    private bool _useTerrainEffects;
    private bool _inChat;
    private int  _monsterLevelAvg;
    private int  _questItemDrops;
    private int  _questKills;
    /// <summary>
    /// True only while a quest battle still has its half-HP or quarter-HP chat to play; each is
    /// cleared before its chat is shown, so it plays once per battle.
    /// </summary>
    private bool questHasBattleHalfDialog    = false,
                 questHasBattleQuarterDialog = false;

    public InitiativeRoll Initiative = new InitiativeRoll();
    /// <summary>
    /// Scales every kill's experience before it is tallied, e.g. 168 raw becomes 126.
    /// </summary>
    [SerializeField] private float _expBalanceMultiplier = 0.75f;

    /// <summary>
    /// Draw depths for the monster slot panel outside and during battle; UpdateMonsterSlotDepths
    /// switches between them.
    /// </summary>
    [SerializeField] private int   _monsterSlotsDepthDefault   = 61;
    [SerializeField] private int   _monsterSlotsDepthBattle    = 10;
    /// <summary>
    /// A battle difficulty at or below this value plays easy music; anything above plays hard
    /// music.
    /// </summary>
    [SerializeField] private float _playHardMusicWhenDifficultyOver = 0.4f;

    public List<TerrainEffect> terrainEffects = new List<TerrainEffect>();
    public List<MonsterCharacter> MonsterDeathsDelayedForDialog = new List<MonsterCharacter>();
    /// <summary>
    /// Charms whose critical conditions every critical hit of this battle also applies, each at
    /// its own critical level; emptied when a battle starts.
    /// </summary>
    public List<Item> UsedCharms = new List<Item>();

    public bool WonLastFight     { get; private set; }
    public bool IsTerrainEffectInUse
    {
        get { return _useTerrainEffects; }
    }

    // Static singleton property
    public static BattleManager Instance
    {
        get { return _instance; }
    }

    /// <summary>
    /// Restores the out-of-battle slot depth, so the panel starts at its default layering.
    /// </summary>
    private void Awake()
    {
        _instance = this;

        UpdateMonsterSlotDepths(false);
    }

    public Character ActiveCharacter
    {
        get { return Initiative.CharWithTurn; }
    }

    /// <summary>
    ///     Tells the battlemanager to start a battle.
    ///     Battle mode will be initiated, and the battle will last as long as there are monsters left and the player is alive.
    /// </summary>
    public void StartBattle()
    {
        StartCoroutine(BattleMode(false));
    }

    /// <summary>
    ///     Runs one whole battle against the monsters already in the monster manager: turn order,
    ///     terrain and HUD are set up, turns are played until one side is wiped out or the party
    ///     runs, then a win pays experience, gold, quest progress and drops through the victory
    ///     screen and a wipe shows the defeat screen. questBattle marks a quest's own fight.
    /// </summary>
    public IEnumerator BattleMode(bool questBattle)
    {
        var mm    = GameManager.Instance.monsterManager;
        var quest = GameManager.Instance.CurrentQuest;
        currentBattleIsQuestBattle = questBattle;
        // Every per-battle tally is reset here, so a battle never starts with rewards, charms or
        // delayed deaths left from the one before.
        WonLastFight      = false;
        _battleExpGained  = 0;
        _battleGoldGained = 0;
        _monsterLevelAvg  = 0;
        _questItemDrops   = 0;
        _questKills       = 0;
        itemsDropped      = new List<Item>();
        UsedCharms.Clear();
        MonsterDeathsDelayedForDialog.Clear();
        // Cleared here rather than at the end of a battle, because the flag must outlive a flight.
        MasterManager.Instance.runFromBattle = false;
        foreach (var p in GameManager.Instance.players.Values)
        {
            p.levelUpNotice = false;
            p.HasDeathMark  = false;
        }

        // Monsters are read once; the HP total below is the start-of-battle maximum, so summons or
        // shape changes later in the fight do not raise it.
        var monsters     = mm.GetAllMonsters(false);
        var monsterMaxHP = 0;
        monsters.ForEach(c => monsterMaxHP += c.maxHP);

        // The HP-threshold chats of the current quest play only in its own battle.
        var inQuestBattle = questBattle && quest != null;
        questHasBattleHalfDialog    = inQuestBattle && quest.chatBattleHalfHP != null && quest.chatBattleHalfHP.Count > 0;
        questHasBattleQuarterDialog = inQuestBattle && quest.chatBattleQuarterHP != null && quest.chatBattleQuarterHP.Count > 0;

        // Dragon music takes priority over boss music, and both take priority over the
        // difficulty-based choice.
        if (IsInDragonBattle(monsters))
            MediaLibrary.Instance.PlayBattleMusic(BattleMusic.Dragon);
        else if (IsInBossBattle(quest, monsters))
            MediaLibrary.Instance.PlayBattleMusic(BattleMusic.Boss);
        else
            MediaLibrary.Instance.PlayBattleMusic(GameManager.Instance.GetBattleDifficulty() <= _playHardMusicWhenDifficultyOver ? BattleMusic.Easy : BattleMusic.Hard);

        // Turn order is rebuilt from scratch with monsters first and players second, then rolled
        // before depths and positions are set for battle.
        Initiative.Reset();
        Initiative.AddCharacters(monsters);
        Initiative.AddCharacters(GameManager.Instance.players.Values);
        RollInitiative();
        mm.UpdateDepths();
        UpdateMonsterSlotDepths(true);
        mm.UpdateAllPositions(true);

        // The battle panel is shown before terrain effects are collected, because their icons go
        // into the HUD that this panel contains.
        ScreenHelper.Instance.Trigger(PanelStates.BattleMode);
        yield return StartCoroutine(InitTerrainEffects(false));
        //wait for battle UI rebuild
        yield return new WaitForEndOfFrame();
        yield return StartCoroutine(ScreenHelper.Instance.GetScreen<HUD>("Panel-HUD").InitHUDs());

        // The loop also stops if battle mode is switched off from outside, which then counts as
        // neither a win nor a defeat.
        while (mm.MonstersAlive > 0 && GameManager.Instance.PlayersAlive() > 0 &&
               !MasterManager.Instance.runFromBattle && MasterManager.Instance.IsInBattleMode)
        {
            UICamera.selectedObject = null;
            Initiative.NextTurn();
            // When a new round begins, fear wears off first and the every-round terrain effects
            // follow, before the next character acts.
            if (Initiative.roundOver)
            {
                yield return StartCoroutine(ApplyFearRecover());
                yield return StartCoroutine(ApplyAllTerrainEffects());
            }
            yield return new WaitForSeconds(DelayManager.Instance.CharacterPreActionDelay);
            yield return StartCoroutine(Initiative.CharWithTurn.PlayCharacterTurn());
            mm.ResizeColliders();
            yield return new WaitForSeconds(DelayManager.Instance.CharacterPostActionDelay);

            // Checked after every turn against the start-of-battle HP total; the flag is cleared
            // before the chat is shown so it cannot fire again.
            if (questHasBattleHalfDialog && ShouldShowBattleChat(0.5f, monsterMaxHP))
            {
                questHasBattleHalfDialog = false;
                yield return StartCoroutine(ShowBattleChat(quest.chatBattleHalfHP));
            }
            if (questHasBattleQuarterDialog && ShouldShowBattleChat(0.25f, monsterMaxHP))
            {
                questHasBattleQuarterDialog = false;
                yield return StartCoroutine(ShowBattleChat(quest.chatBattleQuarterHP));
            }
        }

        // Decided before the death marks below are resolved, so a win stands even if a marked
        // player dies right after.
        WonLastFight = mm.MonstersAlive == 0 && GameManager.Instance.PlayersAlive() > 0;
        ScreenHelper.Instance.GetScreen<HUD>("Panel-HUD").HideBattleHUD();
        // Summoned minions are removed from every player, win or lose.
        foreach (PlayerCharacter c in GameManager.Instance.players.Values)
        {
            c.ClearSummonedMinions();
            // A mark still held at the end of the fight kills its bearer.
            if (c.HasDeathMark)
            {
                c.isDead       = true;
                c.hpTarget     = 0;
                c.HasDeathMark = false;
            }
        }
        ClearCharHudAndStates();
        EndBattle();

        // Slay quests count the quest kills and Collect quests count the quest drops, and only
        // while the quest is still active.
        if (WonLastFight)
        {
            if (quest != null && quest.questState == QuestState.Active)
            {
                if (quest.questType == QuestType.Slay && _questKills > 0) quest.CurrentHowMany += _questKills;
                if (quest.questType == QuestType.Collect && _questItemDrops > 0) quest.CurrentHowMany += _questItemDrops;
            }

            // Experience is rounded once per battle, e.g. 252.4 tallied becomes 252; gold is
            // rounded after the GoldPct scale.
            var exp  = Mathf.RoundToInt(_battleExpGained);
            var gold = Mathf.RoundToInt(_battleGoldGained * Helper.GoldPct);
            int goldItemBonus;
            // The item bonus is computed from the already scaled gold and shown as its own line on
            // the victory screen.
            Helper.CalculateCharacterGoldBonuses(gold, out goldItemBonus);
            var goldBonuses = new List<VictoryScreen.Bonus> { new VictoryScreen.Bonus("Victory_GoldItemBonus", goldItemBonus) };
            yield return StartCoroutine(VictoryScreen.ShowAsync(exp, null, gold, goldBonuses, itemsDropped, VictoryType.Battle,
                IsInBossBattle(quest, monsters) ? VictoryJingle.Boss : VictoryJingle.None));
            // Rewards are granted only after the victory screen coroutine ends, so the screen
            // shows totals that have not yet been added.
            GameManager.Instance.DistributeExp(exp);
            GameManager.Instance.GainGold(gold + goldItemBonus);
            itemsDropped.ForEach(X => GameManager.Instance.AddItemToInventory(X));
        }
        else if (!MasterManager.Instance.runFromBattle && GameManager.Instance.PlayersAlive() == 0)
        {
            // Defeat applies only when nobody is alive and the party did not run; the coroutine
            // then waits until the defeat panel is left.
            if (quest != null) quest.numPartyDeaths++;
            ScreenHelper.Instance.Trigger(PanelStates.Defeat);
            while (ScreenHelper.Instance.CurrentPanelState == PanelStates.Defeat)
                yield return null;
        }
        else
        {
            // Reached after running away or when battle mode ends early; only the place music
            // comes back.
            MediaLibrary.Instance.PlayMusicFromPlace();
        }
        // runFromBattle stays set after a flight: the wave quests read it to skip their remaining
        // waves; the next battle clears it when it starts.
    }

    /// <summary>
    /// Returns the scene to its out-of-battle state: terrain effects are dropped, the slot depth is
    /// reset and the background panel shown.
    /// </summary>
    private void EndBattle()
    {
        Debug.Log("Endbattle()");
        terrainEffects.Clear();

        UpdateMonsterSlotDepths(false);
        
        ScreenHelper.Instance.Trigger(PanelStates.Background);

        // Fear ends at once for every player still feared: a chat line plays and the sprites snap
        // to white with a zero-length tween.
        foreach (var a in GameManager.Instance.players.Values)
            if (a.isFeared)
            {
                ChatManager.Instance.RandomChat(ChatCategory.FearOff, 1f, a.Position);
                a.isFeared = false;
                foreach (var s in a.GetComponentsInChildren<UISprite>()) TweenColor.Begin(s.gameObject, 0f, Color.white);
            }
    }

    private void RollInitiative()
    {
        Initiative.Roll();
    }

    /// <summary>
    /// True only when the monster at index is not dead and its Targetable flag is set.
    /// </summary>
    private bool CanTargetMonster(int index)
    {
        var isdead = !GameManager.Instance.monsterManager.IsMonsterDead(index);
        var istargetable = (GameManager.Instance.monsterManager.GetMonster(index) as MonsterCharacter).Targetable;
        
        return isdead && istargetable;
    }

    /// <summary>
    /// In battle a tap picks a target; in the battle-creation menu the same tap removes that
    /// monster and closes the gap.
    /// </summary>
    public void MonsterTap(int index)
    {
        if (MasterManager.Instance.IsInBattleMode)
        {
            if (CanTargetMonster(index)) new MessageChooseMonster(index);
        }
        else if (ScreenHelper.Instance.CurrentPanelState == PanelStates.CreateBattleMenu)
        {
            GameManager.Instance.monsterManager.RemoveMonster(index, true);
            GameManager.Instance.monsterManager.UpdateAllPositions(true);
            ScreenHelper.Instance.GetScreen<BattleScreen>("Panel-Battle").RemoveMonster(index);
        }
    }

    public void PlayerTap(int index)
    {
        // Player taps do something only while battle mode is on.
        if (MasterManager.Instance.IsInBattleMode) new MessageChoosePlayer(index);
    }

    /// <summary>
    /// Generate a random encounter from the current place.
    /// </summary>
    public void StartRandomEncounter(string arrivingAt, float targetDifficulty)
	{
		// Runs the encounter as a coroutine on this manager, so it lasts across frames until the
		// battle is over.
		StartCoroutine(RandomEncounter(arrivingAt, targetDifficulty));
	}

	/// <summary>
	/// Generate a random encounter from the current place.
	/// </summary>
	public IEnumerator RandomEncounter(string arrivingAt, float targetDifficulty)
    {
        var mm = GameManager.Instance.monsterManager;
        // Blocks other actions until the encounter and its battle are over; every exit path sets
        // it back to true.
        MasterManager.Instance.IsAvailable = false;
        mm.Reset();
        // Target power, e.g. party power 100 at difficulty 0.5 gives 50, and three live players
        // add 10% each, giving 65.
        var target = GameManager.Instance.GetPartyPowerLevel() * targetDifficulty;
        target      += target * (GameManager.Instance.PlayersAlive() * 0.1f);
        float currentDifficulty = 0;
        var p = GameManager.Instance.placeGO;
        // Dungeons raise the target again by their modifier per live player, e.g. 65 with 3
        // players and 0.1 becomes 84.5.
        if (p is Dungeon) target += target * (GameManager.Instance.PlayersAlive() * ((Dungeon) p).powerlevelModifier);
        // Only monsters weaker than the target can be drawn, so no single monster exceeds the
        // budget.
        var monsterList = new List<Character>(p.GetMonsters().FindAll(X => X.PowerLevel < target));
        var minMonsters = p is Dungeon ? 2 : 1;
        // Random picks keep being added until the power budget and the minimum count are both met,
        // but never beyond the manager's true maximum.
        if (monsterList.Count > 0)
            while ((currentDifficulty < target || mm.MonstersAlive < minMonsters) &&
                   mm.MonstersAlive < mm.TrueMaxMonsterCount )
            {
                var c = monsterList.GetRandomItem();
                // A pick the manager refuses is skipped without counting toward the power budget.
                if (mm.CanAddMonster(c as MonsterCharacter, false))
                {
                    mm.AddMonster(c);
                    currentDifficulty += c.PowerLevel;
                }
            }
        else
        {
            // If no monster fits under the target, the weakest one the place has is found and
            // added minMonsters times.
            float pow = int.MaxValue;
            var c = p.GetMonsters()[0];
            p.GetMonsters().ForEach(X =>
            {
                if (X.PowerLevel < pow)
                {
                    pow = X.PowerLevel;
                    c = X;
                }
            });
            for (var i = 0; i < minMonsters; i++) mm.AddMonster(c);
        }

		mm.UpdateAllPositions(true);

		// Checks the encounter produced at least one monster; if not, the manager is reset and
		// availability restored before leaving.
		if (mm.GetAllMonsters(true).Count < 1)
		{
			Debug.LogError("Tried to start random encounter with zero monster");
			mm.Reset();
			MasterManager.Instance.IsAvailable = true;
			yield break;
		}

		MediaLibrary.Instance.PlayBattleMusic(GameManager.Instance.GetBattleDifficulty() <= _playHardMusicWhenDifficultyOver ? BattleMusic.Easy : BattleMusic.Hard);

        // The monsters are hidden for one second and then shown, so they appear after the music
        // starts.
        mm.GetAllMonsters(false).ForEach(X => X.EnableSprites(false));
        yield return new WaitForSeconds(1f);
        mm.GetAllMonsters(false).ForEach(X => X.EnableSprites(true));
        yield return StartCoroutine(Instance.BattleMode(false));
        // Arrival is passed to the current quest only after the battle finishes and only when a
        // place name was given.
        if (GameManager.Instance.CurrentQuest != null && arrivingAt.Length > 0) GameManager.Instance.CurrentQuest.ArrivingAt(arrivingAt);
		MasterManager.Instance.IsAvailable = true;
	}
    
    public IEnumerator DungeonRandomEncounter(float targetDifficulty)
    {
        var mm = GameManager.Instance.monsterManager;
        MasterManager.Instance.IsAvailable = false;
        mm.Reset();
        // Extra monsters grow with difficulty, e.g. 0.3 / 0.15 rounds to 2, and a difficulty of
        // zero or below still adds one.
        var extraMonsters = targetDifficulty <= 0 ? 1 : Mathf.RoundToInt(targetDifficulty / 0.15f);
        // Integer Random.Range excludes its upper end, so this gives 1 or 2 before the extra ones,
        // e.g. 3 or 4 in total at 0.3.
        int monstersCount = UnityEngine.Random.Range(1,3) + extraMonsters;
        var p = GameManager.Instance.placeGO;
        var monsterList = new List<Character>(p.GetMonsters());

        // Unlike RandomEncounter, this makes a fixed number of draws; a draw the manager refuses
        // is lost, not retried.
        for (int i = 0; i < monstersCount; i++)
        {
            var c = monsterList.GetRandomItem();

            if (mm.CanAddMonster(c as MonsterCharacter, false))
            {
                mm.AddMonster(c);
            }
        }

        mm.UpdateAllPositions(true);

        if (mm.GetAllMonsters(true).Count < 1)
        {
            Debug.LogError("Tried to start random encounter with zero monster");
            mm.Reset();
            MasterManager.Instance.IsAvailable = true;
            yield break;
        }

        MediaLibrary.Instance.PlayBattleMusic(GameManager.Instance.GetBattleDifficulty() <= _playHardMusicWhenDifficultyOver ? BattleMusic.Easy : BattleMusic.Hard);

        mm.GetAllMonsters(false).ForEach(X => X.EnableSprites(false));
        yield return new WaitForSeconds(1f);
        mm.GetAllMonsters(false).ForEach(X => X.EnableSprites(true));
        yield return StartCoroutine(Instance.BattleMode(false));
        MasterManager.Instance.IsAvailable = true;
    }

	/// <summary>
	/// Ends the wait in ShowBattleChat by clearing the flag it polls.
	/// </summary>
	public IEnumerator ChatEnded()
	{
		_inChat = false;

		yield break;
	}

    private IEnumerator CreateTerrainEffect()
    {
        yield return new WaitForSeconds(0.50f);
    }

    /// <summary>
    /// Each of the four rule properties returns true only while terrain rules are on and at least
    /// one collected effect carries its flag; an empty list is false.
    /// </summary>
    public bool InflictRandomCondition
    {
        get
        {
            if (terrainEffects.Count == 0)
            {
                return false;
            }

            var inflictCondition = false;
            foreach (TerrainEffect item in terrainEffects)
            {
                if (item.inflictRandomCondition && _useTerrainEffects)
                {
                    inflictCondition = true;
                    break;
                }
            }

            return inflictCondition;
        }
    }

    public bool LimitAttackRange
    {
        get
        {
            if (terrainEffects.Count == 0)
            {
                return false;
            }

            var limitAttackRange = false;
            foreach (TerrainEffect item in terrainEffects)
            {
                if (item.limitAttackRange && _useTerrainEffects)
                {
                    limitAttackRange = true;
                    break;
                }
            }

            return limitAttackRange;
        }
    }

    public bool DisableThreat
    {
        get
        {
            if (terrainEffects.Count == 0)
            {
                return false;
            }

            var disableThreat = false;
            foreach (var item in terrainEffects)
            {
                if (item.disableThreat && _useTerrainEffects)
                {
                    disableThreat = true;
                    break;
                }
            }

            return disableThreat;
        }
    }

    public bool DisableResurrection
    {
        get
        {
            if (terrainEffects.Count == 0)
            {
                return false;
            }

            var disableResurrection = false;
            foreach (var item in terrainEffects)
            {
                if (item.disableResurrection && _useTerrainEffects)
                {
                    disableResurrection = true;
                    break;
                }
            }

            return disableResurrection;
        }
    }

    /// <summary>
    /// Lowers Fear by one for each feared character in turn order; a character whose fear ends
    /// fades back to full opacity over 0.25 seconds.
    /// </summary>
    private IEnumerator ApplyFearRecover()
    {
        foreach (var char0 in Initiative.Characters)
            if (char0.isFeared)
            {
                char0.Fear--;
                if (!char0.isFeared)
                {
                    ChatManager.Instance.RandomChat(ChatCategory.FearOff, 1f, char0.Position);
                    foreach (var uis in char0.GetComponentsInChildren<UISprite>())
                        TweenColor.Begin(uis.gameObject, 0.25f,
                            new Color(uis.color.r, uis.color.g, uis.color.b, 1f));
                }
            }

        var hud = ScreenHelper.Instance.GetScreen<HUD>("Panel-HUD");
        hud.UpdatePlayerIndicators();
        hud.UpdateBattleHUDs();
        yield return new WaitForSeconds(0.25f);
    }

    /// <summary>
    /// Applies only the every-round effects, in list order and one after another; each may still
    /// fail its own chance roll.
    /// </summary>
    public IEnumerator ApplyAllTerrainEffects()
    {
        if (!_useTerrainEffects) yield break;
        foreach (var effect in terrainEffects)
            if (effect.everyRound)
                yield return StartCoroutine(ApplyTerrainEffect(effect));
    }

    /// <summary>
    /// The normal path: rolls the chance and applies the full effect instead of only showing it.
    /// </summary>
    public IEnumerator ApplyTerrainEffect(TerrainEffect effect)
    {
        yield return StartCoroutine(ApplyTerrainEffect(effect, false));
    }

    /// <summary>
    /// Collects this battle's terrain effects: the place's (one picked at random when the place
    /// says so) and those the monsters bring, shows them on the HUD and applies once, at the
    /// start, the ones that neither repeat every round nor wait for a critical hit.
    /// forceOn turns the terrain rules on even with no effect (as the inspector flag does).
    /// </summary>
    public IEnumerator InitTerrainEffects(bool forceOn)
    {
        terrainEffects.Clear();
        var place = GameManager.Instance.placeGO;
        if (place != null && place.TerrainEffects != null)
        {
            // Null entries are dropped; when the place asks for a random one and has more than
            // one, only that single effect is kept.
            var placeEffects = place.TerrainEffects.FindAll(X => X != null);
            if (place.RandomizeOneTerrainEffect && placeEffects.Count > 1)
                placeEffects = new List<TerrainEffect> { placeEffects.GetRandomItem() };
            terrainEffects.AddRange(placeEffects);
        }
        // Effects brought by monsters are added only once each, even if several monsters share one
        // or the place already has it.
        foreach (var m in GameManager.Instance.monsterManager.GetAllMonsters(false))
        {
            var mc = m as MonsterCharacter;
            if (mc == null || mc.causesTerrainEffects == null) continue;
            foreach (var te in mc.causesTerrainEffects)
                if (te != null && !terrainEffects.Contains(te)) terrainEffects.Add(te);
        }

        // The rules stay on with an empty list when forced, so the properties and later checks
        // still treat terrain as active.
        _useTerrainEffects = terrainEffects.Count > 0 || forceOn || _forceTerrainEffectsOn;
        if (terrainEffects.Count == 0) yield break;

        var hud = ScreenHelper.Instance.GetScreen<HUD>("Panel-HUD");
        foreach (var te in terrainEffects) hud.terrainEffectHud.AddEffect(te);
        // Loops over a copy, so the enumeration is not broken if terrainEffects changes while an
        // effect plays.
        foreach (var te in new List<TerrainEffect>(terrainEffects))
            if (!te.everyRound && !te.activateOnCritical)
                yield return StartCoroutine(ApplyTerrainEffect(te));
    }

    /// <summary>
    /// Plays a terrain effect (its sound and its one or two visual effects, as ClashOfEditions
    /// does) and, unless showOnly, first rolls its chance (change; 0 means always) and then
    /// deals its damage and conditions to the sides it affects and hands its summon or
    /// resurrection to whatever animation waits for one. showOnly replays the effect alone,
    /// e.g. to show why a resurrection failed, even when terrain effects are off.
    /// </summary>
    public IEnumerator ApplyTerrainEffect(TerrainEffect effect, bool showOnly)
    {
        if (effect == null) yield break;
        // With terrain off the effect does nothing; a chance of 0.3 applies on rolls below 0.3,
        // and a roll of 0.45 skips it.
        if (!showOnly && (!_useTerrainEffects || (effect.change > 0 && UnityEngine.Random.Range(0f, 1f) >= effect.change)))
            yield break;

        if (!string.IsNullOrEmpty(effect.audioEffect)) MediaLibrary.Instance.PlayAudio(effect.audioEffect);
        // The second visual is started without waiting, while the main visual is awaited, so both
        // play at once.
        if (effect.effect2 != null) StartCoroutine(PlayTerrainVisual(effect.effect2));
        yield return StartCoroutine(PlayTerrainVisual(effect.effect));
        if (showOnly) yield break;

        var mm = GameManager.Instance.monsterManager;
        var targets = new List<Character>();
        // Targets are the living players and living monsters unless the effect excludes a side;
        // dead characters are never hit.
        if (!effect.DoNotAffectCharacters) targets.AddRange(GameManager.Instance.GetAlivePlayers());
        if (!effect.DoNotAffectEnemies) targets.AddRange(mm.GetAllMonsters(false).FindAll(X => !X.isDead));
        foreach (var c in targets)
        {
            if (effect.damageAll > 0) c.ApplyDamage(effect.damageAll, string.Empty, false, true);
            // Damage comes first, so a target killed by it gets no condition; the condition level
            // is never below 1.
            if (effect.condition != null && !c.isDead) Condition.Create(c, effect.condition, Mathf.Max(1, effect.conditionLevel));
        }

        // With no free slot the summon listener receives null instead of the monster.
        if (effect.summon != null)
            SummonCharacter(mm.FirstFreeSlot >= 0 ? effect.summon : null);
        // Hands over the first dead monster in slot order, or null if none is dead.
        if (effect.resurrectDeadEnemy)
            ResurrectCharacter(mm.GetAllMonsters(true).Find(X => X.isDead));

        var hud = ScreenHelper.Instance.GetScreen<HUD>("Panel-HUD");
        hud.UpdatePlayerIndicators();
        hud.UpdateBattleHUDs();
        yield return new WaitForSeconds(DelayManager.Instance.SkillApplyEffectDelay);
    }

    /// <summary>
    /// Spawns the visual under the combat-effects panel at its origin and waits for a custom
    /// animation, or for a third of its lifetime, e.g. 1 second for 3.
    /// </summary>
    private IEnumerator PlayTerrainVisual(Effect fx)
    {
        if (fx == null) yield break;
        var effectGO = Instantiate(fx.gameObject);
        effectGO.transform.parent        = ScreenHelper.Instance.GetScreen("Panel-CombatEffects").transform;
        effectGO.transform.localPosition = Vector3.zero;
        effectGO.transform.localScale    = Vector3.one;
        var custom = effectGO.GetInterface<ICustomAnimationEffect>();
        var shown  = effectGO.GetComponent<Effect>();
        // A visual with neither a custom animation nor a positive lifetime to destroy it returns
        // at once.
        if (custom != null)
            yield return StartCoroutine(custom.DoCustomStuff(null, shown, null));
        else if (shown.DestroyViaLifetime && shown.Lifetime > 0f)
            yield return new WaitForSeconds(shown.Lifetime * 0.33f);
    }

    /// <summary>
    /// Flags the chat as a battle chat, queues it with this object and polls every 0.1 seconds
    /// until ChatEnded clears the flag.
    /// </summary>
    public IEnumerator ShowBattleChat(List<Chat> chat)
	{
		MasterManager.Instance.inBattleChat = true;
		ChatManager.Instance.AddChat(chat, gameObject);

		_inChat = true;
		while (_inChat)
		{
			yield return new WaitForSeconds(0.1f);
		}
		MasterManager.Instance.inBattleChat = false;
	}

	/// <summary>
	/// Sums the current HP of all monsters and compares it with the start-of-battle total, e.g. 90
	/// of 200 is 0.45, which meets the 0.5 trigger.
	/// </summary>
	private bool ShouldShowBattleChat(float chatTriggerPercentage, float monsterMaxHP)
	{
        var currentMonsterHealth = 0;
        foreach (var m in GameManager.Instance.monsterManager.GetAllMonsters(false))
        {
            currentMonsterHealth += m.hp;
        }

        // The division is done in floating point; with a total of 0, 0/0 gives NaN, the comparison
        // is false and no chat shows.
        return (currentMonsterHealth / monsterMaxHP <= chatTriggerPercentage);
	}

	#region Special Monster Scripting
	private bool IsInQuestBattle(Quest quest)
	{
		if (quest == null)
		{
			return false;
		}

		bool isOnDestinationPlace = GameManager.Instance.Place == quest.where.name;
		bool hasQuestBattle = quest.battle.Count > 0;
		bool isQuestBossOnBattle = hasQuestBattle && GameManager.Instance.monsterManager.GetAllMonsters(false).Find(X => X.CharacterName(1) == quest.battle[0].CharacterName(1));

		return isOnDestinationPlace && hasQuestBattle && isQuestBossOnBattle;
	}

    /// <summary>
    /// With no current quest this is always false, even when boss monsters are present.
    /// </summary>
    private bool IsInBossBattle(Quest quest, List<Character> monsters)
    {
        if (quest == null)
        {
            return false;
        }

		// Any monster with a boss class or the isKopp2Boss flag makes this a boss battle.
		var inBattleWithBossMonster = monsters.Exists(X => X.characterClass.isBoss || (X as MonsterCharacter).isKopp2Boss);
		// Only the first monster is compared with the quest's boss by name.
		var currentQuestHasABossBattle = quest.HasBossBattle && monsters[0].CharacterName(1) == quest.BossMonster.CharacterName(1);
		var currentPlaceIsADungeonBossRoom = GameManager.Instance.placeGO.IsDungeonBossRoom;

		return inBattleWithBossMonster || currentQuestHasABossBattle || currentPlaceIsADungeonBossRoom;
	}

	/// <summary>
	/// True if any monster in the list is flagged as a dragon.
	/// </summary>
	private bool IsInDragonBattle(List<Character> monsters)
    {
        return monsters.Find(X => X.isDragon) != null;
    }

	private bool IsInVRBattle(List<Character> monsters)
	{
		return monsters.Find(X => X.name.Contains("VR")) != null;
	}
	#endregion

	/// <summary>
	/// Called whenever a monster dies, this tallies up all the EXP and Gold we should give out.
	/// </summary>
	/// <param name="m">Monster (Character) that died.</param>
	public void MonsterKilled(MonsterCharacter m)
    {
        // Tallies one kill; e.g. a level 5 monster with a party average of 10 gives scale
        // round(1.8) = 2, experience 210 cut by 20% to 168, and gold ceil(0.5) = 1.
        var expGained   = 0f;
        var goldGained  = 0f;
        var level_bonus = 0;
        _monsterLevelAvg += m.Level;

        // The scale is how far the party outlevels the monster beyond two levels; at 10 or more it
        // wipes out the experience, which is then held at 1.
        var scale = Mathf.Max(Mathf.RoundToInt((GameManager.Instance.levelAvg - m.Level - 2) * 0.6f), 0);
        expGained  += 30 + (m.Level - 1) * 45;
        expGained  =  Mathf.Max(expGained - expGained * scale * 0.1f, 1);
        // Gold is half the monster level rounded up, minus the same scale, and never below zero.
        goldGained += Mathf.Max(Mathf.CeilToInt(m.Level * 0.5f - scale), 0);
        // Elite monsters and isKopp2Boss monsters double both rewards; one time in five they also
        // add Level/2 up to Level*2-1 extra gold, e.g. 2 to 9 at level 5.
        if (m.isElite || m.isKopp2Boss)
        {
            expGained  *= 2;
            goldGained *= 2;
            if (UnityEngine.Random.Range(0f, 1f) < 0.2f)
            {
                level_bonus += UnityEngine.Random.Range(m.Level / 2, m.Level * 2);
                goldGained  += level_bonus;
            }
        }

        var currentQuest = GameManager.Instance.CurrentQuest;
        if (currentQuest != null && currentQuest.IsAtDestination && currentQuest.questState == QuestState.Active)
        {
            // The && binds first, so a kill counts for the quest when the monster matches by name
            // ignoring case or is listed among the monsters that drop.
            if (currentQuest.hasMonster)
                if (currentQuest.monster != null &&
                    currentQuest.monster.name.ToLower() == m.name.ToLower()
                    || currentQuest.monstersThatDrop.Contains(m.name))
                {
                    expGained  *= 1 + currentQuest.increaseExperience;
                    goldGained *= 1 + currentQuest.increaseGold;
                    _questKills++;
                }

            // Collect drops happen on 70% of matching kills, and on every matching kill inside a
            // dungeon.
            if (currentQuest.questType == QuestType.Collect &&
                currentQuest.monstersThatDrop.Contains(m.name))
                if (UnityEngine.Random.Range(0f, 1f) < 0.7f ||
                    GameManager.Instance.placeGO is Dungeon)
                    _questItemDrops++;

            // At a quest destination only a unique first drop is kept; the random 20% drop below
            // applies only away from it.
            if (m.ItemDrops != null && m.ItemDrops.Count > 0
                                    && m.ItemDrops[0].IsUnique) itemsDropped.Add(m.ItemDrops[0]);
        }
        else if (m.ItemDrops != null && m.ItemDrops.Count > 0)
        {
            // A unique first drop is always kept; otherwise one in five kills yields a random item
            // from the list.
            if (m.ItemDrops[0].IsUnique)
                itemsDropped.Add(m.ItemDrops[0]);
            else if (UnityEngine.Random.Range(0f, 1f) < 0.2f) itemsDropped.Add(m.ItemDrops.GetRandomItem());
        }

        // Experience is tallied after the balance multiplier; gold is tallied raw and scaled only
        // when paid out.
        _battleExpGained  += expGained * _expBalanceMultiplier;
        _battleGoldGained += goldGained;
    }

    /// <summary>
    /// Moves the monster slot panel to its battle or out-of-battle draw depth.
    /// </summary>
    public void UpdateMonsterSlotDepths(bool inBattle = false)
    {
        _monsterSlots.depth = inBattle ? _monsterSlotsDepthBattle : _monsterSlotsDepthDefault;
    }

    /// <summary>
    /// Replaces a monster in place: it blinks out, its slot is freed, and after a frame the new
    /// monster takes the same index and its turn slot.
    /// </summary>
    public IEnumerator ShapeChange(Character target, Character newmonster)
    {
        int index = target.Position;

        yield return StartCoroutine((target as MonsterCharacter).Blink());
        // Positions are refreshed and a frame passes before the new monster is added into the
        // freed index.
        GameManager.Instance.monsterManager.RemoveMonster(index, true);
        GameManager.Instance.monsterManager.UpdateAllPositions(false);
        yield return new WaitForEndOfFrame();
        GameManager.Instance.monsterManager.AddMonsterShapeChangeBattle(newmonster, index);
        // Initiative takes the manager's last added monster, so this must follow
        // AddMonsterShapeChangeBattle directly.
        Initiative.ReplaceCharacter(GameManager.Instance.monsterManager.LastAddedMonster);
        var hud = ScreenHelper.Instance.GetScreen<HUD>("Panel-HUD");
        hud.InitMonsterHUDs();
        yield return new WaitForEndOfFrame();
    }

    /// <summary>
    /// Clears players' cover, turn flags, buffs and conditions, plus monsters' buffs, then resets
    /// the HUD's condition and terrain displays.
    /// </summary>
    public void ClearCharHudAndStates()
    {
        foreach (Character a in GameManager.Instance.players.Values)
        {
            a.StopCover();
            a.myTurn = false;

            // Loops over copies, so the loops are not broken if deactivating changes a.buffs or
            // a.conditions.
            List<Buff> debuffList = new List<Buff>(a.buffs);
            foreach (Buff d in debuffList)
            {
                d.Deactivate();
            }

            List<Condition> condiList = new List<Condition>(a.conditions);
            foreach (Condition d in condiList)
            {
                d.Deactivate();
            }

            // Puts each player back at the origin of its slot.
            a.transform.localPosition = Vector3.zero;
        }

        foreach (Character a in GameManager.Instance.monsterManager.GetAllMonsters(false))
        {
            // For monsters only buffs are deactivated, and null entries are skipped.
            List<Buff> debuffList = new List<Buff>(a.buffs);
            foreach (Buff buff in debuffList)
            {
                if (buff != null)
                {
                    buff.Deactivate();
                }
            }
        }

        HUD hud = ScreenHelper.Instance.GetScreen<HUD>("Panel-HUD");
        hud.ClearConditions();
        hud.UpdatePlayerIndicators();
        hud.terrainEffectHud.ClearAndHide();
    }

    /// <summary>
    /// A scripted battle loop with no rewards and no victory or defeat screen; unlike BattleMode,
    /// it leaves on the spot when battle mode is switched off.
    /// </summary>
    public IEnumerator IntroBattle()
    {
        MasterManager.Instance.runFromBattle = false;
        foreach (var p in GameManager.Instance.players.Values)
        {
            p.levelUpNotice     = false;
            p.HasDeathMark      = false;
        }

        //Assemble Combatents
        var monsters  = GameManager.Instance.monsterManager.GetAllMonsters(false);
        var isBoss    = true;

        questHasBattleHalfDialog   = false;
		questHasBattleQuarterDialog = false;
        var monsterMaxHP            = 0;

        monsters.ForEach(c =>
        {
            monsterMaxHP += c.maxHP;
        });

        if (isBoss)
            MediaLibrary.Instance.PlayMusic("music-battle-boss");
        else
            MediaLibrary.Instance.PlayMusic("music-battle-easy");

		// Turn order is rebuilt here without a roll, so it keeps the order in which characters
		// were added.
		Initiative.Reset();
        Initiative.AddCharacters(GameManager.Instance.monsterManager.GetAllMonsters(false));
        Initiative.AddCharacters(GameManager.Instance.players.Values);
        GameManager.Instance.monsterManager.UpdateDepths();

        ScreenHelper.Instance.Trigger(PanelStates.BattleMode);
        yield return StartCoroutine(InitTerrainEffects(false));
        //wait for battle UI rebuild
        yield return new WaitForEndOfFrame();
        //update battle UI
        yield return StartCoroutine(ScreenHelper.Instance.GetScreen<HUD>("Panel-HUD").InitHUDs());


		// Running away or losing a side ends the loop; the post-battle cleanup below runs only
		// after such an exit.
		while (GameManager.Instance.monsterManager.MonstersAlive > 0 &&
			GameManager.Instance.PlayersAlive() > 0 &&
			!MasterManager.Instance.runFromBattle)
		{
			if (MasterManager.Instance.IsInBattleMode)
			{
				UICamera.selectedObject = null;
				Initiative.NextTurn();
				if (Initiative.roundOver)
				{
					yield return StartCoroutine(ApplyAllTerrainEffects());
				}
				yield return new WaitForSeconds(DelayManager.Instance.CharacterPreActionDelay);
				yield return StartCoroutine(Initiative.CharWithTurn.PlayCharacterTurn());
				GameManager.Instance.monsterManager.ResizeColliders();
				yield return new WaitForSeconds(DelayManager.Instance.CharacterPostActionDelay);

				if (questHasBattleHalfDialog && ShouldShowBattleChat(0.5f, monsterMaxHP))
				{
					yield return StartCoroutine(ShowBattleChat(GameManager.Instance.CurrentQuest.chatBattleHalfHP));
					questHasBattleHalfDialog = false;
				}

				if (questHasBattleQuarterDialog && ShouldShowBattleChat(0.25f, monsterMaxHP))
				{
					yield return StartCoroutine(ShowBattleChat(GameManager.Instance.CurrentQuest.chatBattleQuarterHP));
					questHasBattleQuarterDialog = false;
				}
			}
			else
			{
				// Returns without hiding the HUD or resolving death marks.
				yield break;
			}
		}

		ScreenHelper.Instance.GetScreen<HUD>("Panel-HUD").HideBattleHUD();
        // As in BattleMode, minions are removed and any death mark still held kills its bearer.
        foreach (PlayerCharacter c in GameManager.Instance.players.Values)
        {
            c.ClearSummonedMinions();

            if (c.HasDeathMark)
            {
                c.isDead        = true;
                c.hpTarget      = 0;
                c.HasDeathMark = false;
            }
        }
    }
	#region Battle Chat (Not Dead Code, just Unused)
	public bool CurrentBattleHasUnseenDialog(int index = -1)
	{
		bool chatFound = false;
		if (questHasBattleHalfDialog)
		{
			// A chat index counts only while its HP-threshold dialog is still pending; index -1
			// counts any chat.
			chatFound |= GameManager.Instance.CurrentQuest.chatBattleHalfHP.Find(x => index < 0 || x.index == index) != null;
		}

		if (questHasBattleQuarterDialog)
		{
			chatFound |= GameManager.Instance.CurrentQuest.chatBattleQuarterHP.Find(x => index < 0 || x.index == index) != null;
		}

		return chatFound;
	}
    #endregion
}
