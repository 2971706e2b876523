using Newtonsoft.Json;

namespace BrataRen.Framework.Core
{
    /// <summary>
    /// Body common to every framework REST response: {"status": "ok"|"error"}.
    /// </summary>
    public class GGRESTBaseResponse
    {
        [JsonProperty(PropertyName = GGRESTConsts.PAYLOAD_KEY__RESPONSE_STATUS)]
        public string ResponseStatus;
    }

    /// <summary>
    /// Error body: {"status": "error", "errorCode": int, "errorMessage": string}.
    /// </summary>
    public class GGRESTErrorResponse : GGRESTBaseResponse
    {
        [JsonProperty(PropertyName = "errorCode")]
        public int ErrorCode;

        [JsonProperty(PropertyName = "errorMessage")]
        public string ErrorMessage;
    }
}
