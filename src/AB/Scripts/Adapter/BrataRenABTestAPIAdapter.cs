/*
 * Sends the A/B test service's register, notify-status and get-test-status calls over HTTP and
 * turns each reply into a success or error callback. Each public method serializes its request
 * with Newtonsoft.Json and builds a URL from an environment-chosen base plus an endpoint constant.
 * It logs the call and hands it to the HTTP adapter created in the constructor. The reply callback
 * logs the response and runs it through checkIfErrorResponse. Only when that returns null is the
 * body deserialized into the call's response type. Results come back through the handlers, never
 * as return values.
 */
using System;
using System.Collections.Generic;
using System.Text;

using BrataRen.Framework.Core.App;
using BrataRen.Framework.CoroutineController;
using BrataRen.Framework.Core;
using BrataRen.Framework.Http;

using Newtonsoft.Json;
using BrataRen.Framework.Logger;

namespace BrataRen.Framework.Services.ABTest
{
    internal class BrataRenABTestAPIAdapter : IABTestAPIAdapter
    {
        /// <summary>
        /// Created once in the constructor and shared by every call; each adapter instance builds
        /// its own coroutine controller and HTTP adapter.
        /// </summary>
        readonly IHttpAdapter httpAdapter;
        readonly LogWriter logger = GGLogger.GetLogWriter(typeof(BrataRenABTestAPIAdapter));

        /// <summary>
        /// The timeout defaults to the service constant and is handed unchanged to the HTTP
        /// adapter.
        /// </summary>
        public BrataRenABTestAPIAdapter(float i_timeoutValue = ABTestServiceConsts.API.HTTP_TIMEOUT)
        {
            ICoroutineController coroutineController = new CoroutineContollerImpl();
            httpAdapter = new HttpAdapterUnityImpl(coroutineController, i_timeoutValue);
        }

        public void Register(RegisterRequest i_request,
            ABTestServiceConsts.InternalRegisterSuccessHandler i_successHandler,
            ABTestServiceConsts.InternalRegisterErrorHandler i_errorHandler)
        {
            // Runs before serialization, so anything it changed would be in the sent JSON; its
            // body is empty, so the request goes out as given.
            FixRequestPlatform(i_request);

            string reqAsJSON = JsonConvert.SerializeObject(i_request);
            // An empty JSON string yields a null body rather than an empty byte array.
            byte[] data = string.IsNullOrEmpty(reqAsJSON) == false ? Encoding.UTF8.GetBytes(reqAsJSON) : null;
            string compiledEndpoint = getRegisterURL();

            logger.Info(GGRESTUtils.CreateCallLogString("ABTest", "POST", "register", compiledEndpoint, reqAsJSON, ABTestServiceConsts.SDK_VERSION));
            httpAdapter.Post
                (
                    compiledEndpoint,
                    data,
                    (string i_responseAsText, HttpError i_httpError, byte[] i_responseAsBytes, string i_errorPayload, Dictionary<string, string> i_responseHTTPHeader) =>
                     {
                         logger.Info(GGRESTUtils.CreateResponseLogString("ABTest", "register", compiledEndpoint, i_responseAsText, i_httpError, i_errorPayload));

                         // The error check runs first, and the success branch is reached only when
                         // the body already parsed as a non-null ABTestInstanceData.
                         ErrorResponse errorResponse = checkIfErrorResponse(i_responseAsText, i_httpError, i_errorPayload);
                         if (errorResponse != null)
                         {
                             i_errorHandler(errorResponse, i_errorPayload);
                         }
                         else
                         {
                             // The body is parsed again here and kept. It is wrapped in a
                             // RegisterResponse whose success status is set locally, not read from
                             // the reply.
                             ABTestInstanceData abTestInstanceData = JsonConvert.DeserializeObject<ABTestInstanceData>(i_responseAsText);
                             RegisterResponse res = new RegisterResponse();
                             res.ResponseStatus = ABTestServiceConsts.API.PAYLOAD_KEY__RESPONSE_STATUS__SUCCESS;
                             res.TestData = abTestInstanceData;
                             i_successHandler(res, i_responseAsText);
                         }
                     },
                    false);
        }

