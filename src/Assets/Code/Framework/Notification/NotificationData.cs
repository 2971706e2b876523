/*
 * Holds one notification definition: its id, title, body, delay and optional options, which
 * Notification.Notify uses when its own options argument is null.
 */
namespace BrataRen.Framework.Notification
{
    public class NotificationData
    {
        /// <summary>
        /// The setter is internal, so code outside this assembly can set the id only through the
        /// constructor.
        /// </summary>
        public int id { get; internal set; }

        public string title;

        public string body;

        public long delay;

        public NotificationOptions options;

        public NotificationData(int id, string title, string body, long delay = 0L, NotificationOptions options = null)
        {
            this.id = id;
            this.title = title;
            this.body = body;
            this.delay = delay;
            this.options = options;
        }

        public override string ToString()
        {
            return string.Format("NotificationData(id: {0}, title: {1}, body: {2}, delay: {3}, options: {4})", this.id, this.title, this.body, this.delay, this.options);
        }
    }
}
