/*
 * Android version of the notification adapter. Notify turns a notification's id, title, body and
 * delay into a builder, copies over whichever options are set, and passes the built result to the
 * Android notification plugin for scheduling. Cancel, CancelAll and ClearAll each write a debug
 * log line and then forward to the plugin's matching call.
 */
using System;
using Area730.Notifications;
using BrataRen.Framework.Logger;

namespace BrataRen.Framework.Notification.Adapter {
     public class AndroidNotificationAdapter : INotificationAdapter {
         LogWriter logger = GGLogger.GetLogWriter("NotificationService.Adapter.Android");

         public AndroidNotificationAdapter() { }

         public void Notify(NotificationData data, NotificationOptions options) {
             NotificationBuilder builder = new NotificationBuilder(data.id, data.title, data.body);
             // A zero or negative delay leaves the builder's own delay untouched.
             if (data.delay > 0) {
                 builder.setDelay(data.delay);
             }
             
             // With null options only the id, title, body and delay are applied; a single option
             // left null likewise keeps the builder's value.
             if (options != null) {
                 if (options.smallIcon != null) {
                     builder.setSmallIcon(options.smallIcon);
                 }
                 if (options.largeIcon != null) {
                     builder.setLargeIcon(options.largeIcon);
                 }
                 builder.setAutoCancel(options.autoCancel);
                 if (options.sound != null) {
                     builder.setSound(options.sound);
                 }
                 if (options.ticker != null) {
                     builder.setTicker(options.ticker);
                 }
                 if (options.vibratePattern != null) {
                     builder.setVibrate(options.vibratePattern);
                 }
                 builder.setRepeating(options.isRepeating);
                 long interval = 0L;
                 // Converts the enum into a repeat interval in milliseconds: MINUTE is 60,000,
                 // HOUR 3,600,000, DAY 86,400,000, MONTH a fixed 30 days (2,592,000,000) and YEAR
                 // 365 days (31,536,000,000). Any other value leaves the interval at 0.
                 switch (options.interval) {
                     case NotificationInterval.MINUTE:
                         interval = (long) new TimeSpan(0, 1, 0).TotalMilliseconds;
                         break;
                     case NotificationInterval.HOUR:
                         interval = (long) new TimeSpan(1, 0, 0).TotalMilliseconds;
                         break;
                     case NotificationInterval.DAY:
                         interval = (long) new TimeSpan(24, 0, 0).TotalMilliseconds;
                         break;
                     case NotificationInterval.MONTH:
                         interval = (long) new TimeSpan(30, 0, 0, 0).TotalMilliseconds;
                         break;
                     case NotificationInterval.YEAR:
                         interval = (long) new TimeSpan(365, 0, 0, 0).TotalMilliseconds;
                         break;
                 }
                 builder.setInterval(interval);
                 // Only a positive badge number is passed on.
                 if (options.number > 0) {
                     builder.setNumber(options.number);
                 }
                 builder.setAlertOnlyOnce(options.alertOnce);
                 if (options.color != null) {
                     builder.setColor(options.color);
                 }
                 if (options.group != null) {
                     builder.setGroup(options.group);
                 }
                 if (options.sortKey != null) {
                     builder.setSortKey(options.sortKey);
                 }
             }

             logger.Debug("Notifying notification with id: " + data.id);
             AndroidNotifications.scheduleNotification(builder.build());
         }

         public void Cancel(int id) {
             logger.Debug("Cancelling notification with id: " + id);
             AndroidNotifications.cancelNotification(id);
         }

         public void CancelAll() {
             logger.Debug("Cancelling all notifications.");
             AndroidNotifications.cancelAll();
         }

         public void ClearAll() {
             logger.Debug("Clearing all notifications.");
             AndroidNotifications.clearAll();
         }
     }
}
