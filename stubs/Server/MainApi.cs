// Stands in for the main API (ApiHelper.serverUrl, Basic auth, form bodies, {"payload": ...} replies): sign-in, homework, stats, olympiad, cards, teacher lists, bundles, error reports.
using System.Security.Cryptography;
using System.Text.Json.Nodes;

namespace Server
{
    static class MainApi
    {
        public static Reply Handle(Req req, string path)
        {
            var get = req.Method == "GET";
            switch (path)
            {
                case "panel/auth/login":
                    return Login(req);
                case "panel/auth/profile-selection":
                    return ProfileSelection(req);
                case "panel/auth/resume":
                    return Resume(req);
                case "unity/getDedAsset":
                case "unity/getVillageAsset":
                    return Reply.Payload(("url", req.BaseUrl + "files/" + (path.EndsWith("DedAsset") ? "ded" : "village") + ".bundle"), ("version", 1u));
                case "panel/error/save":
                    return SaveError(req);
            }

            if (!path.StartsWith("panel/"))
                return null;
            var u = State.Auth(req, out var error);
            if (u == null)
                return error;
            State.EnsureHomework(u);

            if (Program.Match(path, "panel/groups/*/students", out var v))
                return Reply.Payload(("list", State.Pupils.Where(p => p.course_id.ToString() == v[0]).ToList()));

            switch (path)
            {
                case "panel/ar/access":
                    return Reply.Results(new { status = u.Cards.Count > 0 || u.RoleId == 4 });
                case "panel/user/arcard":
                    return Reply.Payload(("cardResponse", OldApi.Cards(u)));
                case "panel/awards":
                    return Reply.Results(Awards(u));
                case "panel/groups/getmessage":
                    return Reply.Payload(("message", State.Groups.FirstOrDefault(g => g.id == u.GroupId)?.Message ?? ""));
                case "panel/students/last-topic":
                    return Reply.Results(new { status = true, game_topic = u.Topic, digits = u.Digits });
                case "panel/student/cycleinfo":
                    return Reply.Results(CycleInfo(u));
                case "panel/homework/student" when get:
                    return Reply.Results(new { results = u.Homework.Where(h => !h.Done).OrderBy(h => h.order).ToList() });
                case "panel/homework/student":
                    return WriteHomework(req, u);
                case "panel/homework/getSequance":
                    return GetSequence(req, u);
                case "panel/homework/commit-seq":
                    return CommitSeq(req, u);
                case "panel/olympiad/stat" when get:
                    return OlympiadStat(u, req.Int("level_id"));
                case "panel/olympiad/stat":
                    State.Olympiad.Add((u.Id, req.Int("level_id"), req.Int("answer_correct"), req.Num("play_time"), DateTime.UtcNow));
                    return Reply.Results(new { });
                case "panel/user/stat":
                    return Reply.Payload(("statistic", u.Results.Select(r => HomeworkStatistic(r.hw, r.result, r.at)).ToList()));
                case "panel/user/stat/simulator":
                    return Reply.Payload(("statistic", u.Commits.Where(c => c.TaskType == 2).Select(SimulatorStatistic).ToList()));
                case "panel/groups" when get:
                    return Reply.Payload(("list", State.Groups.Where(g => g.teacher_id == u.Id).Select(WithCount).ToList()));
                case "panel/groups":
                    return AddGroup(req, u);
                case "panel/students":
                    // The app's filter is {"status":"0"}: active pupils only.
                    return Reply.Payload(("list", State.PupilsOf(u).Where(p => req.Query["filter"] == null || p.status == 0).ToList()));
                case "panel/offices":
                    return Reply.Payload(("list", State.Offices));
            }

            return null;
        }

