/*
 * Stands in for the real A/B test adapter without any network traffic. Each call serializes its
 * request, builds a URL under a fixed mock base and logs it in the mock log colour. It then
 * invokes the error handler with a blank ErrorResponse and a null payload. No success handler is
 * ever called, so every call fails.
 */
using BrataRen.Framework.Core.App;
using BrataRen.Framework.Logger;
using Newtonsoft.Json;

namespace BrataRen.Framework.Services.ABTest
{
    internal class MockABTestAPIAdapter : IABTestAPIAdapter
    {
        readonly LogWriter logger = GGLogger.GetLogWriter(typeof(MockABTestAPIAdapter));

        public MockABTestAPIAdapter()
        {
        }

        public void Register(RegisterRequest i_request, ABTestServiceConsts.InternalRegisterSuccessHandler i_successHandler, ABTestServiceConsts.InternalRegisterErrorHandler i_errorHandler)
        {
            string reqAsJSON = JsonConvert.SerializeObject(i_request);
            byte[] data = string.IsNullOrEmpty(reqAsJSON) == false ? System.Text.Encoding.UTF8.GetBytes(reqAsJSON) : null; // JSON string encoded in UTF-8
            string compiledEndpoint = getRegisterURL();

            logger.Log(LogLevel.Custom, "[MOCK] Calling ABTest service <POST> \"register\" " +
                                        "\n\t-Endpoint: " + compiledEndpoint +
                                        "\n\t-Data: " + reqAsJSON,
                                        GGLogger.DEFAULT_MOCK_LOG_COLOR);

            // The handler runs synchronously, before Register returns; the ErrorResponse holds
            // only its default field values and the payload argument is null.
            i_errorHandler(new ErrorResponse(), null);
        }

        public void NotifyStatus(NotifyStatusRequest i_request, ABTestServiceConsts.InternalNotifyStatusSuccessHandler i_successHandler, ABTestServiceConsts.InternalNotifyStatusErrorHandler i_errorHandler)
        {
            string reqAsJSON = JsonConvert.SerializeObject(i_request);
            byte[] data = string.IsNullOrEmpty(reqAsJSON) == false ? System.Text.Encoding.UTF8.GetBytes(reqAsJSON) : null; // JSON string encoded in UTF-8
            // There is no platform step here, and the key is formatted into the same endpoint
            // template as the real adapter, so the URLs differ only in their base.
            string compiledEndpoint = getNotifyStatusURL(i_request.TestKey);

            logger.Log(LogLevel.Custom, "[MOCK] Calling ABTest service <POST> \"notify-status\" " +
                                        "\n\t-Endpoint: " + compiledEndpoint +
                                        "\n\t-Data: " + reqAsJSON,
                                        GGLogger.DEFAULT_MOCK_LOG_COLOR);

            i_errorHandler(new ErrorResponse(), null);
        }

        public void GetTestStatus(GetTestStatusRequest i_request, ABTestServiceConsts.InternalGetTestStatusSuccessHandler i_successHandler, ABTestServiceConsts.InternalGetTestStatusErrorHandler i_errorHandler)
        {
            string compiledEndpoint = getGetTestStatusURL(i_request.TestKey);
            string reqAsJSON = JsonConvert.SerializeObject(i_request);

            // Only the endpoint is logged for this GET, with no request data.
            logger.Log(LogLevel.Custom, "[MOCK] Calling ABTest service <GET> \"get-test-status\" " +
                                        "\n\t-Endpoint: " + compiledEndpoint,
                                        GGLogger.DEFAULT_MOCK_LOG_COLOR);

            i_errorHandler(new ErrorResponse(), null);
        }

        #region private

        /// <summary>
        /// Returns the same base in every environment, so URLs are built even where the real
        /// adapter's base would be null.
        /// </summary>
        private static string getAPIEndpoint()
        {
            return "mock://ab_service_mock";
        }
        private static string getRegisterURL()
        {
            return getAPIEndpoint() + ABTestServiceConsts.API.REGISTER_ENDPOINT;
        }
        private static string getNotifyStatusURL(string i_testKey)
        {
            return string.Format(getAPIEndpoint() + ABTestServiceConsts.API.NOTIFY_STATUS_ENDPOINT, i_testKey);
        }
        private static string getGetTestStatusURL(string i_testKey)
        {
            return string.Format(getAPIEndpoint() + ABTestServiceConsts.API.GET_TEST_ENDPOINT, i_testKey);
        }

        #endregion
    }
}
