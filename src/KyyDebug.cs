using System.Collections.Generic;

namespace GarbeRio
{
	/// <summary>
	/// Filter of the debug ids whose messages are logged. StaticInitializer starts from an empty
	/// filter (LogNothing) and then adds the ids it wants to see.
	/// </summary>
	public static class KyyDebug
	{
		/// <summary>
		/// Id of the panel state switch messages.
		/// </summary>
		public const string panelStateDebugId = "PanelState";

		private static HashSet<string> _idsToLog = new HashSet<string>();

		/// <summary>
		/// Empties the filter, so no id is logged until one is added.
		/// </summary>
		public static void LogNothing()
		{
			_idsToLog.Clear();
		}

		/// <summary>
		/// Lets messages with this id through. Adding an id twice keeps one entry; the empty string
		/// counts as an id too.
		/// </summary>
		public static void AddIdToLog(string id)
		{
			if (id != null)
				_idsToLog.Add(id);
		}
	}
}