        static Reply Login(Req req)
        {
            var account = State.Accounts.FirstOrDefault(a => a.Email.Equals(req.Arg("email")?.Trim(), StringComparison.OrdinalIgnoreCase));
            if (account == null)
                return Reply.Error("Wrong email");
            byte[] password;
            try
            {
                password = Convert.FromBase64String(req.Arg("passwordHash") ?? "");
            }
            catch (FormatException)
            {
                return Reply.Error("Wrong password");
            }

            if (!CryptographicOperations.FixedTimeEquals(SHA256.HashData(password), account.PasswordSha256))
                return Reply.Error("Wrong password");
            if (req.Arg("version") != null && Program.ParseVersion(req.Arg("version")) < Program.MinVersion)
                return Reply.Error("Your version is out of date");

            var profiles = account.Profiles.Select(p => new
            {
                id = p.Id, first_name = p.First, last_name = p.Last, role = p.Role, role_id = p.RoleId, course_id = p.GroupId,
                status = p.Status, hw_type = "manual", notification = 0, balance = 0f, disabled = false
            }).ToList();
            return Reply.Payload(("transactionKey", State.Jwt(account.Id, "account", Program.TokenLife)), ("multiprofile", profiles));
        }

        static Reply ProfileSelection(Req req)
        {
            var key = req.Arg("transactionKey") ?? req.Token;
            var t = State.ReadJwt(key);
            var id = req.Int("id");
            var account = t == null ? null : State.Accounts.FirstOrDefault(a => a.Id == (int)t["user_id"]);
            var user = account?.Profiles.FirstOrDefault(p => p.Id == id);
            if (t == null || (string)t["typ"] != "account" || account == null)
                return Reply.Error("Not find user", 401);
            if (State.Expired(t))
                return Reply.Error("Token is outdated", 401);
            if (user == null)
                return Reply.Error("Profile not found");
            return Tokens(user, ("results", new { id = user.Id, first_name = user.First, last_name = user.Last, role = user.Role, role_id = user.RoleId, course_id = user.GroupId, status = user.Status, hw_type = "manual" }));
        }

        static Reply Resume(Req req)
        {
            var refresh = req.Arg("refresh_token");
            if (string.IsNullOrEmpty(refresh))
                return Reply.Error("refresh_token is required");
            var t = State.ReadJwt(refresh);
            if (t == null || (string)t["typ"] != "refresh" || State.Expired(t) || !State.Users.TryGetValue((int)t["user_id"], out var user))
                return Reply.Error("Token recovery is not subject to", 401);
            return Tokens(user);
        }

        /// <summary>A new access key goes out as both transactionKey and token, with a 30-day refresh_token.</summary>
        static Reply Tokens(User user, params (string, object)[] more)
        {
            var access = State.Jwt(user.Id, "access", Program.TokenLife);
            return Reply.Payload(new[] { ("transactionKey", (object)access), ("token", access), ("refresh_token", State.Jwt(user.Id, "refresh", 30 * 86400)) }.Concat(more).ToArray());
        }

        static Reply SaveError(Req req)
        {
            // Guests upload logs too, so a missing token is no error here.
            var user = State.ReadJwt(req.Token ?? req.Arg("token"));
            var text = req.Arg("text_error") ?? "";
            State.Errors.Add((DateTime.UtcNow, req.Arg("id_error"), req.Arg("desc_error"), text.Length));
            var lines = text.Split('\n');
            Console.WriteLine($"=== error report #{State.Errors.Count} id_error={req.Arg("id_error")} user={user?["user_id"]?.ToString() ?? "guest"} desc={req.Arg("desc_error")} ({text.Length} chars)");
            foreach (var line in lines.Skip(Math.Max(0, lines.Length - 20)))
                Console.WriteLine("  | " + line.TrimEnd());
            return Reply.Json(new { status = true, payload = new { results = new { id = State.Errors.Count } } });
        }

        static object CycleInfo(User u)
        {
            var days = u.Results.GroupBy(r => r.at.Date).ToList();
            var done = days.Count(d => u.Homework.Where(h => h.date == Program.Iso(d.Key)).All(h => h.Done));
            return new { days_performed = days.Count, days_done = done, days_all = 10 };
        }

        static object Awards(User u)
        {
            var daysOver50 = u.Commits.GroupBy(c => c.At.Date).Count(d => d.Count(c => c.Success) * 2 > d.Count());
            var wins = State.Olympiad.Where(o => o.at.Date < DateTime.UtcNow.Date).GroupBy(o => (o.level, o.at.Date))
                .Count(g => g.OrderByDescending(o => o.correct).ThenBy(o => o.time).First().user == u.Id);
            return new
            {
                cycles_over_50 = daysOver50 / 10, bracelet_count = u.Results.Count(r => r.result["result"]?.GetValue<bool>() == true) / 20,
                olympic_wins = wins, correct_actions = u.Commits.Where(c => c.Success).Sum(c => Math.Max(1, c.Ops.Count))
            };
        }

