/// <summary>
/// What a step of a dungeon event gives or costs. None: no reward (DungeonSubEvent.HasReward).
/// </summary>
public enum DungeonRewardType
{
	None,
	Gold,
	XP,
	Item,
	Heal,
	HealEnergy,
	Damage,
	DamageEnergy,
	ShowMap,
	RemoveTraps,
	Battle,
	Trap,
	ExitDungeon
}
