// Stand-in for the Uniject library's IStorage (used by Unibill): the key-value store that a game
// may give for billing data. The game's JalririaUnibillCustomStorage implements it.
namespace Uniject
{
	public interface IStorage
	{
		int GetInt(string key, int defaultValue);
		void SetInt(string key, int value);
		string GetString(string key, string defaultValue);
		void SetString(string key, string value);
	}
}
