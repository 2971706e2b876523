/*
 * Routes UI events by string name: each name maps to one UnityEvent, created on its first
 * registered listener. SendEvent wraps sender and payload in a fresh UIEventData and invokes every
 * listener on that name, and names without an entry are ignored. Listeners read the data through
 * GetSender and GetValue, which convert to the requested type.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class UIEventData
{
    public object sender;
    public object value;

    /// <summary>
    /// Returns target itself if it is already a T, default(T) for null, and otherwise
    /// Convert.ChangeType, so a boxed int 3 read as float gives 3f.
    /// </summary>
    T TryConvert<T>(object target)
    {
        if (target is T)
        {
            return (T)target;
        }

        try
        {
            // Null never passes the is-test above, so null input always lands here.
            if (target == null)
            {
                return default(T);
            }
            return (T)System.Convert.ChangeType(target, typeof(T));
        }
        catch (System.InvalidCastException)
        {
            // Only cast failures get this message; others, such as a FormatException for "abc"
            // read as int, pass through unchanged.
            throw new System.InvalidCastException(string.Format("Can't cast value '{0}' of event to type '{1}'", target, typeof(T)));
        }
    }

    public T GetSender<T>()
    {
        return TryConvert<T>(sender);
    }

    public T GetValue<T>()
    {
        return TryConvert<T>(this.value);
    }
}

public class UIEvent : UnityEvent<UIEventData>
{
}

public class UIEventSystem : MonoBehaviour
{
    Dictionary<string, UIEvent> eventDictionary = new Dictionary<string, UIEvent>();

    public void RegisterListener(string eventName, UnityAction<UIEventData> listener)
    {
        UIEvent evnt = null;
        if (eventDictionary.TryGetValue(eventName, out evnt))
        {
            evnt.AddListener(listener);
        }
        else
        {
            evnt = new UIEvent();
            evnt.AddListener(listener);
            eventDictionary.Add(eventName, evnt);
        }
    }

    public void DeregisterListener(string eventName, UnityAction<UIEventData> listener)
    {
        UIEvent evnt = null;
        if (eventDictionary.TryGetValue(eventName, out evnt))
        {
            // An unknown name is a no-op, and the entry stays in the dictionary even when it has
            // no listeners left.
            evnt.RemoveListener(listener);
        }
    }

    public void SendEvent(string eventName, object senderObj, object payload)
    {
        UIEvent evnt = null;
        if (this.eventDictionary.TryGetValue(eventName, out evnt))
        {
            evnt.Invoke(new UIEventData() { sender = senderObj, value = payload });
        }
    }
}
