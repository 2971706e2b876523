/*
 * Defines the JSON bodies the GDPR adapter posts and the shapes it reads back. Every request
 * carries the app, platform, SDK, user and language fields of the shared base, and the subclasses
 * add only what their call needs, such as locale, email or verification code. RequestParameter
 * builds the query string for status posts, and GetUserDataRESTResponse adds the user data map to
 * the base reply.
 */
using System.Collections.Generic;
using BrataRen.Framework.Core;
using Newtonsoft.Json;

namespace BrataRen.Framework.Services.DataPolicy
{
    /// <summary>Body common to the GDPR REST calls; Header holds extra HTTP headers (the signature is added by the adapter).</summary>
    internal abstract class GDPRBaseRESTRequest
    {
        /// <summary>
        /// These property names are the JSON keys on the wire; a C# field can be renamed without
        /// changing the body, but changing a name here changes what the service receives.
        /// </summary>
        [JsonProperty(PropertyName = "appId")]
        public string AppID;
        [JsonProperty(PropertyName = "appVersion")]
        public string AppVersion;
        [JsonProperty(PropertyName = "platform")]
        public string Platform;
        [JsonProperty(PropertyName = "sdkVersion")]
        public string SDKVersion;
        [JsonProperty(PropertyName = "userId")]
        public string UserID;
        [JsonProperty(PropertyName = "language")]
        public string Language;
        /// <summary>
        /// JsonIgnore keeps this out of the body; the adapter copies these entries into the HTTP
        /// headers and adds its signature to them.
        /// </summary>
        [JsonIgnore]
        public Dictionary<string, string> Header;
    }

    /// <summary>
    /// Requests without extra fields still need their own type, because each adapter method takes
    /// one specific request type.
    /// </summary>
    internal class AcceptToSRESTRequest : GDPRBaseRESTRequest { }

    internal class AcceptConsentRESTRequest : GDPRBaseRESTRequest
    {
        [JsonProperty(PropertyName = "locale")]
        public string Locale;
    }

    internal class DenyConsentRESTRequest : GDPRBaseRESTRequest
    {
        [JsonProperty(PropertyName = "locale")]
        public string Locale;
    }

    internal class ShowPersonalDataRequestRESTRequest : GDPRBaseRESTRequest
    {
        [JsonProperty(PropertyName = "email")]
        public string Email;
    }

    internal class VerifyEmailForShowPersonalDataRESTRequest : GDPRBaseRESTRequest
    {
        [JsonProperty(PropertyName = "email")]
        public string Email;
        [JsonProperty(PropertyName = "code")]
        public string EmailVerificationCode;
    }

    internal class DeletePersonalDataRequestRESTRequest : GDPRBaseRESTRequest { }

    internal class GetUserDataRESTRequest : GDPRBaseRESTRequest { }

    internal class GetTextRESTRequest : GDPRBaseRESTRequest { }

    internal class GetLanguageContentRESTRequest : GDPRBaseRESTRequest { }

    /// <summary>Query parameters of a status post.</summary>
    internal class RequestParameter
    {
        public readonly Dictionary<string, string> Values = new Dictionary<string, string>();

        /// <summary>
        /// Adding a key again replaces its value; the method returns this so that calls can be
        /// chained.
        /// </summary>
        public RequestParameter Add(string i_key, string i_value)
        {
            Values[i_key] = i_value;
            return this;
        }

        /// <summary>
        /// Escapes keys and values with Uri.EscapeDataString, so Add("a b", "x&amp;y") gives
        /// "a%20b=x%26y". A null value becomes an empty one, and no parameters give an empty
        /// string.
        /// </summary>
        public string ToQueryString()
        {
            List<string> pairs = new List<string>();
            foreach (KeyValuePair<string, string> pair in Values) {
                pairs.Add(System.Uri.EscapeDataString(pair.Key) + "=" + System.Uri.EscapeDataString(pair.Value ?? ""));
            }
            return string.Join("&", pairs.ToArray());
        }
    }

    /// <summary>Answer of /get-user-data: userdata {email, emailIsVerified, ...}.</summary>
    internal class GetUserDataRESTResponse : GGRESTBaseResponse
    {
        [JsonProperty(PropertyName = "userdata")]
        public Dictionary<string, object> userdata;
    }
}
