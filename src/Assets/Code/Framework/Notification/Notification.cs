/*
 * Keeps an in-memory registry of notification definitions keyed by integer id and hands them to a
 * platform adapter to show or cancel. Add stores definitions and throws on a duplicate id. Notify
 * looks a definition up and picks its options in order: the call's argument, then the definition's
 * own options, then the instance defaults. Cancel, CancelAll and ClearAll pass straight to the
 * adapter without touching the registry, so a cancelled id stays registered and can be notified
 * again.
 */
namespace BrataRen.Framework.Notification
{
    using System;
    using System.Collections.Generic;

    using BrataRen.Framework.Notification.Adapter;

    public class Notification : INotification
    {
        private NotificationOptions defaultOptions;

        private Dictionary<int, NotificationData> notificationDataDict;

        private INotificationAdapter notificationAdapter;

        public Notification(NotificationOptions options = null, INotificationAdapter adapter = null)
        {
            // With no adapter passed, the factory supplies one; a null result from the factory
            // still throws, so the adapter field is set for the life of the instance.
            this.notificationAdapter = adapter ?? NotificationAdapterFactory.Create();
            if (this.notificationAdapter == null)
            {
                throw new ArgumentNullException("adapter");
            }

            // Without options, the defaults enable auto-cancel; SetDefaultOptions can replace them
            // later, even with null.
            this.defaultOptions = options ?? new NotificationOptions(autoCancel: true);
            this.notificationDataDict = new Dictionary<int, NotificationData>();
        }

        public void SetDefaultOptions(NotificationOptions options)
        {
            this.defaultOptions = options;
        }

        public NotificationOptions GetDefaultOptions()
        {
            return this.defaultOptions;
        }

        public void Add(int id, string title, string body, long delay = 0L, NotificationOptions options = null)
        {
            if (HasNotificationWithId(id))
            {
                throw new Exception("Notification Id is exists with given id: " + id);
            }
            // The duplicate check above keeps this indexer from silently overwriting an earlier
            // definition.
            this.notificationDataDict[id] = new NotificationData(id, title, body, delay, options);
        }

        public void Add (NotificationData data)
        {
            if (HasNotificationWithId(data.id))
            {
                throw new Exception("Notification Id is exists with given id: " + data.id);
            }
            this.notificationDataDict[data.id] = data;
        }

        public bool HasNotificationWithId(int id)
        {
            return this.notificationDataDict.ContainsKey(id);
        }

        public void Notify(int id, NotificationOptions options = null)
        {
            if (!this.HasNotificationWithId(id))
            {
                throw new Exception("Notification Id is NOT added with given id: " + id);
            }

            // Example: Notify(5) with no options argument, and a definition whose options are
            // null, falls through both checks and sends the instance defaults.
            var data = this.notificationDataDict[id];
            if (options == null)
            {
                options = data.options;
            }
            if (options == null)
            {
                options = this.defaultOptions;
            }
            this.notificationAdapter.Notify(data, options);
        }

        public void Cancel(int id)
        {
            this.notificationAdapter.Cancel(id);
        }

        public void CancelAll()
        {
            this.notificationAdapter.CancelAll();
        }

        public void ClearAll()
        {
            this.notificationAdapter.ClearAll();
        }
    }
}
