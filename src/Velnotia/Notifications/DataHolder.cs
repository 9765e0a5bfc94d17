/*
 * Serializable asset that holds a list of notification instances and a Unity activity class name;
 * print asks each instance to print itself in list order.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Velnotia.Notifications {
	[Serializable]
	public class DataHolder : ScriptableObject {
		public List<NotificationInstance> notifications = new List<NotificationInstance>();
		public string unityClass = "com.unity3d.player.UnityPlayerNativeActivity";

		public void print() {
			foreach (var instance in notifications) {
				instance.Print();
			}
		}
	}
}
