/// <summary>
/// The store platforms that the game knows; Helper.GetPlatform tells the current one, and
/// KoPP2Achievements keeps one achievement id per platform.
/// </summary>
public enum PlatformHelper
{
	Steam,
	iOS,
	GooglePlay,
	Amazon
}
