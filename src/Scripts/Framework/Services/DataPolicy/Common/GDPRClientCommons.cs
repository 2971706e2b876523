/*
 * Shared constants and types for the data-policy client: the consent answer, storage key names,
 * the REST base address and endpoint paths, a timeout, analytics names, links, context keys, event
 * names with payload keys, supported languages and web view states. No logic runs here. Callers
 * combine these values, for instance by joining the base address with an endpoint and receiving
 * results through the two post-status delegates. The persistency keys, dialog wait time, REST
 * settings, analytics names, post-status delegates and web view states are internal, so only this
 * assembly can reach them.
 */
namespace BrataRen.Framework.Services.DataPolicy
{
    /// <summary>
    /// NO_RESPONSE is 0, so an unset value reads as no response. This type is separate from the
    /// advertising ConsentStatus, which has other members, so code importing both namespaces must
    /// qualify the name.
    /// </summary>
    public enum ConsentStatus
    {
        NO_RESPONSE,
        ACCEPT,
        DENY,
    }

    public static class GDPRClientServiceConsts
    {
        /// <summary>
        /// The module version. The nested Analytics class declares its own SDK_VERSION holding a
        /// parameter name, and that one hides this one inside the class.
        /// </summary>
        public const string SDK_VERSION = "0.3.21";

        public const string SERVICE_MODULE_NAME = "GDPR";
        public const string COMPANY_NAME = "Wellezo";
        
        #region PersistencyRelated

        /// <summary>
        /// Five of these key texts begin with data_policy_, three with consent_, and the
        /// terms-of-services synced key with neither, so a search by prefix does not find them all.
        /// </summary>
        internal const string PERSISTENCY__DATA_POLICY_TERMS_OF_SERVICES_STATUS = "data_policy_terms_of_services_status";
        internal const string PERSISTENCY__ORIGINAL_LOCALE = "data_policy_original_locale";
        internal const string PERSISTENCY__LAST_LOCALE = "data_policy_last_locale";
        internal const string PERSISTENCY__CONSENT_SHOWED_ONCE = "data_policy_consent_showed_once";
        internal const string PERSISTENCY__DATA_POLICY_CONSENT_STATUS = "data_policy_consent_status";
        internal const string PERSISTENCY__TERMS_OF_SERVICES_STATUS_SYNCED = "terms_of_services_status_synced";
        internal const string PERSISTENCY__CONSENT_STATUS_SYNCED = "consent_status_synced";
        internal const string PERSISTENCY__CONSENT_LAST_READ_AD_NETWORK_LIST = "consent_last_read_ad_network_list";
        /// <summary>
        /// The constant's name says checked while its text says controlled, so searching for one
        /// does not find the other.
        /// </summary>
        internal const string PERSISTENCY__CONSENT_LAST_CHECKED_APP_VERSION_NETWORK_LIST = "consent_last_controlled_app_version_network_list";

        #endregion

        /// Close the consent dialog automatically after 10 seconds if user is not interacted with it.
        internal const float WAIT_TIME_BEFORE_CLOSE = 10.0f;

        /// <summary>
        /// Success receives the parsed base response and error receives the parsed error response;
        /// both also get the raw response text.
        /// </summary>
        internal delegate void InternalPostStatusSuccessHandler(Framework.Core.GGRESTBaseResponse i_response, string i_responseText);
        internal delegate void InternalPostStatusErrorHandler(Framework.Core.GGRESTErrorResponse i_response, string i_responseText);

        internal static class API
        {
            /// <summary>
            /// The base address has no trailing slash and every endpoint below begins with one, so
            /// joining them by plain concatenation, such as base plus /accept, gives exactly one
            /// slash between them.
            /// </summary>
            internal const string URL_PRODUCTION = "https://gdpr-api.example/v2";

            internal const string ENDPOINT__TOS_ACCEPT                       = "/accept";
            internal const string ENDPOINT__CONSENT_ACCEPT                   = "/consent/accept";
            internal const string ENDPOINT__CONSENT_DENY                     = "/consent/deny";
            internal const string ENDPOINT__PERSONAL_DATA_SHOW_REQUEST       = "/personal-data/show";
            internal const string ENDPOINT__PERSONAL_DATA_VERIFY_EMAIL       = "/personal-data/verify-email";
            internal const string ENDPOINT__PERSONAL_DATA_DELETE_REQUEST     = "/personal-data/delete";
            internal const string ENDPOINT__GET_USER_DATA                    = "/get-user-data";
            internal const string ENDPOINT__GET_TEXT                         = "/get-text";
            internal const string ENDPOINT__GET_LANGUAGE_CONTENT             = "/get-language-content";

            /// <summary>
            /// Stored as a float, and its unit is not given here.
            /// </summary>
            internal const float HTTP_TIMEOUT = 20.0f;
        }

