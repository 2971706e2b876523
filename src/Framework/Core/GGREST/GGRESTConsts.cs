/*
 * Holds REST response constants: the payload status key and its success and error values, a
 * numeric code table, and an internal handler type that receives a parsed error response together
 * with the raw response text.
 */
namespace BrataRen.Framework.Core
{
    internal static class GGRESTConsts
    {
        public const string PAYLOAD_KEY__RESPONSE_STATUS = "status";
        public const string PAYLOAD_KEY__RESPONSE_STATUS__SUCCESS = "ok";
        public const string PAYLOAD_KEY__RESPONSE_STATUS__ERROR = "error";

        internal delegate void InternalAPIErrorHandler(GGRESTErrorResponse i_response, string i_rawResponse);

        /// <summary>
        /// Codes run consecutively from 10000 to 10008, and the ErrorCodes table starts at 11000,
        /// so 10009 to 10999 remain free for new common codes without clashing.
        /// </summary>
        public static class CommonResponseCodes
        {
            public const int UNKNWOWN                       = 10000;
            public const int NOT_FOUND                      = 10001;
            public const int UNDER_MAINTENANCE              = 10002;
            public const int COULD_NOT_CREATE_RESPONSE      = 10003;
            public const int COULD_NOT_CREATE_JSON_RESPONSE = 10004;
            public const int COULD_NOT_READ_BODY            = 10005;
            public const int INVALID_REQUEST                = 10006;
            public const int INVALID_DATA                   = 10007;
            public const int ALREADY_FOUND                  = 10008;
        }

        public static class ErrorCodes
        {
            /// Parameters in the request are not valid.
            public const int GG_REST_API_REQUEST_PARAMETERS_NOT_VALID = 11000;
        }
    }
}
