using System;
using System.Collections.Generic;
using System.Linq;
using BrataRen.Framework.Logger;

namespace BrataRen.Framework.Notification.Adapter {
    /// Notification adapter for platforms without local notifications (editor, desktop):
    /// it keeps the scheduled notifications in memory with the time each is due, and logs them.
    public class DefaultNotificationAdapter : INotificationAdapter {
        LogWriter logger = GGLogger.GetLogWriter("NotificationService.Adapter.Default");

        private readonly Dictionary<int, KeyValuePair<NotificationData, DateTime>> scheduled = new Dictionary<int, KeyValuePair<NotificationData, DateTime>>();

        public DefaultNotificationAdapter() { }

        /// The notifications scheduled and not yet cancelled or cleared, with the UTC time each is due.
        public IEnumerable<KeyValuePair<NotificationData, DateTime>> Scheduled {
            get { return scheduled.Values.OrderBy(n => n.Value).ToList(); }
        }

        public void Notify(NotificationData data, NotificationOptions options) {
            DateTime due = DateTime.UtcNow.AddMilliseconds(Math.Max(0L, data.delay));
            scheduled[data.id] = new KeyValuePair<NotificationData, DateTime>(data, due);
            logger.Debug("Notifying notification with id: " + data.id + " due " + due.ToString("o") + ": " + data.title + " - " + data.body);
        }

        public void Cancel(int id) {
            logger.Debug("Cancelling notification with id: " + id);
            scheduled.Remove(id);
        }

        public void CancelAll() {
            logger.Debug("Cancelling all notifications.");
            DateTime now = DateTime.UtcNow;
            foreach (int id in scheduled.Where(n => n.Value.Value > now).Select(n => n.Key).ToList()) {
                scheduled.Remove(id);
            }
        }

        public void ClearAll() {
            logger.Debug("Clearing all notifications.");
            DateTime now = DateTime.UtcNow;
            foreach (int id in scheduled.Where(n => n.Value.Value <= now).Select(n => n.Key).ToList()) {
                scheduled.Remove(id);
            }
        }
    }
}
