// Stands in for the game's servers: one HTTP listener on 127.0.0.1 that routes to the analytics collector, A/B, GDPR, receipt and probe stand-ins.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;

namespace CityMerge.Servers
{
    /// <summary>The game's servers in one process: Start(port), Stop(), BaseUrl. Routes by path (and method).</summary>
    public class GameServers : IDisposable
    {
        public const int DefaultPort = 17080;

        public readonly AnalyticsCollector Analytics = new AnalyticsCollector();
        public readonly ABTestServer ABTest = new ABTestServer();
        public readonly GdprServer Gdpr = new GdprServer();
        public readonly ReceiptVerifier Receipts = new ReceiptVerifier();

        private HttpListener listener;
        private Task loop;

        public int Port { get; private set; }
        public string BaseUrl { get { return "http://127.0.0.1:" + Port + "/"; } }
        public bool IsRunning { get { return listener != null && listener.IsListening; } }

        /// <summary>Starts listening on 127.0.0.1:port (0 picks a free port). State kept by the services survives Stop/Start.</summary>
        public GameServers Start(int port = DefaultPort)
        {
            if (IsRunning) {
                throw new InvalidOperationException("Already listening on " + BaseUrl);
            }
            if (port == 0) {
                port = FreePort();
            }
            Port = port;
            listener = new HttpListener();
            listener.Prefixes.Add(BaseUrl);
            listener.Start();
            HttpListener current = listener;
            loop = Task.Run(() => Serve(current));
            return this;
        }

        public void Stop()
        {
            if (listener == null) {
                return;
            }
            HttpListener current = listener;
            listener = null;
            try {
                current.Stop();
                current.Close();
            } catch (ObjectDisposedException) {
            }
            try {
                loop.Wait(2000);
            } catch (AggregateException) {
            }
        }

        public void Dispose()
        {
            Stop();
        }

        /// <summary>The host names listed in hosts.json (beside this assembly), e.g. to point them at another port.</summary>
        public static List<string> HostNames()
        {
            string path = Path.Combine(Path.GetDirectoryName(typeof(GameServers).Assembly.Location) ?? AppContext.BaseDirectory, "hosts.json");
            JsonObject hosts = File.Exists(path) ? ParseObject(File.ReadAllText(path))?["hosts"] as JsonObject : null;
            List<string> names = new List<string>();
            if (hosts != null) {
                foreach (KeyValuePair<string, JsonNode> pair in hosts) {
                    names.Add(pair.Key);
                }
            }
            return names;
        }

        public static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private async Task Serve(HttpListener current)
        {
            while (current.IsListening) {
                HttpListenerContext context;
                try {
                    context = await current.GetContextAsync().ConfigureAwait(false);
                } catch (Exception) {
                    return;
                }
                _ = Task.Run(() => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            Reply reply;
            try {
                string body;
                using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8)) {
                    body = reader.ReadToEnd();
                }
                string path = NormalizePath(context.Request.Url.AbsolutePath);
                reply = Route(context.Request.HttpMethod, path, body);
            } catch (Exception e) {
                reply = Reply.Error(500, 10000, e.Message);
            }
            try {
                byte[] bytes = Encoding.UTF8.GetBytes(reply.Body ?? "");
                context.Response.StatusCode = reply.Status;
                context.Response.ContentType = reply.ContentType;
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.OutputStream.Close();
            } catch (Exception) {
            }
        }

        internal static string NormalizePath(string path)
        {
            while (path.Contains("//")) {
                path = path.Replace("//", "/");
            }
            if (path.Length > 1 && path.EndsWith("/")) {
                path = path.TrimEnd('/');
            }
            return path;
        }

        private Reply Route(string method, string path, string body)
        {
            // connectivity probe (e.g. http://google.com) and the collector's event endpoint share "/"
            if (path == "/") {
                return method == "GET" ? Reply.Text(200, "ok") : Analytics.Receive(body);
            }
            if (path == "/verify" || path.StartsWith("/verify/")) {
                return Receipts.Verify(body);
            }
            if (path.StartsWith("/v2/register") || path.StartsWith("/v2/test/")) {
                return ABTest.Handle(method, path, body);
            }
            if (path.StartsWith("/v2/")) {
                return Gdpr.Handle(method, path, body);
            }
            return Reply.Error(404, 10001, "No endpoint " + method + " " + path);
        }

        internal static JsonObject ParseObject(string body)
        {
            if (string.IsNullOrWhiteSpace(body)) {
                return null;
            }
            try {
                return JsonNode.Parse(body) as JsonObject;
            } catch (Exception) {
                return null;
            }
        }

        internal static string Str(JsonObject o, string key)
        {
            JsonNode n = o == null ? null : o[key];
            if (n == null) {
                return null;
            }
            return n is JsonValue ? n.ToString() : n.ToJsonString();
        }
    }

    /// <summary>One HTTP answer.</summary>
    public class Reply
    {
        public int Status;
        public string Body;
        public string ContentType = "application/json";

        public static Reply Json(int status, JsonNode body)
        {
            return new Reply { Status = status, Body = body.ToJsonString() };
        }

        public static Reply Ok(JsonObject body)
        {
            body["status"] = "ok";
            return Json(200, body);
        }

        public static Reply Error(int status, int code, string message)
        {
            return Json(status, new JsonObject { ["status"] = "error", ["errorCode"] = code, ["errorMessage"] = message });
        }

        public static Reply Text(int status, string text)
        {
            return new Reply { Status = status, Body = text, ContentType = "text/plain" };
        }
    }
}
