namespace BrataRen.Framework.BriraRio.SDK
{
    using System;
    using System.Collections.Generic;
    using BrataRen.Framework.Logger;

    /// <summary>
    /// SDK client. Provides the client accessor methods.
    /// </summary>
    public static class GA
    {
        /// <summary>
        /// This is set only by the first Init with a valid config. Later Init calls are ignored,
        /// even when they pass a different config.
        /// </summary>
        static private GAnalytics _analytics = null;

        static private LogWriter logger = GGLogger.GetLogWriter(
                                                typeof(GA));

        /// <summary>
        /// Config getter. Ensure that the application is destroyed
        /// properly. Use services for this.
        /// </summary>
        internal static GAConfig config
        {
            // This requires a successful Init first; otherwise _analytics is null and reading
            // config throws.
            get
            {
                return _analytics.config;
            }
        }

        /// <summary>
        /// Initializes the SDK.
        /// </summary>
        /// <param name="config">AnalyticsConfig instance to configure.</param>
        internal static void Init(GAConfig config)
        {
            // An invalid config leaves the SDK uninitialized, so every later tracking call only
            // logs.
            if (IsValidConfig(config))
            {
                if (_analytics == null)
                {
                    _analytics = new GAnalytics(config);
                }
                else
                {
                    logger.Info("Already initialized, no action taken.");
                }
            }
             else
            {
                logger.Info("Invalid configuration provided.");
            }
        }

        /// <summary>
        /// Tracks a generic event for the specified application.
        /// </summary>
        /// <param name="eventType">Name of the event to track.</param>
        /// <param name="parameters">Optional parameters to attach to event.</param>
        public static void TrackEvent(string eventType, Dictionary<string,string> parameters = null)
        {
            // Calls made before Init are dropped with a log message, not queued.
            if (_analytics != null)
            {
                _analytics.TrackEvent(eventType, parameters);
            }
            else
            {
                logger.Info("SDK has not been initialized. Initialize it first with GA.Init().");
            }
        }

        /// <summary>
        /// Tracks revance for the specified application.
        /// </summary>
        /// <param name="amount">Amount of the revenue to register.</param>
        /// <param name="parameters">Optional parameters to get send along with the event.</param>
        public static void TrackRevenue(int amount, Dictionary<string,string> parameters = null)
        {
            if (_analytics != null)
            {
                _analytics.TrackRevenue(amount, parameters);
            }
            else
            {
                logger.Info("SDK has not been initialized. Initialize it first with GA.Init().");
            }
        }

        public static Event CreateServerRevenueEvent(int i_amount, Dictionary<string, string> i_parameters = null)
        {
            if (_analytics != null)
            {
                // This returns null when the SDK is not initialized, so callers must check the
                // result.
                return _analytics.CreateServerRevenueEvent(i_amount, i_parameters);
            }
            logger.Info("SDK has not been initialized. Initialize it first with GA.Init().");
            return null;
        }

        /// <summary>
        /// Tracks an attribution for Android and iOS.
        /// </summary>
        /// <param name="attributionId"></param>
        /// <param name="idfa"></param>
        /// <param name="userId"></param>
        public static void TrackAttribution(string attributionId, string idfa = null, string userId = null)
        {
            if (_analytics != null)
            {
                //We try to use a provided IDFA, otherwise we use the one form Config
                if (string.IsNullOrEmpty(idfa))
                {
                    // Reading config here depends on the _analytics check above. A missing IDFA is
                    // only logged, and attribution is still tracked with an empty or null value.
                    idfa = config.IDFA;
                    if (string.IsNullOrEmpty(idfa))
                    {
                        logger.Info("You need to provide IDFA either via parameter or in Config for Attribution.");
                    }
                }
                //We try to use a provided userId, otherwise we use the one form Config
                if (string.IsNullOrEmpty(userId))
                {
                    userId = config.UserUniqueId;
                }
                _analytics.TrackAttribution(attributionId, idfa, userId);
            }
            else
            {
                logger.Info("SDK has not been initialized. Initialize it first with GA.Init().");
            }
        }

        /// <summary>
        /// Validates the config to make sure it's complete. The isValid flag willb e set accordingly.
        /// </summary>
        internal static bool IsValidConfig(GAConfig config)
        {
            // The config must not be null. Fields are checked in order, and the first empty one
            // logs and fails validation.
            if (String.IsNullOrEmpty(config.ApplicationId))
            {
                logger.Info("Config does not provide an application identifier.");
                return false;
            }

            if (String.IsNullOrEmpty(config.UserUniqueId))
            {
                logger.Info("Config does not provide a unique user identifier.");
                return false;
            }

            if (String.IsNullOrEmpty(config.ApplicationVersion))
            {
                logger.Info("Config does not provide an Application Version, events will not be logged without a version.");
                return false;
            }

            return true;
        }

        public static void DestroyAnalyticsData()
        {
            UnityEngine.Debug.Log("------------------------------- delete 003");
            // The _analytics instance stays in place, so tracking keeps working after this call.
            if (_analytics != null)
            {
                _analytics.DestroyAnalyticsData();
            }
            else
            {
                logger.Info("SDK has not been initialized. Initialize it first with GA.Init().");
            }
        }
    }
}
