/*
 * Schedules three localized reminder notifications on top of NotificationManager whenever
 * notifications are allowed, and exposes the first instance as a static controller.
 */
using UnityEngine;

public class NotificationController : NotificationManager {

    public static NotificationController controller;

	// Awake override	
	public override void Awake(){
		// The static controller is only set when no instance has been created yet, so later copies
		// do not replace it.
		if(!NotificationManager.createdInstance){
			controller = this;
		}				
		
		base.Awake();
	}
	
	// Start override
	public override void Start(){
		base.Start();
		if(allowNotifications){
			RefreshCustomLocalNotifications();
		}
	}
	
	// Refresh custom local notifications
	public override void RefreshCustomLocalNotifications(){
		base.RefreshCustomLocalNotifications();
		if(allowNotifications){
			// The three reminders differ only in their text key and first number (1, 7, 14); the
			// remaining numeric arguments are zero.
			SetLocalNotification(DataController.controller.GetTextField("vorteks"), DataController.controller.GetTextField("notification_1"),1,0,0,0);
			SetLocalNotification(DataController.controller.GetTextField("vorteks"), DataController.controller.GetTextField("notification_2"),7,0,0,0);
			SetLocalNotification(DataController.controller.GetTextField("vorteks"), DataController.controller.GetTextField("notification_3"),14,0,0,0);
		}
	}
}
