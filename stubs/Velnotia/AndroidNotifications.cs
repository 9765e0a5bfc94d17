// Stand-in for the Velnotia local notification plugin's AndroidNotifications: scheduled notifications are kept in
// a list (scheduledNotifications) and cancelAll clears it; nothing reaches a device.
using System.Collections.Generic;

namespace Velnotia.Notifications
{
	public static class AndroidNotifications
	{
		public static readonly List<NotificationInstance> scheduledNotifications = new List<NotificationInstance>();

		public static void scheduleNotification(NotificationInstance notification)
		{
			scheduledNotifications.Add(notification);
		}

		public static void cancelAll()
		{
			scheduledNotifications.Clear();
		}
	}
}
