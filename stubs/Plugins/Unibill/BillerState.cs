// Stand-in for the Unibill in-app billing library's BillerState (namespace Unibill.Impl, which the
// scripts import): where billing start-up has got to.
namespace Unibill.Impl
{
	public enum BillerState
	{
		INITIALISING,
		INITIALISED
	}
}
