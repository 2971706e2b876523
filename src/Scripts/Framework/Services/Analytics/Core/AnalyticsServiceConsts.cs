/*
 * Holds the analytics SDK version string and the context key names for analytics settings:
 * application id and version, user id, IDFA, payload extras, Adjust tokens, environment and buffer
 * type.
 */
using System;

namespace BrataRen.Framework.Services.Analytics
{
    public static class AnalyticsServiceConsts
    {
        public const string SDK_VERSION = "2.2.1";

        /// <summary>
        /// NAME identifies the analytics context, and each KEY__ constant is an entry name within
        /// it, so changing a string value changes which entry is matched.
        /// </summary>
        public static class Context
        {
            public const string NAME = "AnalyticsService";
            public const string KEY__APPLICATION_ID = "ApplicationId";
            public const string KEY__APPLICATION_VERSION = "ApplicationVersion";
            public const string KEY__USER_UNIQUE_ID = "UserUniqueId";
            public const string KEY__IDFA = "IDFA";
            public const string KEY__PAYLOAD_EXTRAS = "PayloadExtras";
            public const string KEY__ADJUST_APP_TOKEN = "AdjustAppToken";
            public const string KEY__ADJUST_REVENUE_EVENT_TOKEN = "AdjustRevenueEventToken";
            public const string KEY__ADJUST_ATTRIBUTION_EVENT_TOKEN = "AdjustAttributionEventToken";
            public const string KEY__ADJUST_CUSTOM_EVENT_TOKEN_MAP = "AdjustCustomEventTokenMap";
            public const string KEY__ENVIRONMENT = "Environment";
            public const string KEY__BUFFER_TYPE = "BufferType";
        }
    }
}
