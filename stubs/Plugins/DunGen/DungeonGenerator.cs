// Stand-in for the DunGen dungeon-generation library. The scripts only import its namespace
// (BattleScreen's `using DunGen;`) and call nothing in it, so this empty type just gives the
// namespace its content.
namespace DunGen
{
	public class DungeonGenerator
	{
	}
}
