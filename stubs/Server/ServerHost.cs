// Stand-in for the game's servers: the host (Kestrel on 127.0.0.1), the routing table and the live-events socket.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

namespace GameServer
{
    /// <summary>
    /// One running server. Requests that carry X-Original-Url are routed by that URL's host and
    /// path, others by their own path. What clients change is kept in memory (Store).
    /// </summary>
    public class ServerHost : IDisposable
    {
        /// <summary>Billing (TPay, store verification) answers paid only after a test sets this.</summary>
        public static bool BillingPaid = false;

        public const string SettingsHost = "settings-server.example";

        public string BaseUrl { get; private set; }
        public int Port { get; private set; }
        public Store Data { get; private set; }
        /// <summary>When set (the Exe sets it), every request is written to the console with its answer's status.</summary>
        public bool LogRequests;
        /// <summary>A test's own call: requests whose path holds FailPath answer FailStatus, or are dropped unanswered while it is 0.</summary>
        public string FailPath;
        public int FailStatus;

        WebApplication app;
        readonly Router router = new Router();
        readonly ConcurrentDictionary<WebSocket, HashSet<string>> sockets = new ConcurrentDictionary<WebSocket, HashSet<string>>();

        public static ServerHost Start(int port, string dataDir)
        {
            ServerHost host = new ServerHost();
            host.Data = new Store(dataDir);
            Routes.Register(host.router, host);

            // An empty builder: no configuration files or their watchers, no logging.
            WebApplicationBuilder builder = WebApplication.CreateEmptyBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
            builder.Services.Configure<Microsoft.Extensions.Hosting.HostOptions>(o => o.ShutdownTimeout = TimeSpan.FromSeconds(2));
            builder.WebHost.UseKestrelCore().ConfigureKestrel(o => o.Listen(IPAddress.Loopback, port));
            host.app = builder.Build();
            host.app.UseWebSockets();
            host.app.Run(host.Handle);
            host.app.StartAsync().GetAwaiter().GetResult();

            string address = host.app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
            host.Port = new Uri(address).Port;
            host.BaseUrl = "http://127.0.0.1:" + host.Port;
            return host;
        }

        public void Dispose()
        {
            // A socket whose request is ending may already be torn down by the host (disposed, its context gone).
            foreach (WebSocket ws in sockets.Keys)
                try { ws.Abort(); } catch (Exception) { }
            app.StopAsync().GetAwaiter().GetResult();
            ((IDisposable)app).Dispose();
        }

        public void Wait()
        {
            Microsoft.Extensions.Hosting.HostingAbstractionsHostExtensions.WaitForShutdown(app);
        }

        async Task Handle(HttpContext http)
        {
            if (http.Request.Path == "/live" && http.WebSockets.IsWebSocketRequest)
            {
                await Live(await http.WebSockets.AcceptWebSocketAsync());
                return;
            }

            Request req = new Request();
            req.Method = http.Request.Method.ToUpperInvariant();
            string original = http.Request.Headers["X-Original-Url"];
            Uri uri;
            if (!string.IsNullOrEmpty(original) && Uri.TryCreate(original, UriKind.Absolute, out uri))
            {
                req.Host = uri.Host.ToLowerInvariant();
                req.Path = Uri.UnescapeDataString(uri.AbsolutePath);
                req.Query = ParseQuery(uri.Query);
            }
            else
            {
                req.Host = null;
                req.Path = Uri.UnescapeDataString(http.Request.Path.Value ?? "/");
                req.Query = ParseQuery(http.Request.QueryString.Value);
            }
            req.Token = http.Request.Headers["x-access-token"];
            using (StreamReader reader = new StreamReader(http.Request.Body, Encoding.UTF8))
                req.Text = await reader.ReadToEndAsync();
            try { req.Body = string.IsNullOrWhiteSpace(req.Text) ? null : JsonNode.Parse(req.Text); }
            catch (Exception) { req.Body = null; }

            Reply reply;
            if (FailPath != null && req.Path.Contains(FailPath))
            {
                if (FailStatus == 0) { http.Abort(); return; }
                reply = Reply.Text(FailStatus, "Failed by the test");
            }
            else try { lock (Data) reply = router.Dispatch(req); }
            catch (Exception e) { reply = Reply.Text(500, "Server error: " + e.Message); }

            if (LogRequests)
                Console.WriteLine(req.Method + " " + (req.Host ?? "") + req.Path + " -> " + reply.Status + (reply.Status >= 400 && req.Text != "" ? " (sent " + req.Text + ")" : ""));
            http.Response.StatusCode = reply.Status;
            http.Response.ContentType = reply.ContentType;
            await http.Response.Body.WriteAsync(reply.Body, 0, reply.Body.Length);
        }

