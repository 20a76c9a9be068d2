/// <summary>
/// The achievements (and the kill leaderboard, MonstersKilled) that KoPP2Achievements tracks. Their
/// progress is saved by value (SaveData achievements progress), so new values go at the end.
/// </summary>
public enum AchievementID
{
	MonstersKilled,
	Squire,
	Knight,
	Champion,
	SuddenDeath,
	MadScientist,
	Crafting1,
	Crafting2,
	Crafting3,
	DungeonDelver,
	JustLooking,
	Collector,
	BeardedLady,
	Specialist,
	ManyTalents,
	FengShuiMaster,
	DressUp,
	HerosJourney,
	BringItOn,
	TheExplorer,
	ClassBarbarian,
	ClassNinja,
	ClassWarlock,
	Unlucky,
	Lucky,
	TheBigSpender,
	ClassMonk,
	Crafting4,
	ClassKnight,
	Crafting5,
	Druid,
	ClassPsion,
	VirtualReality,
	KingKiller
}
