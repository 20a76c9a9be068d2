// Stand-in for the Everyplay gameplay-recording SDK: recording is not supported here, so nothing
// is ever recorded, IsRecording stays false and its events never fire.
using System;

public static class Everyplay
{
	public static event Action<bool> ReadyForRecording;
	public static event Action WasClosed;
	public static event Action RecordingStarted;
	public static event Action RecordingStopped;

	public static void Initialize()
	{
	}

	public static bool IsRecording()
	{
		return false;
	}

	public static void StartRecording()
	{
	}

	public static void StopRecording()
	{
	}

	public static void SetMetadata(string key, object value)
	{
	}

	public static void ShowSharingModal()
	{
	}

	public static void SetDisableSingleCoreDevices(bool disable)
	{
	}

	public static void SetMaxRecordingMinutesLength(int minutes)
	{
	}

	public static void SetTargetFPS(int fps)
	{
	}
}
