// Stand-in for UnityEngine.Networking.UnityWebRequest and UnityEngine.WWW: real HTTP through HttpClient, but every host
// name is first looked up in hosts.json (next to the engine) and a name that is not there is refused: no call leaves the machine.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace UnityEngine.Networking {
    /// <summary>Host name -> "127.0.0.1:PORT", from hosts.json ({"hosts": {...}}) beside the engine, plus names set in code.</summary>
    public static class HostMap {
        static readonly Dictionary<string, string> overrides = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        static Dictionary<string, string> fromFile;
        static DateTime fileTime;

        /// <summary>The settings file; by default hosts.json beside the engine assembly.</summary>
        public static string FilePath = Path.Combine(Path.GetDirectoryName(typeof(HostMap).Assembly.Location) ?? AppContext.BaseDirectory, "hosts.json");

        /// <summary>Points a host name at an address ("127.0.0.1:PORT") for this process, over the file.</summary>
        public static void Set(string hostName, string address) {
            lock (overrides) overrides[hostName] = address;
        }

        /// <summary>The address for a host name, or null when the name is not listed.</summary>
        public static string Lookup(string hostName) {
            lock (overrides) {
                string address;
                if (overrides.TryGetValue(hostName, out address)) return address;
                if (File.Exists(FilePath)) {
                    DateTime t = File.GetLastWriteTimeUtc(FilePath);
                    if (fromFile == null || t != fileTime) {
                        fileTime = t;
                        fromFile = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                        JObject hosts = JObject.Parse(File.ReadAllText(FilePath))["hosts"] as JObject;
                        if (hosts != null) foreach (JProperty p in hosts.Properties()) fromFile[p.Name] = (string)p.Value;
                    }
                }
                return fromFile != null && fromFile.TryGetValue(hostName, out address) ? address : null;
            }
        }
    }

    internal sealed class HttpCall {
        /// <summary>
        /// With AllowAutoRedirect off, a 3xx answer comes back as the final result, unlike Unity's
        /// UnityWebRequest, which follows up to 32 redirects by default.
        /// </summary>
        static readonly HttpClient client = new HttpClient(new HttpClientHandler { UseProxy = false, AllowAutoRedirect = false }) {
            Timeout = Timeout.InfiniteTimeSpan
        };

        readonly CancellationTokenSource cancel = new CancellationTokenSource();
        readonly int startFrame = Time.frameCount;
        Task task;

        internal long status;
        internal byte[] body;
        internal string error;
        internal readonly Dictionary<string, string> responseHeaders = new Dictionary<string, string>();

        /// <summary>Done once the answer (or the failure) is in, and never in the frame the call was sent.</summary>
        internal bool isDone { get { return task != null && task.IsCompleted && Time.frameCount > startFrame; } }

        static int running;
        static long answered;

        /// <summary>Requests whose answer (or failure) has not come in yet, and the answers come in so far.</summary>
        internal static int Running { get { return Volatile.Read(ref running); } }
        internal static long Answered { get { return Interlocked.Read(ref answered); } }

        internal static HttpCall Start(string method, string url, Dictionary<string, string> headers, byte[] payload, int timeoutSeconds) {
            HttpCall call = new HttpCall();
            Interlocked.Increment(ref running);
            // A timeout of 0 or less becomes 30 seconds here, unlike Unity, where a
            // UnityWebRequest timeout of 0 means no timeout. WWW always passes 0, so its calls
            // also give up after 30 seconds.
            call.task = call.Run(method, url, headers, payload, timeoutSeconds <= 0 ? 30 : timeoutSeconds)
                .ContinueWith(t => {
                    Interlocked.Increment(ref answered);
                    Interlocked.Decrement(ref running);
                }, TaskContinuationOptions.ExecuteSynchronously);

            return call;
        }


        internal void Abort() {
            cancel.Cancel();
            if (error == null && status == 0) error = "Request aborted";
        }

        /// <summary>The URL with its host replaced by the address hosts.json gives (http), or null when the name is not listed.</summary>
        internal static Uri Route(string url, out string refusal) {
            refusal = null;
            Uri uri;
            if (!Uri.TryCreate(url, UriKind.Absolute, out uri) || (uri.Scheme != "http" && uri.Scheme != "https")) {
                refusal = "Malformed URL";
                return null;
            }
            if (uri.IsLoopback) return uri;
            string address = HostMap.Lookup(uri.Host);
            if (address == null) {
                refusal = "Cannot resolve destination host";
                return null;
            }
            return new Uri("http://" + address + uri.PathAndQuery);
        }

        async Task Run(string method, string url, Dictionary<string, string> headers, byte[] payload, int timeoutSeconds) {
            string refusal;
            Uri target = Route(url, out refusal);
            if (target == null) {
                error = refusal;
                Debug.LogWarning("HTTP " + method + " " + url + " refused: " + refusal);
                return;
            }
            cancel.CancelAfter(TimeSpan.FromSeconds(timeoutSeconds));
            try {
                using (HttpRequestMessage request = new HttpRequestMessage(new HttpMethod(method), target)) {
                    string contentType = null;
                    if (headers != null) {
                        foreach (KeyValuePair<string, string> h in headers) {
                            if (h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase)) contentType = h.Value;
                            else request.Headers.TryAddWithoutValidation(h.Key, h.Value);
                        }
                    }
                    if (payload != null) {
                        request.Content = new ByteArrayContent(payload);
                        request.Content.Headers.TryAddWithoutValidation("Content-Type", contentType ?? "application/x-www-form-urlencoded");
                    }
                    using (HttpResponseMessage response = await client.SendAsync(request, cancel.Token).ConfigureAwait(false)) {
                        body = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                        foreach (KeyValuePair<string, IEnumerable<string>> h in response.Headers.Concat(response.Content.Headers)) {
                            responseHeaders[h.Key] = string.Join(", ", h.Value);
                        }
                        status = (long)response.StatusCode;
                        if (status >= 400) error = "HTTP/1.1 " + status + " " + response.ReasonPhrase;
                    }
                }
            } catch (OperationCanceledException) {
                if (error == null) error = "Request timeout";
            } catch (Exception e) {
                error = "Cannot connect to destination host";
                Debug.LogWarning("HTTP " + method + " " + url + " failed: " + e.Message);
            }
        }
    }

    public class DownloadHandler : IDisposable {
        internal byte[] received;

        public byte[] data { get { return received; } }

        public string text { get { return received == null ? "" : Encoding.UTF8.GetString(received); } }

        internal bool isDone;

        public void Dispose() { }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler { }

    public class UploadHandler : IDisposable {
        internal byte[] payload;

        public byte[] data { get { return payload; } }

        public void Dispose() { }
    }

    public sealed class UploadHandlerRaw : UploadHandler {
        public UploadHandlerRaw(byte[] data) { payload = data; }
    }

    public sealed class UnityWebRequestAsyncOperation : AsyncOperation { }

    public class UnityWebRequest : IDisposable {
        public const string kHttpVerbGET = "GET";
        public const string kHttpVerbPOST = "POST";

        readonly Dictionary<string, string> requestHeaders = new Dictionary<string, string>();
        HttpCall call;

        public UnityWebRequest(string url, string method) {
            this.url = url;
            this.method = method;
        }

        public string url { get; set; }
        public string method { get; set; }
        public int timeout { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }

        public static UnityWebRequest Get(string uri) {
            return new UnityWebRequest(uri, kHttpVerbGET) { downloadHandler = new DownloadHandlerBuffer() };
        }

        public void SetRequestHeader(string name, string value) { requestHeaders[name] = value; }

        public UnityWebRequestAsyncOperation SendWebRequest() {
            if (call != null) throw new InvalidOperationException("UnityWebRequest has already been sent; its field cannot be altered");
            call = HttpCall.Start(method, url, requestHeaders, uploadHandler == null ? null : uploadHandler.data, timeout);
            UnityWebRequestAsyncOperation op = new UnityWebRequestAsyncOperation();
            op.doneCheck = () => isDone;
            return op;
        }

        public bool isDone {
            get {
                if (call == null || !call.isDone) return false;
                if (downloadHandler != null && !downloadHandler.isDone) {
                    downloadHandler.received = call.body;
                    downloadHandler.isDone = true;
                }
                return true;
            }
        }

        public long responseCode { get { return call != null && call.isDone ? call.status : 0; } }

        public string error { get { return call != null && call.isDone ? call.error : null; } }

        public bool isNetworkError { get { return call != null && call.isDone && call.error != null && call.status == 0; } }

        public bool isHttpError { get { return call != null && call.isDone && call.status >= 400; } }

        public Dictionary<string, string> GetResponseHeaders() {
            return call != null && call.isDone && call.status != 0 ? new Dictionary<string, string>(call.responseHeaders) : null;
        }

        public void Abort() {
            if (call != null) call.Abort();
        }

        public void Dispose() {
            if (call != null && !call.isDone) call.Abort();
        }
    }
}