        internal static class Analytics
        {
            public const string EVENT                      = "gdpr_funnel";
            public const string TYPE                       = "type";
            public const string STEP                       = "step";
            /// <summary>
            /// This holds the parameter name sdk_version, not the module version. Inside Analytics
            /// the bare name resolves to this constant, so read the version through
            /// GDPRClientServiceConsts.SDK_VERSION.
            /// </summary>
            public const string SDK_VERSION                = "sdk_version";
            public const string TOS_NOTICE                 = "tos_notice";
            public const string CONSENT_NOTICE             = "consent_notice";
            public const string CHANGE_CONSENT_STATUS      = "change_consent_status";
            public const string PRIVACY_SETTINGS           = "privacy_settings";
            public const string ERROR                      = "error";
            public const string DELETE_MY_DATA             = "delete_my_data";
            public const string SHOW_MY_DATA               = "show_my_data";
            public const string SMD_CONFIRMATION           = "show_my_data_confirmation";
            public const string VISIBLE                    = "visible";
            public const string ACCEPT                     = "accept";
            public const string DENY                       = "deny";
            public const string CANCEL                     = "cancel";
            public const string SUBMIT                     = "submit";
            public const string SUBMIT_EMAIL               = "submit_email";
            public const string SUBMIT_CODE                = "submit_code";
            public const string CLOSE                      = "close";
            public const string YES                        = "yes";
            public const string NO                         = "no";
            public const string OK                         = "ok";
            public const string ENTER_CODE                 = "enter_code";
            public const string REQUEST_NEW_CODE           = "request_new_code";
            public const string CONFIRM_FIRST              = "confirm_first";
            public const string CONFIRM_SECOND             = "confirm_second";
            public const string CONSENT_ON                 = "consent_on";
            public const string CONSENT_OFF                = "consent_off";
            public const string TERMS_OF_SERVICE           = "terms_of_services";
        }

        public static class Paths
        {
            /// <summary>
            /// Ends in a slash, so the file name below can be appended directly; that name has no
            /// extension.
            /// </summary>
            public const string NETWORK_LIST_PATH = "Assets/Vendor/brataren/gdprclientservice/Resources/";
            public const string NETWORK_LIST_FILE = "NetworkList";
        }

        public static class Urls
        {
            public const string TERMS_OF_SERVICE = "http://m.wellezo.com/legal/terms-of-service";
            public const string PRIVACY_POLICY = "http://m.wellezo.com/privacy/policy";
            /// <summary>
            /// Same text as PRIVACY_POLICY, but a separate constant, so editing one leaves the
            /// other unchanged.
            /// </summary>
            public const string GRAM_PRIVACY_POLICY = "http://m.wellezo.com/privacy/policy";
            public const string LEGAL_ADS = "https://www.wellezo.com/legal/ads";
        }

        public static class Context
        {
            public const string NAME = "GDPRClientService";

            public const string KEY__ROLLBACK_TIME_SCALE_VALUE = "RollbackTimeScaleValue";
            public const string KEY__GG_API_APP_SECRET_GDPR    = "HashSecretCode";
            public const string KEY__SKIP_CONSENT_APPROVAL = "GDPRSkipConsentApproval";
        }

        /// <summary>
        /// Nested in the constants class, so callers refer to it as
        /// GDPRClientServiceConsts.DeleteDataFromDevice.
        /// </summary>
        public delegate void DeleteDataFromDevice();

        public static class GGEvent
        {
            public const string GDPR_CONSENT_CHANGED = "gdpr-consent-change";
            /// <summary>
            /// Each payload key is its event name plus a suffix, which keeps the two strings
            /// distinct; the CONCENT spelling is part of both the constant names and their text.
            /// </summary>
            public const string GDPR_CONSENT_CHANGED__PAYLOAD__CONCENT_STATUS = "gdpr-consent-change-payload-concent-status";

            public const string GDPR_BOOT_CHECKS_COMPLETE = "gdpr-boot-complete";

            public const string GDPR_BOOT_CHECKS_COMPLETE__PAYLOAD__CONCENT_STATUS
                    = "gdpr-boot-complete-payload-concent-status";
        }
    }

    public enum SupportedLanguage
    {
        /// <summary>
        /// Values are explicit and not in declaration order; for example FR is 14 but comes after
        /// DE at 15. Enum.GetValues returns members sorted by value, and default(SupportedLanguage)
        /// is 0, which names no member.
        /// </summary>
        EN = 10,
        DE = 15,
        ES = 34,
        FR = 14,
        IT = 21,
        CH = 40,
        JP = 22,
        KR = 23,
        RU = 30,
    }

    /// <summary>
    /// This enum is used for understanding current status of the in app access to the web dialog.
    /// CAUTION: These states are NOT the state that reflect web view behaviours. If web view is in
    /// failed state and user wants to have retry loading, the status will be changed from NOT_LOADED
    /// to REQUESTED but web view will remain in failed state until LOAD call is returned back with success
    /// status which will set web view state to LOADED after DOM loaded.
    /// </summary>
    internal enum WebViewStatus
    {
        /// <summary>
        /// CLOSED is 0, so an unset status reads as closed.
        /// </summary>
        CLOSED,
        REQUESTED,
        NOT_LOADED,
        LOADED,

        // Local status for the web view in the application. This status is not synced with upstream
        LOCAL_LOAD
    }
}
