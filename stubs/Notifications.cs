// Stands in for the mobile notifications package: the device's permission answer comes from NOTIFICATIONS_PERMISSION.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Unity.Notifications
{
    public class Notification
    {
        public string Text;
        public DateTime FireTime;
    }

    public static class NotificationCenter
    {
        // Null until permission was asked.
        public static bool? Authorized;
        public static List<Notification> Scheduled = new List<Notification>();

        public static void RequestAuthorization()
        {
            // Answered at once: any value but "deny", an unset variable included, grants
            // permission.
            Authorized = Environment.GetEnvironmentVariable("NOTIFICATIONS_PERMISSION") != "deny";
            Debug.Log("Notifications: permission asked, allowed " + Authorized);
        }

        public static bool IsAuthorized()
        {
            Debug.Log("Notifications: allowed " + (Authorized == true));
            return Authorized == true;
        }

        public static void Schedule(Notification notification)
        {
            Scheduled.Add(notification);
            Debug.Log("Notifications: scheduled \"" + notification.Text + "\" at " + notification.FireTime);
        }

        public static void CancelAll()
        {
            Scheduled.Clear();
            Debug.Log("Notifications: all cancelled");
        }
    }
}
