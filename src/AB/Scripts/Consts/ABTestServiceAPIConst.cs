/*
 * Request and response payloads exchanged with the A/B test HTTP API, mapped to JSON through
 * Newtonsoft attributes. Each request subclass adds its own fields on top of the app, version,
 * platform and user identity held in BaseRequest, whose parameterized constructor also stamps a
 * new GUID key and an epoch timestamp. Fields marked JsonIgnore stay on the client and are left
 * out of serialized bodies. Responses share a status field ("ok" or "error") and get their own
 * client-side key and timestamp when constructed; ErrorResponse adds an error code and message.
 */
using System;
using BrataRen.Framework.Core;
using Newtonsoft.Json;

namespace BrataRen.Framework.Services.ABTest
{
    #region REQ

    internal abstract class BaseRequest
    {
        [JsonProperty(PropertyName = "appId")]
        public string AppID;

        [JsonProperty(PropertyName = "appVersion")]
        public string AppVersion;

        [JsonProperty(PropertyName = "platform")]
        public string Platform;

        [JsonProperty(PropertyName = "userId")]
        public string UserID;

        [JsonIgnore]
        public string RequestKey;

        [JsonIgnore]
        public long RequestTimestamp;

        /// <summary>
        /// Leaves RequestKey null and RequestTimestamp 0; only the parameterized constructor stamps
        /// them.
        /// </summary>
        protected BaseRequest() { }

        protected BaseRequest(string i_appID, string i_appVersion, string i_platform, string i_userID)
        {
            AppID = i_appID;
            AppVersion = i_appVersion;
            Platform = i_platform;
            UserID = i_userID;

            // Never serialized; each request built through this constructor gets a distinct GUID,
            // so two otherwise identical requests can still be told apart.
            RequestKey = Guid.NewGuid().ToString();
            RequestTimestamp = TimeUtils.GetEpochTimestamp();
        }
    }

    internal class RegisterRequest : BaseRequest
    {
        [JsonProperty(PropertyName = "type")]
        public string UserType;

        private RegisterRequest() { }

        public RegisterRequest(string i_appID, string i_appVersion, string i_platform, string i_userID, string i_userType)
            : base(i_appID, i_appVersion, i_platform, i_userID)
        {
            UserType = i_userType;
        }
    }

    internal class GetTestStatusRequest : BaseRequest
    {
        /// <summary>
        /// Not part of the JSON body; for this request only the four BaseRequest identity fields
        /// are serialized.
        /// </summary>
        [JsonIgnore]
        public string TestKey;
        protected GetTestStatusRequest() { }

        public GetTestStatusRequest(string i_appID, string i_appVersion, string i_platform, string i_userID, string i_testKey)
            : base(i_appID, i_appVersion, i_platform, i_userID)
        {
            TestKey = i_testKey;
        }
    }

    internal class NotifyStatusRequest : BaseRequest
    {
        /// <summary>
        /// Kept out of the body as well, so the serialized payload holds identity,
        /// testInstanceStatus and reason.
        /// </summary>
        [JsonIgnore]
        public string TestKey;

        [JsonProperty(PropertyName = "testInstanceStatus")]
        public string TestInstanceStatus; // <ASSIGNED|ACCEPTED|REJECTED>
        [JsonProperty(PropertyName = "reason")]
        public string Reason; // For test instance rejection, value <nullable>

        public NotifyStatusRequest(string i_appID, string i_appVersion, string i_platform, string i_userID, string i_testKey, string i_testInstanceStatus, string i_reason)
            : base(i_appID, i_appVersion, i_platform, i_userID)
        {
            TestKey = i_testKey;
            TestInstanceStatus = i_testInstanceStatus;
            Reason = i_reason;
        }
    }
    #endregion

    #region RES

    internal abstract class BaseResponse
    {
        [JsonProperty(PropertyName = "status")]
        public string ResponseStatus;// <ok|error>;

        [JsonIgnore]
        public string ResponseKey;
        [JsonIgnore]
        public long ResponseTimestamp;

        /// <summary>
        /// Runs for every response object, including ones Newtonsoft creates through the public
        /// parameterless subclass constructors while deserializing. The key and timestamp therefore
        /// record when the client built the object, not anything sent by the server.
        /// </summary>
        protected BaseResponse()
        {
            ResponseKey = Guid.NewGuid().ToString();
            ResponseTimestamp = TimeUtils.GetEpochTimestamp();
        }
    }

    internal class RegisterResponse : BaseResponse
    {
        /// <summary>
        /// No JsonProperty attribute, so Newtonsoft maps this field by its member name TestData.
        /// </summary>
        public ABTestInstanceData TestData;
        public RegisterResponse() { }
        public RegisterResponse(ABTestInstanceData i_testData)
        {
            TestData = i_testData;
        }

    }
    internal class GetTestStatusResponse : BaseResponse
    {
        [JsonProperty(PropertyName = "testStatus")]
        public string TestStatus; // <DRAFT|PUBLISHED|STOPPED|COMPLETED|LIMIT_REACHED|EXPIRED|ABORTED|USERS_RELEASED>

        public GetTestStatusResponse() { }
    }

    internal class NotifyStatusResponse : BaseResponse
    {
        [JsonProperty(PropertyName = "testKey")]
        public string TestKey;

        [JsonProperty(PropertyName = "testInstanceStatus")]
        public string TestInstanceStatus; // <ACCEPTED|REJECTED>

        public NotifyStatusResponse() { }
    }

    internal class ErrorResponse : BaseResponse
    {
        /// <summary>
        /// Integer code; ABTestServiceConsts.ClientErrorCodes defines values 900 to 906 of the same
        /// type.
        /// </summary>
        [JsonProperty(PropertyName = "errorCode")]
        public int ErrorCode;

        [JsonProperty(PropertyName = "errorMessage")]
        public string ErrorMessage;

        public ErrorResponse() { }
    }

    #endregion
}
