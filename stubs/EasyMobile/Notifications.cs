// Stand-in for EasyMobile's Notifications (local notifications and the data-privacy consent they
// need). Scheduling prints a line and records the notification in Notifications.Scheduled.
using System;
using System.Collections.Generic;
using System.Globalization;
using StandIns;

namespace EasyMobile
{
    public enum ConsentStatus
    {
        Unknown,
        Granted,
        Revoked
    }

    /// <summary>What a local notification shows.</summary>
    public class NotificationContent
    {
        public string title;
        public string body;
    }

    /// <summary>A notification handed to the stand-in, as recorded for tests.</summary>
    public class ScheduledNotification
    {
        public string id;
        public DateTime fireDate;
        public NotificationContent content;
    }

    public static class Notifications
    {
        static Notifications()
        {
            LibraryState.Hook();
        }

        private static bool initialized;
        private static int nextId;

        /// <summary>Every notification scheduled so far, in order.</summary>
        public static readonly List<ScheduledNotification> Scheduled = new List<ScheduledNotification>();

        public static ConsentStatus DataPrivacyConsent { get; private set; }

        public static void GrantDataPrivacyConsent()
        {
            DataPrivacyConsent = ConsentStatus.Granted;
        }

        public static void Init()
        {
            initialized = true;
        }

        public static bool IsInitialized()
        {
            return initialized;
        }

        /// <summary>Schedules a notification for fireDate (local time) and returns its id.</summary>
        public static string ScheduleLocalNotification(DateTime fireDate, NotificationContent content)
        {
            string id = "notification_" + (++nextId);
            Scheduled.Add(new ScheduledNotification { id = id, fireDate = fireDate, content = content });
            Console.WriteLine("[Notification] scheduled " + content.title + ": " + content.body + " at "
                + fireDate.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture));
            return id;
        }

        internal static void ResetState()
        {
            initialized = false;
            nextId = 0;
            Scheduled.Clear();
            DataPrivacyConsent = ConsentStatus.Unknown;
        }
    }
}
