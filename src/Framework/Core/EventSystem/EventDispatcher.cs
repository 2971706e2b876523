using System.Collections.Generic;

namespace BrataRen.Framework.Core.EventSystem
{
    /// <summary>
    /// Application-wide events by name, each with an optional payload.
    /// </summary>
    public static class EventDispatcher
    {
        public delegate void Handler(string i_eventType, Dictionary<string, object> i_payload);

        private class Listener
        {
            public Handler handler;
            public EnumDispatchType dispatchType;
        }

        private static readonly Dictionary<string, List<Listener>> listeners = new Dictionary<string, List<Listener>>();

        /// <summary>
        /// Adds a listener for the event type. With i_once the listener is removed after it has been called once;
        /// otherwise it stays until RemoveEventListener. A handler already listening to the type is not added twice.
        /// </summary>
        public static void AddEventListener(string i_eventType, Handler i_handler, bool i_once)
        {
            if (i_eventType == null || i_handler == null) {
                return;
            }
            List<Listener> list;
            if (!listeners.TryGetValue(i_eventType, out list)) {
                list = new List<Listener>();
                listeners.Add(i_eventType, list);
            }
            Listener existing = list.Find(l => l.handler == i_handler);
            EnumDispatchType dispatchType = i_once ? EnumDispatchType.ONCE : EnumDispatchType.CONTINIOUS;
            if (existing != null) {
                existing.dispatchType = dispatchType;
            } else {
                list.Add(new Listener { handler = i_handler, dispatchType = dispatchType });
            }
        }

        public static void RemoveEventListener(string i_eventType, Handler i_handler)
        {
            List<Listener> list;
            if (i_eventType != null && listeners.TryGetValue(i_eventType, out list)) {
                list.RemoveAll(l => l.handler == i_handler);
            }
        }

        /// <summary>
        /// Calls every listener of the event type, in the order they were added. Listeners added or removed by a
        /// handler take effect from the next dispatch.
        /// </summary>
        public static void DispatchEvent(string i_eventType, Dictionary<string, object> i_payload)
        {
            List<Listener> list;
            if (i_eventType == null || !listeners.TryGetValue(i_eventType, out list) || list.Count == 0) {
                return;
            }
            Listener[] current = list.ToArray();
            list.RemoveAll(l => l.dispatchType == EnumDispatchType.ONCE);
            foreach (Listener listener in current) {
                listener.handler(i_eventType, i_payload);
            }
        }
    }
}
