/*
 * Stamps an event's payload with the online flag or its creation time; nothing happens when the
 * event or payload is null.
 */
namespace BrataRen.Framework.BriraRio.SDK
{
    public static class EventUtils
    {
        public static void AddOnlineStatusToPayload(Event i_event, string i_isSDKOnline)
        {
            if (i_event != null && i_event.p != null)
            {
                i_event.p[GAConfig.ANALYTICS_EVENT_PAYLOAD_KEY__EVENT_CREATE_IS_CLIENT_ONLINE] = i_isSDKOnline;
            }
        }

        public static void AddEventCreateClientTimestampToPayload(Event i_event)
        {
            if (i_event != null && i_event.p != null)
            {
                i_event.p[GAConfig.ANALYTICS_EVENT_PAYLOAD_KEY__EVENT_CREATE_TIMESTAMP] = i_event.t.ToString();
            }
        }
    }
}
