// Stand-in for the Velnotia local notification plugin's NotificationBuilder: collects a notification's id, texts,
// delay and icons, and builds the NotificationInstance.
using System;

namespace Velnotia.Notifications
{
	public class NotificationBuilder
	{
		NotificationInstance m_Instance = new NotificationInstance();

		public NotificationBuilder(int id, string title, string body)
		{
			m_Instance.id = id;
			m_Instance.title = title;
			m_Instance.body = body;
		}

		public NotificationBuilder setDelay(TimeSpan delay)
		{
			m_Instance.delayMilliseconds = (long)delay.TotalMilliseconds;
			return this;
		}

		public NotificationBuilder setSmallIcon(string smallIcon)
		{
			m_Instance.smallIcon = smallIcon;
			return this;
		}

		public NotificationBuilder setLargeIcon(string largeIcon)
		{
			m_Instance.largeIcon = largeIcon;
			return this;
		}

		public NotificationInstance build()
		{
			return m_Instance;
		}
	}
}
