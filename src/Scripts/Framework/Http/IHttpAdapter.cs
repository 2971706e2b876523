using System.Collections.Generic;

namespace BrataRen.Framework.Http
{
    public delegate void HttpResponseHandler(string i_responseAsText , HttpError i_error , byte[] i_responseAsBytes ,
            string i_errorPayload = null, Dictionary<string, string> i_responseHTTPHeader = null);

    public enum HttpError
    {
        NO_ERROR,

        Client,

        Timeout,
    }

    /// <summary>
    /// Abstract Http Service Adapter to be bound to implementation packages and other GG packages
    /// </summary>
    public interface IHttpAdapter
    {
        void Get(string i_url, HttpResponseHandler i_callback, bool i_onlyBytes = false,
                 bool i_includeHTTPHeader = false);
        void Post(string i_url, byte[] i_payload, HttpResponseHandler i_callback,
                  bool i_includeHTTPHeader = false, Dictionary<string, string> i_headers = null);
    }
}
