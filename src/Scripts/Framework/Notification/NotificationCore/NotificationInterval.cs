/*
 * Repeat units for notifications, from minute up to year; there is no week unit.
 */
namespace BrataRen.Framework.Notification
{
    public enum NotificationInterval
    {
        MINUTE,
        HOUR,
        DAY,
        MONTH,
        YEAR,
    }
}
