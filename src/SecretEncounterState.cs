/// <summary>
/// The stage of a secret encounter (SecretEncounter.questState, saved in SaveData.SecretEncounter).
/// Initial: the opening chat; Ongoing: its sub-encounters one by one; Middle: the middle chat;
/// End: the end chat and the reward; Failed: a sub-encounter was failed; QuestComplete: delivered.
/// SecretEncounterScreen names some stages otherwise; those names are aliases of the same stages.
/// </summary>
public enum SecretEncounterState
{
	Initial = 0,
	Ongoing = 1,
	Middle = 2,
	End = 3,
	Failed = 4,
	QuestComplete = 5,

	Pretext = Initial,
	SubEncounter = Ongoing,
	Ritual = Middle,
	Resolution = End
}
