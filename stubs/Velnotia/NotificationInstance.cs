// Stand-in for the Velnotia local notification plugin's NotificationInstance (the part of the plugin that is not
// vendored in src/Velnotia): one built notification, as the plugin would hand it to Android.
using System;

namespace Velnotia.Notifications
{
	[Serializable]
	public class NotificationInstance
	{
		public int id;
		public string title;
		public string body;
		public long delayMilliseconds;
		public string smallIcon;
		public string largeIcon;

		public void Print()
		{
			UnityEngine.Debug.Log("Notification " + id + ": \"" + title + "\" \"" + body + "\" in " + TimeSpan.FromMilliseconds(delayMilliseconds) +
				" (small icon " + smallIcon + ", large icon " + largeIcon + ")");
		}
	}
}
