// Stand-in for the Unibill in-app billing library's UnibillError (namespace Unibill, which the
// scripts import). The stand-in never raises errors; the type only gives the namespace its content.
namespace Unibill
{
	public enum UnibillError
	{
		NONE
	}
}
