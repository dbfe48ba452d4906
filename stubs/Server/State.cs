// Stands in for the backend's data: accounts, profiles, groups, pupils, offices, devices, what the requests store, and the tokens.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Server
{
    class Account
    {
        public int Id;
        public string Email;
        public byte[] PasswordSha256;
        public List<User> Profiles = new List<User>();
    }

    /// <summary>A profile that can sign in, with everything the requests store for it.</summary>
    class User
    {
        public int Id;
        public string First;
        public string Last;
        public string Role;
        public int RoleId;
        public int GroupId;
        public int Status;
        public Account Account;
        public string Topic = "S4";
        public int Digits = 1;

        public int Beads = State.StartBeads;
        public int Chest;
        public HashSet<int> Built = new HashSet<int>();
        public Dictionary<int, HashSet<int>> Furniture = new Dictionary<int, HashSet<int>>();
        public int LastInterior;
        public List<(int quest, DateTime at)> Quests = new List<(int, DateTime)>();
        public DateTime GiftDay;

        public DateTime HomeworkDay;
        public List<Homework> Homework = new List<Homework>();
        public List<Commit> Commits = new List<Commit>();
        public List<(Homework hw, JsonObject result, DateTime at)> Results = new List<(Homework, JsonObject, DateTime)>();
        public List<JsonObject> OldStats = new List<JsonObject>();
        public List<int> Cards = new List<int>();

        public Customer Customer;
        public string ChatId;
    }

    /// <summary>A pupil as the teacher's lists show it; the student profile is one of them.</summary>
    class Pupil
    {
        public int id;
        public string first_name;
        public string last_name;
        public string email;
        public int course_id;
        public int status;
        public string percent = "0";
        public object days_stat = new { value = "0/10" };
        public object[] status_history = new object[0];
    }

    class Group
    {
        public int id;
        public string title;
        public int teacher_id;
        public string digit = "1";
        public string topic = "S4";
        public int lesson_day;
        public string lesson_time = "17:00";
        public string course_type = "0";
        public int school_id;
        public int geo_id;
        public float price;
        public string age = "7";
        public string created = Program.Iso(DateTime.UtcNow.Date.AddDays(-30));
        public string updated = Program.Iso(DateTime.UtcNow.Date);
        public ulong course_start_date = (ulong)Program.UnixMs(DateTime.UtcNow.Date.AddDays(-30));
        public int numbers_student;
        [System.Text.Json.Serialization.JsonIgnore] public string Message;
    }

    class Homework
    {
        public int id;
        public string created;
        public string updated;
        public int user_id;
        public string date;
        public string game_type;
        public string game_topic;
        public int width;
        public bool inline;
        public bool eabacus;
        public bool symmetric;
        public bool rounding;
        public int @base;
        public int start_time;
        public int playtime;
        public int min_time;
        public int max_time;
        public int order;
        public int? start_number;
        public int? hw_age = 7;
        [System.Text.Json.Serialization.JsonIgnore] public bool Done;
    }

    class Commit
    {
        public DateTime At;
        public string GameType;
        public string Topic;
        public int Width;
        public bool Eabacus;
        public bool Inline;
        public int TaskType;
        public bool Success;
        public List<(string op, int time)> Ops = new List<(string, int)>();
        public string MultValue;
    }

    class Customer
    {
        public int id;
        public int? course_id;
        public string created;
        public int role_id;
        public string first_name;
        public string last_name;
        public string phone = "";
        public string email_login;
        public string acc;
        public float? balance;
        public bool? isvip;
    }

    class Device
    {
        public string studentId;
        public string mac;
        public string number;
        public ulong last_seen;
        public int wifi_level = 3;
        public int battery_level = 100;
        public string lIP;
        public string lGw;
        public string lNm = "255.255.255.0";
        public string nameplate;
        public string sticker;
    }

    static class State
    {
        public static readonly object Gate = new object();
        public static readonly List<Account> Accounts = new List<Account>();
        public static readonly Dictionary<int, User> Users = new Dictionary<int, User>();
        public static readonly List<Pupil> Pupils = new List<Pupil>();
        public static readonly List<Group> Groups = new List<Group>();
        public static readonly List<(DateTime at, string id, string desc, int length)> Errors = new List<(DateTime, string, string, int)>();
        public static readonly List<(int user, int level, int correct, double time, DateTime at)> Olympiad = new List<(int, int, int, double, DateTime)>();
        public static readonly Dictionary<string, Device> Devices = new Dictionary<string, Device>(StringComparer.OrdinalIgnoreCase);
        public static readonly Random Rnd = Random.Shared;
        public static int NextId = 5000;
        /// <summary>The seeded student's last topic (S4 unless --topic gives another).</summary>
        public static string StudentTopic = "S4";
        /// <summary>The village bead balance each profile starts with.</summary>
        public static int StartBeads = 300;

        public static readonly object[] Offices =
        {
            new { geo_id = 31, title = "Центр|||Центр|||Central office|||Centro|||Central|||Central|||Central" },
            new { geo_id = 32, title = "Запад|||Захід|||West office|||Ovest|||West|||West|||West" }
        };

        public static void Seed()
        {
            var student = AddAccount(9001, "student@example.com", "student").Add(new User { Id = 1001, First = "Anna", Last = "Petrenko", Role = "student", RoleId = 5, GroupId = 501, Topic = StudentTopic });
            student.Cards.AddRange(new[] { 1, 2 });
            var teacher = AddAccount(9002, "teacher@example.com", "teacher").Add(new User { Id = 2001, First = "Olena", Last = "Koval", Role = "teach", RoleId = 4 });
            teacher.Customer = NewCustomer(teacher, 1000);
            // One sign-in, several profiles: the app lists them and the pupil picks one.
            var family = AddAccount(9003, "family@example.com", "family");
            family.Add(new User { Id = 1002, First = "Bohdan", Last = "Melnyk", Role = "student", RoleId = 5, GroupId = 501 });
            family.Add(new User { Id = 1003, First = "Iryna", Last = "Shevchuk", Role = "student", RoleId = 5, GroupId = 501 });

            Groups.Add(new Group { id = 501, title = "Soroban A", teacher_id = 2001, school_id = 31, geo_id = 31, lesson_day = 4, Message = "Lesson on Friday at 17:00. Practise topic S4 every day." });
            Groups.Add(new Group { id = 502, title = "Soroban B", teacher_id = 2001, digit = "2", topic = "B2", school_id = 32, geo_id = 32, lesson_day = 1, lesson_time = "16:30", Message = "Bring your abacus on Tuesday." });
            Pupils.Add(new Pupil { id = 1001, first_name = "Anna", last_name = "Petrenko", email = "student@example.com", course_id = 501, percent = "80" });
            Pupils.Add(new Pupil { id = 1002, first_name = "Bohdan", last_name = "Melnyk", email = "bohdan@example.com", course_id = 501, percent = "65" });
            Pupils.Add(new Pupil { id = 1003, first_name = "Iryna", last_name = "Shevchuk", email = "iryna@example.com", course_id = 501, percent = "90" });
            Pupils.Add(new Pupil { id = 1004, first_name = "Taras", last_name = "Bondar", email = "taras@example.com", course_id = 502, percent = "70" });
            Pupils.Add(new Pupil { id = 1005, first_name = "Mariia", last_name = "Lysenko", email = "mariia@example.com", course_id = 502, status = 1 });

            // Yesterday's olympiad results of the other pupils, so the ladder has a leader.
            var yesterday = DateTime.UtcNow.AddDays(-1);
            Olympiad.Add((1002, 1, 18, 95.5, yesterday));
            Olympiad.Add((1003, 1, 20, 88.0, yesterday));
        }

        static Account AddAccount(int id, string email, string password)
        {
            var account = new Account { Id = id, Email = email, PasswordSha256 = SHA256.HashData(Encoding.UTF8.GetBytes(password)) };
            Accounts.Add(account);
            return account;
        }

        static User Add(this Account account, User user)
        {
            user.Account = account;
            account.Profiles.Add(user);
            Users[user.Id] = user;
            return user;
        }

        public static Customer NewCustomer(User u, float balance)
        {
            return new Customer
            {
                id = 7000 + u.Id, course_id = u.GroupId == 0 ? null : u.GroupId, created = Program.Iso(DateTime.UtcNow), role_id = u.RoleId,
                first_name = u.First, last_name = u.Last, email_login = u.Account.Email, acc = "4000" + (7000 + u.Id).ToString("D12"), balance = balance, isvip = u.RoleId == 4
            };
        }

        /// <summary>"AA:BB:CC:DD:EE:FF=127.0.0.1" (a ":port" after the address is dropped: the app always adds 8081).</summary>
        public static void AddDevice(string spec)
        {
            var eq = spec.IndexOf('=');
            var mac = spec.Substring(0, eq);
            var ip = spec.Substring(eq + 1).Split(':')[0];
            Devices[mac] = new Device
            {
                mac = mac, lIP = ip, lGw = ip, number = (Devices.Count + 1).ToString(), nameplate = "TL-" + (Devices.Count + 1),
                sticker = (Devices.Count + 1).ToString(), last_seen = (ulong)DateTimeOffset.UtcNow.ToUnixTimeSeconds()
            };
        }

        public static void Print()
        {
            Console.WriteLine("Seeded accounts:");
            Console.WriteLine($"  student@example.com / student  -> profile 1001 Anna Petrenko (student, role_id 5, group 501, topic {StudentTopic})");
            Console.WriteLine("  teacher@example.com / teacher  -> profile 2001 Olena Koval (teacher, role_id 4, groups 501 and 502, bank card " + Users[2001].Customer.acc + ")");
            Console.WriteLine("  family@example.com / family    -> profiles 1002 Bohdan Melnyk and 1003 Iryna Shevchuk (students, group 501)");
            Console.WriteLine("  pupils without an account: 1004, 1005 (group 502)");
            foreach (var d in Devices.Values)
                Console.WriteLine($"  device {d.mac} at {d.lIP}");
        }

        public static IEnumerable<Pupil> PupilsOf(User teacher) =>
            Pupils.Where(p => Groups.Any(g => g.id == p.course_id && g.teacher_id == teacher.Id));

        // ---- tokens: HS256 JWTs carrying user_id, iat and exp, which the app reads as JwtToken ----

        static readonly byte[] Secret = Encoding.UTF8.GetBytes("backend-stand-in-secret");

        public static string Jwt(int userId, string typ, int lifeSeconds)
        {
            var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            var head = B64(Encoding.UTF8.GetBytes("{\"alg\":\"HS256\",\"typ\":\"JWT\"}"));
            var body = B64(JsonSerializer.SerializeToUtf8Bytes(new { user_id = userId, iat = now, exp = now + lifeSeconds, typ, jti = Interlocked.Increment(ref NextId) }));
            return head + "." + body + "." + B64(HMACSHA256.HashData(Secret, Encoding.ASCII.GetBytes(head + "." + body)));
        }

        /// <summary>Null unless the signature is ours; expiry is left to the caller.</summary>
        public static JsonObject ReadJwt(string token)
        {
            var parts = (token ?? "").Split('.');
            if (parts.Length != 3 || B64(HMACSHA256.HashData(Secret, Encoding.ASCII.GetBytes(parts[0] + "." + parts[1]))) != parts[2])
                return null;
            var s = parts[1].Replace('-', '+').Replace('_', '/');
            return JsonNode.Parse(Convert.FromBase64String(s.PadRight(s.Length + (4 - s.Length % 4) % 4, '='))) as JsonObject;
        }

        public static bool Expired(JsonObject t) => (long)t["exp"] < DateTimeOffset.UtcNow.ToUnixTimeSeconds();

        static string B64(byte[] data) => Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');

        /// <summary>
        /// The signed-in profile of a request, from its Authorization header or its form token.
        /// The error follows the request's scheme: the main API's {"error"} or the v2 "Unauthorized".
        /// </summary>
        public static User Auth(Req req, out Reply error, string typ = "access")
        {
            var bearer = req.Scheme == "Bearer";
            var token = req.Token;
            if (string.IsNullOrEmpty(token) || token == "GUEST")
                token = req.Arg("token");
            var t = ReadJwt(token);
            error = null;
            if (string.IsNullOrEmpty(token) || token == "GUEST")
            {
                // A guest has no account here; the app's default branch then hands its callback null.
                error = bearer ? Reply.Nest("Unauthorized: guest", 403) : Reply.Error("Unauthorized", 401);
                return null;
            }


            if (t == null || (string)t["typ"] != typ || !Users.TryGetValue((int)t["user_id"], out var user))
            {
                error = bearer ? Reply.Unauthorized() : Reply.Error("Not find user", 401);
                return null;
            }

            if (Expired(t))
            {
                error = bearer ? Reply.Unauthorized() : Reply.Error("Token is outdated", 401);
                return null;
            }

            return user;
        }

        // ---- homework: two items a day for the student, from its topic and digits ----

        public static void EnsureHomework(User u)
        {
            var today = DateTime.UtcNow.Date;
            if (u.HomeworkDay == today || u.RoleId != 5)
                return;
            u.HomeworkDay = today;
            u.Homework.Add(NewHomework(u, "Ded", u.Topic, u.Digits, 1, 180));
            u.Homework.Add(NewHomework(u, "Mult", "M3", 2, 2, 120));
        }

        static Homework NewHomework(User u, string type, string topic, int width, int order, int playtime)
        {
            var now = Program.Iso(DateTime.UtcNow);
            return new Homework
            {
                id = Interlocked.Increment(ref NextId), created = now, updated = now, user_id = u.Id, date = Program.Iso(DateTime.UtcNow.Date),
                game_type = type, game_topic = topic, width = width, eabacus = type != "Mult", order = order, playtime = playtime, start_time = 1500
            };
        }
    }
}
