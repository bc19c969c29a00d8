// Stand-in for Unity's local notifications (UnityEngine.iOS): keeps and prints what is scheduled and cancelled.
using System;
using System.Collections.Generic;

namespace UnityEngine.iOS
{
	public class LocalNotification
	{
		public DateTime fireDate;
		public string alertAction;
		public string alertBody;
	}

	public static class NotificationServices
	{
		private static readonly List<LocalNotification> scheduled = new List<LocalNotification>();

		public static LocalNotification[] scheduledLocalNotifications
		{
			get { return scheduled.ToArray(); }
		}

		public static void ScheduleLocalNotification(LocalNotification notification)
		{
			// A notification is kept until cancelled, even past fireDate, and nothing fires here,
			// unlike iOS, which delivers it.
			scheduled.Add(notification);
			Debug.Log("Notification scheduled for " + notification.fireDate.ToString("yyyy-MM-dd HH:mm:ss") + ": " + notification.alertAction + " - " + notification.alertBody);
		}

		public static void CancelAllLocalNotifications()
		{
			Debug.Log("Notifications cancelled: " + scheduled.Count);
			scheduled.Clear();
		}
	}
}
