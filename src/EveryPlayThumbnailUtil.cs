using UnityEngine;

/// <summary>
/// This class helps us to subscribe to every Everyplay events and get right thumnails for our desire event
/// https://developer.everyplay.com/docs/unity/integration-guide/triggering-recording
/// </summary>
public static class EveryPlayThumbnailUtil {
	/// <summary>
	/// Guards against adding a second handler. The anonymous delegate can't be removed later.
	/// </summary>
	private static bool _isSubscribed;
	private static Everyplay.ThumbnailReadyAtFilePathDelegate hw;
	/// <summary>
	/// Holds the latest path reported by Everyplay and stays null until the first thumbnail
	/// arrives.
	/// </summary>
	public static string thumbnailPath = null;

	public static void SubscribeToThumbnailChange() {
		if (!_isSubscribed) {
			Debug.Log("SubscribeToThumbnailChange ");
			Everyplay.ThumbnailReadyAtFilePath += delegate(string path) {
				thumbnailPath = path;
				Debug.Log("ThumbnailReadyAtFilePath: " + path);
			};
		}
		_isSubscribed = true;
	}

}
