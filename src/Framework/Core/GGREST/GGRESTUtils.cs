/*
 * Builds the two log lines around a REST call, one for the request and one for its result, each
 * made of bracketed fields in a fixed order.
 */
using System.Text;
using BrataRen.Framework.Http;

namespace BrataRen.Framework.Core
{
    /// <summary>
    /// The log lines written around a REST call of a framework module.
    /// </summary>
    public static class GGRESTUtils
    {
        /// <summary>
        /// For module "Store", method "GET", api "items", url "/items", payload "" and sdk "2" the
        /// result is [Store SDK 2] Calling &lt;GET&gt; "items" [URL: /items] [Payload: ]; a null
        /// argument is appended as nothing.
        /// </summary>
        public static string CreateCallLogString(string i_module, string i_httpMethod, string i_apiName, string i_url, string i_payload, string i_sdkVersion)
        {
            return new StringBuilder()
                .Append('[').Append(i_module).Append(" SDK ").Append(i_sdkVersion).Append("] ")
                .Append("Calling <").Append(i_httpMethod).Append("> \"").Append(i_apiName).Append("\" ")
                .Append("[URL: ").Append(i_url).Append("] ")
                .Append("[Payload: ").Append(i_payload).Append(']')
                .ToString();
        }

        public static string CreateResponseLogString(string i_module, string i_apiName, string i_url, string i_responseText, HttpError i_error, string i_errorPayload)
        {
            StringBuilder sb = new StringBuilder()
                .Append('[').Append(i_module).Append("] ")
                .Append("Response of \"").Append(i_apiName).Append("\" ")
                .Append("[URL: ").Append(i_url).Append("] ");
            // Only HttpError.NO_ERROR logs the response text; any other value logs the error's
            // enum name and the error payload, and the response text is left out.
            if (i_error == HttpError.NO_ERROR) {
                sb.Append("[Response: ").Append(i_responseText).Append(']');
            } else {
                sb.Append("[Error: ").Append(i_error).Append("] [Error payload: ").Append(i_errorPayload).Append(']');
            }
            return sb.ToString();
        }
    }
}
