// Stands in for the lesson socket (ApiHelper.wsUrl, socket.io v3 text frames) and the device-lookup socket (UtilsApi.Url).
using System.Net;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Web;

namespace Server
{
    static class Sockets
    {
        class Conn
        {
            public WebSocket Ws;
            public bool Teacher;
            public int UserId;
            public int Group;
            public readonly SemaphoreSlim SendLock = new SemaphoreSlim(1);

            public async Task Send(string text)
            {
                await SendLock.WaitAsync();
                try
                {
                    if (Ws.State == WebSocketState.Open)
                        await Ws.SendAsync(Encoding.UTF8.GetBytes(text), WebSocketMessageType.Text, true, CancellationToken.None);
                }
                catch (WebSocketException)
                {
                    // closed while sending
                }
                finally
                {
                    SendLock.Release();
                }
            }
        }

        /// <summary>The example a group is working on; results are checked against it.</summary>
        class Example
        {
            public string[] Sequence;
            public string Hash;
            public JsonObject Settings;
            public int Answer;
        }

        static readonly List<Conn> Lessons = new List<Conn>();
        static readonly Dictionary<int, Example> Current = new Dictionary<int, Example>();

        public static async Task Accept(HttpListenerContext ctx)
        {
            var raw = ctx.Request.RawUrl ?? "/";
            var ws = (await ctx.AcceptWebSocketAsync(null)).WebSocket;
            if (raw.Contains("socket.io"))
                await Lesson(ws, HttpUtility.ParseQueryString(raw.Contains('?') ? raw.Substring(raw.IndexOf('?') + 1) : ""));
            else
                await Lookup(ws);
        }

        static async Task<string> Receive(WebSocket ws)
        {
            var buffer = new byte[8192];
            using var text = new MemoryStream();
            while (true)
            {
                var r = await ws.ReceiveAsync(buffer, CancellationToken.None);
                if (r.MessageType == WebSocketMessageType.Close)
                {
                    await ws.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
                    return null;
                }

                text.Write(buffer, 0, r.Count);
                if (r.EndOfMessage)
                    return Encoding.UTF8.GetString(text.ToArray());
            }
        }

        // ---- device lookup: {"cmd":"status","mac":...} gets the device's last known address ----

        static async Task Lookup(WebSocket ws)
        {
            var conn = new Conn { Ws = ws };
            try
            {
                string msg;
                while ((msg = await Receive(ws)) != null)
                {
                    Console.WriteLine("lookup <- " + msg);
                    JsonObject cmd;
                    try
                    {
                        cmd = JsonNode.Parse(msg) as JsonObject;
                    }
                    catch (JsonException)
                    {
                        cmd = null;
                    }

                    var mac = (string)cmd?["mac"];
                    string reply;
                    lock (State.Gate)
                    {
                        // A device (or a run) may report itself: {"cmd":"register","mac":...,"lIP":...}.
                        if ((string)cmd?["cmd"] == "register" && mac != null)
                        {
                            State.Devices[mac] = cmd.Deserialize<Device>(Reply.Options);
                            State.Devices[mac].last_seen = (ulong)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                        }

                        reply = (string)cmd?["cmd"] is "status" or "register" && mac != null
                            ? JsonSerializer.Serialize(State.Devices.GetValueOrDefault(mac) ?? new Device { mac = mac, lNm = null, wifi_level = 0, battery_level = 0 }, Reply.Options)
                            : JsonSerializer.Serialize(new { error = "unknown command" });
                    }

                    Console.WriteLine("lookup -> " + reply);
                    await conn.Send(reply);
                }
            }
            catch (WebSocketException)
            {
                // the app closes after the first reply
            }
        }

        // ---- lesson socket: engine.io 3 framing, socket.io events relayed inside a group ----

