// Stand-in for the Velnotia local notification plugin's AndroidNotifications: scheduled notifications are kept in
// a list (scheduledNotifications), logged, and written to notifications.json under persistentDataPath, as a device
// keeps them after the app has gone; cancelAll clears them. Nothing reaches a device.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace Velnotia.Notifications
{
	public static class AndroidNotifications
	{
		public static readonly List<NotificationInstance> scheduledNotifications = new List<NotificationInstance>();
		static readonly JsonSerializerOptions s_Options = new JsonSerializerOptions { IncludeFields = true };

		static string PathOf
		{
			get { return Path.Combine(UnityEngine.Application.persistentDataPath, "notifications.json"); }
		}

		// What the device held from the app's last run.
		static AndroidNotifications()
		{
			if (File.Exists(PathOf))
			{
				scheduledNotifications.AddRange(JsonSerializer.Deserialize<List<NotificationInstance>>(File.ReadAllText(PathOf), s_Options));
			}
		}

		public static void scheduleNotification(NotificationInstance notification)
		{
			scheduledNotifications.Add(notification);
			notification.Print();
			Keep();
		}

		public static void cancelAll()
		{
			UnityEngine.Debug.Log("Notifications cancelled: " + scheduledNotifications.Count);
			scheduledNotifications.Clear();
			Keep();
		}

		static void Keep()
		{
			File.WriteAllText(PathOf, JsonSerializer.Serialize(scheduledNotifications, s_Options));
		}
	}
}
