/*
 * Keeps the battlefield's enemy places. A serialized left-to-right list of places each holds at
 * most one monster and a slot transform with a box collider, and a fill order decides which place
 * each new monster takes. The largest enemy size present sets how many places are usable (7, 5, 3
 * or 1), and UpdateFillOrder uses that count to set both the fill order and the static slot
 * numbers that PositionToChat reads. Adding a monster copies a prototype into the next free place
 * in fill order; UpdateAllPositions then lays places out from the centre by fill rank, sets sprite
 * depth by row and resizes colliders. Initialize must run first so each place knows its index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[Serializable]
public class MonsterManager : JalririaGames.JalririaScript
{
    /// <summary>
    /// One battlefield position. monster and index are not serialized, so index stays 0 until
    /// Initialize sets it. IsAvailable marks whether the position falls inside the current usable
    /// count.
    /// </summary>
    [Serializable]
    public class Place
    {
        [NonSerialized]
        public MonsterCharacter monster;
        public Transform monsterSlot;
        [NonSerialized]
        public int index;

        public bool IsAvailable { get; set; }

        /// <summary>
        /// Replaces the occupant without destroying the old one. The slot object is shown only for
        /// a living monster, so a dead or null occupant hides it; any non-null monster, dead or
        /// alive, is then snapped to this place.
        /// </summary>
        public void SetMonster(MonsterCharacter newMonster)
        {
            monster = newMonster;
            monsterSlot.gameObject.SetActive(monster != null && !monster.isDead);
            if (monster != null)
                monster.SnapToSlot(this);
        }

        /// <summary>
        /// Even left-to-right indices form the front row, so 0, 2, 4 and 6 are front and 1, 3 and 5
        /// are back, the same rule as IsInFrontRow(int).
        /// </summary>
        public bool IsInFrontRow
        {
            get
            {
                return index % 2 == 0;
            }
        }

        /// <summary>
        /// A place counts as free when it is inside the usable range and holds nothing or a dead
        /// monster, so a corpse can be replaced by a new arrival.
        /// </summary>
        public bool IsFree
        {
            get
            {
                return IsAvailable && (monster == null || monster.isDead);
            }
        }
    }

    /// <summary>
    /// Smallest collider width used when only one monster, alive or dead, is on the field.
    /// </summary>
    private const int MinColliderWidthForOneMonster = 70;
    private const bool USE_LINEAR_SORTING = true;

    /// <summary>
    /// Left-to-right places set in the inspector. At least seven are needed, because
    /// UpdateFillOrder indexes up to 6 when it builds the fill order.
    /// </summary>
    [SerializeField]
    private List<MonsterManager.Place> placesLeftToRight = new List<Place>(7);
    /// <summary>
    /// Holds the same Place objects as placesLeftToRight, reordered so that element 0 is the place
    /// filled first. PlacesInFillOrder builds it lazily, and it is rebuilt whenever the usable
    /// count changes.
    /// </summary>
    private List<MonsterManager.Place> _placesInOrder;
    /// <summary>
    /// Usable place count that the current fill order was built for; UpdateFillOrder returns early
    /// when asked for the same count.
    /// </summary>
    private int _currentSlotCount;
    /// <summary>
    /// Largest size seen since the last reset. LargestMonster only raises it, and only Reset and
    /// RemoveMonster lower it back to M.
    /// </summary>
    private Character.EnemySize _largestMonster;
    /// <summary>
    /// Filled by ShufflePositions: each monster in the usable ranks, mapped to its fill rank before
    /// the shuffle.
    /// </summary>
    public Dictionary<Character, int> PositionsBeforeShuffle = new Dictionary<Character, int>();

    /// <summary>
    /// Left-to-right place indices in fill order: FirstSlot is taken first and SeventhSlot last.
    /// They are static, so every MonsterManager shares the values last written by UpdateFillOrder.
    /// </summary>
    public static int FirstSlot { get; private set; }
    public static int SecondSlot { get; private set; }
    public static int ThirdSlot { get; private set; }
    public static int FourthSlot { get; private set; }
    public static int FifthSlot { get; private set; }
    public static int SixthSlot { get; private set; }
    public static int SeventhSlot { get; private set; }

    public Character LastAddedMonster { get; set; }

    /// <summary>
    /// Linear search by reference. It returns null if the monster is not seated, and the first
    /// empty place when monster is null.
    /// </summary>
    public MonsterManager.Place GetSlotForMonster(MonsterCharacter monster)
    {
        return placesLeftToRight.Find(X => X.monster == monster);
    }

    /// <summary>
    /// Rebuilds the fill order for count usable places, and the first count places from the left
    /// become available. The switch picks a centre-outward order: count 3 gives 1, 0, 2 and count 5
    /// gives 2, 1, 3, 0, 4. Counts the switch does not list leave the static slots as they were.
    /// </summary>
    private void UpdateFillOrder(int count)
    {
        if (_currentSlotCount == count)
            return;
        _currentSlotCount = count;
        // A count equal to Constants.MaxMonsters uses the seven-place order 3, 2, 4, 1, 5, 0, 6,
        // so the centre place fills first and later ones alternate left and right.
        bool useLinear = count == Constants.MaxMonsters;
        for (int i = 0; i < placesLeftToRight.Count; i++)
            placesLeftToRight[i].IsAvailable = i < count;
        if (!useLinear)
        {
            switch (count)
            {
                case 1:
                    FirstSlot = 0;
                    SecondSlot = 1;
                    ThirdSlot = 2;
                    FourthSlot = 3;
                    FifthSlot = 4;
                    SixthSlot = 5;
                    SeventhSlot = 6;
                    break;
                case 3:
                    FirstSlot = 1;
                    SecondSlot = 0;
                    ThirdSlot = 2;
                    FourthSlot = 3;
                    FifthSlot = 4;
                    SixthSlot = 5;
                    SeventhSlot = 6;
                    break;
                case 5:
                    FirstSlot = 2;
                    SecondSlot = 1;
                    ThirdSlot = 3;
                    FourthSlot = 0;
                    FifthSlot = 4;
                    SixthSlot = 5;
                    SeventhSlot = 6;
                    break;
            }
        }
        else
        {
            FirstSlot = 3;
            SecondSlot = 2;
            ThirdSlot = 4;
            FourthSlot = 1;
            FifthSlot = 5;
            SixthSlot = 0;
            SeventhSlot = 6;
        }

        // Seated monsters, dead ones included, are lifted out in old fill order and put back rank
        // by rank into the new order, so the n-th filled monster stays n-th. Example: going from
        // count 3 (order 1, 0, 2) to 7, the monster in place 1 moves to place 3, the one in place
        // 0 to place 2, and the one in place 2 to place 4.
        List<MonsterCharacter> monsters = new List<MonsterCharacter>();
        if (_placesInOrder != null)
        {
            _placesInOrder.ForEach(X =>
            {
                if (X.monster != null)
                {
                    monsters.Add(X.monster);
                    X.SetMonster(null);
                }
            });
        }
        _placesInOrder = new List<Place>(placesLeftToRight.Count)
        {
            placesLeftToRight[FirstSlot],
            placesLeftToRight[SecondSlot],
            placesLeftToRight[ThirdSlot],
            placesLeftToRight[FourthSlot],
            placesLeftToRight[FifthSlot],
            placesLeftToRight[SixthSlot],
            placesLeftToRight[SeventhSlot]
        };
        for (int i = 0; i < monsters.Count; i++)
        {
            _placesInOrder[i].SetMonster(monsters[i]);
        }
    }

    /// <summary>
    /// Builds the fill order on first use from the largest size present, so later readers get a
    /// list.
    /// </summary>
    private List<MonsterManager.Place> PlacesInFillOrder
    {
        get
        {
            if (_placesInOrder == null)
                UpdateFillOrder(GetTrueMaxMonsters(LargestMonster));
            return _placesInOrder;
        }
    }

    /// <summary>
    /// Gives each place its left-to-right index. Rows, neighbours, Position and free-place lookups
    /// all depend on this, because index is not serialized.
    /// </summary>
    public void Initialize()
    {
        for (int i = 0; i < placesLeftToRight.Count; i++)
            placesLeftToRight[i].index = i;
    }

    /// <summary>
    /// Clears the field. Each occupant is destroyed without rebuilding the fill order per removal,
    /// and each slot collider is re-enabled. The size then drops to M, so the order is rebuilt once
    /// for seven places, which does nothing if that was already the count.
    /// </summary>
    public void Reset()
    {
        LastAddedMonster = null;
        foreach (MonsterManager.Place place in placesLeftToRight)
        {
            if (place.monster != null)
            {
                // Position is read as a left-to-right index here. UpdatePlacePosition and
                // ShufflePositions set it to place.index, while AddMonsterToSlot first sets it to
                // the index it was given.
                RemoveMonster(place.monster.Position, false);
            }

            BoxCollider monsterCollider = place.monsterSlot.collider as BoxCollider;
            monsterCollider.enabled = true;
        }
        _largestMonster = Character.EnemySize.M;
        UpdateFillOrder(GetTrueMaxMonsters(_largestMonster));
    }

    public int MonstersAlive
    {
        get
        {
            return GetAllMonsters(false).Count;
        }
    }

    /// <summary>
    /// One past the rightmost occupied left-to-right index, counting dead monsters, or -1 when
    /// every place is empty; a monster only in place 4 gives 5.
    /// </summary>
    private int FurthestSlotInUse
    {
        get
        {
            for (int i = placesLeftToRight.Count - 1; i > -1; i--)
                if (placesLeftToRight[i].monster != null)
                    return i + 1;
            return -1;
        }
    }

    /// <summary>
    /// Free places in fill order, so element 0 is the one the next monster would take.
    /// </summary>
    public List<MonsterManager.Place> GetFreePlaces()
    {
        return PlacesInFillOrder.FindAll(X => X.IsFree);
    }

    // 1 front, 0 back
    public List<MonsterManager.Place> GetFreePlacesForRow(bool getFrontRow)
    {
        return GetFreePlaces().FindAll(X => X.IsInFrontRow == getFrontRow);
    }

    /// <summary>
    /// Tries to find a free backrow slot in the monsters fill order. If not possible to find it will return the first free slot.
    /// </summary>
    public int TryGetFreeBackRowSlot()
    {
        // The returned number is a fill-order rank, not a left-to-right index, which is why the
        // place is found again by its index. A -1 result comes only through FirstFreeSlot when
        // nothing is free.
        List<MonsterManager.Place> places = GetFreePlacesForRow(false);
        if (places.Count > 0)
        {
            return PlacesInFillOrder.FindIndex(X => X.index == places[0].index);
        }
        return FirstFreeSlot;
    }

    /// <summary>
    /// monsterIndex is a fill-order rank. With -1, the capacity check and the first free rank
    /// choose it; an explicit rank skips this capacity check, though AddMonsterToSlot still applies
    /// its own.
    /// </summary>
    public void AddMonsterMidBattle(Character monster, int monsterIndex = -1)
    {
        if (monsterIndex == -1)
        {
            if (!CanAddMonster((MonsterCharacter)monster))
                return;

            monsterIndex = FirstFreeSlot;
            if (monsterIndex == -1)
            {
                Debug.Log("Might cause hud not appearing");
                return;
            }
        }
        MonsterManager.Place place = PlacesInFillOrder[monsterIndex];

        // Any current occupant, such as a corpse left in a free place, is destroyed before the new
        // copy is seated.
        if (place.monster != null)
        {
            Destroy(place.monster.gameObject);
            place.SetMonster(null);
        }
        AddMonsterToSlot(monster, monsterIndex);
        // The monster is read back through the same rank so the initiative receives the seated
        // copy, not the prototype passed in.
        BattleManager.Instance.Initiative.AddCharacter(GetMonsterByFillOrder(monsterIndex));
        // Relays out without re-sorting, so existing monsters keep their places and only slot x
        // positions, depth and colliders are refreshed.
        UpdateAllPositions(false);
        HUD hud = ScreenHelper.Instance.GetScreen<HUD>("Panel-HUD");
        hud.InitMonsterHUDs();
    }

    /// <summary>
    /// Seats a copy at a left-to-right index (useSlotIndex) rather than a fill rank, then relays
    /// out without sorting. Unlike AddMonsterMidBattle, it neither clears the place nor touches
    /// initiative or the HUD.
    /// </summary>
    public void AddMonsterShapeChangeBattle(Character monster, int monsterIndex = -1)
    {
        AddMonsterToSlot(monster, monsterIndex, useSlotIndex: true);
        UpdateAllPositions(false);
    }

    /// <summary>
    /// Looks the name up in GameLibrary; a result that is not a MonsterCharacter gives false.
    /// </summary>
    public bool CanAddMonster(string monster, bool createBattle = false)
    {
        return CanAddMonster(GameLibrary.Instance.GetMonster(monster) as MonsterCharacter, createBattle);
    }

    /// <summary>
    /// Capacity uses the larger of the size already present and the newcomer's size, and counts
    /// only living monsters. Example: largest present is L and the newcomer is XL, so the size is
    /// XL and the true maximum is 3; with three alive the answer is false. createBattle swaps in
    /// GetMaxMonsters, which never exceeds the true maximum.
    /// </summary>
    public bool CanAddMonster(MonsterCharacter monster, bool createBattle = false)
    {
        if (monster == null)
            return false;

        // Reading LargestMonster can rebuild the fill order as a side effect when a bigger monster
        // is already seated.
        Character.EnemySize size = LargestMonster;
        if (monster.enemySize > size)
            size = monster.enemySize;
        int curMax = !createBattle ? GetTrueMaxMonsters(size) : GetMaxMonsters(size);

        if (MonstersAlive >= curMax)
            return false;
        return true;
    }

    /// <summary>
    /// Adds at the first free fill rank and discards the rank that was used.
    /// </summary>
    public void AddMonster(Character character)
    {
        int placeholder;
        AddMonster(character, out placeholder);
    }

    /// <summary>
    /// index is a fill-order rank.
    /// </summary>
    public void AddMonster(Character character, int index)
    {
        AddMonsterToSlot(character, index);
    }

    /// <summary>
    /// Seats a fresh instance of the given monster's game object and leaves the object passed in
    /// untouched. index is a fill rank unless useSlotIndex makes it a left-to-right index. A
    /// non-monster or an addition over capacity returns without effect.
    /// </summary>
    private void AddMonsterToSlot(Character character, int index, bool useSlotIndex = false)
    {
        MonsterCharacter monster = character as MonsterCharacter;
        if (monster == null)
            return;
        if (!CanAddMonster(monster))
            return;
    
        MonsterManager.Place place = null;
        if (useSlotIndex)
        {
            place = placesLeftToRight[index];
        }
        else
        {
            place = PlacesInFillOrder[index];
        }

        MonsterCharacter copy = ((GameObject)Instantiate(monster.gameObject)).GetComponent<MonsterCharacter>();

        copy.InitializeMonster();
        copy.name = monster.gameObject.name;
        // Position and ChatIndex both start as the given index. A later UpdatePlacePosition
        // replaces Position with the left-to-right index, while ChatIndex keeps this value.
        copy.Position = index;
        copy.ChatIndex = index;
        copy.isDead = false;
        UISprite sprite = copy.GetComponentInChildren<UISprite>();
        sprite.enabled = true;
        // Shows the first idle frame named from the copy's SpriteName and sizes the sprite to it.
        sprite.spriteName = copy.SpriteName + "-idle-1";
        sprite.MakePixelPerfect();
        // The copy is parented beside the slot transform, not under it, so its local position is
        // the slot's local position plus spriteOffset in the same parent space.
        copy.transform.parent = place.monsterSlot.parent;
        copy.transform.localScale = Vector3.one;

        // This check runs before the copy is seated, so only monsters already on the field count
        // as a dragon.
        if (GetAllMonsters(includingDead: true).Find(x => x.isDragon) != null && !copy.isDragon)
        {
            //move sprites down a bit if there is a dragon on screen
            copy.transform.localPosition = place.monsterSlot.localPosition + copy.spriteOffset + new Vector3(0,-20f,0);
        }
        else
        {
            copy.transform.localPosition = place.monsterSlot.localPosition + copy.spriteOffset;
        }
        place.SetMonster(copy);
        LastAddedMonster = copy;
    }

    /// <summary>
    /// On failure index stays -1; on success it holds the fill rank used.
    /// </summary>
    public void AddMonster(Character character, out int index)
    {
        index = -1;
        MonsterCharacter monster = character as MonsterCharacter;
        if (monster == null)
            return;
        if (!CanAddMonster(monster))
            return;

        index = FirstFreeSlot;
        AddMonsterToSlot(character, index);
    }

    /// <summary>
    /// position is a left-to-right index. With updateFillOrder, the size is reset and recomputed
    /// from the remaining monsters. Removing the only XL among M monsters therefore grows the
    /// usable count from 3 to 7, and everyone is re-seated in their old fill ranks.
    /// </summary>
    public void RemoveMonster(int position, bool updateFillOrder = true)
    {
        if (position < 0 || position > 7)
            return;
        MonsterManager.Place place = placesLeftToRight[position];
        if (place.monster != null)
        {
            Destroy(place.monster.gameObject);
            place.SetMonster(null);
        }
        if(updateFillOrder)
        {
            _largestMonster = Character.EnemySize.M; // Resets the max calculation
            // LargestMonster raises the size back if a larger monster remains, and the call then
            // does nothing when the count is unchanged.
            UpdateFillOrder(GetTrueMaxMonsters(LargestMonster));
        }
    }

    /// <summary>
    /// Counts dead monsters too; ResizeColliders uses it for the single-monster case.
    /// </summary>
    private int MonsterCount
    {
        get
        {
            return GetAllMonsters(true).Count;
        }
    }

    public int TrueMaxMonsterCount { get { return GetTrueMaxMonsters(LargestMonster); } }

    /// <summary>
    /// Scans all occupied places, dead ones included, and only ever raises the cached size. When
    /// the size grows, the fill order is rebuilt on the spot, which can move monsters between
    /// places. Sizes are compared by enum value.
    /// </summary>
    private Character.EnemySize LargestMonster
    {
        get
        {
            int curLargest = -1;
            foreach (MonsterManager.Place place in placesLeftToRight)
            {
                if (place.monster != null)
                {
                    curLargest = Mathf.Max((int)place.monster.enemySize, curLargest);
                }
            }
            if (curLargest > -1 && _largestMonster < (Character.EnemySize)curLargest)
            {
                _largestMonster = (Character.EnemySize)curLargest;
                UpdateFillOrder(GetTrueMaxMonsters(_largestMonster));
            }
            return _largestMonster;
        }
    }

    /// <summary>
    /// Usable places per largest size: M 7, L 5, XL 3, XXL 1; any other value gives 0.
    /// </summary>
    private static int GetTrueMaxMonsters(Character.EnemySize largestEnemy)
    {
        int count = 0;
        switch (largestEnemy)
        {
            case Character.EnemySize.M:
                count = 7;
                break;
            case Character.EnemySize.L:
                count = 5;
                break;
            case Character.EnemySize.XL:
                count = 3;
                break;
            case Character.EnemySize.XXL:
                count = 1;
                break;
            default:
                return 0;
        }
        return count;
    }

    /// <summary>
    /// Starting cap for a new battle: a base per size plus GameManager's extra enemy count, never
    /// above that size's true maximum. Example: L with one extra gives min(3 + 1, 5) = 4.
    /// </summary>
    private static int GetMaxMonsters(Character.EnemySize largestEnemy)
    {
        int count = 0;
        switch (largestEnemy)
        {
            case Character.EnemySize.M:
                count = GetMonsterCountTotal(5, 7);
                break;
            case Character.EnemySize.L:
                count = GetMonsterCountTotal(3, 5);
                break;
            case Character.EnemySize.XL:
                count = GetMonsterCountTotal(1, 3);
                break;
            case Character.EnemySize.XXL:
                count = GetMonsterCountTotal(1, 1);
                break;
            default:
                return 0;
        }
        return count;
    }

    private static int GetMonsterCountTotal(int baseNum, int max)
    {
        int count = baseNum;
        count += GameManager.Instance.GetExtraEnemyCount();
        return Mathf.Min(count, max);
    }

    /// <summary>
    /// Horizontal distance between neighbouring fill ranks, also used as the base collider width;
    /// XXL and any unlisted size use 100.
    /// </summary>
    private float GetSpacingBetweenEnemies()
    {
        switch (LargestMonster)
        {
            case Character.EnemySize.M:
                return 24.0f;
            case Character.EnemySize.L:
                return 32.0f;
            case Character.EnemySize.XL:
                return 40f;
            case Character.EnemySize.XXL:
            default:
                return 100.0f;
        }
    }

    /// <summary>
    /// Fill rank, not left-to-right index, of the first free place, or -1.
    /// </summary>
    public int FirstFreeSlot
    {
        get
        {
            for (int i = 0; i < PlacesInFillOrder.Count; i++)
            {
                if (PlacesInFillOrder[i].IsFree)
                    return i;
            }
            return -1;
        }
    }

    /// <summary>
    /// Maps a left-to-right index to a chat order through the current static slots; checks run in
    /// this sequence and the first match wins. With the seven-place order 3, 2, 4, 1, 5, 0, 6,
    /// index 1 gives 0 and index 3 gives 6. An index that matches no slot gives -1.
    /// </summary>
    public static int PositionToChat(int index)
    {
        if (index == MonsterManager.FourthSlot)
            return 0;
        if (index == MonsterManager.FifthSlot)
            return 1;
        if (index == MonsterManager.ThirdSlot)
            return 2;
        if (index == MonsterManager.SixthSlot)
            return 3;
        if (index == MonsterManager.SecondSlot)
            return 4;
        if (index == MonsterManager.SeventhSlot)
            return 5;
        if (index == MonsterManager.FirstSlot)
            return 6;
        return -1; // Failed
    }

    /// <summary>
    /// Lays out all places, and nothing happens when no monster is alive. With sort, living
    /// monsters are ordered by mindtotal descending, then by maxHP times (1 + ResistDamage)
    /// ascending, then by hash code. They are then dealt into emptied places in fill order: a
    /// front-row place takes from the end of that list and a back-row place from the start. Dead
    /// monsters stay where they are.
    /// </summary>
    public void UpdateAllPositions(bool sort = true)
    {
        List<Character> AliveMonsters = GetAllMonsters();
        if (AliveMonsters.Count == 0)
            return;

        float spacingX = GetSpacingBetweenEnemies();
        List<MonsterManager.Place> places = PlacesInFillOrder;
        if (sort)
        {
            AliveMonsters.Sort(delegate(Character X, Character Y)
            {
                int result = Y.mindtotal - X.mindtotal;
                if (result != 0) return result;
                result = (int)((X.maxHP * (1 + X.ResistDamage)) - (Y.maxHP * (1 + Y.ResistDamage)));
                if (result != 0) return result;
                return X.GetHashCode() - Y.GetHashCode();
            });

            // Places of living monsters are emptied first so they can be re-seated without being met twice.
            places.ForEach(X => { if (X.monster != null && !X.monster.isDead) X.SetMonster(null); }); // Temporarily remove living monsters
            for (int i = 0; i < places.Count; i++)
            {
                if (AliveMonsters.Count == 0)
                    break;
                MonsterManager.Place curPlace = places[i];
                if (curPlace.monster != null)
                    continue;
                // Example with the seven-place order and mindtotals 9, 5, 1: back place 3 takes 9,
                // front place 2 takes 1, then front place 4 takes 5.
                int monsterIndex = curPlace.IsInFrontRow ? AliveMonsters.Count - 1 : 0;
                curPlace.SetMonster((MonsterCharacter)AliveMonsters[monsterIndex]);
                AliveMonsters.RemoveAt(monsterIndex);
            }
        }
        
        // Actually update the positions
        for (int i = 0; i < places.Count; i++)
            UpdatePlacePosition(places[i], spacingX, i);
        // Collider widths depend on neighbours, so they are refreshed only after every place has
        // moved.
        ResizeColliders();
    }

    /// <summary>
    /// Turns a fill rank into an x offset from the centre. Rank 0 sits at 0, odd ranks go left and
    /// even ranks go right, one spacing further out every two ranks. With spacing 24, ranks 1 to 6
    /// give -24, 24, -48, 48, -72, 72. Only the slot's x changes; y and z keep their inspector
    /// values.
    /// </summary>
    private void UpdatePlacePosition(MonsterManager.Place place, float spacingX, int index)
    {
        int reverse = index % 2 == 0 ? 1 : -1;
        int g;
        if (index > 0)
        {
            if (reverse > 0)
                index--;
            g = index / 2;
            index -= g;
        }
        Vector3 monsterSlotPos = place.monsterSlot.transform.localPosition;
        monsterSlotPos.x = spacingX * index * reverse;
        place.monsterSlot.transform.localPosition = monsterSlotPos;

        if (place.monster != null)
        {
            if (GetAllMonsters(includingDead: true).Find(x => x.isDragon) != null && !place.monster.isDragon)
            {
                //move sprites down a bit if there is a dragon on screen
                place.monster.gameObject.transform.localPosition = monsterSlotPos + place.monster.spriteOffset + new Vector3(0, -20f, 0);
            }
            else
            {
                place.monster.gameObject.transform.localPosition = monsterSlotPos + place.monster.spriteOffset;
            }
            // From here Position holds the left-to-right index, which neighbour, row and removal
            // lookups expect.
            place.monster.Position = place.index;
            UpdateDepth(place);
        }
    }

    /// <summary>
    /// Resets sprite depth by row for every occupied place and refreshes colliders; skipped when no
    /// monster is alive.
    /// </summary>
    public void UpdateDepths()
    {
        if (GetAllMonsters(false).Count == 0)
            return;
        placesLeftToRight.ForEach(X => UpdateDepth(X));
        ResizeColliders();
    }

    private void UpdateDepth(MonsterManager.Place place)
    {
        if (place.monster != null)
        {
            UISprite mySprite = place.monster.gameObject.GetComponentInChildren<UISprite>();
            // Front-row sprites get depth -4 and back-row sprites -6, giving each row its own draw
            // layer.
            mySprite.depth = place.IsInFrontRow ? -4 : -6;
        }
    }

    /// <summary>
    /// Shows a slot by left-to-right index whatever its occupant; out-of-range positions are
    /// ignored.
    /// </summary>
    public void ActivateMonsterSlot(int position)
    {
        if (placesLeftToRight != null)
        {
            if (position > -1 && position < placesLeftToRight.Count)
            {
                Place place = placesLeftToRight[position];
                place.monsterSlot.gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Sizes each living monster's collider from the spacing. Toward each side whose left-to-right
    /// neighbour is empty or dead, the collider widens by half a spacing and its centre shifts that
    /// way. With spacing 24: both neighbours alive gives width 24 centred at 0; only the left side
    /// free gives 36 centred at -6; both sides free gives 48 centred at 0.
    /// </summary>
    public void ResizeColliders()
    {
        for (int i = 0; i < placesLeftToRight.Count; i++)
        {
            MonsterManager.Place place = placesLeftToRight[i];
            if (place.monster == null || place.monster.isDead)
                continue;
            Character leftMonster = GetMonster(i - 1);
            Character rightMonster = GetMonster(i + 1);
            bool expandLeft = leftMonster == null || leftMonster.isDead;
            bool expandRight = rightMonster == null || rightMonster.isDead;

            float spacingXUnit = GetSpacingBetweenEnemies();
            float finalColliderAdditionalXPosMult = 0.0f;
            float additionalXSizeMult = 0.0f;
            if (expandLeft)
            {
                finalColliderAdditionalXPosMult += (spacingXUnit * 0.5f);
                additionalXSizeMult -= 0.5f;
            }
            if (expandRight)
            {
                finalColliderAdditionalXPosMult += (spacingXUnit * 0.5f);
                additionalXSizeMult += 0.5f;
            }

            float totalXSize = spacingXUnit + finalColliderAdditionalXPosMult;
            BoxCollider collider = place.monsterSlot.collider as BoxCollider;
            collider.size = new Vector3(totalXSize, collider.size.y);
            Vector3 center = collider.center;
            center.x = finalColliderAdditionalXPosMult * (additionalXSizeMult);
            collider.center = center;

            // With a single monster on the field, alive or dead, the width follows the sprite
            // width instead, floored by MinColliderWidthForOneMonster, while the centre computed
            // above is kept.
            if (MonsterCount == 1)
            {
                UISprite sprite = place.monster.gameObject.GetComponentInChildren<UISprite>();
                collider.size = new Vector3(Mathf.Max(sprite.width, MinColliderWidthForOneMonster), collider.size.y);
            }
        }
    }

    /// <summary>
    /// Returns 0 for an out-of-range index or an empty place; a dead monster's hp is returned as
    /// stored.
    /// </summary>
    public int GetMonsterCurrentHP(int index)
    {
        if (index < 0 || index > placesLeftToRight.Count - 1)
            return 0;
        MonsterManager.Place curPlace = placesLeftToRight[index];
        MonsterCharacter monster = curPlace.monster;
        if (monster != null)
            return monster.hp;
        return 0;
    }

    /// <summary>
    /// Scores each free place by the summed hp of its left-to-right neighbours, skipping the
    /// neighbour at ignore. If any place scores 0, one of those is picked at random; otherwise the
    /// highest score wins. Example: moving from 3 with free places 2 and 4, place 2 beside a 10 hp
    /// monster scores 10, and place 4 beside an empty place 5 scores 0 and is chosen. An empty list
    /// gives null.
    /// </summary>
    public MonsterManager.Place GetLeastObstructingSlot(List<MonsterManager.Place> freeSlots, int ignore)
    {
        MonsterManager.Place finalSlot = null;
        Dictionary<MonsterManager.Place, int> monsterHeathTotals = new Dictionary<MonsterManager.Place, int>();
        foreach (MonsterManager.Place place in freeSlots)
        {
            int total = 0;
            total += (place.index-1 != ignore) ? GetMonsterCurrentHP(place.index - 1) : 0;
            total += (place.index+1 != ignore) ? GetMonsterCurrentHP(place.index + 1) : 0;
            monsterHeathTotals.Add(place, total);
        }

        List<MonsterManager.Place> zeroPlaces = new List<Place>();
        foreach (KeyValuePair<MonsterManager.Place, int> placeHealth in monsterHeathTotals)
        {
            if (placeHealth.Value == 0)
                zeroPlaces.Add(placeHealth.Key);
        }
        if (zeroPlaces.Count > 0)
            return zeroPlaces.GetRandomItem();

        int largest = 0;
        foreach (KeyValuePair<MonsterManager.Place, int> placeHealth in monsterHeathTotals)
        {
            if (largest < placeHealth.Value)
            {
                largest = placeHealth.Value;
                finalSlot = placeHealth.Key;
            }
        }
        return finalSlot;
    }

    /// <summary>
    /// position is a left-to-right index. The result is true only for a back-row position while
    /// some front-row place is free.
    /// </summary>
    public bool CanPullToFrontRow(int position)
    {
        return IsInFrontRow(position) == false && GetFreePlacesForRow(true).FindAll(X => X.IsAvailable).Count > 0;
    }

    /// <summary>
    /// from is a left-to-right index. A lone free front place is used directly; with several,
    /// GetLeastObstructingSlot chooses, ignoring the moving monster's own place. Whatever the
    /// target held, such as a corpse, is swapped back into from.
    /// </summary>
    public void PullToFrontRow(int from)
    {
        List<MonsterManager.Place> places = GetFreePlacesForRow(true);
        if (places.Count == 0)
            return;
        if (places.Count == 1)
        {
            MoveMonsterFromSlotToSlot(from, places[0].index, true);
            return;
        }
        MoveMonsterFromSlotToSlot(from, GetLeastObstructingSlot(places, from).index, true);
    }

    /// <summary>
    /// Randomly reassigns monsters among the usable fill ranks while dragons stay put. Each
    /// monster's old rank, dead ones included, is recorded in PositionsBeforeShuffle first. Empty
    /// ranks take part as nulls, so monsters can also land in empty places. The monster field and
    /// slot visibility are set directly and no transform moves here, so the screen follows only
    /// when places are next laid out.
    /// </summary>
    public void ShufflePositions()
    {
        PositionsBeforeShuffle.Clear();
        int max = TrueMaxMonsterCount;
        UpdateFillOrder(max);
        for (int j = 0; j < max; j++)
        {
            if (PlacesInFillOrder[j].monster != null)
                PositionsBeforeShuffle.Add(PlacesInFillOrder[j].monster, j);
        }

        // Dragons are filtered out here and skipped in the loop below, so the two sequences line
        // up one to one.
        List<MonsterCharacter> validMonsters = 
            PlacesInFillOrder.GetRange(0, TrueMaxMonsterCount).ConvertAll(x => x.monster)
            .FindAll(x => x == null || !x.isDragon)
            .Randomize();
        int monsterIndex = 0;
        for (int i = 0; i < max; i++)
        {
            if (PlacesInFillOrder[i].monster != null && PlacesInFillOrder[i].monster.isDragon)
                continue; // Skip 
            if (monsterIndex >= validMonsters.Count)
                break;
            if (validMonsters[monsterIndex] == null)
            {
                PlacesInFillOrder[i].monster = null;
                PlacesInFillOrder[i].monsterSlot.gameObject.SetActive(false);
            }
            else
            {
                PlacesInFillOrder[i].monster = validMonsters[monsterIndex];
                PlacesInFillOrder[i].monster.Position = PlacesInFillOrder[i].index;
                PlacesInFillOrder[i].monsterSlot.gameObject.SetActive(!PlacesInFillOrder[i].monster.isDead);
            }
            monsterIndex += 1;
        }
    }

    /// <summary>
    /// Swaps the occupants of two left-to-right places. Start positions are taken before the swap,
    /// from the monster if present and otherwise from the slot. After the unsorted relayout, each
    /// moved monster is tweened from its old spot over 0.25 seconds. Both HUD entries are then
    /// refreshed with whatever each place now holds, null included.
    /// </summary>
    private void MoveMonsterFromSlotToSlot(int from, int to, bool animate)
    {
        MonsterCharacter movingBack = placesLeftToRight[to].monster;
        Place placeTo = placesLeftToRight[to];
        Place placeFrom = placesLeftToRight[from];
        Vector3 toPos = (placeTo.monster != null) ? placeTo.monster.transform.position : placeTo.monsterSlot.transform.position;
        Vector3 fromPos = (placeFrom.monster != null) ? placeFrom.monster.transform.position : placeFrom.monsterSlot.transform.position;
        placeTo.SetMonster(placeFrom.monster);
        placeFrom.SetMonster(movingBack);
        UpdateAllPositions(false);
        if (animate)
        {
            if (placeTo.monster != null)
            {
                iTween.MoveFrom(placeTo.monster.gameObject, fromPos, 0.25f);
            }
            if (placeFrom.monster != null)
                iTween.MoveFrom(placeFrom.monster.gameObject, toPos, 0.25f);
        }

        HUD hud = ScreenHelper.Instance.GetScreen<HUD>("Panel-HUD");
        hud.InitSpeficicMonsterHUD(placeTo.monster);
        hud.InitSpeficicMonsterHUD(placeFrom.monster);
    }

    public bool SlotHasMonster(Place slot)
    {
        return slot.monster != null;
    }

    /// <summary>
    /// Same even-index front-row rule as Place.IsInFrontRow, applied to a left-to-right index.
    /// </summary>
    public bool IsInFrontRow(int index)
    {
        return index % 2 == 0;
    }

    /// <summary>
    /// Results come in left-to-right order.
    /// </summary>
    public List<Character> GetAllMonsters(bool includingDead = false)
    {
        return FindMonsters(X => !X.isDead || includingDead == true);
    }

    /// <summary>
    /// Returns the ChatIndex of the first monster, left to right and dead or alive, whose
    /// spriteName matches, or -1.
    /// </summary>
    public int GetChatIndexForSpriteName(string spritename, bool includindDead = false)
    {
        foreach (var m in placesLeftToRight)
        {
            if (m.monster != null && m.monster.spriteName == spritename)
            {
                return m.monster.ChatIndex;
            }
        }
        return -1;
    }

    public List<Character> GetAllDeadMonsters()
    {
        return FindMonsters(X => X.isDead);
    }

    public Character GetRandomDeadMonster()
    {
        List<Character> monsters = GetAllDeadMonsters();
        if (monsters == null || monsters.Count == 0)
            return null;
        return monsters.GetRandomItem();
    }

    /// <summary>
    /// Walks places left to right and skips empty ones, so every list built from it follows screen
    /// order.
    /// </summary>
    private List<Character> FindMonsters(Predicate<MonsterCharacter> predicate)
    {
        List<Character> final = new List<Character>();
        foreach (MonsterManager.Place place in placesLeftToRight)
        {
            if (place.monster != null && predicate(place.monster) == true)
                final.Add(place.monster);
        }
        return final;
    }

    /// <summary>
    /// position must index an occupied place.
    /// </summary>
    public bool IsMonsterDead(int position)
    {
        return placesLeftToRight[position].monster.isDead;
    }

    /// <summary>
    /// Counts monsters that are alive and not underCover, whatever their row.
    /// </summary>
    public int TargetsAvailableInBattle()
    {
        int count = 0;
        foreach (MonsterManager.Place place in placesLeftToRight)
        {
            if (place.monster != null && !place.monster.isDead && !place.monster.underCover)
                count++;
        }
        return count;
    }

    /// <summary>
    /// Like TargetsAvailableInBattle, except that a back-row monster shielded by a living neighbour
    /// counts only when the skill can target the back row.
    /// </summary>
    public int GetTargetableMonsterCount(Skill skill)
    {
        int count = 0;
        foreach (MonsterManager.Place place in placesLeftToRight)
        {
            if (place.monster != null && !place.monster.isDead && !place.monster.underCover)
                if (IsOpenToAttack(place.monster.Position) || skill.canTargetBackRow)
                    count++;
        }
        return count;
    }

    public List<Character> GetAllTargetableMonsters()
    {
        return FindMonsters(X => !X.isDead && !X.underCover);
    }

    public Character GetRandomAliveMonster()
    {
        List<Character> monsters = GetAllMonsters(false);
        if (monsters.Count == 0)
            return null;
        return monsters.GetRandomItem();
    }

    /// <summary>
    /// Stunned monsters are removed from a fresh list, so the field itself is untouched; the result
    /// is null when none remain.
    /// </summary>
    public Character GetRandomAliveUnStunnedMonster()
    {
        List<Character> monsters = GetAllMonsters(false);
        monsters.RemoveAll(X => X.HasCondition(Condition.ConditionType.Stun));
        if (monsters.Count == 0)
            return null;
        return monsters.GetRandomItem();
    }

    public Character GetMonster(int index)
    {
        if (index > placesLeftToRight.Count - 1 || index < 0)
            return null;
        return placesLeftToRight[index].monster;
    }

    /// <summary>
    /// index is a fill rank.
    /// </summary>
    public Character GetMonsterByFillOrder(int index)
    {
        if (index > PlacesInFillOrder.Count - 1 || index < 0)
            return null;
        return PlacesInFillOrder[index].monster;
    }

    /// <summary>
    /// The range check uses the fill-order length for both lists.
    /// </summary>
    private MonsterManager.Place GetPlace(int placeIndex, bool useFillOrder)
    {
        if (placeIndex > -1 && placeIndex < PlacesInFillOrder.Count)
        {
            if (useFillOrder)
                return PlacesInFillOrder[placeIndex];
            return placesLeftToRight[placeIndex];
        }
        return null;
    }

    /// <summary>
    /// Matches placeIndex against each monster's ChatIndex rather than a place index. getLocal
    /// gives the slot's local position; otherwise it gives the world centre of the slot collider's
    /// bounds. Vector3.zero is returned when no monster matches.
    /// </summary>
    public Vector3 GetMonsterChatPos(int placeIndex, bool useFillOrder, bool getLocal)
    {
        foreach (MonsterManager.Place place in placesLeftToRight)
        {
            if (place.monster == null)
                continue;
            if (place.monster.ChatIndex == placeIndex)
            {
                if (getLocal)
                {
                    return place.monsterSlot.transform.localPosition;
                }
                else
                {
                    return place.monsterSlot.collider.bounds.center;
                }
            }
        }
        return Vector3.zero;
    }

    /// <summary>
    /// Like GetMonsterChatPos, but placeIndex picks the place directly, as a fill rank or a
    /// left-to-right index.
    /// </summary>
    public Vector3 GetMonsterPos(int placeIndex, bool useFillOrder, bool getLocal)
    {
        MonsterManager.Place place = GetPlace(placeIndex, useFillOrder);
        if (place != null)
        {
            if (getLocal)
            {
                return place.monsterSlot.transform.localPosition;
            }
            else
            {
                return place.monsterSlot.collider.bounds.center;
            }
        }
        return Vector3.zero;
    }

    /// <summary>
    /// The row comes from Position parity, so the given monster is in the result whenever
    /// GetAllMonsters(includeDead) returns it.
    /// </summary>
    public List<Character> MonstersOnSameRow(Character monster, bool includeDead)
    {
        bool row = IsInFrontRow(monster.Position);
        return GetAllMonsters(includeDead).FindAll(X => IsInFrontRow(X.Position) == row);
    }

    /// <summary>
    /// Counts alive, uncovered monsters that are open to attack.
    /// </summary>
    public int GetOpenToAttackCount()
    {
        int openSlots = 0;
        List<Character> allMonsters = GetAllTargetableMonsters();
        for (int i = 0; i < allMonsters.Count; i++)
        {
            if (IsOpenToAttack(allMonsters[i].Position))
                openSlots++;
        }
        return openSlots;
    }

    /// <summary>
    /// The first such monster in left-to-right order, or null.
    /// </summary>
    public Character GetFirstTargetableMonster()
    {
        List<Character> allMonsters = GetAllTargetableMonsters();
        for (int i = 0; i < allMonsters.Count; i++)
        {
            if (IsOpenToAttack(allMonsters[i].Position))
                return allMonsters[i];
        }
        return null;
    }

    /// <summary>
    /// A back-row monster at index 3 is open only when places 2 and 4 are both empty or dead; one
    /// living neighbour shields it.
    /// </summary>
    public bool IsOpenToAttack(int index)
    {
        bool inFront = IsInFrontRow(index);
        if (inFront) //Front row is always open
            return true;
        Character left = GetMonster(index - 1);
        Character right = GetMonster(index + 1);
        bool rightAlive = (right != null && !right.isDead);
        bool leftAlive = (left != null && !left.isDead);
        return !rightAlive && !leftAlive;
    }

    /// <summary>
    /// Zero when the position is out of range or the place is empty.
    /// </summary>
    public Vector2 GetMonsterSize(int position)
    {
        if (position >= 0 && position < placesLeftToRight.Count && placesLeftToRight[position].monster != null)
        {
            return placesLeftToRight[position].monster.gameObject.GetComponentInChildren<UISprite>().localSize;
        }
        return Vector2.zero;
    }

    /// <summary>
    /// Darkens and disables the collider of every monster that cannot be targeted: dead ones
    /// always, and back-row ones shielded by a living neighbour unless backRowTargetable is set.
    /// Empty places also have their collider disabled.
    /// </summary>
    public void SetMonsterGraphicsDarkening(bool backRowTargetable)
    {
        foreach (MonsterManager.Place place in placesLeftToRight)
        {
            if (place.monster != null)
            {
                bool openToAttack = IsOpenToAttack(place.monster.Position);
                bool condition = (backRowTargetable || openToAttack) && !place.monster.isDead;
                place.monster.SetSpriteDark(!condition);
                place.monsterSlot.collider.enabled = condition;
            }
            else
            {
                place.monsterSlot.collider.enabled = false;
            }
        }
    }

    /// <summary>
    /// Reads colliders and slot visibility as last set by SetMonsterGraphicsDarkening and
    /// SetMonster.
    /// </summary>
    public List<MonsterManager.Place> GetTargetableMonsterSlots()
    {
        return placesLeftToRight.FindAll(x => x.monsterSlot.collider.enabled && x.monsterSlot.gameObject.activeInHierarchy);
    }

    /// <summary>
    /// Flickers the sprite when the controller selector is initialized and otherwise uses
    /// SpriteHighlighter; an empty place is ignored.
    /// </summary>
    public void HighlightMonsterInSlot(int index)
    {
        MonsterCharacter monster = placesLeftToRight[index].monster;
        if (monster != null)
        {
            if (ControllerSelector.Instance.Initialized)
                monster.Flicker(true);
            else
                SpriteHighlighter.SetHighlightState(monster.gameObject, true, true);
        }
    }

    /// <summary>
    /// Undoes HighlightMonsterInSlot the same way; both need a valid left-to-right index.
    /// </summary>
    public void RemoveHighlightMonsterInSlot(int index)
    {
        MonsterCharacter monster = placesLeftToRight[index].monster;
        if (monster != null)
        {
            if (ControllerSelector.Instance.Initialized)
                monster.Flicker(false);
            else
                SpriteHighlighter.SetHighlightState(monster.gameObject, false, true);
        }
    }
}
