/*
 * Links to a named destination that stays locked until the quest in UnlockQuest is listed, by
 * name, among the campaign save's completed quests.
 */
using System;

[Serializable]
public class ConnectionData
{
    public Quest UnlockQuest;
    public String Destination = String.Empty;
    public bool Unlocked { get { return UnlockQuest == null || SaveManager.Instance.CampaignSave.CompletedQuests.Contains(UnlockQuest.name); } }
	// true if unlockquest is null, unlockquest completed

    public override string ToString()
    {
        // Shows only the lock state, not the destination.
        return string.Format("[ConnectionData: Unlocked={0}]", Unlocked);
    }
}
