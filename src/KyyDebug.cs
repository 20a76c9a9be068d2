namespace GarbeRio
{
	/// <summary>
	/// The filter of debug ids that StaticInitializer sets up (LogNothing, then AddIdToLog). No
	/// script logs by id, so the filter keeps nothing.
	/// </summary>
	public static class KyyDebug
	{
		/// <summary>
		/// Id of the panel state switch messages.
		/// </summary>
		public const string panelStateDebugId = "PanelState";

		public static void LogNothing()
		{
		}

		public static void AddIdToLog(string id)
		{
		}
	}
}
