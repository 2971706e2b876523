/*
 * Constants for the ID service: SDK version, slug, the persistence key for its ID map, the context
 * names, and one string tag per ID type it stores.
 */
namespace BrataRen.Framework.Services.IDService
{
    public static class IDServiceConsts
    {
        public const string SDK_VERSION = "0.1.0";

        public const string SLUG = "ID";

        /// <summary>
        /// Internal, so only this assembly can use it; changing it would stop reading ID maps saved
        /// under the old key.
        /// </summary>
        internal const string PERSISTENCY__ID_MAP = "sttg/id/idmap";

        public static class Context
        {
            public const string NAME = "ctx/idservice";

            /// <summary>
            /// Differs from ID_TYPES.GG_DEVICE_ID, which has an extra underscore, so the two
            /// strings are not interchangeable.
            /// </summary>
            public const string GG_DEVICE_ID = "ggdeviceid";
        }

        public static class ID_TYPES
        {
            public const string GG_DEVICE_ID = "ggdevice_id";
            public const string APPLE_GAME_CENTER_ID = "apple_gamecenter_id";
            public const string GOOGLE_PLAY_ID = "google_play_id";
            public const string FACEBOOK_ID = "facebook_id";
            public const string AMAZON_ID = "amazon_id";
        }
    }
}
