// Stands in for the old API (ApiHelper.OldServerUrl + "api/..."): form requests with plain JSON replies for drills, old homework, old stats and AR cards.
using System.Text.Json.Nodes;

namespace Server
{
    static class OldApi
    {
        static readonly (int code, string url, string title)[] CardCatalogue = { (1, "owl", "Owl"), (2, "fox", "Fox"), (3, "bear", "Bear") };

        static readonly string[] StatHeaders = { "unique", "times", "parameters.Topic", "parameters.Speed", "parameters.Digits", "questions count", "score", "exampleType" };

        public static Reply Handle(Req req, string path)
        {
            switch (path)
            {
                case "api/getDedSeq":
                case "api/getFlashSeq":
                {
                    // type is the old GameType: 0 plus and minus, 1 plus only, 2 minus only.
                    var type = req.Int("type");
                    var kind = type == 1 ? "Flash" : type == 2 ? "FlashMinus" : "Ded";
                    var numbers = Sequences.Generate(Sequences.TopicFromMask(Mask(req.Arg("topic"))), req.Int("digits", 1), req.Int("count", 5), kind);
                    return Reply.Json(new { sequence = numbers.Select(n => n.ToString()).ToArray(), start_time = Program.UnixMs(DateTime.UtcNow).ToString() });
                }
                case "api/getMultSeq":
                {
                    var factors = Mask(req.Arg("factors"));
                    return Reply.Json(new { abacus = Sequences.Random(req.Int("digits", 1)), factor = factors.Count == 0 ? 3 : factors[State.Rnd.Next(factors.Count)] });
                }
            }

            if (!path.StartsWith("api/"))
                return null;
            var u = State.Auth(req, out var error);
            if (u == null)
                return error;
            State.EnsureHomework(u);

            switch (path)
            {
                case "api/loadHW":
                case "api/loadMultHW":
                {
                    var mult = path == "api/loadMultHW";
                    var type = req.Int("game_type");
                    var hw = u.Homework.FirstOrDefault(h => !h.Done && (h.game_type == "Mult") == mult && (mult || GameTypeOf(h.game_type) == type));
                    return hw == null ? Reply.Json(new { }) : Reply.Json(OldHomework(hw, u));
                }
                case "api/getAutoHWMap":
                {
                    var today = u.OldStats.Where(s => (string)s["kind"] == "auto" && (DateTime)s["at"] >= DateTime.UtcNow.Date).ToList();
                    var remainder = today.Count == 0 ? 600 : int.Parse((string)today.Last()["brief_timer"] ?? "600");
                    var cycles = u.OldStats.Where(s => (string)s["kind"] == "auto" && (string)s["end_point"] == "1").Select(s => ((DateTime)s["at"]).Date).Distinct().Count();
                    return Reply.Json(new
                    {
                        map = new[] { new { set_id = "set-1", brief_index = 0, min = 301, max = 600 }, new { set_id = "set-2", brief_index = 1, min = 0, max = 300 } },
                        time_remainder = remainder, game_duration = 600, cycles_done = $"{cycles}/10", blocked = 0
                    });
                }
                case "api/getAutoHWSet":
                {
                    var level = req.Int("brief_index");
                    // The speed is one of the app's own (SorobanUtility.speedArray): a set with another speed keeps the pupil's last one.
                    return Reply.Json(new
                    {
                        topic = TopicMask(u.Topic), calculate = 0, digits = u.Digits + level, speed = new[] { 1.2f, 1f, 0.8f }[Math.Min(level, 2)], actions = 5 + level, game_time = 300f,
                        optype = "", opnum = "no", show_time = 4f, blocked = 0, game_type = 0, game_level = level + 1, card = (object)null
                    });
                }
                case "api/writeAutoHWStat":
                    return Store(req, u, "auto");
                case "api/writeStat":
                    return Store(req, u, "stat");
                case "api/writeMultStat":
                    return Store(req, u, "mult");
                case "api/getStatNew":
                case "api/getMultStat":
                {
                    var mult = path == "api/getMultStat";
                    var rows = u.OldStats.Where(s => (string)s["kind"] == (mult ? "mult" : "stat") && (DateTime)s["at"] >= DateTime.UtcNow.AddDays(-7)
                                                     && (mult || (string)s["type"] == req.Arg("type")))
                        .Select((s, i) => mult
                            ? new[] { (i + 1).ToString(), Ms(s), (string)s["digits"], (string)s["factor"], (string)s["time"], "1", "1", "0" }
                            : new[] { (i + 1).ToString(), Ms(s), MaxTopic(s), (string)s["speed"], (string)s["digits"], (int.Parse((string)s["actions"] ?? "1") - 1).ToString(), (string)s["result"], (string)s["calculate"] })
                        .ToList();
                    return Reply.Json(new { headers = StatHeaders, data = rows });
                }
                case "api/getTopicDigits":
                    return Reply.Json(new { topic = Sequences.OldTopicId(u.Topic).ToString(), digits = u.Digits.ToString() });
                case "api/profile-select":
                    return Reply.Json(new { token = State.Jwt(u.Id, "access", Program.TokenLife), error = "" });
                case "api/accessAr":
                    return Reply.Json(new { status = u.Cards.Count > 0 });
                case "api/all-cards-student":
                    return Reply.Json(Cards(u));
                case "api/current-card":
                {
                    var cards = Cards(u).Where(c => c.issued).ToList();
                    return Reply.Json(cards.FirstOrDefault(c => c.puzzle.Any(p => p == 0)) ?? cards.LastOrDefault() ?? Cards(u)[0]);
                }
                case "api/card-info":
                    return Reply.Json(Cards(u).FirstOrDefault(c => c._id == req.Arg("id")) ?? (object)new { });
            }

            return null;
        }

