// Stand-in for the OneSignal push notification SDK. Init records the ids it was given and the handler;
// nothing reaches a device and no notification ever arrives.
using System.Collections.Generic;

public class OneSignal
{
	public delegate void NotificationReceived(string message, Dictionary<string, object> additionalData, bool isActive);

	public static string appId = null;
	public static string googleProjectNumber = null;
	public static NotificationReceived notificationDelegate = null;

	public static void Init(string appId, string googleProjectNumber, NotificationReceived inNotificationDelegate)
	{
		OneSignal.appId = appId;
		OneSignal.googleProjectNumber = googleProjectNumber;
		notificationDelegate = inNotificationDelegate;
		UnityEngine.Debug.Log("OneSignal.Init: app " + appId + ", sender " + googleProjectNumber);
	}
}
