/*
 * Constants for the app core: its version string, a context name with the key names looked up in
 * that context, the name of the init-complete event, and an action enum that separates a first
 * install from an update. Key texts are lowercase and have no separators. Environment and platform
 * each have a second key with a _STR suffix beside the plain one.
 */
namespace BrataRen.Framework.Core.App
{
    public static class CoreAppConsts
    {
        public const string SDK_VERSION = "0.6.6";

        public static class Context
        {
            public const string NAME = "ctx/coreapp";
            public const string KEY__GG_APP_ID = "ggappid";
            public const string KEY__ENVIRONMENT = "environment";
            public const string KEY__ENVIRONMENT_STR = "environmentstr";
            public const string KEY__PLATFORM = "platform";
            public const string KEY__PLATFORM_STR = "platformstr";
            public const string KEY__BUNDLE_ID = "bundleid";
            public const string KEY__BUNDLE_VERSION = "bundleversion";
            public const string KEY__BUNDLE_BUILD_NUMBER = "bundlebuildnumber";
            public const string KEY__APP_RUN_MODE = "apprunmode";
            public const string KEY__USER_ID = "userid";
            public const string KEY__VERSION_TRACKING_ENABLED = "versiontrackingenabled";
            public const string KEY__VERSION_CHANGE_MIGRATOR_MAP = "versionchangemigratormap";
            public const string KEY__AB_SUCCESS_CALLBACK = "absuccesscallback";
            public const string KEY__AB_FAIL_CALLBACK = "abfailcallback";
        }

        public static class GGEvent
        {
            public const string GGAPP_INIT_COMPLETE = "ggapp-init-complete";
        }
    }

    /// <summary>
    /// INSTALL is 0, so default(EnumAction) and any unset field read as INSTALL.
    /// </summary>
    public enum EnumAction
    {
        INSTALL,
        UPDATE,
    }
}