        static async Task Lesson(WebSocket ws, System.Collections.Specialized.NameValueCollection query)
        {
            var t = State.ReadJwt(query["token"]);
            var conn = new Conn { Ws = ws, Teacher = query["role"] != "student", Group = int.TryParse(query["group"], out var g) ? g : 0 };
            if (t == null || !State.Users.ContainsKey((int)t["user_id"]))
            {
                await conn.Send("44{\"message\":\"Not authorized\"}");
                await ws.CloseAsync(WebSocketCloseStatus.PolicyViolation, "token", CancellationToken.None);
                return;
            }

            conn.UserId = (int)t["user_id"];
            lock (Lessons)
                Lessons.Add(conn);
            Console.WriteLine($"lesson: {(conn.Teacher ? "teacher" : "student")} {conn.UserId} joined group {conn.Group}");
            await conn.Send("0" + JsonSerializer.Serialize(new { sid = Guid.NewGuid().ToString("N"), upgrades = new string[0], pingInterval = 25000, pingTimeout = 60000 }));
            await conn.Send("40");
            if (!conn.Teacher)
                await ToGroup(conn.Group, true, Event("connect_student", conn.UserId));

            try
            {
                string msg;
                while ((msg = await Receive(ws)) != null)
                    await OnLessonMessage(conn, msg);
            }
            catch (WebSocketException)
            {
                // dropped
            }

            lock (Lessons)
                Lessons.Remove(conn);
            Console.WriteLine($"lesson: {(conn.Teacher ? "teacher" : "student")} {conn.UserId} left group {conn.Group}");
            if (!conn.Teacher)
                await ToGroup(conn.Group, true, Event("disconnect_student", conn.UserId));
        }

        static string Event(string name, object data) => "42" + JsonSerializer.Serialize(new object[] { name, data }, Reply.Options);

        static async Task ToGroup(int group, bool teachers, string frame)
        {
            List<Conn> targets;
            lock (Lessons)
                targets = Lessons.Where(c => c.Group == group && c.Teacher == teachers).ToList();
            foreach (var c in targets)
                await c.Send(frame);
        }

        static async Task OnLessonMessage(Conn conn, string msg)
        {
            // Only a client ping "2" is answered, with "3". This stub sends no pings of its own
            // and never closes a silent connection, whereas an engine.io server drops a client
            // that misses the heartbeat within the advertised pingInterval and pingTimeout.
            if (msg == "2")
            {
                await conn.Send("3");
                return;
            }

            // Every packet other than an event is ignored, including the client's "41" namespace
            // disconnect. A client that leaves that way stays in Lessons until its WebSocket
            // closes, while a socket.io server treats "41" as leaving the namespace at once.
            if (!msg.StartsWith("42"))
                return;
            JsonArray frame;
            try
            {
                frame = JsonNode.Parse(msg.Substring(2)) as JsonArray;
            }
            catch (JsonException)
            {
                return;
            }

            var name = (string)frame?[0];
            var data = frame?.Count > 1 ? frame[1] : null;
            if (name == null || name == "keep_alive")
                return;
            Console.WriteLine($"lesson: {conn.UserId} -> {name} {data?.ToJsonString()}");

            if (!conn.Teacher)
            {
                if (name == "result")
                    await ToGroup(conn.Group, true, Result(conn, data));
                else
                    await ToGroup(conn.Group, true, msg);
                return;
            }

            switch (name)
            {
                case "start_lesson":
                {
                    int[] users;
                    lock (Lessons)
                        users = Lessons.Where(c => c.Group == conn.Group && !c.Teacher).Select(c => c.UserId).Distinct().ToArray();
                    await conn.Send(Event("start_lesson_response", new { status = true }));
                    await conn.Send(Event("info_lesson", new
                    {
                        users,
                        group_info = new { date_start = Program.Iso(DateTime.UtcNow), lesson_id = $"{conn.Group}-{DateTime.UtcNow:yyyyMMdd}", sequence = "", stat = "", type = "lesson" }
                    }));
                    await ToGroup(conn.Group, false, msg);
                    break;
                }
                case "generate_sequance":
                case "generate_sequance_custom":
                {
                    var example = NewExample(name, data as JsonObject ?? new JsonObject());
                    lock (Current)
                        Current[conn.Group] = example;
                    var sequance = "42" + new JsonArray("sequance", Settings(example)).ToJsonString(Reply.Options);
                    await conn.Send(sequance);
                    await ToGroup(conn.Group, false, sequance);
                    break;
                }
                case "update_channel":
                    break;
                default:
                    // send_switch, replay_ready and the rest go to the pupils as they are.
                    await ToGroup(conn.Group, false, msg);
                    break;
            }
        }

