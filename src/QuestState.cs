/// <summary>
/// The stage of a quest (Quest.questState, saved in SaveData.Quest.State).
/// The scripts name the stages in more than one way; each other name is an alias of the stage it
/// stands for, so every script sees the same state:
/// active: started, the party goes to the destination (Started, Active, InProgress, Accepted);
/// active2: the objective is met, the party returns to the delivery place (Complete, Success);
/// complete: delivered, the end chat and then the option window (Completed, OptionWindow, SAID_PROPOSE);
/// failed: lost (Failed, Fail); Restart: the quest waits to be started again.
/// </summary>
public enum QuestState
{
	None = 0,
	active = 1,
	active2 = 2,
	complete = 3,
	failed = 4,
	Restart = 5,

	Started = active,
	Active = active,
	InProgress = active,
	Accepted = active2,
	Complete = active2,
	Success = active2,
	Completed = complete,
	OptionWindow = complete,
	SAID_PROPOSE = complete,
	Failed = failed,
	Fail = failed
}
