using System.Collections.Generic;

namespace BrataRen.Framework.Services.Analytics
{
    /// <summary>
    /// An event addressed to one analytics implementation (by its id), or to all of them when ImplementationId is null.
    /// </summary>
    public class AnalyticsImplementationEvent
    {
        public string ImplementationId;
        public string EventName;
        public Dictionary<string, string> Parameters;

        public AnalyticsImplementationEvent() { }

        public AnalyticsImplementationEvent(string i_implementationId, string i_eventName, Dictionary<string, string> i_parameters = null)
        {
            ImplementationId = i_implementationId;
            EventName = i_eventName;
            Parameters = i_parameters;
        }
    }
}
