/*
 * Constants and live settings for the A/B test service: SDK version, persistence keys, analytics
 * payload keys, callback delegate shapes, status and reason strings, public context keys, event
 * names and HTTP endpoint data. The nested Config class is the only part with behavior: each
 * property reads the ctx/abservice context entry named in the public Context class on every access
 * and falls back to a default when the entry is null. The instance and test status sets match the
 * values noted on the request and response fields, and the API status keys match the "status" JSON
 * property of BaseResponse.
 */
using System.Collections.Generic;

namespace BrataRen.Framework.Services.ABTest
{
    public static class ABTestServiceConsts
    {
        public const string SDK_VERSION = "2.2.4";
        public const string SERVICE_MODULE_NAME = "AB-API";

        /// <summary>
        /// 43200 seconds, that is 12 hours; returned by
        /// Config.CALL_REGISTER_TIME_RATE_LIMIT_SECONDS when the context holds no value for that
        /// key.
        /// </summary>
        internal const long DEFAULT_CALL_REGISTER_TIME_RATE_LIMIT_SECONDS = 43200;

        internal const string PERSISTENCY__CURRENT_AB_TEST_INSTANCE = "sttg/abservice/abconfig";
        internal const string PERSISTENCY__AB_TEST_HISTORY = "sttg/abservice/abtest_history";
        internal const string PERSISTENCY__AB_TEST_SERVICE_CONFIG = "sttg/abservice/config";

        internal const string ANALYTICS_EVENT_PAYLOAD_KEY__AB_TEST_KEY = "test_key";
        internal const string ANALYTICS_EVENT_PAYLOAD_KEY__AB_VARIANT_KEY = "variant_key";

        /// <summary>
        /// Each success or error callback receives the parsed response object together with the raw
        /// response text it was built from.
        /// </summary>
        internal delegate void InternalRegisterSuccessHandler(RegisterResponse i_response, string i_rawResponse);
        internal delegate void InternalRegisterErrorHandler(ErrorResponse i_response, string i_rawResponse);

        internal delegate void InternalGetTestStatusSuccessHandler(GetTestStatusResponse i_response, string i_rawResponse);
        internal delegate void InternalGetTestStatusErrorHandler(ErrorResponse i_response, string i_rawResponse);

        internal delegate void InternalNotifyStatusSuccessHandler(NotifyStatusResponse i_response, string i_rawResponse);
        internal delegate void InternalNotifyStatusErrorHandler(ErrorResponse i_response, string i_rawResponse);

        internal static class UserType
        {
            internal const string NEW_USER = "NEW_USER";
            internal const string EXISTING_USER = "EXISTING_USER";
        }

        internal static class TestRejectReason
        {
            internal const string UNKNOWN = "UNKNOWN";
            internal const string TIMEOUT = "TIMEOUT";
            internal const string ALREADY_IN_TEST = "ALREADY_IN_TEST";
            internal const string HTTP_ERROR = "HTTP_ERROR";
            internal const string INVALID_JSON = "INVALID_JSON";
            internal const string INVALID_VARIANT = "INVALID_VARIANT";
            internal const string NO_CLIENT_TEST_INSTANCE_IMPL = "NO_CLIENT_TEST_INSTANCE_IMPL";
            internal const string CLIENT_FORCED_TO_REJECT = "CLIENT_FORCED_TO_REJECT";
        }

        /// <summary>
        /// Same names as TestRejectReason, expressed as integer codes that fit
        /// ErrorResponse.ErrorCode, with no entry for CLIENT_FORCED_TO_REJECT.
        /// </summary>
        internal static class ClientErrorCodes
        {
            internal const int UNKNOWN = 900;
            internal const int TIMEOUT = 901;
            internal const int ALREADY_IN_TEST = 902;
            internal const int HTTP_ERROR = 903;
            internal const int INVALID_JSON = 904;
            internal const int INVALID_VARIANT = 905;
            internal const int NO_CLIENT_TEST_INSTANCE_IMPL = 906;
        }

        internal static class TestInstanceStatus
        {
            internal const string ASSIGNED = "ASSIGNED";
            internal const string ACCEPTED = "ACCEPTED";
            internal const string REJECTED = "REJECTED";
        }

        /// <summary>
        /// Test-level lifecycle states, as listed on GetTestStatusResponse.TestStatus; these differ
        /// from the per-user instance states in TestInstanceStatus.
        /// </summary>
        internal static class TestStatus
        {
            internal const string DRAFT = "DRAFT";
            internal const string PUBLISHED = "PUBLISHED";
            internal const string STOPPED = "STOPPED";
            internal const string COMPLETED = "COMPLETED";
            internal const string LIMIT_REACHED = "LIMIT_REACHED"; // Test has reached the assignment limit
            internal const string EXPIRED = "EXPIRED";
            internal const string ABORTED = "ABORTED";
            internal const string USERS_RELEASED = "USERS_RELEASED";
        }

        /// <summary>
        /// Keys a host stores under the ctx/abservice context to configure the service; Config
        /// reads them and ABTestServiceContextDef.Validate type-checks the rate limit,
        /// force-disable and implementation list entries.
        /// </summary>
        public static class Context
        {
            public const string NAME = "ctx/abservice";

