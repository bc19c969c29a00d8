/*
 * Keeps one instance alive across scenes and gates local notifications on an on/off choice saved
 * under AllowNotifications, with NotificationServices doing the scheduling and cancelling.
 * RefreshCustomLocalNotifications only cancels everything here. Because it is virtual, an override
 * can cancel and then schedule reminders through SetLocalNotification.
 */
using System;
using UnityEngine;
using UnityEngine.iOS;

public class NotificationManager : MonoBehaviour
{
	[HideInInspector] public static bool createdInstance = false;
	public static NotificationManager instance = null;

	private bool _allowNotifications = true;

	// Saved; turning it on schedules the reminders again, off cancels them.
	public bool allowNotifications
	{
		get { return _allowNotifications; }
		set
		{
			if(_allowNotifications != value)
			{
				_allowNotifications = value;
				CryptoPlayerPrefs.SetInt("AllowNotifications", value ? 1 : 0);
				CryptoPlayerPrefs.Save();
				if(value)
				{
					RefreshCustomLocalNotifications();
				}
				else
				{
					NotificationServices.CancelAllLocalNotifications();
				}
			}
		}
	}

	public virtual void Awake()
	{
		// This is read before the duplicate check, so every instance loads it. A missing key gives
		// 1, which means allowed.
		_allowNotifications = CryptoPlayerPrefs.GetInt("AllowNotifications", 1) == 1;
		if(!createdInstance)
		{
			DontDestroyOnLoad(this);
			instance = this;
			createdInstance = true;
		}
		else
		{
			Destroy(gameObject);
		}
	}

	// Drops what an earlier run scheduled when notifications are not allowed.
	public virtual void Start()
	{
		if(!allowNotifications)
		{
			NotificationServices.CancelAllLocalNotifications();
		}
	}

	public virtual void RefreshCustomLocalNotifications()
	{
		NotificationServices.CancelAllLocalNotifications();
	}

	public void SetLocalNotification(string title, string body, int days, int hours, int minutes, int seconds)
	{
		LocalNotification notification = new LocalNotification();
		notification.alertAction = title;
		notification.alertBody = body;
		// The fire date is local time plus the span. TimeSpan folds overflowing parts, so 0 days,
		// 0 hours and 90 minutes fires 1 hour 30 minutes from now.
		notification.fireDate = DateTime.Now.Add(new TimeSpan(days, hours, minutes, seconds));
		NotificationServices.ScheduleLocalNotification(notification);
	}
}
