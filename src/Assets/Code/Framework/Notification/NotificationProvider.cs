/*
 * Wraps a Notification in a service lifecycle and loads its setup from a shared Context. Awake
 * creates the Notification. Start reads the "NotificationContext" entry, applies any stored
 * default options, registers any preset NotificationData array, and then marks the provider ready.
 * Until then each public call logs a warning and returns without effect, giving null or false
 * where a value is expected. If the context entry is missing, the provider never becomes ready.
 */
namespace BrataRen.Framework.Notification
{
    using BrataRen.Framework.Context;
    using BrataRen.Framework.Logger;
    using BrataRen.Framework.Services;

    public class NotificationProvider : IProvider, INotification, IService
    {
        /// <summary>
        /// Set to true only at the end of InitWithContext; if that method returns early or an Add
        /// there throws, it stays false.
        /// </summary>
        public bool isReady { get; internal set; }

        private Notification notification;

        private LogWriter logger = GGLogger.GetLogWriter("NotificationService");

        public void Awake()
        {
            // This must run before Start, because InitWithContext calls methods on this instance.
            this.notification = new Notification();
        }

        public void Start()
        {
            InitWithContext();
        }

        public void Destroy()
        {
        }

        public void Notify(int id, NotificationOptions options = null)
        {
            if (!CheckIsReady())
            {
                return;
            }
            this.notification.Notify(id, options);
        }


        public void Cancel(int id)
        {
            if (!CheckIsReady())
            {
                return;
            }
            this.notification.Cancel(id);
        }

        public void CancelAll()
        {
            if (!CheckIsReady())
            {
                return;
            }
            this.notification.CancelAll();
        }

        public void ClearAll()
        {
            if (!CheckIsReady())
            {
                return;
            }
            this.notification.ClearAll();
        }

        public void SetDefaultOptions(NotificationOptions options)
        {
            if (!CheckIsReady())
            {
                return;
            }
            this.notification.SetDefaultOptions(options);
        }

        public NotificationOptions GetDefaultOptions()
        {
            if (!CheckIsReady())
            {
                // When the provider is not ready this null looks the same as null defaults set
                // through SetDefaultOptions.
                return null;
            }
            return this.notification.GetDefaultOptions();
        }

        public void Add(int id, string title, string body, long delay = 0L, NotificationOptions options = null)
        {
            if (!CheckIsReady())
            {
                return;
            }
            this.notification.Add(id, title, body, delay, options);
        }

        public void Add(NotificationData data)
        {
            if (!CheckIsReady())
            {
                return;
            }
            this.notification.Add(data);
        }

        public bool HasNotificationWithId(int id)
        {
            if (!CheckIsReady())
            {
                // Reports false when not ready, even if the id is registered in the wrapped
                // instance.
                return false;
            }
            return this.notification.HasNotificationWithId(id);
        }

        private bool CheckIsReady()
        {
            if (!isReady)
            {
                this.logger.Warning("NotificationService is not ready. Please check your configuration.");
                return false;
            }
            return true;
        }

        private void InitWithContext()
        {
            Context ctx = Context.GetInstance();

            // Without this context entry the method returns before setting isReady, so every later
            // call is refused with a warning.
            if (!ctx.HasContext(NotificationServiceConstants.CONTEXT_NAME))
            {
                this.logger.Critical("Context does not have " + NotificationServiceConstants.CONTEXT_NAME + ". So we won't be able to use NotificationService.");
                return;
            }

            if (ctx.ContainsData(NotificationServiceConstants.CONTEXT_NAME, NotificationServiceConstants.DEFAULT_OPTIONS))
            {
                // The stored value is cast directly, so a value of another type throws
                // InvalidCastException here.
                this.notification.SetDefaultOptions((NotificationOptions)ctx.GetData(NotificationServiceConstants.CONTEXT_NAME, NotificationServiceConstants.DEFAULT_OPTIONS));
            }

            if (ctx.ContainsData(NotificationServiceConstants.CONTEXT_NAME, NotificationServiceConstants.NOTIFICATIONS))
            {
                NotificationData[] notifications = (NotificationData[])ctx.GetData(NotificationServiceConstants.CONTEXT_NAME, NotificationServiceConstants.NOTIFICATIONS);
                // Entries are added in array order; a repeated id makes Notification.Add throw,
                // which ends the loop before isReady is set.
                for (var i = 0; i < notifications.Length; i++)
                {
                    this.notification.Add(notifications[i]);
                }
            }

            this.isReady = true;
        }
    }

    /// <summary>
    /// Keys for the Context lookups: CONTEXT_NAME names the context, and the other two name data
    /// entries inside it.
    /// </summary>
    public static class NotificationServiceConstants
    {
        public static readonly string CONTEXT_NAME = "NotificationContext";

        public static readonly string NOTIFICATIONS = "Notifications";

        public static readonly string DEFAULT_OPTIONS = "NotificationOptions";
    }
}
