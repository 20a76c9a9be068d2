/*
 * Advances the current secret encounter each time this screen becomes active. OnEnable calls
 * UpdateState, which reads GameManager's currentSecretEncounter and branches on its questState: it
 * steps through sub-encounters, switches to the background panel, and hands control back to the
 * encounter's UpdateQuestState. On disable, it resets the dungeon master's mood and destroys any
 * chat balloon the screen holds.
 */
using UnityEngine;

public class SecretEncounterScreen : MonoBehaviour
{
    // Called when the screen is open
    private void OnEnable()
    {
        UpdateState();
    }

    public void UpdateState()
    {
        SecretEncounter secEnc = GameManager.Instance.currentSecretEncounter;

        if (secEnc.questState == SecretEncounterState.SubEncounter)
        {
            // Once subIndex has moved past the last sub-encounter, the else branch moves the quest
            // to Ritual. For example, with three sub-encounters, a subIndex of 3 fails this test.
            if (secEnc.subIndex < secEnc.subEncounters.Count)
            {
                if (secEnc.subEncounters[secEnc.subIndex].encounterState == SubEncounterState.Completed)
                {
                    // A completed sub-encounter is passed by bumping subIndex before
                    // UpdateQuestState. If it was the last one, the next UpdateState call takes
                    // the Ritual branch.
                    secEnc.subIndex++;
                    secEnc.UpdateQuestState();
                }
                else
                {
                    secEnc.UpdateQuestState();
                }
            }
            else
            {
                ScreenHelper.Instance.Trigger(PanelStates.Background);
                secEnc.questState = SecretEncounterState.Ritual;
                secEnc.UpdateQuestState();
            }
        }
            else if (secEnc.questState == SecretEncounterState.Pretext)
            {
            ScreenHelper.Instance.Trigger(PanelStates.Background);
        
                secEnc.UpdateQuestState();
            }
        else if (secEnc.questState == SecretEncounterState.QuestComplete)
        {
            ScreenHelper.Instance.Trigger(PanelStates.Background);
            
            secEnc.QuestCompleteAndDelivered();
            secEnc.UpdateQuestState();
        }
        else if (secEnc.questState == SecretEncounterState.Ritual)
        {
            ScreenHelper.Instance.Trigger(PanelStates.Background);

            secEnc.UpdateQuestState();
        }
        else if (secEnc.questState == SecretEncounterState.Resolution)
        {
            ScreenHelper.Instance.Trigger(PanelStates.Background);

            secEnc.UpdateQuestState();
        }

    }

    private ChatBalloon chatBalloon;

    private void OnDisable()
    {
        DungeonMasterAnimationController.Instance.ChangeMoodToDefault();

        if (chatBalloon != null)
        {
            chatBalloon.Destroy();
            chatBalloon = null;
        }
    }
}