        static Reply Store(Req req, User u, string kind)
        {
            var row = new JsonObject { ["kind"] = kind, ["at"] = DateTime.UtcNow };
            foreach (var key in req.Form.AllKeys.Where(k => k != null && k != "token"))
                row[key] = req.Form[key];
            u.OldStats.Add(row);
            return Reply.Json(new { status = 1 });
        }

        static string Ms(JsonObject s) => Program.UnixMs((DateTime)s["at"]).ToString();

        /// <summary>Reads a form value such as {"data":[0,1,0]}.</summary>
        static List<int> Mask(string json)
        {
            try
            {
                return (JsonNode.Parse(json ?? "{}")?["data"] as JsonArray)?.Select(n => (int)n).ToList() ?? new List<int>();
            }
            catch (Exception)
            {
                return new List<int>();
            }
        }

        static int[] TopicMask(string topic) => Enumerable.Range(0, 25).Select(i => i <= Sequences.OldTopicId(topic) ? 1 : 0).ToArray();

        /// <summary>The highest topic bit, shifted by 12 for plus-only and minus-only drills, as the app's own stats keep it.</summary>
        static string MaxTopic(JsonObject s)
        {
            var mask = Mask((string)s["theme"]);
            var type = (string)s["type"];
            return (mask.FindLastIndex(b => b != 0) is var i && i < 0 ? 0 : i + (type == "1" || type == "2" ? 12 : 0)).ToString();
        }

        static int GameTypeOf(string type) => type == "Flash" ? 1 : type == "FlashMinus" ? 2 : type == "Mult" ? 4 : 0;

        static object OldHomework(Homework hw, User u)
        {
            var mult = hw.game_type == "Mult";
            return new
            {
                topic = mult ? Sequences.MultTopics.Select(f => hw.game_topic == "M" + f ? 1 : 0).ToArray() : TopicMask(hw.game_topic), calculate = hw.eabacus ? 0 : 1,
                digits = hw.width, speed = hw.start_time / 1000f, actions = 5, game_time = (float)hw.playtime, optype = "", opnum = "no", show_time = hw.width * 4f,
                blocked = 0, repeat = 0, date = hw.date, id = hw.id.ToString(), game_count = 10, am = 1, oneString = hw.inline
            };
        }

        public class Card
        {
            public int ar_code;
            public int ar_card;
            public string url;
            public string title;
            public string name;
            public int[] puzzle;
            public int[] puzzles;
            public int version = 1;
            public bool issued;
            public bool isOpen;
            public bool processing;
            public long data;
            public string icons;
            public string issued_teacher;
            public string _id;
        }

        /// <summary>
        /// The first card the pupil holds is whole; the next one, in progress, gains a piece of its 3 by 2 jigsaw (PuzzleManager) for every
        /// three successful sequences.
        /// </summary>
        public static List<Card> Cards(User u)
        {
            var successes = u.Commits.Count(c => c.Success);
            return CardCatalogue.Select((c, i) =>
            {
                var owned = u.Cards.Contains(c.code);
                var pieces = !owned ? 0 : u.Cards.IndexOf(c.code) == 0 ? 6 : Math.Min(6, successes / 3);
                var puzzle = Enumerable.Range(0, 6).Select(p => p < pieces ? 1 : 0).ToArray();
                return new Card
                {
                    ar_code = c.code, ar_card = c.code, url = c.url, title = c.title, name = c.title, puzzle = puzzle, puzzles = puzzle, issued = owned, isOpen = owned, processing = owned && pieces < 6,
                    data = owned ? Program.UnixMs(DateTime.UtcNow.Date) : 0, icons = $"ar-card/{c.url}/Android/icon.png", issued_teacher = owned ? "Olena Koval" : "", _id = c.code.ToString()
                };
            }).ToList();
        }
    }
}
