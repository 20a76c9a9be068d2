/*
 * Describes one chat line: the sheet and key of its localized text, its speaker and how it is
 * shown. Text looks the line up on every read, and Clone copies fields that are all values or
 * strings.
 */
using System;
using UnityEngine;

[Serializable]
public class Chat
{
    public string key;
    public string sheet;
    public ChatCategory category;
    public Speaker speaker;
    public string NPCSprite;
    public int index = 0;
    public bool callbackType = false;
    public bool indexFromInitiative;
    public bool sayEvenIfDead;

    public DungeonMasterAnimationController.DmMood? mood = null;

    public string Text
    {
        get
        {
            return Language.Get(this.key, this.sheet);
        }
    }

    public Chat Clone()
    {
        return (Chat)this.MemberwiseClone();
    }
}