namespace UnityEngine {
    /// <summary>The old WWW class: a GET (or a POST when there is a body) that a coroutine can wait on.</summary>
    public class WWW : CustomYieldInstruction, IDisposable {
        readonly Networking.HttpCall call;

        public WWW(string url) : this(url, null, null) { }

        public WWW(string url, byte[] postData) : this(url, postData, null) { }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers) {
            call = Networking.HttpCall.Start(postData == null ? "GET" : "POST", url, headers, postData, 0);
        }

        public bool isDone { get { return call.isDone; } }

        public override bool keepWaiting { get { return !isDone; } }

        public string error {
            get {
                if (!call.isDone) return null;
                if (call.status >= 400) return call.status + " " + ReasonOf(call.error);
                return call.error;
            }
        }

        static string ReasonOf(string error) {
            string[] parts = (error ?? "").Split(new[] { ' ' }, 3);
            return parts.Length == 3 ? parts[2] : "";
        }

        public void Dispose() {
            if (!call.isDone) call.Abort();
        }

        /// <summary>Unity's escaping: form-style (space as '+'), other bytes as %XX.</summary>
        public static string EscapeURL(string s) {
            if (s == null) return null;
            StringBuilder sb = new StringBuilder();
            foreach (byte b in Encoding.UTF8.GetBytes(s)) {
                char c = (char)b;
                if (c >= 'a' && c <= 'z' || c >= 'A' && c <= 'Z' || c >= '0' && c <= '9' || c == '-' || c == '_' || c == '.' || c == '*') sb.Append(c);
                else if (c == ' ') sb.Append('+');
                else sb.Append('%').Append(b.ToString("X2"));
            }
            return sb.ToString();
        }

    }
}
