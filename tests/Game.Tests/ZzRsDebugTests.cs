using UnityEngine;
using Xunit;
public class ZzRsDebugTests
{
	[Fact]
	public void Dbg()
	{
		GameRun.Start();
		GameManager.Instance.CreateNewGame(0);
		for (int i = 0; i < 16; i++) {
			EngineHost.RunSeconds(0.5f);
			System.Console.WriteLine(i + " CB " + DrawBackground.ChangingBackground + " nest " + DrawBackground.Instance.nest.childCount + " state " + ScreenHelper.Instance.CurrentPanelState + " input " + GameManager.InputEnabled);
		}
	}
}
