// Stands in for the app's backend on 127.0.0.1: the main, v2, bank and chat HTTP APIs, the lesson socket and the device-lookup socket.
using System.Collections.Specialized;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Web;

namespace Server
{
    /// <summary>
    /// One HTTP request as the app sends it: Basic requests carry a form, Bearer requests JSON.
    /// </summary>
    class Req
    {
        public string Method;
        public string Path;
        public NameValueCollection Query;
        public NameValueCollection Form = new NameValueCollection();
        public JsonNode Json;
        public string Scheme;
        public string Token;
        public string Host;
        public string Client;
        public int Length;

        public string Arg(string key)
        {
            return Form[key] ?? (Json is JsonObject o && o[key] != null ? Plain(o[key]) : null) ?? Query[key];
        }

        public int Int(string key, int fallback = 0)
        {
            return int.TryParse(Arg(key), out var v) ? v : double.TryParse(Arg(key), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var d) ? (int)d : fallback;
        }

        public double Num(string key, double fallback = 0)
        {
            // The app formats floats with its current culture, so a decimal comma is accepted too.
            var s = Arg(key)?.Replace(',', '.');
            return double.TryParse(s, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var v) ? v : fallback;
        }

        public bool Bool(string key)
        {
            var s = Arg(key)?.ToLowerInvariant();
            return s == "1" || s == "true";
        }

        public string BaseUrl => $"http://{Host}/";

        static string Plain(JsonNode n) => n is JsonValue v && v.TryGetValue<string>(out var s) ? s : n.ToJsonString();
    }

    class Reply
    {
        public int Status = 200;
        public string ContentType = "application/json; charset=utf-8";
        public byte[] Bytes;

        public static readonly JsonSerializerOptions Options = new JsonSerializerOptions { IncludeFields = true, Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        public static Reply Json(object value, int status = 200)
        {
            return new Reply { Status = status, Bytes = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(value, Options)) };
        }

        /// <summary>The main API's reply shape: {"payload": {key: value, ...}}.</summary>
        public static Reply Payload(params (string key, object value)[] items)
        {
            var payload = new Dictionary<string, object>();
            foreach (var (key, value) in items)
                payload[key] = value;
            return Json(new { payload });
        }

        public static Reply Results(object value) => Payload(("results", value));

        /// <summary>The main API's error shape, read by ApiHelper as PayloadBase.error.</summary>
        public static Reply Error(string error, int status = 400) => Json(new { error }, status);

        /// <summary>The v2 and bank error shape; "Unauthorized" on a Bearer request makes the app renew its token.</summary>
        public static Reply Nest(string message, int status = 400) =>
            Json(new { statusCode = status, message, error = status == 401 ? "Unauthorized" : status == 403 ? "Forbidden" : status == 404 ? "Not Found" : "Bad Request" }, status);

        public static Reply Unauthorized() => Json(new { statusCode = 401, message = "Unauthorized" }, 401);
    }

    static class Program
    {
        public static int Port = 5080;
        public static int TokenLife = 3600;
        public static Version MinVersion = new Version(0, 0);

        static void Main(string[] args)
        {
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--topic":
                        State.StudentTopic = args[++i];
                        break;
                    case "--device":
                        State.AddDevice(args[++i]);
                        break;
                    case "--token-life":
                        TokenLife = int.Parse(args[++i]);
                        break;
                    case "--min-version":
                        MinVersion = ParseVersion(args[++i]);
                        break;
                    case "--beads":
                        State.StartBeads = int.Parse(args[++i]);
                        break;
                    case "--smtp":
                        Smtp.Start(int.Parse(args[++i]));
                        break;
                    default:
                        if (!int.TryParse(args[i].Replace("--port=", ""), out Port))
                        {
                            Console.WriteLine("usage: Server [port] [--device MAC=IP]... [--token-life seconds] [--min-version x.y.z] [--topic T] [--beads N] [--smtp PORT]");
                            return;
                        }
                        break;
                }
            }

            State.Seed();
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{Port}/");
            listener.Prefixes.Add($"http://localhost:{Port}/");
            listener.Start();
            Console.WriteLine($"Backend stand-in listening on http://127.0.0.1:{Port}/ (HTTP APIs), ws://127.0.0.1:{Port}/socket.io/ (lesson), ws://127.0.0.1:{Port}/ (device lookup)");
            State.Print();

