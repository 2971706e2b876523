/*
 * Fans analytics calls out to a fixed list holding one BriraRioAnalyticsAdapter and serves it
 * settings from the "AnalyticsService" context. Awake gives each adapter this service and lets it
 * build its config. Start then starts the adapters and replays the events queued before it. Events
 * reach only adapters that report IsReady, and an event can name one implementation id or go to
 * all.
 */
using System;
using System.Collections.Generic;
using BrataRen.Framework.BriraRio.SDK;
using BrataRen.Framework.Core.App;
using BrataRen.Framework.Services.User;

namespace BrataRen.Framework.Services.Analytics
{
    /// <summary>
    /// The analytics service: reads the "AnalyticsService" context and fans events, revenue and the context payload
    /// out to its implementations (the BriraRio SDK). Events tracked before Start are kept and sent at Start.
    /// </summary>
    public class AnalyticsService : AbstractService, IAnalyticsService
    {
        /// <summary>
        /// Used only for the user id fallback in GetConfigString, which checks it for null.
        /// </summary>
        [ServiceDependency(typeof(IUserService))]
        private IUserService userService;

        private readonly List<IAnalyticsAdapter> adapters = new List<IAnalyticsAdapter>();
        /// <summary>
        /// Holds copies of events published before Start; Start replays them and
        /// DestroyAnalyticsData drops them.
        /// </summary>
        private readonly List<AnalyticsImplementationEvent> pendingEvents = new List<AnalyticsImplementationEvent>();
        private bool started;

        /// <summary>
        /// Passing null skips the context definition check in AbstractService.
        /// </summary>
        public AnalyticsService() : base(null)
        {
            adapters.Add(new BriraRioAnalyticsAdapter());
        }

        /// <summary>
        /// SetService must come before Awake, because the adapter's Awake reads its settings
        /// through this service.
        /// </summary>
        public override void Awake()
        {
            foreach (IAnalyticsAdapter adapter in adapters) {
                adapter.SetService(this);
                adapter.Awake();
            }
        }

        /// <summary>
        /// Each adapter is started and its readiness logged before started is set. Queued events
        /// then go through PublishEvent again and reach only adapters that became ready, so an
        /// adapter whose Start failed never sees them.
        /// </summary>
        public override void Start()
        {
            foreach (IAnalyticsAdapter adapter in adapters) {
                adapter.Start();
                logger.Info("Analytics implementation " + adapter.GetImplementationId() + (adapter.IsReady() ? " is ready." : " is not ready."));
            }
            started = true;
            foreach (AnalyticsImplementationEvent e in pendingEvents) {
                PublishEvent(e);
            }
            pendingEvents.Clear();
        }

        public override void Destroy()
        {
            foreach (IAnalyticsAdapter adapter in adapters) {
                adapter.Destroy();
            }
        }

        /// <summary>
        /// Picks the first adapter with that id that is ready; with none it logs and returns null.
        /// </summary>
        public object CreateServerRevenueEvent(string i_implementation, int i_amount, Dictionary<string, string> i_parameters = null)
        {
            IAnalyticsAdapter adapter = adapters.Find(a => a.GetImplementationId() == i_implementation && a.IsReady());
            if (adapter == null) {
                logger.Warning("No ready analytics implementation " + i_implementation + " for a server revenue event.");
                return null;
            }
            return adapter.CreateServerRevenueEvent(i_amount, i_parameters);
        }

        /// <summary>
        /// Not queued: before Start no adapter is ready, so the revenue is sent nowhere.
        /// </summary>
        public void TrackRevenue(int amount, Dictionary<string, string> parameters = null)
        {
            foreach (IAnalyticsAdapter adapter in adapters) {
                if (adapter.IsReady()) {
                    adapter.TrackRevenue(amount, parameters);
                }
            }
        }

        public void TrackEvent(string eventName, Dictionary<string, string> eventData = null)
        {
            PublishEvent(new AnalyticsImplementationEvent(null, eventName, eventData));
        }

        /// <summary>Tracks the event on the implementation it names, or on all of them.</summary>
        public void PublishEvent(AnalyticsImplementationEvent e)
        {
            // Nameless or null events are dropped even before Start; they are never queued.
            if (e == null || string.IsNullOrEmpty(e.EventName)) {
                logger.Warning("Event without a name is not tracked.");
                return;
            }
            if (!started) {
                // The parameters are copied, so a caller changing its dictionary after this call
                // does not alter the queued event.
                pendingEvents.Add(new AnalyticsImplementationEvent(e.ImplementationId, e.EventName,
                    e.Parameters != null ? new Dictionary<string, string>(e.Parameters) : null));
                return;
            }
            foreach (IAnalyticsAdapter adapter in adapters) {
                // A null ImplementationId sends to every ready adapter; otherwise only the adapter
                // whose id matches exactly gets it.
                if (adapter.IsReady() && (e.ImplementationId == null || e.ImplementationId == adapter.GetImplementationId())) {
                    adapter.TrackEvent(e.EventName, e.Parameters);
                }
            }
        }

        /// <summary>
        /// Clears the queue too, so events published before Start are not sent later.
        /// </summary>
        public void DestroyAnalyticsData()
        {
            pendingEvents.Clear();
            foreach (IAnalyticsAdapter adapter in adapters) {
                adapter.DestroyAnalyticsData();
            }
        }

        /// <summary>Adds a value computed at each event and sent in its payload (replaces one of the same key).</summary>
        public void AddConfigFromContext(string key, Func<string> value)
        {
            foreach (IAnalyticsAdapter adapter in adapters) {
                adapter.AddConfigFromContext(key, value);
            }
        }

        public void RemoveConfigFromContext(string key)
        {
            foreach (IAnalyticsAdapter adapter in adapters) {
                adapter.RemoveConfigFromContext(key);
            }
        }

        /// <summary>
        /// A value of the "AnalyticsService" context; the app version and the user id come from the app and the user
        /// service when the context leaves them out.
        /// </summary>
        internal string GetConfigString(string i_key)
        {
            // A context value wins whenever present. With no application version in the context,
            // GGApp.AppVersion is returned; with no user id and no user service, null.
            object value = getConfig(i_key);
            if (value != null) {
                return value.ToString();
            }
            if (i_key == AnalyticsServiceConsts.Context.KEY__APPLICATION_VERSION) {
                return GGApp.AppVersion;
            }
            if (i_key == AnalyticsServiceConsts.Context.KEY__USER_UNIQUE_ID && userService != null) {
                return userService.GetUserID();
            }
            return null;
        }

        internal BufferType GetBufferType()
        {
            object value = getConfig(AnalyticsServiceConsts.Context.KEY__BUFFER_TYPE);
            // Falls back to ASYNC when the key is absent or holds something that is not a
            // BufferType.
            return value is BufferType ? (BufferType)value : BufferType.ASYNC;
        }

        internal Dictionary<string, Func<string>> GetPayloadExtras()
        {
            // Absent or wrongly typed extras give a new empty dictionary, never null.
            Dictionary<string, Func<string>> extras = getConfig(AnalyticsServiceConsts.Context.KEY__PAYLOAD_EXTRAS) as Dictionary<string, Func<string>>;
            return extras ?? new Dictionary<string, Func<string>>();
        }

        private static object getConfig(string i_key)
        {
            BrataRen.Framework.Context.Context context = BrataRen.Framework.Context.Context.GetInstance();
            // ContainsData is checked first, so a missing key yields null without calling GetData.
            return context.ContainsData(AnalyticsServiceConsts.Context.NAME, i_key) ? context.GetData(AnalyticsServiceConsts.Context.NAME, i_key) : null;
        }
    }
}