        static Reply WriteHomework(Req req, User u)
        {
            var hw = u.Homework.FirstOrDefault(h => h.id == req.Int("homework_id"));
            if (hw == null)
                return Reply.Error("Homework not found", 404);
            JsonArray results;
            try
            {
                results = JsonNode.Parse(req.Arg("results") ?? "[]") as JsonArray ?? new JsonArray();
            }
            catch (System.Text.Json.JsonException)
            {
                return Reply.Error("results is not JSON");
            }

            foreach (var r in results.OfType<JsonObject>())
                u.Results.Add((hw, r, DateTime.UtcNow));
            hw.Done = true;
            hw.updated = Program.Iso(DateTime.UtcNow);
            return Reply.Results(new { });
        }

        /// <summary>
        /// Three requests share this path: a homework's sequence (its flattened JSON), a Mult
        /// homework's "AxB", and the per-operation times of a topic (user_id, game_type, width and game_topic only).
        /// </summary>
        static Reply GetSequence(Req req, User u)
        {
            var type = req.Arg("game_type") ?? "Ded";
            var topic = req.Arg("game_topic") ?? req.Arg("topic") ?? u.Topic;
            var width = Math.Max(1, req.Int("width", 1));
            // Every homework JSON carries eabacus; the stat request (HomeworkApi.GetStat) does not.
            if (req.Arg("eabacus") == null)
                return Reply.Results(new { topic, operations = new object[0], stat = OperationTimes(u, topic) });

            if (type.Equals("Mult", StringComparison.OrdinalIgnoreCase))
            {
                var factors = new List<int>();
                try
                {
                    factors = (JsonNode.Parse(req.Arg("allowed_multipliers") ?? "[]") as JsonArray)?.Select(n => (int)n).ToList() ?? factors;
                }
                catch (Exception)
                {
                    // the topic below gives the factor
                }

                if (factors.Count == 0)
                    factors.Add(int.TryParse(topic.TrimStart('M', 'm'), out var f) ? f : 3);
                return Reply.Results($"{Sequences.Random(width)}x{factors[State.Rnd.Next(factors.Count)]}");
            }

            var first = req.Int("start_number") + req.Int("base");
            var time = req.Int("start_time") > 0 ? req.Int("start_time") : 1500;
            var numbers = Sequences.Generate(topic, width, req.Int("count", 5), type, first);
            return Reply.Results(new { topic, operations = numbers.Select(n => new { operation = Sequences.Signed(n), time }).ToList() });
        }

        /// <summary>Average seconds (rounded up) per signed operation such as "+4", from the stored commits.</summary>
        static Dictionary<string, int> OperationTimes(User u, string topic)
        {
            return u.Commits.Where(c => c.Success && string.Equals(c.Topic, topic, StringComparison.OrdinalIgnoreCase))
                .SelectMany(c => c.Ops)
                .GroupBy(o => o.op)
                .ToDictionary(g => g.Key, g => (int)Math.Ceiling(g.Average(o => o.time) / 1000.0));
        }

        static Reply CommitSeq(Req req, User u)
        {
            var commit = new Commit
            {
                At = DateTime.UtcNow, GameType = req.Arg("game_type"), Topic = req.Arg("topic") ?? req.Arg("game_topic"), Width = req.Int("width", 1),
                Eabacus = req.Bool("eabacus"), Inline = req.Bool("inline"), TaskType = req.Int("task_type", 1), Success = req.Bool("success")
            };
            try
            {
                if (req.Arg("operations") != null)
                {
                    // Each operation carries the running total before it: "0+5", "5-3".
                    foreach (var o in JsonNode.Parse(req.Arg("operations")).AsArray().OfType<JsonObject>())
                    {
                        var op = (string)o["operation"] ?? "";
                        var at = op.IndexOfAny(new[] { '+', '-' }, op.Length > 0 && op[0] == '-' ? 1 : 0);
                        commit.Ops.Add((at < 0 ? op : op.Substring(at), (int?)o["time"] ?? 0));
                    }
                }
                else if (req.Arg("operation") != null)
                {
                    commit.MultValue = (string)JsonNode.Parse(req.Arg("operation"));
                }
            }
            catch (Exception)
            {
                return Reply.Error("operations are not JSON");
            }

            u.Commits.Add(commit);
            return Reply.Results("ok");
        }

