/*
 * Covers the teacher app. Each scripted run starts it through Teacher with the backend settings
 * and /teacher, then asserts on the printed dumps, the backend log and the SQLite file in the
 * run's data folder. Tests cover group caching and creation, offline sign-in and its time window,
 * and refused sign-ins. In live lessons, Pupil tasks sign in over HTTP and answer over the
 * backend's socket while the teacher run goes on. Lesson totals and group JSON parsing are tested
 * in process, and the abacus list against a device stub process.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using SQLite;
using TeacherPro;
using TeacherPro.Panels;
using Xunit;

namespace MelraRa.Tests
{
    public class TeacherTests
    {
        /// <summary>
        /// Opens the start window, signs in with the teacher account, and waits for the menu.
        /// </summary>
        const string SignIn = "wait 1\ncall StartWind.startBtn OnClick\nwait 1\nset AuthPage.login.text teacher@example.com\n" +
                              "set AuthPage.password.text teacher\ncall AuthPage OnStartButton\nwait 4\n";

        // What the run threw, less the log of the character's village backdrop, a scene that the teacher scene does not name.
        static IEnumerable<string> Faults(string output) =>
            output.Split('\n').Where(l => l.StartsWith("[Exception]") && !l.Contains("Bundle with name  not found"));

        // This class's abacus: on a loopback address of its own (at port 8081, as the app expects), apart from other runs' abacuses.
        const string AbacusIp = "127.0.34.1", AbacusMac = "AA-BB-CC-DD-EE-34";

        // The teacher app, its LAN sweep kept to that address.
        static string Teacher(Backend backend, string commands, string workDir = null) =>
            App.Run(null, commands, backend.Settings.Replace("/scanIps=127.0.0.1", "/scanIps=" + AbacusIp) + " /teacher", workDir);

        /// <summary>
        /// Reads under a lock, because a started device process writes to the builder while the
        /// test polls it.
        /// </summary>
        static string Log(StringBuilder output)
        {
            lock (output)
                return output.ToString();
        }

        /// <summary>
        /// The app's SQLite file in the run's data/persistent folder. Tests open it both before a
        /// run, to seed it, and after, to check it.
        /// </summary>
        static string Db(string workDir) => Path.Combine(workDir, "data", "persistent", "QuavivexTeacherPro.db");

        /// <summary>
        /// The group is created from dropdown values, and a second run in the same folder reads the
        /// list again; both must show the backend's group and the new one.
        /// </summary>
        [Fact]
        public void J34_TeacherSeesGroupsCachedInSqliteAndCreatesAGroupKeptThere()
        {
            using var backend = new Backend();
            var workDir = Programs.NewFolder();

            // A group without a name is refused, its name field showing its warning.
            var output = Teacher(backend, SignIn + "call GroupsPanel AddGroup\nwait 2\ncall GroupWind SaveChanges\n" +
                "print GroupWind.nameInputField.gameObject.InputChecker.warningImage.activeSelf\nset GroupWind.nameInputField.text Evening\n" +
                "set GroupWind.dayWeekDrop.value 3\nset GroupWind.hoursDrop.value 18\nset GroupWind.minutesDrop.value 2\n" +
                "set GroupWind.typeGroupDrop.value 1\nset GroupWind.officeDropdown.value 1\ncall GroupWind SaveChanges\nwait 3\ndump MenuPage\ndump GroupsPanel.parent", workDir);
            var again = Teacher(backend, SignIn + "dump GroupsPanel.parent", workDir);

            Assert.Contains("GET /panel/offices", backend.Log);
            Assert.Contains("InputChecker.warningImage.activeSelf = True", output);
            Assert.Contains("userNameTxt text=\"Olena Koval\"", output);
            foreach (var text in new[] { output, again })
            {
                Assert.Contains("titleText text=\"Soroban A\"", text);
                Assert.Contains("studentsCountText text=\"3\"", text);
                Assert.Contains("titleText text=\"Evening\"", text);
                Assert.Contains("timeText text=\"18:30\"", text);
                Assert.Empty(Faults(text));
            }
            // The cache holds the two backend groups and the four pupils of teacher 2001, while
            // the created group sits alone in the Group table.
            using var db = new SQLiteConnection(Db(workDir));
            Assert.Equal(new[] { "Soroban A", "Soroban B" }, db.Table<CacheGroup>().ToList().Select(g => g.dbName).OrderBy(n => n));
            Assert.Equal(4, db.ExecuteScalar<int>("select count(*) from CacheStudent where dbTeacherId = 2001"));
            var created = db.Table<Group>().Single();
            // The dropdowns trace to the row: day value 3 becomes lesson_day 2, hour 18 and minute
            // value 2 become 18:30, and office value 1 becomes school_id 31.
            Assert.Equal(("Evening", 2, "18:30", 31, 2001), (created.dbName, created.lesson_day, created.lesson_time, created.school_id, created.dbTeacherId));
        }

        [Fact]
        public void J34_OfflineAGroupsPupilsComeFromTheCache()
        {
            // Not in a using, because it is disposed while the teacher run is still going.
            var backend = new Backend();
            // The run is started as a task so the backend can be stopped once the groups list has
            // been served, leaving the later OpenGroup calls without it.
            var app = Task.Run(() => Teacher(backend, SignIn + "wait 4\ncall TProUIManager OpenGroup 502\nwait 2\ncall TProUIManager OpenGroup 502\n" +
                "wait 2\nprint Session.TestVar3\ndump PreGamePanel.content"));
            // Polls up to 600 × 100 ms for the groups request.
            for (var i = 0; i < 600 && !backend.Log.Contains("GET /panel/groups -> 200"); i++)
                Thread.Sleep(100);
            backend.Dispose();

            // Result blocks until the teacher run has ended.
            var output = app.Result;

            Assert.Contains("Session.TestVar3 = True", output);
            // Only the last dump is searched, after the final OpenGroup.
            Assert.Contains("nameText text=\"Taras Bondar\"", output.Substring(output.LastIndexOf("> dump")));
        }

        [Fact]
        public void J34_WithTheBackendStoppedTheLastTeacherSignsInOfflineInsideTheWindowOnly()
        {
            // The first run only signs in online, leaving credentials and caches in the folder.
            // The backend is then disposed, so the next two runs are offline.
            var workDir = Programs.NewFolder();
            var backend = new Backend();
            Teacher(backend, SignIn, workDir);
            backend.Dispose();

            var offline = Teacher(backend, SignIn + "dump MenuPage\ndump GroupsPanel.parent\ncall TProUIManager OpenGroup 502\nwait 2\ndump PreGamePanel.content", workDir);
            // Eight days after the last online sign-in.
            var late = Teacher(backend, $"call SecurePlayerPrefs SetString dateOnline {DateTimeOffset.UtcNow.AddDays(-8).ToUnixTimeSeconds()} true\n" +
                SignIn + "dump AuthPage", workDir);

            // The offline run must show the cached teacher name, Offline status, the cached group
            // and that group's pupils.
            Assert.Contains("userNameTxt text=\"Olena Koval\"", offline);
            Assert.Contains("onlineTxt text=\"Offline\"", offline);
            Assert.Contains("titleText text=\"Soroban A\"", offline);
            Assert.Contains("nameText text=\"Taras Bondar\"", offline.Substring(offline.LastIndexOf("> dump")));
            Assert.Empty(Faults(offline));
            // With dateOnline set eight days back, outside the window, the same sign-in is refused
            // as a wrong login.
            Assert.Contains("Placeholder text=\"Wrong login or password\"", late);
            Assert.DoesNotContain("userNameTxt text=\"Olena Koval\"", late);
        }

        /// <summary>
        /// A pupil's valid account is refused with its own message, unlike a wrong password, and in
        /// neither case are groups requested.
        /// </summary>
        [Theory]
        [InlineData("teacher@example.com", "wrong", "Placeholder text=\"Wrong login or password\"")]
        [InlineData("student@example.com", "student", "message text=\"A teacher's account is needed\"")]
        public void J34_SignInIsRefusedForAWrongPasswordAndForAPupil(string email, string password, string shown)
        {
            using var backend = new Backend();

            // The teacher script is reused by swapping the email and the password. "text
            // teacher\n" matches only the password line, since the login line goes on with an @.
            var output = Teacher(backend, SignIn.Replace("teacher@example.com", email).Replace("text teacher\n", $"text {password}\n") +
                "dump AuthPage\ndump PopupController");

            Assert.Contains(shown, output);
            Assert.DoesNotContain("GET /panel/groups", backend.Log);
            Assert.Empty(Faults(output));
        }

        /// <summary>
        /// The teacher run is a task so the test can act as a pupil at the same time. The pupil
        /// joins once the backend logs the teacher joining group 501.
        /// </summary>
        [Fact]
        public void J35_LiveLessonSendsTheExampleToAJoinedPupilAndItsAnswerReachesTheStatPanel()
        {
            using var backend = new Backend();
            var app = Task.Run(() => Teacher(backend, SignIn + "call TProUIManager OpenGroup 501\nwait 4\ndump PreGamePanel.content\n" +
                "call PreGamePanel.startGameBtn OnClick\nwait 1\nset S/levels/4.toggle.On true\ncall S/levels/4.button OnClick\n" +
                "call GameSettingsPanel OnStart\nwait 12\nset GamePanel.resultInputField.text 0\ncall GamePanel.checkButton OnClick\n" +
                "wait 3\ndump StatGamePanel.content"));
            var watch = Stopwatch.StartNew();
            // Waits up to 60 seconds, or until the teacher run ends early.
            while (!backend.Log.Contains("lesson: teacher 2001 joined group 501") && watch.Elapsed.TotalSeconds < 60 && !app.IsCompleted)
                Thread.Sleep(100);

            // Pupil returns the sum it answered with, and the stat panel's answer column must show
            // that sum.
            var sum = Pupil(backend.Port, 501, app).Result;
            var output = app.Result;

            Assert.Contains("nameText text=\"Anna Petrenko\"\n    statusText text=\"Online\"", output);
            Assert.Contains("lesson: 2001 -> generate_sequance_custom", backend.Log);
            Assert.Contains($"lesson: 1001 -> result {{\"response\":\"{sum}\"}}", backend.Log);
            Assert.Contains($"studentText text=\"Anna Petrenko\"\n    speedText text=\"-\"\n    actionsText text=\"3\"\n    answerText text=\"{sum}\"\n" +
                "    abacusStatusText text=\"Online\"", output);
            Assert.Empty(Faults(output));
        }

        [Fact]
        public void J45_AtTheLessonsTimeUpEndWithItsConfirmationEndsTheLesson()
        {
            using var backend = new Backend();

            // Setting the lesson timer to 2700 brings up the continue window. Ending from it asks
            // for confirmation, and yes clears the current lesson and leaves the statistics panel
            // shown.
            var output = Teacher(backend, SignIn + "call TProUIManager OpenGroup 501\nwait 3\ncall PreGamePanel.startGameBtn OnClick\nwait 1\n" +
                "set LessonManager._currentLesson.timer 2700\nwait 1\nprint LessonContinueWind.leanWind.On\ncall LessonContinueWind.endBtn OnClick\nwait 1\n" +
                "print EndLessonWind.leanWind.On\ncall EndLessonWind.yesBtn OnClick\nwait 1\nprint LessonManager._currentLesson\nprint LessonContinueWind.leanWind.On\n" +
                "print StatGamePanel.isActiveAndEnabled");

            Assert.Contains("LessonContinueWind.leanWind.On = True", output);
            Assert.Contains("EndLessonWind.leanWind.On = True", output);
            Assert.Contains("LessonManager._currentLesson = null", output);
            Assert.Contains("LessonContinueWind.leanWind.On = False", output);
            Assert.Contains("StatGamePanel.isActiveAndEnabled = True", output);
        }

        // The pupil's app: signs in, joins the group's lesson socket and answers the first example with its sum, or each example
        // rightly or wrongly as right says; it stays until the lesson ends.
        static async Task<int> Pupil(int port, int group, Task lesson, string email = "student@example.com", string password = "student", int profile = 1001,
            params bool[] right)
        {
            // Talks to the backend directly: HTTP for sign-in on its loopback port, then socket.io
            // over a raw WebSocket.
            using var http = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{port}/") };
            // Posts a form-encoded body and parses the JSON reply.
            async Task<JsonNode> Post(string path, string body) =>
                JsonNode.Parse(await (await http.PostAsync(path, new StringContent(body, Encoding.UTF8, "application/x-www-form-urlencoded"))).Content.ReadAsStringAsync());
            // The password is sent base64 encoded as passwordHash. The login reply's
            // transactionKey selects the profile, and that reply's token opens the socket.
            var key = (await Post("panel/auth/login", $"email={email}&passwordHash=" + Convert.ToBase64String(Encoding.UTF8.GetBytes(password))))["payload"]["transactionKey"];
            var token = (await Post("panel/auth/profile-selection", $"id={profile}&transactionKey=" + key))["payload"]["token"];
            using var ws = new ClientWebSocket();
            // One 90-second budget covers connecting and every receive and send.
            using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(90));
            // EIO=3 with transport=websocket connects straight to the WebSocket transport,
            // carrying role, group and token in the query.
            await ws.ConnectAsync(new Uri($"ws://127.0.0.1:{port}/socket.io/?role=student&group={group}&token={token}&EIO=3&transport=websocket"), timeout.Token);
            var buffer = new byte[8192];
            var first = 0;
            // Answers at least one example, or one for each entry of right; example counts only
            // the frames that were answered.
            for (var example = 0; example < Math.Max(1, right.Length);)
            {
                var r = await ws.ReceiveAsync(buffer, timeout.Token);
                var frame = Encoding.UTF8.GetString(buffer, 0, r.Count);
                // Socket.io event frames start with 42 and a JSON array; any frame other than a
                // sequance event is skipped and not counted.
                if (!frame.StartsWith("42[\"sequance\""))
                    continue;
                // The numbers arrive as strings in the second element's sequence, and their sum is
                // the right answer: "5","-2","3" gives 6.
                var sum = JsonNode.Parse(frame.Substring(2))[1]["sequence"].AsArray().Sum(n => int.Parse((string)n));
                first = example == 0 ? sum : first;
                // With no flags every answer is the sum, and a false flag sends sum + 1.
                var answer = right.Length == 0 || right[example] ? sum : sum + 1;
                example++;
                await Task.Delay(1000);
                await ws.SendAsync(Encoding.UTF8.GetBytes($"42[\"result\",{{\"response\":\"{answer}\"}}]"), WebSocketMessageType.Text, true, timeout.Token);
            }
            // Stays connected until the teacher run ends, then returns the first example's sum.
            await lesson;
            return first;
        }

        /// <summary>
        /// Three pupils answer two examples each: the first answers both wrong, the second one
        /// right, the third both right. The table must therefore show 0, 1 and 2 right answers,
        /// with 6 actions each.
        /// </summary>
        [Fact]
        public void J35_TheEndTableCountsEachOnlinePupilsRightAnswers()
        {
            using var backend = new Backend();
            // One example round: start, wait, then the teacher enters 0 and checks. It is played
            // twice, with startAgainBtn in between.
            const string example = "call GameSettingsPanel OnStart\nwait 12\nset GamePanel.resultInputField.text 0\ncall GamePanel.checkButton OnClick\nwait 3\n";
            var app = Task.Run(() => Teacher(backend, SignIn + "call TProUIManager OpenGroup 501\nwait 4\n" +
                "call PreGamePanel.startGameBtn OnClick\nwait 1\nset S/levels/4.toggle.On true\ncall S/levels/4.button OnClick\n" + example +
                "call StatGamePanel.startAgainBtn OnClick\nwait 1\n" + example + "call StatGamePanel.endLessonBtn OnClick\nwait 1\n" +
                "call EndLessonWind.yesBtn OnClick\nwait 2\ndump StatGamePanel.content"));
            var watch = Stopwatch.StartNew();
            while (!backend.Log.Contains("lesson: teacher 2001 joined group 501") && watch.Elapsed.TotalSeconds < 60 && !app.IsCompleted)
                Thread.Sleep(100);

            var pupils = new[]
            {
                Pupil(backend.Port, 501, app, "student@example.com", "student", 1001, false, false),
                Pupil(backend.Port, 501, app, "family@example.com", "family", 1002, true, false),
                Pupil(backend.Port, 501, app, "family@example.com", "family", 1003, true, true)
            };
            // Each pupil task itself awaits the teacher run, so WaitAll also covers the run's end.
            Task.WaitAll(pupils);
            var output = app.Result;

            var table = output.Substring(output.LastIndexOf("> dump StatGamePanel.content"));
            Assert.Contains("studentText text=\"Anna Petrenko\"\n    speedText text=\"-\"\n    actionsText text=\"6\"\n    answerText text=\"0\"", table);
            Assert.Contains("studentText text=\"Bohdan Melnyk\"\n    speedText text=\"-\"\n    actionsText text=\"6\"\n    answerText text=\"1\"", table);
            Assert.Contains("studentText text=\"Iryna Shevchuk\"\n    speedText text=\"-\"\n    actionsText text=\"6\"\n    answerText text=\"2\"", table);
            Assert.Empty(Faults(output));
        }

        [Fact]
        public void J35_LessonTotalsAddUpEachPupilsExamples()
        {
            // Two examples for 1001 and one for 1002 give two totals. For 1001, actions 3 + 4 = 7,
            // mistakes 1 + 0 = 1, and 6 correct match 7 - 1. Speed is (2000 + 4000) / 2 = 3000,
            // and the last example supplies answer 9 and mistakesText.
            var anna = new Student { id = 1001 };
            var lesson = new GroupLesson(new Group { id = 501 });
            lesson.AddStat(new List<ResultStore> { new ResultStore { student = anna, actions = 3, mistakes = 1, answer = 5, speed = 2000 } });
            lesson.AddStat(new List<ResultStore> { new ResultStore { student = anna, actions = 4, mistakes = 0, answer = 9, speed = 4000, mistakesText = "0000" } });
            lesson.AddStat(new List<ResultStore> { new ResultStore { student = new Student { id = 1002 }, actions = 3, answer = 4 } });

            var totals = lesson.GetLessonStats();

            Assert.Equal(2, totals.Count);
            var a = totals.Single(s => s.student == anna);
            Assert.Equal((7, 1, 6, 3000f, 9, "0000"), (a.actions, a.mistakes, a.correctNum, a.speed, a.answer, a.mistakesText));
        }

        [Theory]
        [InlineData("{\"id\":501,\"title\":\"Soroban A\"}", "Soroban A", 501)]
        [InlineData("{\"id\":7,\"title\":{\"ua\":\"Група\",\"en\":\"Group\"}}", "Група", 7)]
        [InlineData("{\"id\":7,\"title\":{\"en\":\"Group\"}}", "Group", 7)]
        [InlineData("{\"id\":7,\"title\":{}}", "НЕТ ИМЕНИ", 7)]
        [InlineData("{\"id\":0,\"dbId\":5,\"dbName\":\"Evening\",\"title\":\"\"}", "Evening", -5)]
        public void J34_AGroupIsNamedFromItsTitleInAnyFormAndALocalOneHasANegativeId(string json, string title, int groupId)
        {
            // The converter accepts a title as a string or as an object of languages, taking ua
            // before en and a fixed default when neither exists. A local group with id 0 and dbId
            // 5 is named from dbName and gets id -5.
            var group = JsonConvert.DeserializeObject<Group>(json, new Api.GroupItemConverter());

            Assert.Equal((title, groupId), (group.Title, group.GroupId));
        }

        /// <summary>
        /// The database is seeded with the abacus whose stub process runs and with a second abacus
        /// that has no device behind it.
        /// </summary>
        [Fact]
        public void J36_AbacusListShowsLiveDigitsAndKeepsAnEditedStickerAndADeletion()
        {
            using var backend = new Backend();
            var workDir = Programs.NewFolder();
            // The abacuses an earlier setup saved: the one on the desk and one that is away.
            Directory.CreateDirectory(Path.GetDirectoryName(Db(workDir)));
            using (var db = new SQLiteConnection(Db(workDir)))
            {
                // The table is created here so the app opens an existing database holding both
                // rows.
                db.CreateTable<TorleLixStore>();
                db.Insert(new TorleLixStore { mac = AbacusMac, ip = AbacusIp });
                db.Insert(new TorleLixStore { mac = "AA-BB-CC-DD-EE-0F", ip = "127.0.0.15", number = "15" });
            }
            var abacusLog = new StringBuilder();
            // The device stub gets its address, MAC, digits, battery and the backend socket for
            // lookup; its output is kept for the POWEROFF check.
            var abacus = Programs.Start(Programs.Dll("stubs/Device", "Device"),
                $"--ip {AbacusIp} --mac {AbacusMac} --digits 42 --battery 77 --lookup ws://127.0.0.1:{backend.Port}/", Programs.NewFolder(), abacusLog);
            string output;
            try
            {
                // Waits up to 10 seconds for the stub to report that it registered.
                for (var i = 0; i < 100 && !Log(abacusLog).Contains("registered with"); i++)
                    Thread.Sleep(100);
                // After the live abacus's sticker is edited, all abacuses are selected and the
                // live one's toggle turned off. Deleting the selection then removes only the away
                // abacus, and offAbacusBtn sends the live one a power-off.
                output = Teacher(backend, SignIn + "set TProUIManager.abacusTogg.On true\nwait 8\ndump AbacusPanel.content\n" +
                    "call AbacusPanel/content/prefabAbacus(Clone)/editBtn OnClick\nwait 1\nset EditAbacusWind.stickerText.text Desk 3\n" +
                    "call EditAbacusWind OnSaveClick\nwait 1\ncall AbacusPanel OnSelectAll true\n" +
                    "call AbacusPanel/content/prefabAbacus(Clone)/selectToggle TurnOff\ncall AbacusPanel.deleteSelectedAbacusBtn OnClick\nwait 1\n" +
                    "call AbacusPanel.offAbacusBtn OnClick\nwait 2\ndump AbacusPanel.content", workDir);
            }
            finally
            {
                // The stub is stopped even when the run fails.
                Programs.Stop(abacus);
            }

            // The first dump must show live digits and battery for the running abacus and a dash
            // for the away one. The last dump must show the new sticker and lack the deleted
            // abacus.
            var listed = output.Substring(output.IndexOf("> dump AbacusPanel.content"));
            Assert.Contains($"macText text=\"{AbacusMac}\"\n    digitsText text=\"42\"", listed);
            Assert.Contains("batteryText text=\"77\"", listed);
            Assert.Contains("macText text=\"AA-BB-CC-DD-EE-0F\"\n    digitsText text=\"-\"", listed);
            var last = output.Substring(output.LastIndexOf("> dump AbacusPanel.content"));
            Assert.Contains("nameText text=\"Desk 3\"", last);
            Assert.DoesNotContain("AA-BB-CC-DD-EE-0F", last);
            Assert.Contains("POWEROFF", Log(abacusLog));
            Assert.Empty(Faults(output));
            using var saved = new SQLiteConnection(Db(workDir));
            // Only the live abacus row remains, with the edited sticker saved as localSticker.
            Assert.Equal(new[] { (AbacusMac, "Desk 3") }, saved.Table<TorleLixStore>().ToList().Select(t => (t.mac, t.localSticker)));
        }

        [Fact]
        public void J36_TwentySignInsThatEditAnAbacusStickerKeepOneRowForIt()
        {
            // --device tells the backend about the abacus at this address.
            using var backend = new Backend($"--device {AbacusMac}={AbacusIp}");
            var workDir = Programs.NewFolder();
            Directory.CreateDirectory(Path.GetDirectoryName(Db(workDir)));
            using (var db = new SQLiteConnection(Db(workDir)))
            {
                db.CreateTable<TorleLixStore>();
                db.Insert(new TorleLixStore { mac = AbacusMac, ip = AbacusIp });
            }
            // Twenty sign-ins share one folder, and each first resets sticker to old so the
            // sign-in's lookup writes the row again.
            for (var i = 1; i <= 20; i++)
            {
                // The backend's sticker differs from the saved one, so the lookup at sign-in writes the abacus while the sign-in caches groups and pupils.
                using (var db = new SQLiteConnection(Db(workDir)))
                    db.Execute("update Torlelixs set sticker = ?", "old");
                // Each run edits the local sticker to Desk i.
                Teacher(backend, SignIn + "set TProUIManager.abacusTogg.On true\nwait 1\ncall AbacusPanel/content/prefabAbacus(Clone)/editBtn OnClick\nwait 1\n" +
                    $"set EditAbacusWind.stickerText.text Desk {i}\ncall EditAbacusWind OnSaveClick\nwait 1", workDir);
            }

            using var saved = new SQLiteConnection(Db(workDir));
            // After twenty runs there is still one row, holding sticker 1 from the backend's
            // lookup and the last edit, Desk 20.
            Assert.Equal(new[] { (AbacusMac, "1", "Desk 20") }, saved.Table<TorleLixStore>().ToList().Select(t => (t.mac, t.sticker, t.localSticker)));
        }
    }
}
