/*
 * Analytics adapter over the GA facade. Awake builds a GAConfig from its service's context values.
 * Start initialises GA only when that config is valid, and only then marks the adapter ready.
 * Tracking calls go straight to GA, and the service decides whether to make them by checking
 * IsReady.
 */
using System;
using System.Collections.Generic;
using BrataRen.Framework.BriraRio.SDK;
using BrataRen.Framework.Logger;

namespace BrataRen.Framework.Services.Analytics
{
    /// <summary>
    /// Analytics implementation on the BriraRio SDK (GA): configures it from the "AnalyticsService" context and
    /// forwards events, revenue and the context payload to it.
    /// </summary>
    internal class BriraRioAnalyticsAdapter : IAnalyticsAdapter
    {
        /// <summary>
        /// Compared with an event's ImplementationId to address this adapter alone.
        /// </summary>
        public const string IMPLEMENTATION_ID = "BrasaBex";

        private readonly LogWriter logger = GGLogger.GetLogWriter(typeof(BriraRioAnalyticsAdapter));

        private AnalyticsService service;
        private GAConfig config;
        private bool ready;

        public void SetService(AnalyticsService i_service)
        {
            service = i_service;
        }

        public IAnalyticsService GetService()
        {
            return service;
        }

        public void Awake()
        {
            // service must already be set by SetService; otherwise it is null and these calls
            // throw a NullReferenceException.
            config = new GAConfig()
                .SetApplicationId(service.GetConfigString(AnalyticsServiceConsts.Context.KEY__APPLICATION_ID))
                .SetApplicationVersion(service.GetConfigString(AnalyticsServiceConsts.Context.KEY__APPLICATION_VERSION))
                .SetUserId(service.GetConfigString(AnalyticsServiceConsts.Context.KEY__USER_UNIQUE_ID))
                .SetIDFA(service.GetConfigString(AnalyticsServiceConsts.Context.KEY__IDFA))
                .SetMode(UnityEngine.Debug.isDebugBuild ? Mode.DEBUG : Mode.PROD)
                .SetBuffertype(service.GetBufferType());
            string environment = service.GetConfigString(AnalyticsServiceConsts.Context.KEY__ENVIRONMENT);
            // Matched ignoring case, so "sandbox" also selects Sandbox; any other value leaves the
            // environment as GAConfig sets it.
            if (string.Equals(environment, "Sandbox", StringComparison.OrdinalIgnoreCase)) {
                config.SetEnvironment(BriraRio.SDK.Environment.Sandbox);
            }
            // Extras overwrite a payload addition of the same key.
            foreach (KeyValuePair<string, Func<string>> extra in service.GetPayloadExtras()) {
                config.PayloadAdditions[extra.Key] = extra.Value;
            }
        }

        public void Start()
        {
            // With an invalid config the adapter stays not ready, and AnalyticsService then skips
            // it for events and revenue.
            if (!GA.IsValidConfig(config)) {
                logger.Critical("BriraRio analytics is not configured; events are not tracked.");
                return;
            }
            GA.Init(config);
            ready = true;
        }

        public void Destroy()
        {
            // Only clears the flag; no GA call is made.
            ready = false;
        }

        public bool IsReady()
        {
            return ready;
        }

        public string GetImplementationId()
        {
            return IMPLEMENTATION_ID;
        }

        /// <summary>
        /// No readiness check here; AnalyticsService checks IsReady first, except for
        /// DestroyAnalyticsData, which calls through regardless.
        /// </summary>
        public object CreateServerRevenueEvent(int i_amount, Dictionary<string, string> i_parameters = null)
        {
            return GA.CreateServerRevenueEvent(i_amount, i_parameters);
        }

        public void TrackRevenue(int i_amount, Dictionary<string, string> i_parameters = null)
        {
            GA.TrackRevenue(i_amount, i_parameters);
        }

        public void TrackEvent(string i_eventName, Dictionary<string, string> i_eventData = null)
        {
            GA.TrackEvent(i_eventName, i_eventData);
        }

        /// <summary>Adds (or replaces) a value computed at each event and sent in its payload.</summary>
        public void AddConfigFromContext(string i_key, Func<string> i_data)
        {
            // Before Start, after a failed Start or after Destroy, this edits the local config;
            // once ready, it edits GA.config instead.
            GAConfig target = ready ? GA.config : config;
            target.PayloadAdditions[i_key] = i_data;
        }

        public void RemoveConfigFromContext(string i_key)
        {
            GAConfig target = ready ? GA.config : config;
            target.PayloadAdditions.Remove(i_key);
        }

        public void DestroyAnalyticsData()
        {
            GA.DestroyAnalyticsData();
        }
    }
}
