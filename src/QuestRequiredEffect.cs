/*
 * Serializable record linking a background effect name to two quest names.
 */
using System;

[Serializable]
public class QuestRequiredEffect
{
    public string bgEffectName;
    public string questName;
    public string disableEffectQuest;
}
