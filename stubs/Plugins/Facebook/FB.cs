// Stand-in for the Facebook SDK's FB class: initialisation completes at once and app activation
// records nothing (no Facebook here).
using System;

public static class FB
{
	/// <summary>
	/// Calls onInitComplete right away.
	/// </summary>
	public static void Init(Action onInitComplete)
	{
		if (onInitComplete != null) {
			onInitComplete();
		}
	}

	public static void ActivateApp()
	{
	}
}