        public void NotifyStatus(NotifyStatusRequest i_request,
            ABTestServiceConsts.InternalNotifyStatusSuccessHandler i_successHandler,
            ABTestServiceConsts.InternalNotifyStatusErrorHandler i_errorHandler)
        {
            FixRequestPlatform(i_request);

            // The test key is formatted into the endpoint template; a null key becomes an empty
            // segment in the URL.
            string compiledEndpoint = getNotifyStatusURL(i_request.TestKey);
            string reqAsJSON = JsonConvert.SerializeObject(i_request);
            byte[] data = string.IsNullOrEmpty(reqAsJSON) == false ? Encoding.UTF8.GetBytes(reqAsJSON) : null;

            logger.Info(GGRESTUtils.CreateCallLogString("ABTest", "POST", "notify-status", compiledEndpoint, reqAsJSON, ABTestServiceConsts.SDK_VERSION));
            httpAdapter.Post
                (
                    compiledEndpoint,
                    data,
                    (string i_responseAsText, HttpError i_httpError, byte[] i_responseAsBytes, string i_errorPayload, Dictionary<string, string> i_responseHTTPHeader) =>
                     {
                         logger.Info(GGRESTUtils.CreateResponseLogString("ABTest", "notify-status", compiledEndpoint, i_responseAsText, i_httpError, i_errorPayload));

                         ErrorResponse errorResponse = checkIfErrorResponse(i_responseAsText, i_httpError, i_errorPayload);
                         if (errorResponse != null)
                         {
                             i_errorHandler(errorResponse, i_errorPayload);
                         }
                         else
                         {
                             // Unlike register, the body maps straight onto the response type; the
                             // earlier check only confirmed it also parses as ABTestInstanceData.
                             NotifyStatusResponse res = JsonConvert.DeserializeObject<NotifyStatusResponse>(i_responseAsText);
                             i_successHandler(res, i_responseAsText);
                         }
                     },
                    false);
        }

        public void GetTestStatus(GetTestStatusRequest i_request,
            ABTestServiceConsts.InternalGetTestStatusSuccessHandler i_successHandler,
            ABTestServiceConsts.InternalGetTestStatusErrorHandler i_errorHandler)
        {
            FixRequestPlatform(i_request);

            string compiledEndpoint = getGetTestStatusURL(i_request.TestKey);
            // The serialized request is used only for the log line. Get receives just the URL, so
            // of the request only the key placed in the URL reaches the server.
            string reqAsJSON = JsonConvert.SerializeObject(i_request);

            logger.Info(GGRESTUtils.CreateCallLogString("ABTest", "GET", "get-test-status", compiledEndpoint, reqAsJSON, ABTestServiceConsts.SDK_VERSION));
            httpAdapter.Get
                (
                    compiledEndpoint,
                    (string i_responseAsText, HttpError i_httpError, byte[] i_responseAsBytes, string i_errorPayload, Dictionary<string, string> i_responseHTTPHeader) =>
                     {
                         logger.Info(GGRESTUtils.CreateResponseLogString("ABTest", "get-test-status", compiledEndpoint, i_responseAsText, i_httpError, i_errorPayload));

                         ErrorResponse errorResponse = checkIfErrorResponse(i_responseAsText, i_httpError, i_errorPayload);
                         if (errorResponse != null)
                         {
                             i_errorHandler(errorResponse, i_errorPayload);
                         }
                         else
                         {
                             GetTestStatusResponse res = JsonConvert.DeserializeObject<GetTestStatusResponse>(i_responseAsText);
                             i_successHandler(res, i_responseAsText);
                         }
                     },
                    false, false);
        }

        #region private

        /// <summary>
        /// STAGING and PRODUCTION both resolve to the production URL, and every other environment
        /// gives null. A null base concatenates as an empty string, so the URL builders then return
        /// just the endpoint path. For example, null + REGISTER_ENDPOINT equals REGISTER_ENDPOINT.
        /// </summary>
        private static string getAPIEndpoint()
        {
            string endpoint = null;
            switch (GGApp.Environment)
            {
                case GGEnvironment.UNKNWON:
                    endpoint = null; //There is no endpoint for these environments for this service
                    break;
                case GGEnvironment.STAGING:
                case GGEnvironment.PRODUCTION:
                    endpoint = ABTestServiceConsts.API.PRODUCTION_URL;
                    break;
                default:
                    endpoint = null;
                    break;
            }
            return endpoint;
        }
        private static string getRegisterURL()
        {
            return getAPIEndpoint() + ABTestServiceConsts.API.REGISTER_ENDPOINT;
        }
        private static string getNotifyStatusURL(string i_testKey)
        {
            // The base is prepended before string.Format fills the template's placeholder with the
            // key.
            return string.Format(getAPIEndpoint() + ABTestServiceConsts.API.NOTIFY_STATUS_ENDPOINT, i_testKey);
        }
        private static string getGetTestStatusURL(string i_testKey)
        {
            return string.Format(getAPIEndpoint() + ABTestServiceConsts.API.GET_TEST_ENDPOINT, i_testKey);
        }

