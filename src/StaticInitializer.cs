/*
 * On first use of the class, calls KyyDebug.LogNothing, then passes "***" and every idsToLog entry
 * to AddIdToLog.
 */
using UnityEngine;
using GarbeRio;

public class StaticInitializer {
	private static string[] idsToLog = {
		"temp",
		KyyDebug.panelStateDebugId,
		string.Empty,
		string.Empty
	};

	static StaticInitializer() {
		KyyDebug.LogNothing();
		KyyDebug.AddIdToLog("***");

		foreach(string id in idsToLog) {
			KyyDebug.AddIdToLog(id);
		}
	}
}