        static Dictionary<string, string> ParseQuery(string query)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            if (string.IsNullOrEmpty(query))
                return result;
            foreach (string pair in query.TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = pair.IndexOf('=');
                string key = Uri.UnescapeDataString(eq < 0 ? pair : pair.Substring(0, eq));
                result[key] = eq < 0 ? "" : Uri.UnescapeDataString(pair.Substring(eq + 1).Replace('+', ' '));
            }
            return result;
        }

        // ---- live events ----

        async Task Live(WebSocket ws)
        {
            HashSet<string> rooms = new HashSet<string>();
            sockets[ws] = rooms;
            byte[] buffer = new byte[16384];
            try
            {
                while (ws.State == WebSocketState.Open)
                {
                    StringBuilder text = new StringBuilder();
                    WebSocketReceiveResult result;
                    do
                    {
                        result = await ws.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                        if (result.MessageType == WebSocketMessageType.Close)
                        {
                            await ws.CloseAsync(WebSocketCloseStatus.NormalClosure, "bye", CancellationToken.None);
                            return;
                        }
                        text.Append(Encoding.UTF8.GetString(buffer, 0, result.Count));
                    } while (!result.EndOfMessage);

                    JsonObject message;
                    try { message = JsonNode.Parse(text.ToString()) as JsonObject; }
                    catch (Exception) { continue; }
                    if (message == null)
                        continue;
                    lock (rooms)
                    {
                        if (message["subscribe"] != null)
                            rooms.Add(message["subscribe"].ToString());
                        if (message["unsubscribe"] != null)
                            rooms.Remove(message["unsubscribe"].ToString());
                    }
                }
            }
            catch (Exception) { }
            finally
            {
                HashSet<string> gone;
                sockets.TryRemove(ws, out gone);
            }
        }