        private static void FixRequestPlatform(BaseRequest i_request)
        {
        }

        /// <summary>
        /// Returns null only when there is no HTTP error and the body parses to a non-null
        /// ABTestInstanceData. Every other case returns an ErrorResponse, which sends the call to
        /// its error handler.
        /// </summary>
        private static ErrorResponse checkIfErrorResponse(string i_responseText, HttpError i_httpError, string i_errorPayload)
        {
            ErrorResponse errorResponse = null;

            if (i_httpError != HttpError.NO_ERROR)
            {
                if (string.IsNullOrEmpty(i_errorPayload) == false)
                {
                    try
                    {
                        // A parseable error payload is used as the server sent it, keeping its own
                        // status, code and message.
                        errorResponse = JsonConvert.DeserializeObject<ErrorResponse>(i_errorPayload);
                    }
                    catch (Exception)
                    {
                        // A payload that is not valid JSON is kept verbatim as the message, with
                        // error status and the UNKNWOWN code.
                        errorResponse = new ErrorResponse()
                        {
                            ResponseStatus = ABTestServiceConsts.API.PAYLOAD_KEY__RESPONSE_STATUS__ERROR,
                            ErrorCode = GGRESTConsts.CommonResponseCodes.UNKNWOWN,
                            ErrorMessage = i_errorPayload
                        };
                    }
                }
                else
                {
                    // An HTTP error with no payload gets the generic UNKNOWN reject reason as its
                    // message.
                    errorResponse = new ErrorResponse()
                    {
                        ResponseStatus = ABTestServiceConsts.API.PAYLOAD_KEY__RESPONSE_STATUS__ERROR,
                        ErrorCode = GGRESTConsts.CommonResponseCodes.UNKNWOWN,
                        ErrorMessage = ABTestServiceConsts.TestRejectReason.UNKNOWN
                    };
                }
            }
            else
            {
                if (string.IsNullOrEmpty(i_responseText) == false)
                {
                    // The idea here is to deserialize the json and if the object is null
                    // then construct an ErrorResponse with the correct error code. The response is not valid.
                    ABTestInstanceData o = null;
                    try
                    {
                        // All three calls validate against ABTestInstanceData here, not only
                        // register. Newtonsoft ignores unknown properties by default, so any JSON
                        // object passes. Non-object JSON such as an array throws and is swallowed,
                        // and the literal null parses to null; both become INVALID_JSON.
                        o = JsonConvert.DeserializeObject<ABTestInstanceData>(i_responseText);
                    }
                    catch (Exception)
                    {
                    }
                    if (o == null)
                    {
                        errorResponse = new ErrorResponse()
                        {
                            ResponseStatus = ABTestServiceConsts.API.PAYLOAD_KEY__RESPONSE_STATUS__ERROR,
                            ErrorCode = GGRESTConsts.CommonResponseCodes.UNKNWOWN,
                            ErrorMessage = ABTestServiceConsts.TestRejectReason.INVALID_JSON
                        };
                    }
                    else
                    {
                        // the response is valid
                        errorResponse = null;
                    }
                }
                else
                {
                    // A successful HTTP status with an empty body counts as invalid JSON. For
                    // example, a 200 with no content goes to the error handler.
                    errorResponse = new ErrorResponse()
                    {
                        ResponseStatus = ABTestServiceConsts.API.PAYLOAD_KEY__RESPONSE_STATUS__ERROR,
                        ErrorCode = GGRESTConsts.CommonResponseCodes.UNKNWOWN,
                        ErrorMessage = ABTestServiceConsts.TestRejectReason.INVALID_JSON
                    };
                }
            }

            return errorResponse;
        }

        #endregion
    }
}
