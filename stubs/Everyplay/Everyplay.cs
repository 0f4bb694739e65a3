// Stand-in for the Everyplay video-sharing plug-in. This machine records nothing: recording is
// reported unsupported, and thumbnails fail to load.
using UnityEngine;

public class Everyplay
{
	public delegate void ThumbnailReadyAtFilePathDelegate(string filePath);
	public delegate void ThumbnailLoadReadyDelegate(Texture2D texture);
	public delegate void ThumbnailLoadFailedDelegate(string error);

	public static event ThumbnailReadyAtFilePathDelegate ThumbnailReadyAtFilePath;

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

	public static void PlayLastRecording() { }

	public static void Show() { }

	public static void ShowSharingModal() { }

	public static void LoadThumbnailFromFilePath(string filePath, ThumbnailLoadReadyDelegate readyDelegate, ThumbnailLoadFailedDelegate failedDelegate)
	{
		if (failedDelegate != null)
			failedDelegate("Everyplay is not supported");
	}
}