        /// <summary>
        /// Builds the group's example from the teacher's command: generated from topic, digits and
        /// actions, or the teacher's own sequence; a Mult example is "abacus x factor".
        /// </summary>
        static Example NewExample(string name, JsonObject cmd)
        {
            var game = (int?)cmd["game"] ?? 0;
            var settings = new JsonObject { ["teachServer"] = true, ["time_hint"] = (int)Math.Round((double?)cmd["time_hint"] ?? 0), ["speed"] = cmd["speed"]?.DeepClone(), ["game"] = game, ["count_type"] = cmd["count_type"]?.DeepClone() };
            string[] sequence;
            int answer;
            var mask = (cmd["topic"] as JsonArray)?.Select(n => (int)n).ToList();
            if (game == 3)
            {
                var abacus = cmd["abacus"] != null ? (int)cmd["abacus"] : Sequences.Random((int?)cmd["digits"] ?? 1);
                var factor = cmd["factor"] != null ? (int)cmd["factor"] : Sequences.MultFromMask(mask);
                sequence = new[] { $"{abacus}x{factor}" };
                answer = abacus * factor;
            }
            else
            {
                var numbers = name == "generate_sequance_custom"
                    ? (cmd["sequence"] as JsonArray)?.Select(n => int.TryParse(n?.ToString(), out var x) ? x : 0).ToList() ?? new List<int>()
                    : Sequences.Generate(Sequences.TopicFromMask(mask), (int?)cmd["digits"] ?? 1, (int?)cmd["actions"] ?? 5, game == 1 ? "Flash" : game == 2 ? "FlashMinus" : "Ded");
                sequence = numbers.Select(n => n.ToString()).ToArray();
                answer = numbers.Sum();
            }

            var hash = Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(string.Join(",", sequence) + Guid.NewGuid()))).Substring(0, 12).ToLowerInvariant();
            return new Example { Sequence = sequence, Hash = hash, Settings = settings, Answer = answer };
        }

        /// <summary>
        /// A pupil answers with 42["result",{"response":"17"}] (or 42["result",17]); the teacher gets
        /// the answer with the example it belongs to and the pupil's id as token.
        /// </summary>
        static string Result(Conn conn, JsonNode data)
        {
            var response = data is JsonObject o ? (o["response"] ?? o["answer"])?.ToString() : data?.ToString();
            Example example;
            lock (Current)
                example = Current.GetValueOrDefault(conn.Group);
            if (example == null)
                return Event("result", new { response, result = false, token = conn.UserId });
            var correct = int.TryParse(response, out var n) && n == example.Answer;
            // A Mult example cannot be summed by the app, so its verdict is sent as a bare bool.
            JsonNode result = example.Sequence.Length == 1 && example.Sequence[0].Contains('x') ? JsonValue.Create(correct) : Settings(example);
            return "42" + new JsonArray("result", new JsonObject { ["response"] = response, ["result"] = result, ["token"] = conn.UserId }).ToJsonString(Reply.Options);
        }

        static JsonObject Settings(Example example)
        {
            var r = (JsonObject)example.Settings.DeepClone();
            r["sequence"] = new JsonArray(example.Sequence.Select(s => (JsonNode)s).ToArray());
            r["hashSequence"] = example.Hash;
            return r;
        }
    }
}
