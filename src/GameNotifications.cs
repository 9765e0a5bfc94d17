/*
 * Schedules Android local notifications through the Velnotia plugin, gated by one flag per
 * Category. All flags start enabled and are saved as a JSON array under LNCat. Each notification
 * takes its ID from a static counter shared by all instances.
 */
using UnityEngine;
using System;

public class GameNotifications
{
	public enum Category {
		eReminder,
		eBuild,
		eUpgrade,
		eHarvest,
		eCraft,

		eCount
	}

	private bool[] m_CategoryEnabledFlags = new bool[(int)Category.eCount];
	/// <summary>
	/// Starts at zero in each process, is not saved, and goes up once per scheduled notification.
	/// </summary>
	private static int m_AndroidIDCounter;
	private string m_Title = string.Empty;

	public GameNotifications()
	{
		for(int iC = 0; iC < (int)Category.eCount; iC++) {
			m_CategoryEnabledFlags[iC] = true;
		}
	}

	public void RegisterNotifications()
	{
	}
	
	public void CancelAllLocalNotifications()
	{
		Velnotia.Notifications.AndroidNotifications.cancelAll();
	}

	public void QueueLocalNotification(Category cat, DateTime triggerTime, string message, string id)
	{
		if(IsCategoryEnabled(cat)) {

			if(string.IsNullOrEmpty(m_Title)) {
				m_Title = Jet.SVG.DictionaryManager.GetPhraseFromDefultDictionary("Title");
			}
	
			// Past or present times are dropped. The subtraction then turns the time into a delay:
			// a trigger at 10:05 with now at 10:00 leaves five minutes of ticks.
			if(triggerTime <= DateTime.Now)
				return;
			triggerTime -= new TimeSpan(DateTime.Now.Ticks);

			Velnotia.Notifications.NotificationBuilder builder = new Velnotia.Notifications.NotificationBuilder(
				m_AndroidIDCounter,// a unique number is needed in order to schedule many notifications at once
                m_Title,
                message);
			builder.setDelay(new TimeSpan(triggerTime.Ticks));
            builder.setSmallIcon("ic_stat_icon");
            builder.setLargeIcon("ic_launcher");
			Velnotia.Notifications.AndroidNotifications.scheduleNotification(builder.build());
			m_AndroidIDCounter++;
		}

	}

	public void SetCategoryEnabled(Category cat, bool isEnabled)
	{
		m_CategoryEnabledFlags[(int)cat] = isEnabled;
	}

	public bool IsCategoryEnabled(Category cat)
	{
		return m_CategoryEnabledFlags[(int)cat];
	}

	public void Serialize(ref Newtonsoft.Json.Linq.JObject saveData)
	{
		Newtonsoft.Json.Linq.JArray notiCat = new Newtonsoft.Json.Linq.JArray();
		for(int iC = 0; iC < m_CategoryEnabledFlags.Length; iC++) {
			notiCat.Add(m_CategoryEnabledFlags[iC]);
		}
		saveData["LNCat"] = notiCat;
	}

	public void DeSerialize(Newtonsoft.Json.Linq.JObject saveData)
	{
		Newtonsoft.Json.Linq.JArray notiCat = saveData["LNCat"] as Newtonsoft.Json.Linq.JArray;
		if(notiCat != null) {
			// Entries are copied by index. A shorter array leaves later flags unchanged, and one
			// longer than eCount throws IndexOutOfRangeException.
			for(int iC = 0; iC < notiCat.Count; iC++) {
				m_CategoryEnabledFlags[iC] = (bool)notiCat[iC];
			}
		}
	}
}
