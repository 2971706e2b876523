/*
 * Holds one set of display and scheduling settings for a notification as public mutable fields,
 * each settable through an optional constructor argument. Clone gives a field-by-field copy so a
 * shared options object can be varied per notification. ToString prints every field, flattening
 * the vibration array, for logging.
 */
using System;

namespace BrataRen.Framework.Notification
{
    public class NotificationOptions : ICloneable
    {
        public string smallIcon;

        public string largeIcon;

        public bool autoCancel;

        public string sound;

        public string ticker;

        /// <summary>
        /// Stored as given, and neither the constructor nor Clone copies the array, so several
        /// option objects can share the same array.
        /// </summary>
        public long[] vibratePattern;

        public bool isRepeating;

        public NotificationInterval interval;

        public int number;

        public bool alertOnce;

        public string color;

        public string group;

        public string sortKey;

        /// <summary>
        /// Every argument is optional. Omitted ones leave the text fields null, the flags false,
        /// number zero and interval at MINUTE.
        /// </summary>
        public NotificationOptions(string smallIcon = null, string largeIcon = null, bool autoCancel = false, string sound = null, string ticker = null, long[] vibratePattern = null, bool isRepeating = false, NotificationInterval interval = NotificationInterval.MINUTE, int number = 0, bool alertOnce = false, string color = null, string group = null, string sortKey = null)
        {
            this.smallIcon = smallIcon;
            this.largeIcon = largeIcon;
            this.autoCancel = autoCancel;
            this.sound = sound;
            this.ticker = ticker;
            this.vibratePattern = vibratePattern;
            this.isRepeating = isRepeating;
            this.interval = interval;
            this.number = number;
            this.alertOnce = alertOnce;
            this.color = color;
            this.group = group;
            this.sortKey = sortKey;
        }

        public object Clone()
        {
            // Starts from an all-default instance and overwrites all thirteen fields in the
            // initializer, so a new field must also be added here or the copy keeps its default.
            // The result is typed object, so callers cast it back.
            return new NotificationOptions(null, null, false, null, null, null, false, NotificationInterval.MINUTE, 0, false, null, null, null)
            {
                smallIcon = this.smallIcon,
                largeIcon = this.largeIcon,
                autoCancel = this.autoCancel,
                sound = this.sound,
                ticker = this.ticker,
                vibratePattern = this.vibratePattern,
                isRepeating = this.isRepeating,
                interval = this.interval,
                number = this.number,
                alertOnce = this.alertOnce,
                color = this.color,
                group = this.group,
                sortKey = this.sortKey
            };
        }

        public override string ToString()
        {
            // vibratePattern is joined with commas, so {100, 250} prints as "100, 250". A null
            // array passes null, which string.Format prints as empty text.
            return string.Format("NotificationOptions(smallIcon: {0}, largeIcon: {1}, autoCancel: {2}, sound: {3}, ticker: {4}, vibratePattern: {5}, isRepeating: {6}, interval: {7}, number: {8}, alertOnce: {9}, color: {10}, group: {11}, sortKey: {12})", this.smallIcon, this.largeIcon, this.autoCancel, this.sound, this.ticker, this.vibratePattern != null ? string.Join(", ", Array.ConvertAll(this.vibratePattern, i => i.ToString())) : null, this.isRepeating, this.interval, this.number, this.alertOnce, this.color, this.group, this.sortKey);
        }
    }
}
