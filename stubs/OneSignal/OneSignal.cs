// Stand-in for the OneSignal push notification SDK. Init logs the ids it was given; nothing reaches a device
// and no notification ever arrives.
using System.Collections.Generic;

public class OneSignal
{
	public delegate void NotificationReceived(string message, Dictionary<string, object> additionalData, bool isActive);

	public static void Init(string appId, string googleProjectNumber, NotificationReceived inNotificationDelegate)
	{
		UnityEngine.Debug.Log("OneSignal.Init: app " + appId + ", sender " + googleProjectNumber);
	}
}
