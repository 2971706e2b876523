namespace BrataRen.Framework.Notification
{
    using Factory;

    public interface INotification
    {
        /// <summary>
        /// Sets default options.
        /// </summary>
        /// <param name="options">New default options</param>
        void SetDefaultOptions(NotificationOptions options);

        /// <summary>
        /// Gets default options.
        /// </summary>
        /// <returns>Default options</returns>
        NotificationOptions GetDefaultOptions();

        /// <summary>
        /// Adds a new custom notification.
        /// </summary>
        /// <param name="id">ID of new notification</param>
        /// <param name="title">Title or content of notification</param>
        /// <param name="body">Text of notification to display in notification bar</param>
        /// <param name="delay">Milliseconds to wait before notification fires</param>
        /// <param name="options">Notification options to overwrite default options</param>
        void Add(int id, string title, string body, long delay = 0, NotificationOptions options = null);

        /// <summary>
        /// Adds a new custom notification.
        /// </summary>
        /// <param name="data">Notification data</param>
        void Add(NotificationData data);

        /// <summary>
        /// Gets if a notification exists by given ID.
        /// </summary>
        /// <param name="id">Notification ID</param>
        /// <returns>If a notification exists by given ID</returns>
        bool HasNotificationWithId(int id);

        /// <summary>
        /// Sends a new notification.
        /// </summary>
        /// <param name="id">ID of notification</param>
        /// <param name="options">Notification options to overwrite default options</param>
        void Notify(int id, NotificationOptions options = null);

        /// <summary>
        /// Cancels a notification. It will remove if it is in list, otherwise it will cancel it on notification bar
        /// </summary>
        void Cancel(int id);

        /// <summary>
        /// Cancels all notifications
        /// </summary> 
        void CancelAll();

        /// <summary>
        /// Clears all notifications
        /// </summary> 
        void ClearAll();
    }

    public interface INotificationAdapter
    {
        void Notify(NotificationData data, NotificationOptions options);
        void Cancel(int id);
        void CancelAll();
        void ClearAll();
    }
}
