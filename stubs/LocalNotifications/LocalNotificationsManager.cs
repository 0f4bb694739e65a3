// Stand-in for the local-notifications plug-in: keeps the scheduled notifications in memory (the
// host reads them); while notifications are disabled, nothing is scheduled.
using System.Collections.Generic;

public class LocalNotificationsManager
{
	public class Notification
	{
		public int id;
		public string title;
		public string message;
		public long delaySeconds;
	}

	/// <summary>Host-facing: the notifications scheduled and not cancelled.</summary>
	public static readonly List<Notification> hostScheduled = new List<Notification>();
	public static bool hostEnabled = true;
	private static int _lastId;

	public static void EnableNotifications()
	{
		hostEnabled = true;
	}

	public static void DisableNotifications()
	{
		hostEnabled = false;
		hostScheduled.Clear();
	}

	/// <summary>Returns the notification's id, or 0 when notifications are disabled.</summary>
	public static int SendNotification(string title, string message, long delaySeconds)
	{
		if (!hostEnabled)
			return 0;
		var notification = new Notification() { id = ++_lastId, title = title, message = message, delaySeconds = delaySeconds };
		hostScheduled.Add(notification);
		return notification.id;
	}

	public static void CancelNotification(int id)
	{
		hostScheduled.RemoveAll(n => n.id == id);
	}

	public static void HostReset()
	{
		hostScheduled.Clear();
		hostEnabled = true;
	}
}
