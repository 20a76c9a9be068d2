// Stand-in for the SimpleJSON parser (a community script). The scripts only import its namespace
// (DungeonEvent.cs's `using SimpleJSON;`) and call nothing in it, so this empty type just gives the
// namespace its content.
namespace SimpleJSON
{
	public class JSONNode
	{
	}
}
