// Stands in for the game's analytics collector (BriraRio): stores every event it receives so it can be read back.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace CityMerge.Servers
{
    public class AnalyticsCollector
    {
        private readonly List<JsonObject> events = new List<JsonObject>();
        private readonly object gate = new object();

        /// <summary>The events received so far, oldest first.</summary>
        public List<JsonObject> Events
        {
            get { lock (gate) { return events.Select(e => (JsonObject)e.DeepClone()).ToList(); } }
        }

        internal Reply Receive(string body)
        {
            JsonObject ev = GameServers.ParseObject(body);
            if (ev == null || GameServers.Str(ev, "e") == null || GameServers.Str(ev, "a") == null || GameServers.Str(ev, "u") == null) {
                return Reply.Error(400, 10006, "An event needs the fields e, a and u");
            }
            int count;
            lock (gate) {
                events.Add(ev);
                count = events.Count;
            }
            return Reply.Ok(new JsonObject { ["received"] = count });
        }
    }
}
