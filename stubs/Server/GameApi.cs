// Stands in for the v2 API (ApiHelper.server2Url, Bearer, JSON bodies and bare JSON replies) and the chat API (ApiHelper.chatUrl): version check, homework checks, gift, village, rewards, chat.
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace Server
{
    static class GameApi
    {
        /// <summary>Each building with its price and the buildings it needs, by the ids the village scene uses.</summary>
        static readonly (int id, string name, int price, int[] needs)[] Buildings =
        {
            (1, "School", 100, new int[0]), (2, "Farmer's house", 500, new[] { 1 }), (3, "Farmer's house", 500, new[] { 1 }),
            (4, "Farmer's house", 500, new[] { 1 }), (5, "Farmer's house", 500, new[] { 1 }), (6, "Farmer's barn", 1000, new[] { 10 }),
            (7, "Farmer's barn", 1000, new[] { 10 }), (10, "Farm", 700, new[] { 2, 3, 4, 5 }), (13, "Teacher's house", 1500, new[] { 6, 7 }),
            (14, "Market", 2000, new[] { 13 }), (15, "Warehouse", 2500, new[] { 14 }), (16, "Warehouse", 2500, new[] { 14 })
        };

        /// <summary>How many pieces of furniture each interior holds; item ids run from 1 inside each building.</summary>
        static readonly Dictionary<int, int> Interiors = new Dictionary<int, int>
        {
            { 2, 6 }, { 3, 7 }, { 4, 7 }, { 5, 10 }, { 11, 6 }, { 13, 5 }, { 17, 12 }, { 18, 11 }, { 19, 7 }, { 20, 13 }, { 21, 11 }, { 22, 16 }, { 24, 11 }, { 28, 6 }, { 29, 9 }, { 30, 12 }
        };

        const int QuestCount = 8;
        const int QuestsPerDay = 5;
        const int FurniturePrice = 100;

        public static Reply Handle(Req req, string path)
        {
            if (path == "version/check")
            {
                var sent = (req.Json as JsonObject)?["quavivex_ar"]?.ToString();
                return Reply.Json(Program.ParseVersion(sent) >= Program.MinVersion);
            }

            if (!(path.StartsWith("game/") || path.StartsWith("homeworks/") || path == "initial-message" || path == "message"))
                return null;
            var u = State.Auth(req, out var error);
            if (u == null)
                return error;
            State.EnsureHomework(u);
            var today = DateTime.UtcNow.Date;

            if (Program.Match(path, "homeworks/student/*/exist", out var v))
            {
                // A homework whose results are written is closed: it no longer exists for the pupil.
                var hw = u.Homework.FirstOrDefault(h => h.id.ToString() == v[0] && !h.Done);
                return hw == null ? Reply.Nest("Homework not found", 404) : Reply.Json(hw);
            }

            if (path != "game/furniture/buy" && (Program.Match(path, "game/furniture/showcase/*", out v) || Program.Match(path, "game/furniture/*", out v)))
            {
                var building = int.Parse(v[0]);
                // The buy request names only the item, so it is taken to be in the interior shown last.
                u.LastInterior = building;
                var bought = u.Furniture.TryGetValue(building, out var set) ? set : new HashSet<int>();
                var showcase = path.Contains("showcase");
                return Reply.Json(Enumerable.Range(1, Interiors.GetValueOrDefault(building)).Where(i => bought.Contains(i) != showcase)
                    .Select(i => new { id = i, name = "Item " + i, price = FurniturePrice, isBuy = !showcase }).ToList());
            }

            switch (path)
            {
                case "homeworks/last-mind-success":
                {
                    // The last successful sequence done without the abacus.
                    var c = u.Commits.LastOrDefault(x => x.Success && !x.Eabacus && x.MultValue == null);
                    return Reply.Json(new
                    {
                        payload = c == null ? null : new { game_type = c.GameType, topic = c.Topic, game_topic = c.Topic, width = c.Width, eabacus = false, inline = c.Inline, date = Program.Iso(c.At) }
                    });
                }
                case "game/gift":
                    return Gift(u, today);
                case "game/buildings":
                    return Reply.Json(Buildings.Select(b => new
                    {
                        b.id, b.name, b.price, isBuild = u.Built.Contains(b.id), isAvailable = b.needs.All(u.Built.Contains), required_ids = b.needs
                    }).ToList());
                case "game/buildings/construct":
                {
                    var id = req.Int("building_id");
                    var b = Buildings.FirstOrDefault(x => x.id == id);
                    if (b.needs == null)
                        return Reply.Nest("Building not found", 404);
                    if (u.Built.Contains(id))
                        return Reply.Nest("Building is already built");
                    if (!b.needs.All(u.Built.Contains))
                        return Reply.Nest("Building is not available");
                    if (u.Beads < b.price)
                        return Reply.Nest("Not enough coins");
                    u.Beads -= b.price;
                    u.Built.Add(id);
                    return Reply.Json(new { remainingCoins = u.Beads });
                }
                case "game/furniture/buy":
                {
                    var id = req.Int("furniture_id");
                    if (id < 1 || id > Interiors.GetValueOrDefault(u.LastInterior))
                        return Reply.Nest("Furniture not found", 404);
                    if (Buildings.Any(b => b.id == u.LastInterior) && !u.Built.Contains(u.LastInterior))
                        return Reply.Nest("Building is not built");
                    if (!u.Furniture.TryGetValue(u.LastInterior, out var set))
                        u.Furniture[u.LastInterior] = set = new HashSet<int>();
                    if (set.Contains(id))
                        return Reply.Nest("Furniture is already bought");
                    if (u.Beads < FurniturePrice)
                        return Reply.Nest("Not enough coins");
                    u.Beads -= FurniturePrice;
                    set.Add(id);
                    return Reply.Json(new[] { new { furniture_id = id, building_id = u.LastInterior, remainingCoins = u.Beads } });
                }
                case "game/quests":
                {
                    var done = u.Quests.Where(q => q.at.Date == today).Select(q => q.quest).ToHashSet();
                    var next = Enumerable.Range(1, QuestCount).FirstOrDefault(i => !done.Contains(i));
                    return Reply.Json(Enumerable.Range(1, QuestCount).Select(i => new { id = i, isActive = i == next && done.Count < QuestsPerDay, isCompleted = done.Contains(i) }).ToList());
                }
                case "game/quests/stats":
                    return Reply.Json(new { today = u.Quests.Count(q => q.at.Date == today), total = u.Quests.Count, date_from_utc = Program.Iso(today) });
                case "game/quests/complete":
                {
                    var id = req.Int("quest_id");
                    if (id < 1 || id > QuestCount)
                        return Reply.Nest("Quest not found", 404);
                    if (u.Quests.Count(q => q.at.Date == today) >= QuestsPerDay)
                        return Reply.Nest("Daily quest limit reached");
                    u.Quests.Add((id, DateTime.UtcNow));
                    u.Chest += 20;
                    return Reply.Json(new { history_id = u.Quests.Count, quest_id = id, created_at = Program.Iso(DateTime.UtcNow) });
                }
                case "game/balance":
                    return Reply.Json(new { user_id = u.Id, balance = u.Beads, chest = u.Chest > 0 });
                case "game/chest/open":
                {
                    var earned = u.Chest;
                    u.Beads += earned;
                    u.Chest = 0;
                    return Reply.Json(new { earnedCoins = earned, totalCoins = u.Beads });
                }
                case "game/wolking-time":
                {
                    var successes = u.Commits.Count(c => c.TaskType == 2 && c.Success && c.At.Date == today);
                    return Reply.Json(new
                    {
                        user_id = u.Id, quantity_tasks = QuestsPerDay, quest_completed = u.Quests.Count(q => q.at.Date == today),
                        wolking_time = Math.Min(1800, 180 + 60 * successes), homework_complited = u.Homework.Where(h => h.date == Program.Iso(today)).All(h => h.Done)
                    });
                }
                case "game/rewards-seq":
                {
                    // Each operation of a solved sequence earns a bead per digit, and one more goes into the chest.
                    var ops = ((req.Json as JsonObject)?["operations"] as JsonArray)?.Count ?? 0;
                    var digits = Math.Max(1, req.Int("digit_count", 1));
                    u.Beads += ops * digits;
                    u.Chest += ops;
                    return Reply.Json(new { earned = ops * digits, balance = u.Beads, chest = u.Chest });
                }
                case "initial-message":
                    u.ChatId = Guid.NewGuid().ToString();
                    return Reply.Json(new { message = $"Hello, {u.First}! Ask me anything, or send me an example such as 25+17-8.", uuid = u.ChatId });
                case "message":
                    // A message goes on the conversation that initial-message started.
                    if (u.ChatId == null || req.Arg("uuid") != u.ChatId)
                        return Reply.Nest("Chat not found", 404);
                    return Reply.Json(new { response = Chat(req.Arg("message") ?? "") });
            }

            return null;
        }

        /// <summary>One gift a UTC day: its coins go into the chest.</summary>
        static Reply Gift(User u, DateTime today)
        {
            if (u.GiftDay == today)
                return Reply.Json(new { ok = false, code = "ALREADY_CLAIMED", next_available_at = Program.Iso(today.AddDays(1)) });
            u.GiftDay = today;
            var amount = 50 + 10 * Math.Min(10, u.Commits.Count(c => c.Success && c.At.Date == today.AddDays(-1)));
            u.Chest += amount;
            return Reply.Json(new { ok = true, amount, coins_inside = u.Chest, next_available_at = Program.Iso(today.AddDays(1)) });
        }

        /// <summary>The chat bot works out sums and differences; anything else is acknowledged.</summary>
        static string Chat(string message)
        {
            var text = message.Replace(" ", "");
            if (Regex.IsMatch(text, @"^[+-]?\d{1,9}([+-]\d{1,9})+=?$"))
            {
                var sum = Regex.Matches(text, @"[+-]?\d+").Sum(m => long.Parse(m.Value));
                return $"{text.TrimEnd('=')} = {sum}";
            }

            return $"I got your message ({message.Trim().Length} characters). Send me an example like 25+17-8 and I will check it.";
        }
    }
}
