using BrataRen.Framework.Logger;

namespace BrataRen.Framework.Notification.Adapter {
    /// Notification adapter for platforms without local notifications (editor, desktop): it only logs.
    public class DefaultNotificationAdapter : INotificationAdapter {
        LogWriter logger = GGLogger.GetLogWriter("NotificationService.Adapter.Default");

        public DefaultNotificationAdapter() { }

        /// <summary>
        /// Nothing is scheduled or shown. Every call only writes a debug line, so Cancel, CancelAll
        /// and ClearAll have nothing to undo.
        /// </summary>
        public void Notify(NotificationData data, NotificationOptions options) {
            logger.Debug("Notifying notification with id: " + data.id + ": " + data.title + " - " + data.body);
        }

        public void Cancel(int id) {
            logger.Debug("Cancelling notification with id: " + id);
        }

        public void CancelAll() {
            logger.Debug("Cancelling all notifications.");
        }

        public void ClearAll() {
            logger.Debug("Clearing all notifications.");
        }
    }
}
