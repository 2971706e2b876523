/*
 * Holds the core version string, a context name with its key names, a token for exception message
 * text, a log colour, and enums for environment, mode and platform.
 */
namespace BrataRen.Framework.Core
{
    public static class CoreConsts
    {
        public const string SDK_VERSION = "2.1.7";

        public const string CONTEXT_KEY__SDK_VERSION = "SDKVersion";
        public const string EXCEPTION__MESSAGE__SOURCE_KEY = "{_SOURCE_}";

        /// <summary>
        /// A hex colour string with a leading #.
        /// </summary>
        public const string LOG_COLOR__RED = "#ff0000";

        public static class Context
        {
            public const string NAME = "ctx/common";
            public const string KEY__FORCE_DISABLE = "forcedisable";
            public const string KEY__GG_API_SHARED_SECRET = "shared_s";
        }
    }

    public enum GGEnvironment
    {
        /// <summary>
        /// UNKNWON is 0, so an unset environment reads as unknown rather than as production.
        /// </summary>
        UNKNWON,
        DEVELOPMENT,
        TEST,
        STAGING,
        PRODUCTION
    }

    public enum GGMode
    {
        DEBUG,
        PRODUCTION,

        // PRODUCTION_DEBUG is for the app to use PRODUCTION_DEBUG setup but will
        // still log the logging calls in editor.
        PRODUCTION_DEBUG
    }

    public enum GGPlatform
    {
        UNKNOWN,
        UNITY_EDITOR,
        IOS,
        ANDROID,
        AMAZON
    }
}
