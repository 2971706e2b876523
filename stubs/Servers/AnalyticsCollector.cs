// Stands in for the game's analytics collector (BriraRio): stores every event it receives so it can be read back.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace CityMerge.Servers
{
    public class AnalyticsCollector
    {
        private readonly List<JsonObject> events = new List<JsonObject>();
        private readonly List<JsonObject> attributions = new List<JsonObject>();
        private readonly object gate = new object();

        /// <summary>When false the collector answers 503, as during an outage; events sent then are not stored.</summary>
        public volatile bool Available = true;

        /// <summary>The events received so far, oldest first.</summary>
        public List<JsonObject> Events
        {
            get { lock (gate) { return events.Select(e => (JsonObject)e.DeepClone()).ToList(); } }
        }

        public List<JsonObject> Attributions
        {
            get { lock (gate) { return attributions.Select(e => (JsonObject)e.DeepClone()).ToList(); } }
        }

        /// <summary>Custom events ("e":"c") whose "d.ev" is the given name.</summary>
        public List<JsonObject> EventsNamed(string name)
        {
            return Events.Where(e => NameOf(e) == name).ToList();
        }

        public void Clear()
        {
            lock (gate) {
                events.Clear();
                attributions.Clear();
            }
        }

        internal Reply Receive(string body)
        {
            if (!Available) {
                return Reply.Error(503, 10002, "Collector unavailable");
            }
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

        internal Reply ReceiveAttribution(string body)
        {
            if (!Available) {
                return Reply.Error(503, 10002, "Collector unavailable");
            }
            JsonObject a = GameServers.ParseObject(body);
            if (a == null) {
                return Reply.Error(400, 10006, "Invalid attribution payload");
            }
            lock (gate) {
                attributions.Add(a);
            }
            return Reply.Ok(new JsonObject());
        }

        internal Reply List(string name)
        {
            JsonArray list = new JsonArray();
            foreach (JsonObject e in name == null ? Events : EventsNamed(name)) {
                list.Add(e);
            }
            return Reply.Json(200, list);
        }

        private static string NameOf(JsonObject e)
        {
            JsonObject d = e["d"] as JsonObject;
            return d == null ? null : GameServers.Str(d, "ev");
        }
    }
}
