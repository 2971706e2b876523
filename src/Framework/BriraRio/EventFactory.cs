/*
 * Builds Event records for tracking calls. CreateEvent stamps the time, copies the user and
 * application ids from the config, maps the event type to a one-letter code, and attaches session
 * and type-specific detail maps. It then merges the config's payload additions into the caller's
 * payload dictionary in place and sets that dictionary's online-status and creation-timestamp
 * keys. An event type without a code makes CreateEvent throw NotImplementedException.
 */
using System.Collections.Generic;
using System;
using BrataRen.Framework.Logger;
namespace BrataRen.Framework.BriraRio.SDK
{
    static internal class EventFactory
    {
        static private LogWriter logger = GGLogger.GetLogWriter(typeof(EventFactory));

        /// <summary>
        /// The caller's payload dictionary is changed and kept by reference rather than copied.
        /// Session and config must be non-null because both are dereferenced.
        /// </summary>
        static public Event CreateEvent(Session session, EventType type, Dictionary<string,string> payload, string eventName,int amount, GAConfig config)
        {
            Event anEvent = new Event();
            anEvent.t = Util.GetTime();
            anEvent.u = config.UserUniqueId;
            anEvent.a = config.ApplicationId;
            anEvent.e = getEventTypeName(type);
            anEvent.s = getSessionDetails(session);
            anEvent.d = getEventDetails(type,eventName,amount, config);
            // Passes anEvent.t so the payload timestamp equals the event's own time rather than a
            // second clock read.
            addPayloadAdditions(config, payload, anEvent.t);
            anEvent.p = payload;
            return anEvent;
        }

        static private void addPayloadAdditions(GAConfig config, 
                                                Dictionary<string, string> 
                                                    payload, long i_timestamp)
        {
            // A null payload skips every addition, including the online and timestamp keys, and
            // the event keeps a null payload.
            if (payload != null)
            {
                foreach (var item in config.PayloadAdditions)
                {
                    // Caller keys win over additions, and an addition's function runs only when
                    // its key is absent.
                    if (!payload.ContainsKey(item.Key))
                    {
                        payload.Add(item.Key, item.Value());
                    }
                    else
                    {
                        logger.Warning("Key collusion on key: " + item.Key +" . Ignoring payload addition, continue with parameter provided.");
                    }
                }
                // These keys are set after the merge, so they override any caller value or
                // addition under the same key; a caller "t" of "5" becomes the event time string.
                payload[GAConfig.ANALYTICS_EVENT_PAYLOAD_KEY__EVENT_CREATE_IS_CLIENT_ONLINE] = config.IsSDKOnline;
                payload[GAConfig.ANALYTICS_EVENT_PAYLOAD_KEY__EVENT_CREATE_TIMESTAMP] = i_timestamp.ToString();
            }
        }

        /// <summary>
        /// Each type gets its own fixed keys, and a type not listed yields an empty map. The amount
        /// is used only for revenue types, and eventName only for EVENT.
        /// </summary>
        static private Dictionary<string,string> getEventDetails(EventType type, string eventName,int amount, GAConfig config)
        {
            Dictionary<string,string> details = new Dictionary<string,string>();
            switch (type)
            {
                case EventType.EVENT:
                details.Add("ev",eventName);
                // Concatenating with an empty string stores a null version as "" instead of null.
                details.Add("app_version",""+ config.ApplicationVersion);
                break;
                case EventType.INSTALL:
                details.Add("idfa_gaid",config.IDFA);
                details.Add("device",config.Device);
                details.Add("os",config.OS);
                details.Add("app_version",""+ config.ApplicationVersion);
                details.Add("tz",config.Timezone);
                break;
                case EventType.LOGIN:
                details.Add("app_version",""+ config.ApplicationVersion);
                details.Add("sdk_version",""+ config.SDKVersion);
                break;
                case EventType.REVENUE:
                case EventType.SERVER_REVENUE:
                // An amount of 250 is stored as "250".
                details.Add("amount",""+amount);
                details.Add("app_version",""+ config.ApplicationVersion);
                break;
            }
            return details;
        }

        static private Dictionary<string,string> getSessionDetails(Session session)
        {
            Dictionary<string,string> details = new Dictionary<string,string>();
            details.Add("i",""+session.GetIndex());
            details.Add("st",""+session.GetSessionTime());
            return details;
        }

        /// <summary>
        /// CreateEvent calls this before getEventDetails, so an unmapped type throws here instead
        /// of producing empty details.
        /// </summary>
        static private string getEventTypeName(EventType type)
        {
            switch (type)
            {
                case EventType.EVENT:
                    return "c";
                case EventType.INSTALL:
                    return "i";
                case EventType.LOGIN:
                    return "l";
                case EventType.REVENUE:
                    return "r";
                case EventType.SERVER_REVENUE:
                    return "s";
                default:
                    throw new NotImplementedException("Event type not implemented.");
            }
        }
    }
}
