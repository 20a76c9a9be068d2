/// <summary>
/// The stage of a quest (Quest.questState); the names after Restart are aliases of the stages above.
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
	Accepted = Restart,
	Complete = active2,
	Success = active2,
	Completed = complete,
	OptionWindow = complete,
	SAID_PROPOSE = complete,
	Failed = failed,
	Fail = failed
}
