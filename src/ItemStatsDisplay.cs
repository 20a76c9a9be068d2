/*
 * Fills an item tooltip panel with one row per merged attribute and per critical condition. It
 * decides which rows need a wide box, lays out a two-column grid of short boxes above a stack of
 * at most three wide boxes, and copies text, colour and sprite into them. Items with a
 * description, or non-item entries, get a single special text box instead.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using JalririaGames;

public class ItemStatsDisplay : JalririaBehaviour {
  const int maxLongBoxes = 3;
  const int maxShortBoxes = 6;
  public Transform itemAttributeNest;
  public SlotRefHelper itemAttributeLongTemplate;
  public SlotRefHelper itemAttributeShortTemplate;
  public SlotRefHelper itemAttributeSpecialTemplate;
  public UILabel itemName;
  public UISprite itemSprite;
  public UISprite itemTypeSprite;
  public Vector2 attributeOffset;
  public static Color NegativeLabelColor { get { return new Color(216f / 255f, 54f / 255f, 40f / 255f); } }
  public static Color DefaultLabelColor { get { return new Color(139f / 255f, 93f / 255f, 80f / 255f); } }

  private class StatHelper {
    public string spriteName;
    public string labelText;
    public bool preferRight;
    public bool requireLongField;
    public bool IsNegative;
    public int sortOrder;
  }

  /// <summary>
  /// The templates stay hidden so that only their active clones appear in the nest.
  /// </summary>
  void OnEnable() {
    itemAttributeLongTemplate.gameObject.SetActive(false);
    itemAttributeShortTemplate.gameObject.SetActive(false);
    itemAttributeSpecialTemplate.gameObject.SetActive(false);
  }

  /// <summary>
  /// A null item hides the panel. Earlier rows are destroyed first so each call rebuilds the nest
  /// from scratch.
  /// </summary>
  public void ShowItem(Item item) {
    itemAttributeNest.DestroyAllChildren();
    if (item == null) {
      gameObject.SetActive(false);
      return;
    }
    if (item.Description != null) {
      ShowSpecialInfo(item, item.Description);
      return;
    }
    gameObject.SetActive(true);
    var attributes = new List<StatHelper>();
    int sortOrder = 0;
    bool backRowAttack = false;
    // Only an item with both attributes switches every attribute row to its short description.
    if (item.MergedAttributes.Find(x => x.type == ItemAttributeType.AttackBonusToCondition) != null) {
      if (item.MergedAttributes.Find(x => x.type == ItemAttributeType.CanAttackBackRow) != null) {
        backRowAttack = true;
      }
    }

    foreach (var attr in item.MergedAttributes) {
      var newStat = new StatHelper();
      newStat.spriteName = ItemAttribute.GetSprite(attr.type);
      newStat.labelText = backRowAttack ? attr.ShortDescription : attr.Description;
      newStat.IsNegative = attr.IsNegative;
      newStat.preferRight = false;
      // Puts the text into the wide template to measure its printed width. A row needs a wide box
      // when that width exceeds the short label's size.
      itemAttributeLongTemplate.label.text = newStat.labelText;
      newStat.requireLongField = itemAttributeShortTemplate.label.localSize.x < itemAttributeLongTemplate.label.printedSize.x || attr.forceLarge;
      newStat.sortOrder = sortOrder++;
      attributes.Add(newStat);
    }

    foreach (var condition in item.CriticalConditions) {
      if (condition == null) {
        continue;
      }
      var newStat = new StatHelper();
      newStat.spriteName = condition.Sprite;
      string conditionName = Language.Get(condition.ConditionNameKey);
      // Conditions that deal damage show the item's critical level after their name.
      if (condition.BaseDamage > 0) {
        conditionName += " " + item.CriticalLevel;
      }
      newStat.labelText = conditionName;
      newStat.preferRight = true;
      newStat.requireLongField = false;
      newStat.sortOrder = sortOrder++;
      attributes.Add(newStat);
    }

    // Orders rows as wide ones, then right-preferring ones, then the rest, each group by
    // descending insertion order, so the backward loop below reads each group in insertion order.
    attributes.Sort((X,Y) => X.requireLongField == Y.requireLongField ?
      X.preferRight == Y.preferRight ?
        Y.sortOrder.CompareTo(X.sortOrder) :
        Y.preferRight.CompareTo(X.preferRight) :
      Y.requireLongField.CompareTo(X.requireLongField));

    var longStats = new List<StatHelper>();
    var leftoverShortStats = new List<StatHelper>(attributes.Count);
    for (int i = attributes.Count - 1; i >= 0; i--) {
      var stat = attributes[i];
      // Count is i+1 here, so a row goes wide if the rows still left fit in the wide slots not
      // taken by short rows (two per row) or wide ones. Five short rows: the first four go short,
      // filling two rows, then 1 <= 3-2-0 makes the last one wide.
      if (stat.requireLongField || attributes.Count <= maxLongBoxes - Mathf.CeilToInt(leftoverShortStats.Count / 2f) - longStats.Count) {
        longStats.Add(stat);
      } else {
        leftoverShortStats.Add(stat);
      }
      attributes.RemoveAt(i);
    }
    float nextYPosition = -attributeOffset.y;
    var leftSlots = new List<SlotRefHelper>();
    var rightSlots = new List<SlotRefHelper>();
    for (int i = 0; i < leftoverShortStats.Count; i++) {
      var shortStat = Instantiate(itemAttributeShortTemplate.gameObject) as GameObject;
      shortStat.transform.SetParentKeepingLocalScale(itemAttributeNest);
      // Short boxes alternate left and right columns, two per row, so nextYPosition ends on the
      // last short row's y.
      float xPosition = attributeOffset.x * (i % 2);
      nextYPosition = attributeOffset.y * Mathf.FloorToInt(i / 2f);
      shortStat.transform.localPosition = new Vector3(xPosition, nextYPosition);
      shortStat.SetActive(true);
      if (i % 2 == 0) {
        leftSlots.Add(shortStat.GetComponent<SlotRefHelper>());
      } else {
        rightSlots.Add(shortStat.GetComponent<SlotRefHelper>());
      }
    }
    List<SlotRefHelper> longRefs = new List<SlotRefHelper>(longStats.Count);
    for (int i = 0; i < longStats.Count; i++) {
      var longStat = Instantiate(itemAttributeLongTemplate.gameObject) as GameObject;
      longStat.transform.SetParentKeepingLocalScale(itemAttributeNest);
      // Wide boxes stack one offset below the last short row; with no short rows the start value
      // of -offset.y puts the first one at 0.
      nextYPosition += attributeOffset.y;
      longStat.transform.localPosition = new Vector3(0, nextYPosition);
      longStat.SetActive(true);
      longRefs.Add(longStat.GetComponent<SlotRefHelper>());
    }
    while (leftoverShortStats.Count > 0) {
      var attribute = leftoverShortStats[0];
      SlotRefHelper slot;
      // Right-preferring rows take right slots while any remain; everything else fills the left,
      // falling back to the right once the left is empty.
      if ((attribute.preferRight && rightSlots.Count > 0) || leftSlots.Count == 0) {
        slot = rightSlots.First();
        rightSlots.RemoveAt(0);
      } else {
        slot = leftSlots.First();
        leftSlots.RemoveAt(0);
      }
      slot.label.text = attribute.labelText;
      slot.label.color = attribute.IsNegative ? NegativeLabelColor : DefaultLabelColor;
      slot.foreground.spriteName = attribute.spriteName;
      leftoverShortStats.RemoveAt(0);
    }
    // Wide rows and wide boxes are consumed in the same order, pairing them one to one.
    while (longStats.Count > 0) {
      var attribute = longStats[0];
      var slot = longRefs[0];
      slot.label.text = attribute.labelText;
      slot.label.color = attribute.IsNegative ? NegativeLabelColor : DefaultLabelColor;
      slot.foreground.spriteName = attribute.spriteName;
      longStats.RemoveAt(0);
      longRefs.RemoveAt(0);
    }
    itemName.text = item.ItemName(1);
    itemSprite.spriteName = item.SpriteName;
    itemTypeSprite.spriteName = PlayerStash.GetEquipmentBackgroundSpriteName(item);
  }

  /// <summary>
  /// Show information when itemSpriteName is not an item, but a spell or
  /// tag type.
  /// </summary>
  public void ShowSpecialInfo(string itemSpriteName, string name, string text) {
    itemAttributeNest.DestroyAllChildren();
    itemSprite.spriteName = itemSpriteName;
    itemName.text = name;
    itemTypeSprite.spriteName = Helper.EmptySprite;
    // The single text box is cloned into the nest at a fixed local position.
    var attribute = itemAttributeSpecialTemplate.gameObject.Instantiate<SlotRefHelper>(itemAttributeNest, new Vector3(-12, -13));
    attribute.label.text = text;
    attribute.gameObject.SetActive(true);    
    gameObject.SetActive(true);
  }

  /// <summary>
  /// Same as the overload above, but takes name, sprite and background from the item.
  /// </summary>
  public void ShowSpecialInfo(Item item, string text) {
    itemAttributeNest.DestroyAllChildren();
    itemSprite.spriteName = item.SpriteName;
    itemName.text = item.ItemName(1);
    itemTypeSprite.spriteName = PlayerStash.GetEquipmentBackgroundSpriteName(item);
    var attribute = itemAttributeSpecialTemplate.gameObject.Instantiate<SlotRefHelper>(itemAttributeNest, new Vector3(-12, -13));
    attribute.label.text = text;
    attribute.gameObject.SetActive(true);
    gameObject.SetActive(true);
  }
}