            public const string KEY__FORCE_DISABLE = "forcedisable";
            public const string KEY__REGISTER_TEST_CALL_TIME_LIMIT_SECONDS = "registertestcalltimelimit";
            public const string KEY__TEST_IMPLEMENTATION_POLICY = "testimplementationpolicy";
            public const string KEY__TEST_IMPLEMENTATIONS = "testimplementations";
            public const string KEY__AB_SERVICE_TIMEOUT_VALUE = "abservicetimeoutvalue";
        }

        internal static class Config
        {
            /// <summary>
            /// GetData is called twice, once for the null test and once for the value. The cast is
            /// an unboxing, so an int or string stored under this key throws InvalidCastException;
            /// Validate rejects anything that is not a long. Example: no entry, or a null entry,
            /// gives 43200.
            /// </summary>
            internal static long CALL_REGISTER_TIME_RATE_LIMIT_SECONDS
            {
                get
                {
                    if (BrataRen.Framework.Context.Context.GetInstance().GetData(ABTestServiceConsts.Context.NAME, ABTestServiceConsts.Context.KEY__REGISTER_TEST_CALL_TIME_LIMIT_SECONDS) != null)
                    {
                        return (long)BrataRen.Framework.Context.Context.GetInstance().GetData(ABTestServiceConsts.Context.NAME, ABTestServiceConsts.Context.KEY__REGISTER_TEST_CALL_TIME_LIMIT_SECONDS);
                    }
                    else
                    {
                        return DEFAULT_CALL_REGISTER_TIME_RATE_LIMIT_SECONDS;
                    }
                }
            }

            /// <summary>
            /// An absent or null entry means the service is not force-disabled; a stored value must
            /// be a boxed bool for the cast to succeed.
            /// </summary>
            internal static bool FORCE_DISABLE
            {
                get
                {
                    if (BrataRen.Framework.Context.Context.GetInstance().GetData(ABTestServiceConsts.Context.NAME, ABTestServiceConsts.Context.KEY__FORCE_DISABLE) != null)
                    {
                        return (bool)BrataRen.Framework.Context.Context.GetInstance().GetData(ABTestServiceConsts.Context.NAME, ABTestServiceConsts.Context.KEY__FORCE_DISABLE);
                    }
                    return false;
                }
            }

            /// <summary>
            /// Falls back to STRICT when the entry is absent or null.
            /// </summary>
            internal static EnumTestImplPolicy TEST_IMPLEMENTATION_POLICY
            {
                get
                {
                    if (BrataRen.Framework.Context.Context.GetInstance().GetData(ABTestServiceConsts.Context.NAME, ABTestServiceConsts.Context.KEY__TEST_IMPLEMENTATION_POLICY) != null)
                    {
                        return (EnumTestImplPolicy)BrataRen.Framework.Context.Context.GetInstance().GetData(ABTestServiceConsts.Context.NAME, ABTestServiceConsts.Context.KEY__TEST_IMPLEMENTATION_POLICY);
                    }
                    return EnumTestImplPolicy.STRICT;
                }
            }

            /// <summary>
            /// Returns null rather than an empty list when unset, so any caller has to handle null.
            /// </summary>
            internal static List<ITestImpl> TEST_IMPLEMENTATIONS
            {
                get
                {
                    if (BrataRen.Framework.Context.Context.GetInstance().GetData(ABTestServiceConsts.Context.NAME, ABTestServiceConsts.Context.KEY__TEST_IMPLEMENTATIONS) != null)
                    {
                        return (List<ITestImpl>)BrataRen.Framework.Context.Context.GetInstance().GetData(ABTestServiceConsts.Context.NAME, ABTestServiceConsts.Context.KEY__TEST_IMPLEMENTATIONS);
                    }
                    return null;
                }
            }
        }

        /// <summary>
        /// Event names for register success and error, test exit and the end of the boot flow.
        /// </summary>
        public static class GGEvent
        {
            public const string AB_REGISTER_TEST_SUCCESS = "ab-register-test-success";
            public const string AB_REGISTER_TEST_ERROR = "ab-register-test-error";
            public const string AB_EXIT_TEXT = "ab-exit-test";
            public const string AB_TEST_BOOT_FLOW_COMPLETED = "ab-test-boot-flow-completed";
        }

        internal static class API
        {
            internal const string PRODUCTION_URL = "https://ab.abtest-service.example";

            internal const string REGISTER_ENDPOINT = "/v2/register";
            internal const string NOTIFY_STATUS_ENDPOINT = "/v2/test/{0}/notify-status";
            /// <summary>
            /// The {0} in this path and in NOTIFY_STATUS_ENDPOINT is a string.Format slot filled
            /// before the request is sent.
            /// </summary>
            internal const string GET_TEST_ENDPOINT = "/v2/test/{0}";

            internal const float HTTP_TIMEOUT = 15f;// 15s

            /// <summary>
            /// Same name as the JSON property on BaseResponse.ResponseStatus; the two constants
            /// below are its expected values.
            /// </summary>
            internal const string PAYLOAD_KEY__RESPONSE_STATUS = "status";
            internal const string PAYLOAD_KEY__RESPONSE_STATUS__SUCCESS = "ok";
            internal const string PAYLOAD_KEY__RESPONSE_STATUS__ERROR = "error";
        }
    }
}
