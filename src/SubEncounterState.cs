/// <summary>
/// The stage of one sub-encounter of a secret encounter. SuccessOver (also named Completed) means
/// that its reward was given and the next sub-encounter follows.
/// </summary>
public enum SubEncounterState
{
	Initial = 0,
	Ongoing = 1,
	Success = 2,
	Failed = 3,
	SuccessOver = 4,

	Completed = SuccessOver
}
