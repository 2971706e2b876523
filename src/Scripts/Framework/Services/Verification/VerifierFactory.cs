/*
 * Sends purchase receipts to a verification server and reports the outcome. VerifierFactory.create
 * accepts only two platforms and builds a ReceiptVerifier whose HTTP adapter runs on the given
 * coroutine controller with the HTTP_TIMEOUT limit. Verify copies the receipt's fields, adds the
 * encoded event data, and posts them as UTF-8 JSON to a URL that ends in the platform name. It
 * then reads the reply body, or the error payload on failure, and calls back with the result or a
 * VerificationError.
 */
using System;
using System.Collections.Generic;
using System.Text;
using BrataRen.Framework.Core;
using BrataRen.Framework.CoroutineController;
using BrataRen.Framework.Http;
using BrataRen.Framework.Logger;
using Newtonsoft.Json;

namespace BrataRen.Framework.Services.Verification
{
    /// <summary>
    /// Client of the maker's receipt verification server: posts a purchase receipt, with the revenue event to forward,
    /// and answers whether the server verified it.
    /// </summary>
    public static class VerifierFactory
    {
        /// <summary>A verifier for "android" or "ios"; null for a platform without receipt verification.</summary>
        public static ReceiptVerifier create(string i_platform, ICoroutineController i_coroutineController)
        {
            // The match is exact and case-sensitive, so "Android" or "IOS" gives null.
            if (i_platform != "android" && i_platform != "ios") {
                return null;
            }
            return new ReceiptVerifier(i_platform, new HttpAdapterUnityImpl(i_coroutineController, ReceiptVerifier.HTTP_TIMEOUT));
        }
    }

    public class Receipt
    {
        public readonly Dictionary<string, string> data;

        public Receipt(Dictionary<string, string> i_data)
        {
            // Copied so that later changes to the caller's dictionary do not alter the receipt; a
            // null dictionary throws here.
            data = new Dictionary<string, string>(i_data);
        }
    }

    public class VerificationError
    {
        public readonly string type;
        public readonly string message;

        public VerificationError(string i_type, string i_message)
        {
            type = i_type;
            message = i_message;
        }
    }

    public class ReceiptVerifier
    {
        internal const float HTTP_TIMEOUT = 20.0f;
        private const string URL = "https://receipt-verifier.example/verify/";
        private const string PAYLOAD_KEY__EVENT_DATA = "eventData";

        private readonly string platform;
        private readonly IHttpAdapter httpAdapter;
        private readonly LogWriter logger = GGLogger.GetLogWriter(typeof(ReceiptVerifier));

        internal ReceiptVerifier(string i_platform, IHttpAdapter i_httpAdapter)
        {
            platform = i_platform;
            httpAdapter = i_httpAdapter;
        }

        public string GetApiUrl()
        {
            // For "ios", the URL constant followed by "ios".
            return URL + platform;
        }

        public Receipt createReceiptFromDictionary(Dictionary<string, string> i_data)
        {
            return new Receipt(i_data);
        }

        /// <summary>Posts the receipt; onComplete(true, null) only when the server answers it verified.</summary>
        public void Verify(Receipt i_receipt, Action<bool, VerificationError> i_onComplete, string i_encodedEventData)
        {
            // Works on a copy so the receipt keeps its own fields; a receipt key named "eventData"
            // is overwritten by the event data.
            Dictionary<string, string> payload = new Dictionary<string, string>(i_receipt.data);
            payload[PAYLOAD_KEY__EVENT_DATA] = i_encodedEventData;
            string url = GetApiUrl();
            string json = JsonConvert.SerializeObject(payload);
            logger.Info(GGRESTUtils.CreateCallLogString("ReceiptVerifier", "POST", "verify", url, json, ""));
            httpAdapter.Post(url, Encoding.UTF8.GetBytes(json), (string i_text, HttpError i_error, byte[] i_bytes, string i_errorPayload, Dictionary<string, string> i_headers) => {
                logger.Info(GGRESTUtils.CreateResponseLogString("ReceiptVerifier", "verify", url, i_text, i_error, i_errorPayload));
                VerificationResponse response = null;
                try {
                    // On an HTTP error the error payload is parsed instead, so the server's own
                    // code and message can still be reported. Unparsable or null text is caught
                    // and leaves response null.
                    response = JsonConvert.DeserializeObject<VerificationResponse>(i_error == HttpError.NO_ERROR ? i_text : i_errorPayload);
                } catch (Exception) {
                }
                // A successful reply whose body does not parse, or says verified false, counts as
                // not verified.
                bool verified = i_error == HttpError.NO_ERROR && response != null && response.Verified;
                if (i_onComplete != null) {
                    // The type is the server's ErrorCode when nonzero, otherwise the HttpError
                    // name. For example, a successful reply with verified false and no code gives
                    // "NO_ERROR". The message falls back to naming the URL.
                    i_onComplete(verified, verified ? null : new VerificationError(response != null && response.ErrorCode != 0 ? response.ErrorCode.ToString() : i_error.ToString(),
                        response != null && response.ErrorMessage != null ? response.ErrorMessage : "No verification from " + url));
                }
            });
        }

        /// <summary>
        /// ErrorCode and ErrorMessage come from GGRESTErrorResponse.
        /// </summary>
        private class VerificationResponse : GGRESTErrorResponse
        {
            /// <summary>
            /// When the reply has no "verified" field, Verified stays false.
            /// </summary>
            [JsonProperty(PropertyName = "verified")]
            public bool Verified;
        }
    }
}
