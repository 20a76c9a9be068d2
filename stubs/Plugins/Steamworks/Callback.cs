// Stand-in for the Steamworks.NET bindings' Callback<T>: a registration for a Steam callback.
// No Steam client runs here, so no callback is ever dispatched.
namespace Steamworks
{
	public sealed class Callback<T>
	{
		public delegate void DispatchDelegate(T param);

		private DispatchDelegate handler;

		private Callback(DispatchDelegate handler)
		{
			this.handler = handler;
		}

		public static Callback<T> Create(DispatchDelegate handler)
		{
			return new Callback<T>(handler);
		}

		/// <summary>
		/// Drops the registration; the handler is not called again.
		/// </summary>
		public void Unregister()
		{
			handler = null;
		}
	}
}
