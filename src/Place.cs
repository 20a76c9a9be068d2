/*
 * A MonoBehaviour describing one map location: its travel links, monsters, quests, secrets and
 * quest-driven background effects. Road, teleport and air links are stored as serialized
 * ConnectionData lists and exposed only as the destinations whose link is unlocked, which
 * ConnectedTo and GetNearbyPlaces build on. Quest queries start from Quests, which pulls every
 * quest in GameLibrary tied to this object's name, then filter by completion, visibility and
 * CheckQuestPrequisites; QuestCompletedPercentage weighs those quests together with the secrets.
 * GetMonsters merges the configured monster names with the targets of a current Locate or Collect
 * quest set here, and GetHigherLevelOfMonster reads the top level from that list. Most results
 * depend on the GameManager, GameLibrary and SaveManager singletons.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;

public class Place : MonoBehaviour
{
    public bool showOnMap = true;

    /// <summary>
    /// Serialized so they can be edited in the inspector, but read only through the ConnectedBy
    /// properties, which drop links that are not yet unlocked.
    /// </summary>
    [SerializeField]
    List<ConnectionData> _connectedByRoad = new List<ConnectionData>();

    [SerializeField]
    List<ConnectionData> _connectedByTeleport = new List<ConnectionData>();

    [SerializeField]
    List<ConnectionData> _connectedByAirTravel = new List<ConnectionData>();

    public List<TerrainEffect> TerrainEffects = new List<TerrainEffect> ();

    public bool showOnlyAfterVisit;
    public Quest showOnlyAfterQuestDone;
    public bool showDuringQuest;
    public PlaceMusic placeMusic;
    public PlaceElements elements;
    public string icon;
    public int level;
    public Quest teleportUnlockQuest;
    public Vector2 position;
    /// <summary>
    /// Monster names resolved by GetMonsters; replaced in OnEnable by every monster key in the
    /// library when CanFightAllEnemiesInEnemiesList is set.
    /// </summary>
    public List<string> monsters;
    public string backgroundImage;
    public string frontImage;
    public bool isSurroundedByWater;
    public List<Secret> secrets;
    public QuestRequiredEffect questRequiredBackgroundEffect;

    public bool RandomizeOneTerrainEffect;

    public bool CanFightAllEnemiesInEnemiesList;

    [HideInInspector]
    
    public LocationVariationContainer BackgroundVariationsContainer;

    [ContextMenu("UpgradeFromOldSystem")]
    public void UpgradeFromOldSystem ()
    {

    }
    [HideInInspector]
    public DijkstraHelper dijkstraHelper;
    
    // Hack to check if this is a dungeon boss room
    public bool IsDungeonBossRoom {
        // True only when this Place is a Dungeon, its current room's event is a battle, and at
        // least one of that event's entries lacks "RandomBattle" in eventAttribute1; a room made
        // only of random battles is not a boss room.
        get {
            if (this as Dungeon == null)
                return false;

            if (((Dungeon)this).currentRoom != null) {
                DungeonEvent currentEvent = GetComponent<Dungeon>().currentRoom.currentEvent;
                if (currentEvent != null && currentEvent.dungeonEventType == DungeonEventType.Battle) {
                    return currentEvent.dungeonEvents.Find (X => !X.eventAttribute1.Contains ("RandomBattle")) != null;
                }
            }
            return false;
        }
    }

    public string placeName {
        get {
            // Localized through the "Places" table keyed by the GameObject name, so renaming the
            // object changes which text is found.
            return Language.Get(gameObject.name, "Places");
        }
    }
    public string description {
        get {
            // Same table with a "_Description" suffix; an object named Forest looks up
            // Forest_Description.
            return Language.Get(gameObject.name + "_Description", "Places");
        }
    }
    
    // This is the level where the battle is
    // Should be used as a base for the difficulty at the current place.
    public virtual int Level { get { return level + 30 * SaveManager.Instance.CampaignSave.NewGamePlus; } }

    public List<string> ConnectedByRoad {
        get {
            return GetAllUnlockedConnections (_connectedByRoad);
        }
    }

    public List<string> ConnectedByTeleport {
        get {
            return GetAllUnlockedConnections (_connectedByTeleport);
        }
    }

    public List<string> ConnectedByAirTravel {
        get {
            return GetAllUnlockedConnections (_connectedByAirTravel);
        }
    }

    /// <summary>
    /// Builds a fresh list on every call, keeping only unlocked connections in their stored order,
    /// so callers may change the result without touching the serialized data.
    /// </summary>
    List<string> GetAllUnlockedConnections (List<ConnectionData> connections) {
        return new List<string> (
            connections
                .Where (c => c.Unlocked)
                .Select (c => c.Destination));
    }

    /// <summary>
    /// Pairs a destination name with the travel method that reaches it, as yielded by ConnectedTo.
    /// </summary>
    public class Connection
    {
        public string placeName;
        public TravelMethod travelMethod;
    }

    public IEnumerable<Connection> ConnectedTo {
        get {
            // The three unlocked lists are built when the getter runs; the pairing with travel
            // methods is lazy, and the result comes out road links first, then air, then teleport.
            var connectedByRoad = GetWithTravelMethod(ConnectedByRoad, TravelMethod.ByRoad);
            var connectedByAirTravel = GetWithTravelMethod(ConnectedByAirTravel, TravelMethod.ByAir);
            var connectedByTeleport = GetWithTravelMethod (ConnectedByTeleport, TravelMethod.ByTeleport);

            return connectedByRoad.Concat(connectedByAirTravel).Concat(connectedByTeleport);
        }
    }

    IEnumerable<Connection> GetWithTravelMethod (List<string> list, TravelMethod method) {
        return list.Select (c => new Connection { placeName = c, travelMethod = method } );
    }

    public IEnumerable<Quest> Quests
    {
        get
        {
            // Matched by this object's name against the quest's origin, where or delivery place;
            // the query is lazy and re-reads the library every time it is enumerated.
            var quests = GameLibrary.Instance.GetAllQuests().Where(q => q != null && (q.originPlaceName == name ||
                                                                                      q.wherePlaceName == name
                                                                                      ||q.deliveryPlaceName == name));
            
            return quests;
        }
    }

    public float QuestCompletedPercentage
    {
        get
        {
            // Campaign quests weigh 3, other quests 2 and each secret 1. Example: one completed
            // campaign quest, one open side quest and two secrets with one found give (3 + 0 + 1)
            // / (3 + 2 + 2) = 4/7, about 0.57.
            if (Quests.Count() > 0 || secrets != null && secrets.Count > 0)
            {
                int total = 0;
                int current = 0;
                foreach (Quest q in Quests)
                {
                    // Hidden quests, quests flagged as not counting, and quests whose magazine
                    // article is still locked add nothing to either total.
                    if (q.hideInQuestMenu || q.DoNotCountToCompleted ||
                             (!string.IsNullOrEmpty(q.magazineArticlePreRequisite) && !GameManager.Instance.IsMagazineContentUnlocked(q.magazineArticlePreRequisite)))
                        continue;

                    if (q.isCampaignQuest)
                    {
                        total += 3;
                        if (GameManager.Instance.IsQuestCompleted(q.name))
                        {
                            current += 3;
                        }
                    }
                    else
                    {
                        total += 2;
                        if (GameManager.Instance.IsQuestCompleted(q.name))
                        {
                            current += 2;
                        }
                    }
                }

                foreach (Secret secret in secrets)
                {
                    total += 1;
                    if (secret.Found)
                    {
                        current += 1;
                    }
                }

                // Reached when every quest was skipped and there are no secrets; an empty total
                // counts as fully complete instead of dividing by zero.
                if (total == 0f)
                    return 1;

                return (float)current/(float)total;
            }
            return 1;
        }
    }

    void OnEnable()
    {   
        // Clears the record of chats used in the current scene each time this place is enabled.
        ChatManager.Instance.usedChatsInCurrentScene.Clear();

        // Searching is turned on whenever the place holds at least one secret.
        if (this.secrets.Count > 0)
        {
            elements.canSearch = true;
        }

        if (CanFightAllEnemiesInEnemiesList) {
            monsters = new List<string>();
            foreach (var m in GameLibrary.Instance.dicMonster) {
                monsters.Add (m.Key);
            }
        }
    }

    public virtual List<Character> GetMonsters() {
        List<Character> mlist = new List<Character>();
        foreach(string m in this.monsters)
        {
            // Names the library cannot resolve are skipped.
            Character p = GameLibrary.Instance.GetMonster(m);
            if(p != null)
            {
                mlist.Add(p);
            }
        }
        
        // Extra monsters are added only while the current quest is a Locate quest whose target
        // place has this object's name.
        if (GameManager.Instance.CurrentQuest != null && GameManager.Instance.CurrentQuest.questType == QuestType.Locate && GameManager.Instance.CurrentQuest.@where.name == this.name)
        {
            // Without the drop flag the quest's own target monster is added; with it, every
            // monster in its drop list is added instead.
            if (!GameManager.Instance.CurrentQuest.whatInMonstersThatDrop)
            {
                Character cq = GameLibrary.Instance.GetMonster(GameManager.Instance.CurrentQuest.what);
                // The Contains check keeps an entry from being added twice when the quest monster
                // is already among the place's own monsters.
                if (!mlist.Contains(cq))
                {
                    mlist.Add(cq);

                }
            }
            else {
                foreach (string cqm in GameManager.Instance.CurrentQuest.monstersThatDrop)
                {
                    Character cq = GameLibrary.Instance.GetMonster(cqm);
                    if (!mlist.Contains(cq))
                    {
                        mlist.Add(cq);
                    }
                }
            }
        }

        // A Collect quest set here adds all monsters in its drop list in the same way.
        if (GameManager.Instance.CurrentQuest != null && GameManager.Instance.CurrentQuest.questType == QuestType.Collect && GameManager.Instance.CurrentQuest.@where.name == this.name)
        {

            for (int i = 0; i < GameManager.Instance.CurrentQuest.monstersThatDrop.Count; i++)
            {
               
                    Character cq = GameLibrary.Instance.GetMonster(GameManager.Instance.CurrentQuest.monstersThatDrop[i]);
                    if (!mlist.Contains(cq))
                    {
                        mlist.Add(cq);
                    }
                                
            }
            
        }

      
        return mlist;
    }

    public IEnumerable<Quest> GetQuests()
    {
        // Open quests that start here, are visible and have their prerequisites met; GetSideQuests
        // and GetMainQuests split this same set by isCampaignQuest.
        var quests = Quests.Where(q => !GameManager.Instance.IsQuestCompleted(q.name) &&
                q.originPlaceName == name
                && !q.hideInQuestMenu && CheckQuestPrequisites(q));

        return quests;
    }

    public IEnumerable<Quest> GetSideQuests()
    {
        var quests = Quests.Where(q => !GameManager.Instance.IsQuestCompleted(q.name) &&
                q.originPlaceName == name
                && !q.hideInQuestMenu && CheckQuestPrequisites(q) && !q.isCampaignQuest);

        return quests;
    }

    public IEnumerable<Quest> GetMainQuests()
    {
        var quests = Quests.Where(q => !GameManager.Instance.IsQuestCompleted(q.name) &&
                q.originPlaceName == name
                && !q.hideInQuestMenu && CheckQuestPrequisites(q) && q.isCampaignQuest);

        return quests;
    }

    /// <summary>
    /// The magazine check comes first and blocks a quest even when it has no other prerequisites.
    /// </summary>
    bool CheckQuestPrequisites(Quest quest)
    {
        if (!string.IsNullOrEmpty(quest.magazineArticlePreRequisite) && !GameManager.Instance.IsMagazineContentUnlocked(quest.magazineArticlePreRequisite))
                return false;
            
        // With no quest, secret encounter or monster manual prerequisites at all, the quest is
        // available.
        if((quest.preRequisites == null || quest.preRequisites.Count == 0) &&
                    (quest.sePreRequisites == null || quest.sePreRequisites.Count == 0) &&
                    (quest.monstermanualPreRequisites == null || quest.monstermanualPreRequisites.Count == 0))
                {
                    return true;
                }
        
        // In OR mode one completed quest prerequisite is enough, and secret encounter and monster
        // manual prerequisites are not checked; if no listed quest is completed, the quest stays
        // locked.
        if(quest.OrCheck) {

            foreach(Quest q in quest.preRequisites)
            {
                // Null entries are logged and skipped, so in OR mode a list of only nulls leaves
                // the quest locked, while in AND mode it does not block.
                if (q == null)
                {
                    Debug.Log("Quest name has missing prerequisite: " + quest.name);
                    continue;
                }

                if(GameManager.Instance.IsQuestCompleted(q.name)) {
                    return true;
                }
            }

            return false;
        } else {
            // AND mode: every listed quest and secret encounter must be completed and every
            // monster manual entry fully explored.
            foreach(Quest q in quest.preRequisites)
            {
                if (q == null)
                {
                    Debug.Log("Quest name has missing prerequisite: " + quest.name);
                    continue;
                }

                if(!GameManager.Instance.IsQuestCompleted(q.name))
                {
                    return false;
                }  
            }

            foreach (SecretEncounter q in quest.sePreRequisites)
            {
                if (q == null) {
                    Debug.Log("Quest name has missing se prerequisite: " + quest.name);
                    continue;
                }

                if (!GameManager.Instance.IsSecretEncounterCompleted(q.name)) {
                    return false;
                }
            }

            if (quest.monstermanualPreRequisites != null && quest.monstermanualPreRequisites.Count > 0) {
                for (int i = 0; i < quest.monstermanualPreRequisites.Count; i++) {
                    // A monster whose progress is below 1 blocks the quest; a monster with no
                    // manual entry is only logged and does not block.
                    if (MonsterManual.Instance.GetMonsterInfo(quest.monstermanualPreRequisites[i]) != null &&
                    MonsterManual.Instance.GetMonsterInfo(quest.monstermanualPreRequisites[i]).OverAllProgress() < 1f)
                    {
                        return false;
                    }

                    if (MonsterManual.Instance.GetMonsterInfo(quest.monstermanualPreRequisites[i]) == null) {
                        Debug.Log(quest.monstermanualPreRequisites[i]);
                    }
                }
            }

            return true;
        }
    }

    public int GetHigherLevelOfMonster()
    {
        List<Character> list = GetMonsters();
        // Descending by level, so the first element is the strongest monster.
        list.Sort(delegate(Character x, Character y)
        {
            return (y.Level - x.Level);
        });

        // A place with no monsters falls back to its own Level, which includes the New Game Plus
        // bonus.
        return (list.Count > 0) ? list[0].Level : Level;

    }

    public List<Place> GetNearbyPlaces(TravelMethod travelType)
    {
        List<Place> tList = new List<Place>();

        // Any travel method other than road or air is treated as teleport.
        List<string> tlist1 = travelType == TravelMethod.ByRoad ? ConnectedByRoad : (travelType == TravelMethod.ByAir ? ConnectedByAirTravel : ConnectedByTeleport);

        foreach (string str in tlist1)
        {
            Place p = GameLibrary.Instance.GetPlace(str, false);
            // Destinations the library cannot return as a Place are left out.
            if (p != null)
            {
                tList.Add(p);
            }
        }

        return tList;

    }


    public void EnableQuestDependedBgAnimation(string questname)
    {

        // Acts only when both the trigger quest and the effect name are set; the settings come
        // from the GameManager's current place, while the background is located by this object's
        // backgroundImage.
        if (GameManager.Instance.placeGO.questRequiredBackgroundEffect.questName != string.Empty && GameManager.Instance.placeGO.questRequiredBackgroundEffect.bgEffectName != string.Empty)
        {
            if (GameManager.Instance.placeGO.questRequiredBackgroundEffect.disableEffectQuest == questname)
            {
                // The background is looked up as a "(Clone)" child of the Panel-Background screen,
                // the name Unity gives an instantiated copy, and the effect is a child of that
                // background.
                var area = ScreenHelper.Instance.GetScreen("Panel-Background").transform.FindChild(backgroundImage + "(Clone)");
                area.transform.FindChild(GameManager.Instance.placeGO.questRequiredBackgroundEffect.bgEffectName).gameObject.SetActive(false);
            }
            // The disable check runs first, so when the disabling quest and the enabling quest are
            // the same, the effect ends active.
            if (GameManager.Instance.placeGO.questRequiredBackgroundEffect.questName == questname)
            {
               var area = ScreenHelper.Instance.GetScreen("Panel-Background").transform.FindChild (backgroundImage + "(Clone)");
               area.transform.FindChild (GameManager.Instance.placeGO.questRequiredBackgroundEffect.bgEffectName).gameObject.SetActive (true);
                
            }
        }
    }

    /// <summary>
    /// Scratch state for a shortest-path search over places: the distance reached so far and the
    /// name of the place it was reached from.
    /// </summary>
    public struct DijkstraHelper {
        public int distance;
        public string previous;
    }
}