        /// <summary>Sends {"event","room","data"} to every socket subscribed to the room; returns how many.</summary>
        public int Push(string eventName, string room, JsonNode data)
        {
            JsonObject message = new JsonObject { ["event"] = eventName, ["room"] = room, ["data"] = data == null ? null : data.DeepClone() };
            byte[] bytes = Encoding.UTF8.GetBytes(message.ToJsonString());
            int delivered = 0;
            foreach (KeyValuePair<WebSocket, HashSet<string>> pair in sockets)
            {
                bool subscribed;
                lock (pair.Value)
                    subscribed = pair.Value.Contains(room);
                if (!subscribed || pair.Key.State != WebSocketState.Open)
                    continue;
                try
                {
                    lock (pair.Key)
                        pair.Key.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, CancellationToken.None).GetAwaiter().GetResult();
                    delivered++;
                }
                catch (Exception) { }
            }
            return delivered;
        }
    }

    /// <summary>One request as the handlers see it: the original host and path, query, body and route values.</summary>
    public class Request
    {
        public string Method;
        public string Host;
        public string Path;
        public Dictionary<string, string> Query;
        public string Token;
        public string Text;
        public JsonNode Body;
        public Dictionary<string, string> Args = new Dictionary<string, string>();

        public string this[string name] { get { string v; return Args.TryGetValue(name, out v) ? v : null; } }

        public string BodyString(string name)
        {
            JsonObject o = Body as JsonObject;
            return o == null || o[name] == null ? null : (o[name] is JsonValue ? o[name].GetValue<object>().ToString() : o[name].ToJsonString());
        }
    }

    public class Reply
    {
        public int Status = 200;
        public string ContentType = "application/json; charset=utf-8";
        public byte[] Body = new byte[0];

        // Letters outside ASCII (Arabic, accents) are written as they are.
        static readonly System.Text.Json.JsonSerializerOptions Plain = new System.Text.Json.JsonSerializerOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        public static Reply Json(JsonNode node, int status = 200)
        {
            return new Reply { Status = status, Body = Encoding.UTF8.GetBytes(node == null ? "null" : node.ToJsonString(Plain)) };
        }

        public static Reply Text(int status, string text)
        {
            return new Reply { Status = status, ContentType = "text/plain; charset=utf-8", Body = Encoding.UTF8.GetBytes(text) };
        }

        public static Reply Html(string html)
        {
            return new Reply { ContentType = "text/html; charset=utf-8", Body = Encoding.UTF8.GetBytes(html) };
        }

        // A 1x1 transparent PNG.
        static readonly byte[] BlankPng = Convert.FromBase64String(
            "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAAC0lEQVR4nGNgAAIAAAUAAXpeqz8AAAAASUVORK5CYII=");

        public static Reply Png()
        {
            return new Reply { ContentType = "image/png", Body = BlankPng };
        }
    }

    /// <summary>
    /// The routing table: "METHOD /a/{x}/b" patterns tried in the order added. Literal segments
    /// match without regard to case; a path's empty segments (double slashes) are dropped.
    /// </summary>
    public class Router
    {
        class Route { public string Method; public string[] Parts; public Func<Request, Reply> Handler; }
        readonly List<Route> routes = new List<Route>();

        public void Add(string method, string pattern, Func<Request, Reply> handler)
        {
            routes.Add(new Route { Method = method, Parts = Split(pattern), Handler = handler });
        }

        static string[] Split(string path)
        {
            return path.Split('/', StringSplitOptions.RemoveEmptyEntries);
        }

        public Reply Dispatch(Request req)
        {
            string path = req.Path;
            // Fixed hosts named by the scripts get their own prefix.
            if (req.Host == ServerHost.SettingsHost)
                path = "/settings" + path;
            else if (req.Host != null && req.Host.StartsWith("social-feed."))
                path = "/social" + path;
            string[] parts = Split(path);
            // "tpay_subscriptionsAddSubscriptionContractRequest": a base without its trailing slash.
            if (parts.Length > 0 && parts[0].StartsWith("tpay_") && !Routes.TpayBases.Contains(parts[0]))
            {
                string bases = Routes.TpayBases.FirstOrDefault(b => parts[0].StartsWith(b));
                if (bases != null)
                    parts = new[] { bases, parts[0].Substring(bases.Length) }.Concat(parts.Skip(1)).ToArray();
            }

            foreach (Route route in routes)
            {
                if (route.Method != req.Method || route.Parts.Length != parts.Length)
                    continue;
                Dictionary<string, string> args = new Dictionary<string, string>();
                bool ok = true;
                for (int i = 0; i < parts.Length && ok; i++)
                {
                    string p = route.Parts[i];
                    if (p.StartsWith("{"))
                        args[p.Trim('{', '}')] = parts[i];
                    else
                        ok = string.Equals(p, parts[i], StringComparison.OrdinalIgnoreCase);
                }
                if (!ok)
                    continue;
                req.Args = args;
                return route.Handler(req);
            }

            // Images: any image path, on any host.
            string lower = path.ToLowerInvariant();
            // Every request that looks like an image gets the same blank 1x1 picture here,
            // whatever file was asked for, while the real image hosts (Amazon S3, the Facebook
            // CDN) send the stored image itself and answer 404 when it does not exist.
            if (req.Method == "GET" && (lower.EndsWith(".png") || lower.EndsWith(".jpg") || lower.EndsWith(".jpeg")
                || lower.EndsWith(".gif") || lower.EndsWith(".webp") || lower.Contains("/picture") || lower.StartsWith("/img/")
                || (req.Host != null && (req.Host.StartsWith("media.") || req.Host.Contains("amazonaws") || req.Host.Contains("fbcdn")))))
                return Reply.Png();
            // Any other page of an outside host (help desk, terms, store): a plain page.
            if (req.Method == "GET" && req.Host != null && req.Host != "127.0.0.1" && req.Host != "localhost")
                return Reply.Html("<html><head><title>" + req.Host + "</title></head><body><h1>" + req.Host + "</h1><p>" +
                    WebUtility.HtmlEncode(req.Path) + "</p></body></html>");
            return Reply.Text(404, "Not found: " + req.Method + " " + path);
        }
    }
}
