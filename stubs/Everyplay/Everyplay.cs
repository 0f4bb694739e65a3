// Stand-in for the Everyplay video-sharing plug-in. This machine records nothing: recording is
// reported unsupported, and thumbnails fail to load. The views asked for are kept for the host to read.
using System.Collections.Generic;
using UnityEngine;

public class Everyplay
{
	public delegate void ThumbnailReadyAtFilePathDelegate(string filePath);
	public delegate void ThumbnailLoadReadyDelegate(Texture2D texture);
	public delegate void ThumbnailLoadFailedDelegate(string error);

	public static event ThumbnailReadyAtFilePathDelegate ThumbnailReadyAtFilePath;

	/// <summary>Host side: the views the game asked for, in order ("replay", "sharing", "everyplay").</summary>
	public static readonly List<string> hostViewsShown = new List<string>();

	public static bool IsSupported()
	{
		return false;
	}

	public static bool IsRecordingSupported()
	{
		return false;
	}

	public static void StartRecording() { }

	public static void StopRecording() { }

	public static void TakeThumbnail() { }

	public static void PlayLastRecording() { hostViewsShown.Add("replay"); }

	public static void Show() { hostViewsShown.Add("everyplay"); }

	public static void ShowSharingModal() { hostViewsShown.Add("sharing"); }

	public static void LoadThumbnailFromFilePath(string filePath, ThumbnailLoadReadyDelegate readyDelegate, ThumbnailLoadFailedDelegate failedDelegate)
	{
		if (failedDelegate != null)
			failedDelegate("Everyplay is not supported");
	}
}
