namespace BrataRen.Framework.BriraRio.SDK
{
    using System;
    using System.Collections.Generic;
    using UnityEngine;

    /// <summary>
    /// Configuration class to use to setup the analytics instance.
    /// </summary>
    class GAConfig
    {

        // DEBUG and PROD are compiled into the SDK so it's a known value we
        // can test against

        public const Mode DEBUG = Mode.DEBUG;
        public const Mode PROD = Mode.PROD;


        private const string SDK_VERSION = "2.0.1";

        /// <summary>
        /// Analytics endpoint to use for production data.
        /// </summary>
        private const string ANALYTICS_URL_PROD =
            "https://analytics.example/";

        /// <summary>
        /// Analytics endpoint to use for sandbox data.
        /// </summary>
        private const string ANALYTICS_URL_SANDBOX =
            "https://analytics-sandbox.example/";

        internal const string ANALYTICS_EVENT_PAYLOAD_KEY__EVENT_CREATE_IS_CLIENT_ONLINE = "o";
        internal const string ANALYTICS_EVENT_PAYLOAD_VALUE__CLIENT_OFFLINE = "0";
        internal const string ANALYTICS_EVENT_PAYLOAD_VALUE__CLIENT_ONLINE = "1";

        internal const string ANALYTICS_EVENT_PAYLOAD_KEY__EVENT_CREATE_TIMESTAMP = "t";

        /// <summary>
        /// Current operating Mode.
        /// </summary>
        public Mode Mode;

        /// <summary>
        /// The unique identifier of the user - Gsuite user id used.
        /// </summary>
        public string UserUniqueId;


        /// <summary>
        /// The unique identifier of the advertising partner, if none is used, leave empty.
        /// </summary>
        public string IDFA;

        /// <summary>
        /// the unique identifier of the application. ony magic phrases for now - see internal doc.
        /// </summary>
        public string ApplicationId;

        /// <summary>
        /// current game version.
        /// </summary>
        public string ApplicationVersion;

        /// <summary>
        /// type of the buffer, sync or async
        /// </summary>
        public BufferType bufferType;

        #region Read only
        /**
        * SDK Version.
        */
        public string SDKVersion
        {
            get
            {
                return SDK_VERSION;
            }
        }
        #endregion

        #region Default values
        public string Device = SystemInfo.deviceModel;
        public string OS = SystemInfo.operatingSystem;
        public string Timezone = TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now).ToString();

        /// <summary>
        /// Specifies the type of environment to use - defaults to production.
        /// </summary>
        public Environment Env = Environment.Production;

        private string isSDKOnline = "1";

        public string IsSDKOnline
        {
            get
            {
                return isSDKOnline;
            }
        }


        public void SetSDKOnline()
        {
            isSDKOnline = "1";
        }

        public void SetSDKOffline()
        {
            isSDKOnline = "0";
        }


        public Dictionary<string, Func<string>> PayloadAdditions = new Dictionary<string, Func<string>>();
        #endregion

        #region Computed properties
        public string AnalyticsEndpoint
        {
            get
            {
                return (Env == Environment.Sandbox ?
                    ANALYTICS_URL_SANDBOX : ANALYTICS_URL_PROD);
            }
        }

        public string AttributionEndPoint
        {
            get
            {
                return AnalyticsEndpoint + "id-mapping";
            }
        }
        #endregion

        #region fluent setters

        public GAConfig SetApplicationId(string appId)
        {
            ApplicationId = appId;

            return this;
        }

        public GAConfig SetMode(Mode mode)
        {
            this.Mode = mode;
            return this;
        }


        public GAConfig SetUserId(string userId)
        {
            UserUniqueId = userId;
            return this;
        }

        public GAConfig SetIDFA(string idfa)
        {
            IDFA = idfa;
            return this;
        }

        public GAConfig SetApplicationVersion(string applicationVersion)
        {
            ApplicationVersion = applicationVersion;
            return this;
        }

        public GAConfig AddToPayload(string key, Func<string> valueMethod)
        {
            PayloadAdditions.Add(key, valueMethod);
            return this;
        }

        public GAConfig SetEnvironment(Environment value)
        {
            Env = value;
            return this;
        }

        public GAConfig SetBuffertype(BufferType i_bufferType)
        {
            bufferType = i_bufferType;
            return this;
        }
        #endregion

        /// <summary>
        /// Constructor, defaults to automatically setting the environment.
        /// </summary>
        /// <param name="setEnvAutomatically">If true, the environment is set automatically</param>
        public GAConfig(bool setEnvAutomatically = true)
        {
            if (setEnvAutomatically)
            {
                SetEnvironmentAutomatically();
            }
        }

        /// <summary>
        /// Sets the environment to Production.
        /// </summary>
        public void SetEnvironmentAutomatically()
        {
            // For ios we only have the production environment
            Env = Environment.Production;
        }
    }
}
