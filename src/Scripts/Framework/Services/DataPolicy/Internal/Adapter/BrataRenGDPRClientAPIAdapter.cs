/*
 * Sends GDPR requests to the REST service and turns each reply into a callback. Every public call
 * names an endpoint and a reply type and hands the request to post, which builds the production
 * URL, serializes the request with Newtonsoft.Json, logs the call and passes it on to send.
 * PostStatusToServer skips post and sends an empty body to a URL built from query parameters. send
 * adds a signature header that Sign computes from the body and the secret kept in the shared
 * Context. Its callback routes each reply to one of the two handlers, and parseError gives the
 * error handler a response object even when the reply carries none.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using BrataRen.Framework.Core;
using BrataRen.Framework.CoroutineController;
using BrataRen.Framework.Http;
using BrataRen.Framework.Logger;
using Newtonsoft.Json;

namespace BrataRen.Framework.Services.DataPolicy
{
    /// <summary>
    /// Client of the GDPR REST service (GDPRClientServiceConsts.API): posts each request as JSON, signed with the
    /// context's HashSecretCode, and hands back the parsed answer, or an error response on failure.
    /// </summary>
    internal class BrataRenGDPRClientAPIAdapter : IGDPRClientAPIAdapter
    {
        /// <summary>
        /// Name of the header under which send places the body's signature; it overwrites any
        /// header of the same name the request brings along.
        /// </summary>
        internal const string HEADER__SIGNATURE = "X-GG-Signature";

        /// <summary>
        /// Built once in the constructor and shared by every call made through this instance.
        /// </summary>
        private readonly IHttpAdapter httpAdapter;
        private readonly LogWriter logger = GGLogger.GetLogWriter(typeof(BrataRenGDPRClientAPIAdapter));

        /// <summary>
        /// The timeout goes straight to the HTTP adapter, so it applies to every request this
        /// instance sends.
        /// </summary>
        public BrataRenGDPRClientAPIAdapter(float i_timeoutValue = GDPRClientServiceConsts.API.HTTP_TIMEOUT)
        {
            httpAdapter = new HttpAdapterUnityImpl(new CoroutineContollerImpl(), i_timeoutValue);
        }

        /// <summary>
        /// Like the other endpoint wrappers below, this only picks the endpoint and the type the
        /// reply is parsed as; everything else happens in post and send.
        /// </summary>
        public void AcceptToS(AcceptToSRESTRequest i_request, GDPRClientServiceConsts.InternalPostStatusSuccessHandler i_successResponseHandler, GDPRClientServiceConsts.InternalPostStatusErrorHandler i_errorResponseHandler)
        {
            post<GGRESTBaseResponse>(GDPRClientServiceConsts.API.ENDPOINT__TOS_ACCEPT, i_request, i_successResponseHandler, i_errorResponseHandler);
        }

        public void AcceptConsent(AcceptConsentRESTRequest i_request, GDPRClientServiceConsts.InternalPostStatusSuccessHandler i_successResponseHandler, GDPRClientServiceConsts.InternalPostStatusErrorHandler i_errorResponseHandler)
        {
            post<GGRESTBaseResponse>(GDPRClientServiceConsts.API.ENDPOINT__CONSENT_ACCEPT, i_request, i_successResponseHandler, i_errorResponseHandler);
        }

        public void DenyConsent(DenyConsentRESTRequest i_request, GDPRClientServiceConsts.InternalPostStatusSuccessHandler i_successResponseHandler, GDPRClientServiceConsts.InternalPostStatusErrorHandler i_errorResponseHandler)
        {
            post<GGRESTBaseResponse>(GDPRClientServiceConsts.API.ENDPOINT__CONSENT_DENY, i_request, i_successResponseHandler, i_errorResponseHandler);
        }

        public void ShowPersonalDataRequest(ShowPersonalDataRequestRESTRequest i_request, GDPRClientServiceConsts.InternalPostStatusSuccessHandler i_successResponseHandler, GDPRClientServiceConsts.InternalPostStatusErrorHandler i_errorResponseHandler)
        {
            post<GGRESTBaseResponse>(GDPRClientServiceConsts.API.ENDPOINT__PERSONAL_DATA_SHOW_REQUEST, i_request, i_successResponseHandler, i_errorResponseHandler);
        }

        public void VerifyEmailForShowPersonalData(VerifyEmailForShowPersonalDataRESTRequest i_request, GDPRClientServiceConsts.InternalPostStatusSuccessHandler i_successResponseHandler, GDPRClientServiceConsts.InternalPostStatusErrorHandler i_errorResponseHandler)
        {
            post<GGRESTBaseResponse>(GDPRClientServiceConsts.API.ENDPOINT__PERSONAL_DATA_VERIFY_EMAIL, i_request, i_successResponseHandler, i_errorResponseHandler);
        }

        public void DeletePersonalDataRequest(DeletePersonalDataRequestRESTRequest i_request, GDPRClientServiceConsts.InternalPostStatusSuccessHandler i_successResponseHandler, GDPRClientServiceConsts.InternalPostStatusErrorHandler i_errorResponseHandler)
        {
            post<GGRESTBaseResponse>(GDPRClientServiceConsts.API.ENDPOINT__PERSONAL_DATA_DELETE_REQUEST, i_request, i_successResponseHandler, i_errorResponseHandler);
        }

        public void GetTextRequest(GetTextRESTRequest i_request, GDPRClientServiceConsts.InternalPostStatusSuccessHandler i_successResponseHandler, GDPRClientServiceConsts.InternalPostStatusErrorHandler i_errorResponseHandler)
        {
            post<GGRESTBaseResponse>(GDPRClientServiceConsts.API.ENDPOINT__GET_TEXT, i_request, i_successResponseHandler, i_errorResponseHandler);
        }

        public void GetLanguageContentRequest(GetLanguageContentRESTRequest i_request, GDPRClientServiceConsts.InternalPostStatusSuccessHandler i_successResponseHandler, GDPRClientServiceConsts.InternalPostStatusErrorHandler i_errorResponseHandler)
        {
            post<GGRESTBaseResponse>(GDPRClientServiceConsts.API.ENDPOINT__GET_LANGUAGE_CONTENT, i_request, i_successResponseHandler, i_errorResponseHandler);
        }

        /// <summary>
        /// This is the one call whose reply is parsed as GetUserDataRESTResponse, which carries the
        /// userdata map beside the status; the other calls parse only the base response.
        /// </summary>
        public void GetUserData(GetUserDataRESTRequest i_request, GDPRClientServiceConsts.InternalPostStatusSuccessHandler i_successResponseHandler, GDPRClientServiceConsts.InternalPostStatusErrorHandler i_errorResponseHandler)
        {
            post<GetUserDataRESTResponse>(GDPRClientServiceConsts.API.ENDPOINT__GET_USER_DATA, i_request, i_successResponseHandler, i_errorResponseHandler);
        }

        /// <summary>
        /// Sends no JSON body and no extra headers: the data travels as a query string, and the
        /// signature is computed over the empty body. A null URL falls back to the production base.
        /// </summary>
        public void PostStatusToServer(string i_url, RequestParameter i_parameters, string i_actionPath, GDPRClientServiceConsts.InternalPostStatusSuccessHandler i_successHandler, GDPRClientServiceConsts.InternalPostStatusErrorHandler i_errorHandler)
        {
            string url = (i_url ?? GDPRClientServiceConsts.API.URL_PRODUCTION) + i_actionPath;
            // An empty parameter set adds nothing, so no trailing '?' appears.
            string query = i_parameters != null ? i_parameters.ToQueryString() : "";
            if (query.Length > 0) {
                // Joins with '&' when the base or action path already holds a query, else starts
                // one with '?'. For example, a path ending in '?v=2' plus the pair a=1 gives
                // '?v=2&a=1', and a path without a query gives '?a=1'.
                url += (url.Contains("?") ? "&" : "?") + query;
            }
            send<GGRESTBaseResponse>(url, "", null, i_successHandler, i_errorHandler);
        }

        /// <summary>
        /// Every request here goes to the production base URL. The request's Header dictionary
        /// stays out of the JSON because the serializer ignores it, and it is passed to send
        /// separately.
        /// </summary>
        private void post<T>(string i_endpoint, GDPRBaseRESTRequest i_request, GDPRClientServiceConsts.InternalPostStatusSuccessHandler i_successHandler, GDPRClientServiceConsts.InternalPostStatusErrorHandler i_errorHandler) where T : GGRESTBaseResponse
        {
            string url = GDPRClientServiceConsts.API.URL_PRODUCTION + i_endpoint;
            string json = JsonConvert.SerializeObject(i_request);
            logger.Info(GGRESTUtils.CreateCallLogString(GDPRClientServiceConsts.SERVICE_MODULE_NAME, "POST", i_endpoint, url, json, GDPRClientServiceConsts.SDK_VERSION));
            send<T>(url, json, i_request.Header, i_successHandler, i_errorHandler);
        }

        private void send<T>(string i_url, string i_json, Dictionary<string, string> i_headers, GDPRClientServiceConsts.InternalPostStatusSuccessHandler i_successHandler, GDPRClientServiceConsts.InternalPostStatusErrorHandler i_errorHandler) where T : GGRESTBaseResponse
        {
            // Copies the request's headers so that adding the signature never changes the
            // dictionary the request still holds.
            Dictionary<string, string> headers = i_headers != null ? new Dictionary<string, string>(i_headers) : new Dictionary<string, string>();
            // Signs exactly the string that is then sent as UTF-8 bytes, so the body and the
            // signature match. Because it is set after the copy, it replaces any signature header
            // the request carried.
            headers[HEADER__SIGNATURE] = Sign(i_json);

            httpAdapter.Post(i_url, Encoding.UTF8.GetBytes(i_json), (string i_text, HttpError i_error, byte[] i_bytes, string i_errorPayload, Dictionary<string, string> i_responseHeaders) => {
                logger.Info(GGRESTUtils.CreateResponseLogString(GDPRClientServiceConsts.SERVICE_MODULE_NAME, i_url, i_url, i_text, i_error, i_errorPayload));

                // A transport or HTTP error goes to the error handler. The raw text passed along
                // is the error payload, or the body text when there is no payload, and parseError
                // falls back to the error's name as the message.
                if (i_error != HttpError.NO_ERROR) {
                    i_errorHandler(parseError(i_errorPayload, i_error.ToString()), i_errorPayload ?? i_text);
                    return;
                }
                T response = null;
                // Empty text, or JSON that fails to parse, leaves response null; the check below
                // then treats it like a reply that reports no success.
                try {
                    response = string.IsNullOrEmpty(i_text) ? null : JsonConvert.DeserializeObject<T>(i_text);
                } catch (Exception) {
                }
                // A reply counts as a success only when it parses and its status equals the
                // success constant. Anything else reaches the error handler, even though the HTTP
                // call itself worked.
                if (response == null || response.ResponseStatus != GGRESTConsts.PAYLOAD_KEY__RESPONSE_STATUS__SUCCESS) {
                    i_errorHandler(parseError(i_text, "Invalid response"), i_text);
                    return;
                }
                i_successHandler(response, i_text);
            }, false, headers);
        }

        /// <summary>
        /// Always returns a response object. When the payload is empty or unparsable, or its error
        /// code is 0, it builds an UNKNWOWN error that carries the fallback message, so handlers
        /// need no null check.
        /// </summary>
        private static GGRESTErrorResponse parseError(string i_payload, string i_fallbackMessage)
        {
            GGRESTErrorResponse error = null;
            if (!string.IsNullOrEmpty(i_payload)) {
                try {
                    error = JsonConvert.DeserializeObject<GGRESTErrorResponse>(i_payload);
                } catch (Exception) {
                }
            }
            if (error == null || error.ErrorCode == 0) {
                error = new GGRESTErrorResponse() {
                    ResponseStatus = GGRESTConsts.PAYLOAD_KEY__RESPONSE_STATUS__ERROR,
                    ErrorCode = GGRESTConsts.CommonResponseCodes.UNKNWOWN,
                    ErrorMessage = i_fallbackMessage
                };
            }
            return error;
        }

        /// <summary>Hex HMAC-SHA256 of the body with the context's HashSecretCode.</summary>
        private static string Sign(string i_body)
        {
            object secret = BrataRen.Framework.Context.Context.GetInstance().GetData(GDPRClientServiceConsts.Context.NAME, GDPRClientServiceConsts.Context.KEY__GG_API_APP_SECRET_GDPR);
            // A missing secret gives an empty key. Otherwise the stored object's ToString() is
            // used, so the stored value need not be a string.
            byte[] key = Encoding.UTF8.GetBytes(secret != null ? secret.ToString() : "");
            // The 32-byte HMAC becomes 64 hex characters; Convert.ToHexString returns upper case,
            // which is then lowered.
            return Convert.ToHexString(HMACSHA256.HashData(key, Encoding.UTF8.GetBytes(i_body ?? ""))).ToLowerInvariant();
        }
    }
}