            while (true)
            {
                var ctx = listener.GetContext();
                Task.Run(() => Serve(ctx));
            }
        }

        public static Version ParseVersion(string s)
        {
            var digits = new string((s ?? "").TakeWhile(c => char.IsDigit(c) || c == '.').ToArray()).Trim('.');
            if (!digits.Contains('.'))
                digits += ".0";
            return Version.TryParse(digits, out var v) ? v : new Version(0, 0);
        }

        static async Task Serve(HttpListenerContext ctx)
        {
            try
            {
                if (ctx.Request.IsWebSocketRequest)
                {
                    await Sockets.Accept(ctx);
                    return;
                }

                var req = Read(ctx);
                Reply reply;
                lock (State.Gate)
                {
                    try
                    {
                        reply = Route(req);
                    }
                    catch (Exception e)
                    {
                        // An error body makes the app give up on the request instead of retrying it forever.
                        Console.WriteLine("error: " + e);
                        reply = Reply.Error("Server error: " + e.Message, 500);
                    }
                }

                Console.WriteLine($"{req.Method} /{req.Path} -> {reply.Status}");
                ctx.Response.StatusCode = reply.Status;
                ctx.Response.ContentType = reply.ContentType;
                ctx.Response.ContentLength64 = reply.Bytes.Length;
                await ctx.Response.OutputStream.WriteAsync(reply.Bytes);
                ctx.Response.Close();
            }
            catch (Exception e)
            {
                Console.WriteLine("error: " + e);
                try
                {
                    ctx.Response.StatusCode = 500;
                    ctx.Response.Close();
                }
                catch (Exception)
                {
                    // the connection is gone
                }
            }
        }

        static Req Read(HttpListenerContext ctx)
        {
            // RawUrl is used because the app sends "//panel/olympiad/stat", which Url would read as a host.
            var raw = ctx.Request.RawUrl ?? "/";
            var q = raw.IndexOf('?');
            var path = q < 0 ? raw : raw.Substring(0, q);
            var req = new Req
            {
                Method = ctx.Request.HttpMethod,
                Path = string.Join("/", path.Split('/', StringSplitOptions.RemoveEmptyEntries)),
                Query = HttpUtility.ParseQueryString(q < 0 ? "" : raw.Substring(q + 1)),
                Host = ctx.Request.UserHostName ?? $"127.0.0.1:{Port}",
                Client = ctx.Request.RemoteEndPoint?.Address.ToString()
            };

            var auth = ctx.Request.Headers["authorization"];
            if (!string.IsNullOrEmpty(auth))
            {
                var sp = auth.IndexOf(' ');
                req.Scheme = sp < 0 ? auth : auth.Substring(0, sp);
                req.Token = sp < 0 ? "" : auth.Substring(sp + 1).Trim();
            }

            // Counted in bytes: the telemetry batch is gzip, not text.
            var bytes = new MemoryStream();
            ctx.Request.InputStream.CopyTo(bytes);
            var body = Encoding.UTF8.GetString(bytes.ToArray());
            req.Length = (int)bytes.Length;
            var trimmed = body.TrimStart();
            // The app marks both bodies as JSON at times, so the body itself decides.
            if (trimmed.StartsWith("{") || trimmed.StartsWith("["))
            {
                try
                {
                    req.Json = JsonNode.Parse(body);
                }
                catch (JsonException)
                {
                    req.Json = null;
                }
            }
            else if (trimmed.Length > 0)
            {
                req.Form = HttpUtility.ParseQueryString(body);
            }

            return req;
        }

        /// <summary>
        /// Each area answers a path without its host prefix. A path nobody knows is tried again
        /// without its first segment, so a base URL set with an extra folder still reaches the same routes.
        /// </summary>
        static Reply Route(Req req)
        {
            var path = req.Path;
            while (true)
            {
                var reply = MainApi.Handle(req, path) ?? OldApi.Handle(req, path) ?? GameApi.Handle(req, path) ?? BankApi.Handle(req, path) ?? Files(req, path) ?? Lessons.Handle(req, path);
                if (reply != null)
                    return reply;
                var slash = path.IndexOf('/');
                if (slash < 0)
                    return Reply.Error("Not found", 404);
                path = path.Substring(slash + 1);
            }
        }

        static readonly byte[] Png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8DwHwAFBQIAX8jx0gAAAABJRU5ErkJggg==");
        // An AR card's picture: blank, 300 by 200, a size that the jigsaw cuts into pieces.
        static readonly byte[] CardPng = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAASwAAADICAIAAADdvUsCAAABq0lEQVR42u3TMQ0AAAzDsPIn3cLYMRtCpKTAqUgAJgQTAiYEEwImBBMCJgQTAiYEEwImBBMCJgQTAiYEEwImBBMCJgQTAiYEEwImBBMCJgQTAiYEEwImBBMCJgQTAiYEEwImBBMCJgQTAiYEEwImBBMCJgQTAiYEEwImBBMCJgQTAiYEEwImBBMCJgQTAiYEEwImBBMCJgQTAiYEE4IJAROCCQETggkBE4IJAROCCQETggkBE4IJAROCCQETggkBE4IJAROCCQETggkBE4IJAROCCQETggkBE4IJAROCCQETggkBE4IJAROCCQETggkBE4IJAROCCQETggkBE4IJAROCCQETggkBE4IJAROCCQETggkBE4IJAROCCQETggnBhIAJwYSACcGEgAnBhIAJwYSACcGEgAnBhIAJwYSACcGEgAnBhIAJwYSACcGEgAnBhIAJwYSACcGEgAnBhIAJwYSACcGEgAnBhIAJwYSACcGEgAnBhIAJwYSACcGEgAnBhIAJwYSACcGEgAnBhIAJwYSACcGEgAnBhIAJwYSACcGEYELAhGBCwITw0wDlmInlLWKDHwAAAABJRU5ErkJggg==");

        /// <summary>The character's bundle, blank placeholders for the other bundles, icons and product images; the anomaly telemetry ingest takes its batch and answers 202.</summary>
        static Reply Files(Req req, string path)
        {
            if (path == "ea-telemetry/v1/eabacus-telemetry" && req.Method == "POST")
            {
                Console.WriteLine($"telemetry: batch of {req.Length} bytes");
                return new Reply { Status = 202, Bytes = Encoding.UTF8.GetBytes("{\"accepted\":true}") };
            }

            // The address lookup that SorobanUtility.GetIP makes (its /ipUrl setting): the caller's own address.
            if (path == "ip")
                return new Reply { ContentType = "text/plain", Bytes = Encoding.ASCII.GetBytes(req.Client + "\n") };
            if (path.StartsWith("ar-card/") && path.EndsWith(".png"))
                return new Reply { ContentType = "image/png", Bytes = CardPng };
            if (path.EndsWith(".png"))
                return new Reply { ContentType = "image/png", Bytes = Png };
            // The character's bundle lists its animation clips with their lengths in seconds (the names SorobanAnimator plays).
            if (path == "files/ded.bundle")
                return new Reply { ContentType = "application/octet-stream", Bytes = Encoding.ASCII.GetBytes(string.Concat(
                    new[] { "Idle", "Wave", "EatSushi" }.Concat(Enumerable.Range(0, 4).SelectMany(i => new[] { "Happy" + i, "Angry" + i })).Select(n => $"AnimationClip {n} 1.5\n"))) };
            if (path.StartsWith("files/") || path.StartsWith("ar-card/"))
                return new Reply { ContentType = "application/octet-stream", Bytes = Encoding.ASCII.GetBytes("placeholder bundle\n") };
            return null;
        }

        /// <summary>True when the path has as many segments as the pattern and each one matches or is "*"; the "*" segments are returned.</summary>
        public static bool Match(string path, string pattern, out string[] vars)
        {
            var p = path.Split('/');
            var t = pattern.Split('/');
            vars = null;
            if (p.Length != t.Length)
                return false;
            var found = new List<string>();
            for (int i = 0; i < p.Length; i++)
            {
                if (t[i] == "*")
                    found.Add(p[i]);
                else if (t[i] != p[i])
                    return false;
            }

            vars = found.ToArray();
            return true;
        }

        public static string Iso(DateTime t) => t.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.fffZ");

        public static long UnixMs(DateTime t) => new DateTimeOffset(t.ToUniversalTime()).ToUnixTimeMilliseconds();
    }
}
