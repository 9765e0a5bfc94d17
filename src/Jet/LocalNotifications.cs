/*
 * Gives static entry points for local notifications; here queuing only logs the time and message,
 * and registering and cancelling do nothing.
 */
using System;
using UnityEngine;

namespace Jet {
	public class LocalNotifications {
		public LocalNotifications() {
		}
		
		public static void	RegisterNotifications() {
		}
		
		/// <summary>
		/// The id is accepted but not used.
		/// </summary>
		public static void	QueueLocalNotification( DateTime triggerTime, string message, string id ) {
			Debug.Log( "QueueLocalNotification " + triggerTime.ToString() + " : " + message );
		}
		
		public static void	CancelAllLocalNotifications() {
		}		   
	
	}
}
