// Stand-in for the Area730 Android local-notification plug-in: keeps the scheduled notifications in a list that can be read.
using System;
using System.Collections.Generic;

namespace Area730.Notifications
{
    public class Notification {
        public readonly int id;
        public readonly string body;
        public readonly DateTime fireTime; // UTC
        public readonly bool repeating;

        public Notification(int id, string body, DateTime fireTime, bool repeating) {
            this.id = id;
            this.body = body;
            this.fireTime = fireTime;
            this.repeating = repeating;
        }
    }

    public class NotificationBuilder {
        private readonly int id;
        private readonly string body;
        private long delay;
        private bool repeating;

        public NotificationBuilder(int id, string title, string body) {
            this.id = id;
            this.body = body;
        }

        /// Delay before the notification fires, in milliseconds.
        public NotificationBuilder setDelay(long delay) {
            this.delay = delay;
            return this;
        }

        public NotificationBuilder setRepeating(bool repeating) {
            this.repeating = repeating;
            return this;
        }

        /// Repeat interval in milliseconds.
        public NotificationBuilder setInterval(long interval) { return this; }

        public NotificationBuilder setSmallIcon(string icon) { return this; }
        public NotificationBuilder setLargeIcon(string icon) { return this; }
        public NotificationBuilder setAutoCancel(bool autoCancel) { return this; }
        public NotificationBuilder setSound(string sound) { return this; }
        public NotificationBuilder setTicker(string ticker) { return this; }
        public NotificationBuilder setVibrate(long[] pattern) { return this; }
        public NotificationBuilder setNumber(int number) { return this; }
        public NotificationBuilder setAlertOnlyOnce(bool alertOnce) { return this; }
        public NotificationBuilder setColor(string color) { return this; }
        public NotificationBuilder setGroup(string group) { return this; }
        public NotificationBuilder setSortKey(string sortKey) { return this; }

        public Notification build() {
            return new Notification(id, body, DateTime.UtcNow.AddMilliseconds(delay), repeating);
        }
    }

    public static class AndroidNotifications {
        private static readonly List<Notification> scheduled = new List<Notification>();

        /// The notifications scheduled on the device, in the order they were scheduled.
        public static IList<Notification> Scheduled {
            get { return scheduled.AsReadOnly(); }
        }

        /// Schedules a notification; one with the same id replaces the earlier one, as on Android.
        public static void scheduleNotification(Notification notification) {
            cancelNotification(notification.id);
            scheduled.Add(notification);
        }

        public static void cancelNotification(int id) {
            scheduled.RemoveAll(notification => notification.id == id);
        }

        public static void cancelAll() {
            scheduled.Clear();
        }

        /// Removes the notifications already shown (fire time passed and not repeating) from the tray.
        public static void clearAll() {
            DateTime now = DateTime.UtcNow;
            scheduled.RemoveAll(notification => !notification.repeating && notification.fireTime <= now);
        }
    }
}