        static object HomeworkStatistic(Homework hw, JsonObject r, DateTime at)
        {
            return new
            {
                date = Program.Iso(at), hw.game_type, hw.game_topic, hw.width, hw.inline, hw.eabacus, hw.symmetric, hw.rounding, hw.@base,
                result = r["result"]?.GetValue<bool>() ?? false, time = (int?)r["time"] ?? 0, seq = (r["seq"] as JsonArray)?.Select(s => (string)s).ToArray()
            };
        }

        static object SimulatorStatistic(Commit c)
        {
            return new
            {
                date = Program.Iso(c.At), game_type = c.GameType, game_topic = c.Topic, width = c.Width, inline = c.Inline, eabacus = c.Eabacus,
                result = c.Success, time = c.Ops.Count == 0 ? 0 : (int)c.Ops.Average(o => o.time) / 1000, seq = c.Ops.Select(o => o.op + ";" + o.time).ToArray(),
                isSimulator = true, correctAnswers = c.Success ? 1 : 0, incorrectAnswers = c.Success ? 0 : 1
            };
        }

        /// <summary>Best result per pupil at the level; the leader is yesterday's best.</summary>
        static Reply OlympiadStat(User u, int level)
        {
            object Row((int user, int level, int correct, double time, DateTime at) o, int position) => new
            {
                position,
                user = new { current_user = o.user == u.Id, name = NameOf(o.user) },
                level_id = o.level.ToString(), answer_correct = o.correct.ToString(), answer_avg_time = (o.time / Math.Max(1, o.correct)).ToString("0.00", System.Globalization.CultureInfo.InvariantCulture)
            };

            var atLevel = State.Olympiad.Where(o => o.level == level);
            var best = atLevel.GroupBy(o => o.user).Select(g => g.OrderByDescending(o => o.correct).ThenBy(o => o.time).First())
                .OrderByDescending(o => o.correct).ThenBy(o => o.time).ToList();
            var yesterday = atLevel.Where(o => o.at.Date == DateTime.UtcNow.Date.AddDays(-1)).OrderByDescending(o => o.correct).ThenBy(o => o.time).ToList();
            return Reply.Results(new
            {
                students = best.Select((o, i) => Row(o, i + 1)).ToList(),
                leader_last_day = yesterday.Count == 0 ? null : Row(yesterday[0], 1)
            });
        }

        static string NameOf(int id)
        {
            var p = State.Pupils.FirstOrDefault(x => x.id == id);
            return p != null ? p.first_name + " " + p.last_name : State.Users.TryGetValue(id, out var u) ? u.First + " " + u.Last : "#" + id;
        }

        static Group WithCount(Group g)
        {
            g.numbers_student = State.Pupils.Count(p => p.course_id == g.id);
            return g;
        }

        static Reply AddGroup(Req req, User u)
        {
            if (u.RoleId != 4)
                return Reply.Error("Only a teacher can add a group", 403);
            if (string.IsNullOrWhiteSpace(req.Arg("groupName")))
                return Reply.Error("groupName is required");
            var group = new Group
            {
                id = State.Groups.Max(g => g.id) + 1, title = req.Arg("groupName"), teacher_id = u.Id, course_type = req.Arg("course_type") ?? "0",
                lesson_day = req.Int("lesson_day", -1), lesson_time = req.Arg("lesson_time"), school_id = req.Int("school_id"), geo_id = req.Int("school_id"),
                price = (float)req.Num("price"), Message = ""
            };
            if (DateTime.TryParse(req.Arg("course_start_date"), System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AdjustToUniversal, out var start))
                group.course_start_date = (ulong)Program.UnixMs(start);
            State.Groups.Add(group);
            return Reply.Results(new { id = group.id });
        }
    }
}
