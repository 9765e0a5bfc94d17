/*
 * Starts the OneSignal push service when the component starts, passing the Android app id, the
 * sender id and a static handler that only writes a log line for each notification.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Purchasing;

public class CrossPlatformPushNotificationController : MonoBehaviour
{

	public string _IOSOneSignalId;
	public string _androidOneSignalId;
	public string _gmsAppId; //GCM Sender Id

	// Use this for initialization
	void Start()
	{
		OneSignal.Init(_androidOneSignalId, _gmsAppId, HandleNotification);
	}

	static private void HandleNotification(string message, Dictionary<string, object> additionalData, bool isActive)
	{
		UnityEngine.Debug.Log("Handle push notification from One Signal");
	}


}
