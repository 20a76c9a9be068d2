/*
 * Turns gameplay statistics events into achievement and leaderboard reports through Unity's Social
 * API. Init subscribes a handler to each StatsCenter event and fills a table that maps each listed
 * AchievementID to a Steam, iOS, Google Play and Amazon identifier. The platform column is picked
 * once, from the detected platform. Each handler tests its own condition and adds to progress
 * counters in the shared save and, when one is loaded, the campaign save. It then reports at once
 * or when a counter reaches its threshold. ConfirmAchievementsGranted later re-sends achievements
 * whose saved counters already meet their thresholds.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class KoPP2Achievements
{
    /// <summary>
    /// Picks which save a counter is read from. Global reads the shared save and Campaign reads the
    /// loaded campaign's save, so Campaign counts belong to a single campaign save.
    /// </summary>
    private enum ProgressType
    {
        Global,
        Campaign
    }

    /// <summary>
    /// Set once in Init. GetAchievementID uses it to pick the identifier column for every later
    /// report.
    /// </summary>
    private static PlatformHelper currentPlatform;
    /// <summary>
    /// Maps each achievement to its per-platform identifiers. Only AddIdMapping writes to it,
    /// during Init.
    /// </summary>
    private static Dictionary<AchievementID, Dictionary<PlatformHelper, string>> achievementMap
                            = new Dictionary<AchievementID, Dictionary<PlatformHelper, string>>();

    /// <summary>
    /// Guards Init so a second call neither subscribes the handlers twice nor re-adds mappings,
    /// which would make Dictionary.Add throw.
    /// </summary>
    private static bool inited = false;

    public static void Init()
    {
        if (inited) return;

        // The platform must be known before any handler reports, because GetAchievementID looks it
        // up on every call.
        currentPlatform = Helper.GetPlatform();

        // These are static events, so the handlers stay attached for the rest of the process;
        // nothing here unsubscribes them.
        StatsCenter.KilledMonsterEvent += StatsCenter_KilledMonsterEvent;
        StatsCenter.CharacterLeveledEvent += StatsCenter_CharacterLeveledEvent;
        StatsCenter.SuddenDeathEvent += StatsCenter_SuddenDeathEvent;
        StatsCenter.CraftItemSucceededEvent += StatsCenter_CraftItemSucceededEvent;
        StatsCenter.AllSearchCluesFoundEvent += StatsCenter_AllSearchCluesFoundEvent;
        StatsCenter.PartyGainedNewItemEvent += StatsCenter_PartyGainedNewItemEvent;
        StatsCenter.ModifiedCharacterEvent += StatsCenter_ModifiedCharacterEvent;
        StatsCenter.AddedNewCharacterEvent += StatsCenter_AddedNewCharacterEvent;
        StatsCenter.SkillUpgradedEvent += StatsCenter_SkillUpgradedEvent;
        StatsCenter.UnlockedGoodieEvent += StatsCenter_UnlockedGoodieEvent;
        StatsCenter.EquippedItemEvent += StatsCenter_EquippedItemEvent;
        StatsCenter.GameCompletedEvent += StatsCenter_GameCompletedEvent;
        StatsCenter.WonBossFightEvent += StatsCenter_WonBossFightEvent;
        StatsCenter.FirstVisitToPlaceEvent += StatsCenter_FirstVisitToPlaceEvent;
        StatsCenter.SpentGoldEvent += StatsCenter_SpentGoldEvent;
        StatsCenter.RolledDiceEvent += StatsCenter_RolledDiceEvent;
        StatsCenter.EndedQuestEvent += StatsCenter_EndedQuestEvent;
        StatsCenter.BoughtMagArticleEvent += StatsCenter_BoughtMagArticleEvent;
        StatsCenter.DungeonCompletedEvent += StatsCenter_DungeonCompletedEvent;

        // Until this runs, GetAchievementID returns null for every id and
        // ConfirmAchievementsGranted has no keys to walk, so any report made earlier is dropped.
        AchievementIdMapping();

        inited = true;
    }

    /// <summary>
    /// Gives the counter value at which an achievement counts as earned, for
    /// ConfirmAchievementsGranted. Most are earned by a single event, hence the default of 1;
    /// TheBigSpender's 9001 agrees with the greater-than-9000 test in the gold handler.
    /// </summary>
    private static int GetRequiredProgress(AchievementID id)
    {
        switch (id)
        {
            case AchievementID.TheBigSpender: return 9001;
            case AchievementID.FengShuiMaster: return 5;
            case AchievementID.Collector: return 10;
            case AchievementID.JustLooking: return 5;
            default: return 1;
        }
    }

    /// <summary>
    /// Only JustLooking and Collector are judged per campaign. Their handlers read the campaign
    /// counter, and this keeps the confirmation pass reading that same counter.
    /// </summary>
    private static ProgressType GetProgressType(AchievementID id)
    {
        switch (id)
        {
            case AchievementID.JustLooking: return ProgressType.Campaign;
            case AchievementID.Collector: return ProgressType.Campaign;
            default: return ProgressType.Global;
        }
    }

    /// <summary>
    /// Re-sends each mapped achievement whose saved counter meets its threshold, so an achievement
    /// earned while reporting was impossible, such as before the local user was authenticated,
    /// still reaches the platform. Example: a shared TheBigSpender counter of 9050 is at least 9001
    /// and gets reported; a campaign Collector counter of 7 is below 10 and is skipped.
    /// </summary>
    public static void ConfirmAchievementsGranted()
    {
        var achievements = achievementMap.Keys;
        foreach (var key in achievements)
        {
            if (key == AchievementID.MonstersKilled)
                continue; // Leaderboard score, nothing to do here

            var type = GetProgressType(key);
            var progress = GetAchievementProgress(key, type);
            if (progress >= GetRequiredProgress(key))
                ReportAchievement(key);
        }
    }

    /// <summary>
    /// Only a character-class article whose first content entry is ClassWarlock counts. The Count
    /// check keeps an empty content list from throwing on the index.
    /// </summary>
    private static void StatsCenter_BoughtMagArticleEvent(MagazineInfo.Article article)
    {
        if (article.contentType == MagazineInfo.Article.ContentType.CharacterClass &&
            article.content.Count > 0 && article.content[0] == "ClassWarlock")
        {
            IncrementAchievementProgress(AchievementID.ClassWarlock, 1);
            ReportAchievement(AchievementID.ClassWarlock);
        }
    }

    private static void StatsCenter_EndedQuestEvent(Quest quest)
    {
        // Runs on every quest end and walks all character classes, so each class that is already
        // unlocked is counted and reported again every time. Names must match exactly, and
        // ClassDruid maps to AchievementID.Druid.
        foreach (var characterClass in GameLibrary.Instance.playersClass)
        {
            if (characterClass.gameObject.name == "ClassBarbarian" && characterClass.IsUnlocked)
            {
                IncrementAchievementProgress(AchievementID.ClassBarbarian, 1);
                ReportAchievement(AchievementID.ClassBarbarian);
            }
            else if (characterClass.gameObject.name == "ClassNinja" && characterClass.IsUnlocked)
            {
                IncrementAchievementProgress(AchievementID.ClassNinja, 1);
                ReportAchievement(AchievementID.ClassNinja);
            }
            else if (characterClass.gameObject.name == "ClassMonk" && characterClass.IsUnlocked)
            {
                IncrementAchievementProgress(AchievementID.ClassMonk, 1);
                ReportAchievement(AchievementID.ClassMonk);
            }
            else if (characterClass.gameObject.name == "ClassKnight" && characterClass.IsUnlocked)
            {
                IncrementAchievementProgress(AchievementID.ClassKnight, 1);
                ReportAchievement(AchievementID.ClassKnight);
            }
            else if (characterClass.gameObject.name == "ClassDruid" && characterClass.IsUnlocked)
            {
                IncrementAchievementProgress(AchievementID.Druid, 1);
                ReportAchievement(AchievementID.Druid);
            }
            else if (characterClass.gameObject.name == "ClassPsion" && characterClass.IsUnlocked)
            {
                IncrementAchievementProgress(AchievementID.ClassPsion, 1);
                ReportAchievement(AchievementID.ClassPsion);
            }
        }

        // This is tested on every quest end, so once E3SQ08 is saved as completed, the achievement
        // is counted and reported again after any later quest.
        if (GameManager.Instance.IsQuestCompleted("E3SQ08") ||
            quest.name == "E3SQ08") // check current quest too, in case it is not saved yet
        {
            IncrementAchievementProgress(AchievementID.VirtualReality, 1);
            ReportAchievement(AchievementID.VirtualReality);
        }
    }

    /// <summary>
    /// A roll of 20 or more counts as Lucky and a roll below 2, that is 1 or less, counts as
    /// Unlucky. Rolls from 2 to 19 change nothing.
    /// </summary>
    private static void StatsCenter_RolledDiceEvent(int number)
    {
        if (number >= 20)
        {
            IncrementAchievementProgress(AchievementID.Lucky, 1);
            ReportAchievement(AchievementID.Lucky);
        }
        else if (number < 2)
        {
            IncrementAchievementProgress(AchievementID.Unlucky, 1);
            ReportAchievement(AchievementID.Unlucky);
        }
    }

    /// <summary>
    /// Adds up the gold amounts rather than counting purchases. Example: a counter at 8500 plus a
    /// 600-gold purchase gives 9100, which is above 9000, so the achievement is reported; a counter
    /// at exactly 9000 is not enough.
    /// </summary>
    private static void StatsCenter_SpentGoldEvent(int amount)
    {
        IncrementAchievementProgress(AchievementID.TheBigSpender, amount);
        if (GetAchievementProgress(AchievementID.TheBigSpender, ProgressType.Global) > 9000)
            ReportAchievement(AchievementID.TheBigSpender);
    }

    /// <summary>
    /// Counts only when the number of places visited equals the number of places in the current
    /// campaign, for example the twelfth first visit in a campaign of twelve places. Any other
    /// count is ignored.
    /// </summary>
    private static void StatsCenter_FirstVisitToPlaceEvent(int visitedCount)
    {
        if (visitedCount == GameManager.Instance.currentCampaign.places.Count)
        {
            IncrementAchievementProgress(AchievementID.TheExplorer, 1);
            ReportAchievement(AchievementID.TheExplorer);
        }
    }

    /// <summary>
    /// Every boss win increments the counter and reports again; a repeated report sends the same
    /// full completion.
    /// </summary>
    private static void StatsCenter_WonBossFightEvent()
    {
        IncrementAchievementProgress(AchievementID.BringItOn, 1);
        ReportAchievement(AchievementID.BringItOn);
    }

    private static void StatsCenter_GameCompletedEvent()
    {
        IncrementAchievementProgress(AchievementID.HerosJourney, 1);
        ReportAchievement(AchievementID.HerosJourney);
    }

    /// <summary>
    /// Earned whenever an equip leaves the character with every equipment slot filled. The equipped
    /// item itself is not looked at.
    /// </summary>
    private static void StatsCenter_EquippedItemEvent(Item item, Character character)
    {
        if (character.Equipment.EverySlotInUse())
        {
            IncrementAchievementProgress(AchievementID.DressUp, 1);
            ReportAchievement(AchievementID.DressUp);
        }
    }

    /// <summary>
    /// Each unlocked goodie goes onto the shared counter, so goodies from different campaigns add
    /// together; the report is made once that counter reaches 5.
    /// </summary>
    private static void StatsCenter_UnlockedGoodieEvent(Goodie obj)
    {
        IncrementAchievementProgress(AchievementID.FengShuiMaster, 1);
        if (GetAchievementProgress(AchievementID.FengShuiMaster, ProgressType.Global) >= 5)
            ReportAchievement(AchievementID.FengShuiMaster);
    }

    /// <summary>
    /// Specialist counts only when the upgraded skill's level is exactly 15 after the upgrade.
    /// </summary>
    private static void StatsCenter_SkillUpgradedEvent(Skill skill, PlayerCharacter pChar)
    {
        if (skill.Level == 15)
        {
            IncrementAchievementProgress(AchievementID.Specialist, 1);
            ReportAchievement(AchievementID.Specialist);
        }

        //check for many talents
        bool manyTalents = pChar.skills.Count >= 4;
        // ManyTalents needs at least four skills, all at level 4 or higher. The starting value
        // checks the count, and each pass of the loop ANDs in one skill's level. Example: levels
        // 5, 4, 6 and 4 pass; levels 5, 3, 6 and 4 fail on the 3; and three skills fail whatever
        // their levels.
        foreach (var s in pChar.skills)
            manyTalents &= s.Level >= 4;

        if (manyTalents)
        {
            IncrementAchievementProgress(AchievementID.ManyTalents, 1);
            ReportAchievement(AchievementID.ManyTalents);
        }
    }

    private static void StatsCenter_DungeonCompletedEvent()
    {
        // Reports without touching any counter, unlike the other handlers.
        ReportAchievement(AchievementID.DungeonDelver);
    }

    /// <summary>
    /// Registers the four platform identifiers of each achievement in the order AddIdMapping
    /// expects: Steam, iOS, Google Play, Amazon. Swapping two arguments sends an identifier to the
    /// wrong service.
    /// </summary>
    private static void AchievementIdMapping()
    {
        // MonstersKilled is mapped like the achievements, but it is used only as a leaderboard,
        // through ReportScore.
        AddIdMapping(AchievementID.MonstersKilled, "Monsters Killed",
                                                "KoPP2_Leaderboard_Kills",
                                                "CgkIpojOrOEMEAIQAg",
                                                "leaderboard_MonsterKilled");
        AddIdMapping(AchievementID.Squire, "Squire",
                                                "KoPP2_Achievement_lvl10",
                                                "CgkIpojOrOEMEAIQAQ",
                                                "achievementSquire");
        AddIdMapping(AchievementID.Knight, "Knight",
                                                 "KoPP2_Achievement_lvl20",
                                                 "CgkIpojOrOEMEAIQAw",
                                                 "achievementKnight");
        AddIdMapping(AchievementID.Champion, "Champion",
                                                 "KoPP2_Achievement_lvl30",
                                                 "CgkIpojOrOEMEAIQBA",
                                                 "achievementChampion");
        AddIdMapping(AchievementID.SuddenDeath, "Sudden Death",
                                                 "KoPP2_Achievement_SD",
                                                 "CgkIpojOrOEMEAIQBQ",
                                                 "achievementSuddenDeath");
        AddIdMapping(AchievementID.MadScientist, "Mad Scientist",
                                                 "KoPP2_Achievement_MS",
                                                 "CgkIpojOrOEMEAIQBg",
                                                 "achievementMadScientist");
        AddIdMapping(AchievementID.Crafting1, "Crafting_1",
                                                 "KoPP2_Achievement_C1",
                                                 "CgkIpojOrOEMEAIQBw",
                                                 "achievementCrafting1");
        AddIdMapping(AchievementID.Crafting2, "Crafting_2",
                                                 "KoPP2_Achievement_C2",
                                                 "CgkIpojOrOEMEAIQCA",
                                                 "achievementCrafting2");
        AddIdMapping(AchievementID.Crafting3, "Crafting_3",
                                                 "KoPP2_Achievement_C3",
                                                 "CgkIpojOrOEMEAIQCQ",
                                                 "achievementCrafting3");
        AddIdMapping(AchievementID.DungeonDelver, "Dungeon Delver",
                                                 "NOT SET",
                                                 "CgkIpojOrOEMEAIQCg",
                                                 "achievementDungeonDelver");
        AddIdMapping(AchievementID.JustLooking, "Just Looking",
                                                 "KoPP2_Achievement_IJL",
                                                 "CgkIpojOrOEMEAIQCw",
                                                 "achievementImJustLooking");
        AddIdMapping(AchievementID.Collector, "Collector",
                                                 "KoPP2_Achievement_CR",
                                                 "CgkIpojOrOEMEAIQDA",
                                                 "achievementCollector");
        AddIdMapping(AchievementID.BeardedLady, "Bearded Lady",
                                                 "KoPP2_Achievement_DU",
                                                 "CgkIpojOrOEMEAIQDQ",
                                                 "achievementCosplayIsInMyVeins");
        AddIdMapping(AchievementID.Specialist, "Specialist",
                                                 "KoPP2_Achievement_s15",
                                                 "CgkIpojOrOEMEAIQDg",
                                                 "achievementSpecialist");
        AddIdMapping(AchievementID.ManyTalents, "Many Talents",
                                                 "KoPP2_Achievement_s4",
                                                 "CgkIpojOrOEMEAIQDw",
                                                 "achievementManyTalents");
        AddIdMapping(AchievementID.FengShuiMaster, "Feng Shui Master",
                                                 "KoPP2_Achievement_f5",
                                                 "CgkIpojOrOEMEAIQEA",
                                                 "achievementFengShuiMaster");
        AddIdMapping(AchievementID.DressUp, "Dress Up",
                                                 "NOT SET",
                                                 "CgkIpojOrOEMEAIQEQ",
                                                 "achievementDressUp");
        AddIdMapping(AchievementID.HerosJourney, "Heros Journey",
                                                 "KoPP2_Achievement_HJ",
                                                 "CgkIpojOrOEMEAIQEg",
                                                 "achievementHerosJourney");
        AddIdMapping(AchievementID.BringItOn, "Bring It On",
                                                 "KoPP2_Achievement_BIO",
                                                 "CgkIpojOrOEMEAIQEw",
                                                 "achievementBringItOn");
        AddIdMapping(AchievementID.TheExplorer, "The Explorer",
                                                 "KoPP2_Achievement_TE",
                                                 "CgkIpojOrOEMEAIQFA",
                                                 "achievementTheExplorer");
        AddIdMapping(AchievementID.ClassBarbarian, "Class Barbarian",
                                                 "KoPP2_Achievement_CB",
                                                 "CgkIpojOrOEMEAIQFQ",
                                                 "achievementClassBarbarian");
        AddIdMapping(AchievementID.ClassNinja, "Class Ninja",
                                                 "KoPP2_Achievement_CN",
                                                 "CgkIpojOrOEMEAIQFg",
                                                 "achievementClassNinja");
        AddIdMapping(AchievementID.ClassWarlock, "Class Warlock",
                                                 "KoPP2_Achievement_CW",
                                                 "CgkIpojOrOEMEAIQFw",
                                                 "achievementClassWarlock");
        AddIdMapping(AchievementID.Unlucky, "Unlucky",
                                                 "KoPP2_Achievement_UY",
                                                 "CgkIpojOrOEMEAIQGA",
                                                 "achievementUnlucky");
        AddIdMapping(AchievementID.Lucky, "Lucky",
                                                 "KoPP2_Achievement_LY",
                                                 "CgkIpojOrOEMEAIQGQ",
                                                 "achievementLucky");
        AddIdMapping(AchievementID.TheBigSpender, "The Big Spender",
                                                 "KoPP2_Achievement_TBS",
                                                 "CgkIpojOrOEMEAIQGg",
                                                 "achievementTheBigSpender");
        AddIdMapping(AchievementID.ClassMonk, "Class Monk",
                                                 "KoPP2_Achievement_CM",
                                                 "CgkIpojOrOEMEAIQGw",
                                                 "achievementClassMonk");
        AddIdMapping(AchievementID.Crafting4, "Crafting_4",
                                                 "KoPP2_Achievement_C4",
                                                 "CgkIpojOrOEMEAIQHA",
                                                 "achievementCrafting4");
        AddIdMapping(AchievementID.ClassKnight, "Class Knight",
                                                 "KoPP2_Achievement_CK",
                                                 "CgkIpojOrOEMEAIQHQ",
                                                 "achievementClassKnight");
        AddIdMapping(AchievementID.Crafting5, "Crafting_5",
                                                 "KoPP2_Achievement_C5",
                                                 "CgkIpojOrOEMEAIQHg",
                                                 "achievementCrafting5");
        AddIdMapping(AchievementID.Druid, "Class Druid",
                                                 "KoPP2_Achievement_CD",
                                                 "CgkIpojOrOEMEAIQHw",
                                                 "achievementClassDruid");
        AddIdMapping(AchievementID.ClassPsion, "Class Psion",
                                                 "KoPP2_Achievement_CP",
                                                 "CgkIpojOrOEMEAIQIA",
                                                 "achievementClassPsion");
        AddIdMapping(AchievementID.VirtualReality, "Virtual Reality",
                                                 "KoPP2_Achievement_VR",
                                                 "CgkIpojOrOEMEAIQIQ",
                                                 "achievementVirtualReality");
        AddIdMapping(AchievementID.KingKiller, "King",
                                                 "KoPP2_Achievement_lvl40",
                                                 "CgkIpojOrOEMEAIQIg",
                                                 "achievementKing");
    }

    /// <summary>
    /// Creates the per-platform dictionary the first time an id is seen, then adds one entry per
    /// platform. Mapping the same id twice makes the second Steam Add throw ArgumentException,
    /// because that key already exists.
    /// </summary>
    private static void AddIdMapping(AchievementID id, string steam, string ios, string gPlay, string amazon)
    {
        Dictionary<PlatformHelper, string> item;
        if (!achievementMap.TryGetValue(id, out item))
        {
            item = new Dictionary<PlatformHelper, string>();
            achievementMap.Add(id, item);
        }
        item.Add(PlatformHelper.Steam, steam);
        item.Add(PlatformHelper.iOS, ios);
        item.Add(PlatformHelper.GooglePlay, gPlay);
        item.Add(PlatformHelper.Amazon, amazon);
    }

    /// <summary>
    /// Resolves an achievement to the current platform's identifier. Returns null when the
    /// achievement is unmapped or the platform is not one of the four columns, and the report
    /// methods then send nothing.
    /// </summary>
    private static string GetAchievementID(AchievementID achievement)
    {
        Dictionary<PlatformHelper, string> idForPlatform;
        string foundId;
        if (achievementMap.TryGetValue(achievement, out idForPlatform)
            && idForPlatform.TryGetValue(currentPlatform, out foundId))
        {
            return foundId;
        }

        return null;
    }

    private static void StatsCenter_AddedNewCharacterEvent(PlayerCharacter character)
    {
        CheckForBeardedLady(character);
    }

    private static void StatsCenter_ModifiedCharacterEvent(PlayerCharacter character)
    {
        CheckForBeardedLady(character);
    }

    /// <summary>
    /// Used by both the add and the modify handlers, so a female dwarf is counted again each time
    /// she is created or edited. The race name must match "Dwarf" exactly.
    /// </summary>
    private static void CheckForBeardedLady(PlayerCharacter character)
    {
        if (character.isFemaleCharacter && character.characterRace.raceName == "Dwarf")
        {
            IncrementAchievementProgress(AchievementID.BeardedLady, 1);
            ReportAchievement(AchievementID.BeardedLady);
        }
    }

    private static void StatsCenter_PartyGainedNewItemEvent(Item item)
    {
        // Only unique items count, and they go onto both counters. The threshold of 10 is tested
        // against the campaign counter, so ten unique items spread across campaigns are not
        // enough.
        if (item.IsUnique)
        {
            IncrementAchievementProgress(AchievementID.Collector, 1);
            if (GetAchievementProgress(AchievementID.Collector, ProgressType.Campaign) >= 10)
                ReportAchievement(AchievementID.Collector);
        }
    }

    private static void StatsCenter_AllSearchCluesFoundEvent()
    {
        // Like Collector, this is judged per campaign: the report is made once the campaign
        // counter reaches 5.
        IncrementAchievementProgress(AchievementID.JustLooking, 1);
        if (GetAchievementProgress(AchievementID.JustLooking, ProgressType.Campaign) >= 5)
            ReportAchievement(AchievementID.JustLooking);
    }

    private static void StatsCenter_CraftItemSucceededEvent(Item item, bool knownRecipe, int cost)
    {
        // An item crafted without a known recipe earns MadScientist. Separately, its enchantment
        // level picks one of the five crafting achievements, so a single craft can report two.
        if (!knownRecipe)
        {
            IncrementAchievementProgress(AchievementID.MadScientist, 1);
            ReportAchievement(AchievementID.MadScientist);
        }

        // Enchantment levels other than 1 to 5 match no case.
        switch (item.EnchantmentLevel)
        {
            case 1:
                IncrementAchievementProgress(AchievementID.Crafting1, 1);
                ReportAchievement(AchievementID.Crafting1);
                break;
            case 2:
                IncrementAchievementProgress(AchievementID.Crafting2, 1);
                ReportAchievement(AchievementID.Crafting2);
                break;
            case 3:
                IncrementAchievementProgress(AchievementID.Crafting3, 1);
                ReportAchievement(AchievementID.Crafting3);
                break;
            case 4:
                IncrementAchievementProgress(AchievementID.Crafting4, 1);
                ReportAchievement(AchievementID.Crafting4);
                break;
            case 5:
                IncrementAchievementProgress(AchievementID.Crafting5, 1);
                ReportAchievement(AchievementID.Crafting5);
                break;
        }
    }

    private static void StatsCenter_SuddenDeathEvent(Character obj)
    {
        // Counts only when the event's character is a MonsterCharacter; the is test also accepts
        // any type derived from it.
        if (obj is MonsterCharacter)
        {
            IncrementAchievementProgress(AchievementID.SuddenDeath, 1);
            ReportAchievement(AchievementID.SuddenDeath);
        }
    }

    private static void StatsCenter_CharacterLeveledEvent(PlayerCharacter c)
    {
        // Acts only when the new level is exactly 10, 20, 30 or 40; any other level passes through
        // the switch with no effect.
        switch (c.Level)
        {
            case 10:
                IncrementAchievementProgress(AchievementID.Squire, 1);
                ReportAchievement(AchievementID.Squire);
                break;
            case 20:
                IncrementAchievementProgress(AchievementID.Knight, 1);
                ReportAchievement(AchievementID.Knight);
                break;
            case 30:
                IncrementAchievementProgress(AchievementID.Champion, 1);
                ReportAchievement(AchievementID.Champion);
                break;
            case 40:
                IncrementAchievementProgress(AchievementID.KingKiller, 1);
                ReportAchievement(AchievementID.KingKiller);
                break;
        }
    }

    /// <summary>
    /// Feeds a leaderboard rather than an achievement. The shared kill counter is incremented and
    /// its whole value is submitted as the score, for example 42 once the shared save holds 42
    /// kills.
    /// </summary>
    private static void StatsCenter_KilledMonsterEvent(MonsterCharacter monster)
    {
        IncrementAchievementProgress(AchievementID.MonstersKilled, 1);

        int monstersKilled = GetAchievementProgress(AchievementID.MonstersKilled, ProgressType.Global);
        ReportScore(AchievementID.MonstersKilled, monstersKilled);
    }

    /// <summary>
    /// Returns 0 instead of failing when the chosen save, its progress dictionary or the entry is
    /// missing, so callers can compare against a threshold before any save exists.
    /// </summary>
    private static int GetAchievementProgress(AchievementID id, ProgressType pType)
    {
        if ((pType == ProgressType.Global && SaveManager.Instance.SharedSave == null) ||
            (pType == ProgressType.Campaign && SaveManager.Instance.CampaignSave == null))
            return 0;

        var progressDict = pType == ProgressType.Global ? SaveManager.Instance.SharedSave.Achievements.Progress
                                                        : SaveManager.Instance.CampaignSave.Achievements.Progress;
        if (progressDict == null)
            return 0;

        int foundProgress;
        if (!progressDict.TryGetValue(id, out foundProgress))
            foundProgress = 0;
        return foundProgress;
    }

    private static void IncrementAchievementProgress(AchievementID id, int progress)
    {
        // Writes the same amount to the shared counter and, when a campaign save is loaded, to the
        // campaign counter, so the two progress types stay in step. The shared save must exist
        // before any handler runs.
        var sharedProgress = SaveManager.Instance.SharedSave.Achievements.Progress;
        sharedProgress.AddOrIncrement(id, progress);

        if (SaveManager.Instance.CampaignSave != null)
        {
            var campaignProgress = SaveManager.Instance.CampaignSave.Achievements.Progress;
            campaignProgress.AddOrIncrement(id, progress);
        }
    }

    private static void ReportAchievement(AchievementID id)
    {
        string idString = GetAchievementID(id);
        // Reports full completion, 100 on the Social API's percentage scale, only when an
        // identifier exists, a social platform is active and the local user is authenticated.
        // Otherwise nothing is sent, but the saved counter remains, so ConfirmAchievementsGranted
        // can send it later. The null callback means the result is not checked.
        if (!String.IsNullOrEmpty(idString) && Social.Active != null && Social.localUser.authenticated)
        {
            Social.Active.ReportProgress(idString, 100, null);
        }
    }

    private static void ReportScore(AchievementID id, long score)
    {
        string idString = GetAchievementID(id);
        // Uses the same guard as ReportAchievement. A score that is not sent is not retried, but
        // the next kill submits the full total again.
        if (!String.IsNullOrEmpty(idString) && Social.Active != null && Social.localUser.authenticated)
        {
            Social.Active.ReportScore(score, idString, null);
        }
    }
}
