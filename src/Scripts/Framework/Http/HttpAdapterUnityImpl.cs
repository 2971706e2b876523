/*
 * Sends GET and POST requests as coroutines started through the given ICoroutineController. In
 * send, each request is polled every frame until it finishes or the timeout passes. send then
 * gathers body text, bytes and, when asked, headers, and maps the outcome to an HttpError. Finally
 * it disposes the request and calls the handler once.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using BrataRen.Framework.CoroutineController;
using UnityEngine.Networking;

namespace BrataRen.Framework.Http
{
    /// <summary>
    /// IHttpAdapter over UnityWebRequest. A response with an HTTP error status gives HttpError.Client with the body as
    /// error payload; no answer within the timeout (wall-clock seconds) gives HttpError.Timeout.
    /// </summary>
    public class HttpAdapterUnityImpl : IHttpAdapter
    {
        private readonly ICoroutineController coroutineController;
        private readonly float timeoutSeconds;

        public HttpAdapterUnityImpl(ICoroutineController i_coroutineController, float i_timeoutSeconds)
        {
            coroutineController = i_coroutineController;
            timeoutSeconds = i_timeoutSeconds;
        }

        public void Get(string i_url, HttpResponseHandler i_callback, bool i_onlyBytes = false, bool i_includeHTTPHeader = false)
        {
            UnityWebRequest request = UnityWebRequest.Get(i_url);
            // Get returns once the coroutine is started; the handler is called from send when the
            // request ends.
            coroutineController.Start(send(request, i_callback, i_onlyBytes, i_includeHTTPHeader));
        }

        public void Post(string i_url, byte[] i_payload, HttpResponseHandler i_callback, bool i_includeHTTPHeader = false, Dictionary<string, string> i_headers = null)
        {
            UnityWebRequest request = new UnityWebRequest(i_url, UnityWebRequest.kHttpVerbPOST);
            // A null payload is sent as an empty body.
            request.uploadHandler = new UploadHandlerRaw(i_payload ?? new byte[0]);
            request.downloadHandler = new DownloadHandlerBuffer();
            // Content-Type is set before the caller's headers, so those are applied after it.
            request.SetRequestHeader("Content-Type", "application/json");
            if (i_headers != null) {
                foreach (KeyValuePair<string, string> header in i_headers) {
                    request.SetRequestHeader(header.Key, header.Value);
                }
            }
            coroutineController.Start(send(request, i_callback, false, i_includeHTTPHeader));
        }

        private IEnumerator send(UnityWebRequest i_request, HttpResponseHandler i_callback, bool i_onlyBytes, bool i_includeHTTPHeader)
        {
            Stopwatch clock = Stopwatch.StartNew();
            bool timedOut = false;
            UnityWebRequestAsyncOperation operation = i_request.SendWebRequest();
            while (!operation.isDone) {
                // Checked only when the coroutine resumes, about once a frame, and only when
                // elapsed time is strictly greater. With a 10-second timeout, a request still open
                // at 10.4 s is aborted and reported as Timeout.
                if (clock.Elapsed.TotalSeconds > timeoutSeconds) {
                    timedOut = true;
                    i_request.Abort();
                    break;
                }
                yield return null;
            }

            // Read before Dispose; with i_onlyBytes the text stays null while the bytes are still
            // returned.
            byte[] bytes = i_request.downloadHandler != null ? i_request.downloadHandler.data : null;
            string text = i_request.downloadHandler != null && !i_onlyBytes ? i_request.downloadHandler.text : null;
            Dictionary<string, string> headers = i_includeHTTPHeader ? i_request.GetResponseHeaders() : null;
            HttpError error = HttpError.NO_ERROR;
            string errorPayload = null;
            // A timeout drops any partial text and bytes; headers, when asked for, are still
            // passed on.
            if (timedOut) {
                error = HttpError.Timeout;
                text = null;
                bytes = null;
            } else if (i_request.isNetworkError) {
                error = HttpError.Client;
            } else if (i_request.isHttpError) {
                error = HttpError.Client;
                errorPayload = i_request.downloadHandler != null ? i_request.downloadHandler.text : null;
            }
            // Disposed before the handler runs, so the handler gets only the values read above,
            // never the request.
            i_request.Dispose();

            if (i_callback != null) {
                i_callback(text, error, bytes, errorPayload, headers);
            }
        }
    }
}
