/*
 * End-to-end tests of the village scene. Each one scripts the app with wait, call, set, print,
 * dump and key commands against a fake Backend, then asserts on the printed output and on the
 * backend's request log. Scripts are built from shared pieces: Student or Guest login, Village to
 * open the building panel, and Construct for each purchase. Several tests run the app twice in one
 * work folder to check what a later start keeps. HomeworkDone prepares the backend through its
 * HTTP API before the app starts. RunAnswering drives a live process so it can answer an exercise
 * from numbers the backend sends mid-run. The last test reaches a private static method by
 * reflection.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace MelraRa.Tests
{
    public class VillageTests
    {
        /// <summary>
        /// Logs in with the same credentials HomeworkDone uses, so both act on one backend account.
        /// </summary>
        internal const string Student = @"wait 3
call UIGreetings OnStartBtn
wait 1
call UIUserTypePanel OnUser
set UIAuthorizationPanel.login.text student@example.com
set UIAuthorizationPanel.password.text student
call UIAuthorizationPanel OnStartButton
wait 6
";

        const string Guest = @"wait 3
call UIGreetings OnStartBtn
wait 1
call UIUserTypePanel OnGuest
wait 6
";

        // The village panel, a building's description and its construct button.
        const string Village = "call UIGameTypePanel GoBuildingConstructPanel\nwait 2\n";

        /// <summary>
        /// The building name is quoted because names such as "Farmhouse (2)" contain spaces and
        /// parentheses. The 7 s wait lets the purchase round trip finish before the next command.
        /// </summary>
        static string Construct(string building) => $"call UIBuildingConstructPanel OpenDescription \"{building}\"\nwait 1\ncall ButtonsPopup OnYesButtonClick\nwait 7\n";

        // The walker's start prints this.
        const string Walking = "ismobinput = False";

        /// <summary>
        /// Today's homework handed in through the backend's own API, as an earlier session would: the student may walk.
        /// </summary>
        static void HomeworkDone(Backend backend)
        {
            using var http = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{backend.Port}/") };
            // Sends form fields url-encoded only when there are any, passes the token as a Basic
            // credential unchanged, and returns the reply's "payload" node. The call blocks on
            // .Result.
            JsonNode Send(HttpMethod method, string path, string token, params (string, string)[] form)
            {
                var request = new HttpRequestMessage(method, path) { Content = form.Length == 0 ? null : new FormUrlEncodedContent(form.Select(f => new KeyValuePair<string, string>(f.Item1, f.Item2))) };
                if (token != null)
                    request.Headers.Authorization = new AuthenticationHeaderValue("Basic", token);
                return JsonNode.Parse(http.Send(request).Content.ReadAsStringAsync().Result)["payload"];
            }

            // The password goes as base64 of its UTF-8 bytes. The login key is then exchanged at
            // profile-selection for profile 1001's key, which serves as the token for the homework
            // calls.
            var account = Send(HttpMethod.Post, "panel/auth/login", null, ("email", "student@example.com"), ("passwordHash", Convert.ToBase64String(Encoding.UTF8.GetBytes("student"))))["transactionKey"];
            var token = (string)Send(HttpMethod.Post, "panel/auth/profile-selection", null, ("id", "1001"), ("transactionKey", (string)account))["transactionKey"];
            // Each homework listed for the student is handed in with an empty results array, which
            // is enough for the backend to count it as done.
            foreach (var homework in Send(HttpMethod.Get, "panel/homework/student", token)["results"]["results"].AsArray())
                Send(HttpMethod.Post, "panel/homework/student", token, ("homework_id", homework["id"].ToString()), ("results", "[]"));
        }

        // Where the farmer of farmhouse 2 is: on his route, a square from (40, 0, 40) to (52, 0, 52) in front of his house.
        static System.Numerics.Vector3 Farmer(string output, int nth)
        {
            // Takes the nth printed position and throws if fewer were printed. Only X and Z are
            // range-checked, because the route lies flat.
            var at = Regex.Matches(output, @"Farmer\(Clone\)\.transform\.position = \(([-\d.]+), ([-\d.]+), ([-\d.]+)\)")[nth].Groups;
            float Parse(int i) => float.Parse(at[i].Value, System.Globalization.CultureInfo.InvariantCulture);
            var farmer = new System.Numerics.Vector3(Parse(1), Parse(2), Parse(3));
            Assert.InRange(farmer.X, 40f, 52f);
            Assert.InRange(farmer.Z, 40f, 52f);
            return farmer;
        }

        [Fact]
        public void J16_StudentBuildsWhatTheBackendsBeadsPayForAndMayNotWalkBeforeHomework()
        {
            // 600 beads pay for exactly two of the three constructs. The log must show two 200
            // replies, the third attempt must show "Not enough beads", and the balance must end at
            // 0.
            using var backend = new Backend("--beads 600");
            var dir = Programs.NewFolder();

            // The farmer's position is printed twice, 2 s apart, to show he moves. OnWalk comes
            // last, and because homework is not done the walker must not start.
            var output = App.Run(backend, Student + Village + Construct("School") + Construct("Farmhouse (2)") + Construct("Farmhouse (1)") +
                "print DefaultPopup.UIWarning.message.text\nprint Farmer(Clone).transform.position\nwait 2\nprint Farmer(Clone).transform.position\n" +
                "dump UIBuildingConstructPanel\ncall UIBuildingConstructPanel OnWalk\nwait 1", workDir: dir);
            // The next start, in Ukrainian.
            var next = App.Run(backend, Student + Village + "print Farmer(Clone).transform.position\nset UIPublicPanel.languageDropdown.value 4\nwait 1\n" + Village +
                "call UIBuildingConstructPanel OpenDescription \"Farmhouse (2)\"\nwait 1\nprint DefaultPopup.UIWarning.message.text\ndump UIBuildingConstructPanel", workDir: dir);

            Assert.Equal(2, Regex.Matches(backend.Log, "game/buildings/construct -> 200").Count);
            Assert.Contains("{\"building_id\":1}", output);
            Assert.Contains("{\"building_id\":3}", output);
            Assert.Contains("DefaultPopup.UIWarning.message.text = Not enough beads", output);
            Assert.Contains("beadsText text=\"Balance: 0\"", output);
            // Carriage returns are removed so this two-line match works whatever line endings the
            // output uses.
            Assert.Contains("buildingPriceText text=\"100\"\n      constructed isOn=True", output.Replace("\r", ""));
            Assert.Contains("buildingNameText text=\"Farmer's house 2\"", output);
            Assert.Contains("\"homework_complited\":false", output);
            Assert.DoesNotContain(Walking, output);
            // The farmer of the farmhouse built walks his route, and is there again at the next start.
            Assert.NotEqual(Farmer(output, 0), Farmer(output, 1));
            // The second start only needs the farmer to be on his route again; Farmer throws if no
            // position was printed.
            Farmer(next, 0);
            Assert.Contains("DefaultPopup.UIWarning.message.text = Тут живе фермер.", next);
            Assert.Contains("buildingNameText text=\"Будинок фермера 2\"", next);
            Assert.DoesNotContain("[Exception]", output + next);
        }

        [Fact]
        public void J16_GuestWalksForTheOfflineWalkTimeUntilEscape()
        {
            using var backend = new Backend();

            // The walk starts without homework because the session is a guest. Escape must remove
            // the walker and bring the construct panel back under UIPrimeController.
            var output = App.Run(backend, Guest + Village + "call UIBuildingConstructPanel OnWalk\nwait 3\nprint SaveManager.currentSave.walkTimeRemaining\nkey Escape\nwait 1\ndump walkingGrandpaPrefab(Clone)\ndump UIPrimeController");

            Assert.Contains(Walking, output);
            // Reads the number after the first "walkTimeRemaining = " up to the end of its line,
            // with invariant culture. After about 3 s of walking it must lie between 170 and 179.
            var left = float.Parse(output.Split("walkTimeRemaining = ")[1].Split('\n')[0], System.Globalization.CultureInfo.InvariantCulture);
            Assert.InRange(left, 170f, 179f);
            Assert.Contains("no target walkingGrandpaPrefab(Clone)", output);
            Assert.Contains("buildingConstructPanel", output.Split("> dump UIPrimeController")[1]);
        }

        [Fact]
        public void J41_OnTheWalkMOpensTheMapWithThePlayersMarkerWhereHeIs()
        {
            using var backend = new Backend();

            // The cat's follow script is printed before and during the walk; it must be off first
            // and on while walking.
            var output = App.Run(backend, Guest + "print CatFollowPlayer.enabled\n" + Village + "call UIBuildingConstructPanel OnWalk\nwait 2\n" +
                "print CatFollowPlayer.enabled\nkey M\nwait 1\nprint SimpleGameManager.mapPanel.activeSelf\nprint GameMap.playerImageTransform.anchoredPosition");

            Assert.Contains("CatFollowPlayer.enabled = False", output);
            Assert.Contains("CatFollowPlayer.enabled = True", output);
            Assert.Contains("SimpleGameManager.mapPanel.activeSelf = True", output);
            // The walk starts at (25.6, 76.3) on ground from (-100, -100) to (100, 100), drawn on a map 100 wide.
            Assert.Contains("GameMap.playerImageTransform.anchoredPosition = (12.80, 38.16)", output);
        }

        [Fact]
        public void J17_StudentFurnishesBothFloorsOfAFarmerHouse()
        {
            // 1000 beads cover the School, Farmhouse (4) and one furniture item per floor, leaving
            // a balance of 200. HomeworkDone runs first because the house is entered on a walk.
            using var backend = new Backend("--beads 1000");
            HomeworkDone(backend);

            var output = App.Run(backend, Student + Village + Construct("School") + Construct("Farmhouse (4)") + @"call UIBuildingConstructPanel OnWalk
wait 2
call ""Farmhouse (4)/Door"" OnTriggerEnter walkingGrandpaPrefab(Clone)/player
wait 3
call firstFloorContainer/interiorItemPrefab(Clone)/constructButton onClick
wait 1
call ButtonsPopup OnYesButtonClick
wait 2
set UIBuildingInteriorPanel.secondFloorToggle.isOn true
call secondFloorContainer/interiorItemPrefab(Clone)/constructButton onClick
wait 1
call ButtonsPopup OnYesButtonClick
wait 2
print BuildingInteriorController.CurrentFloor
dump UIBuildingInteriorPanel");

            Assert.Contains("game/furniture/showcase/5", output);
            Assert.Contains("{\"furniture_id\":1}", output);
            Assert.Contains("{\"furniture_id\":6}", output);
            Assert.Contains("BuildingInteriorController.CurrentFloor = 2", output);
            var panel = output.Split("> dump UIBuildingInteriorPanel")[1].Replace("\r", "");
            Assert.Contains("beadsText text=\"Balance: 200\"", panel);
            // Splitting on the marker yields one more part than there are matches, so exactly two
            // items must show as constructed.
            Assert.Equal(2, panel.Split("constructed isOn=True").Length - 1);
        }

        [Fact]
        public void J18_StudentOpensTheGiftChestOnAWalk()
        {
            using var backend = new Backend();
            HomeworkDone(backend);

            // The balance is read only from the dump after Escape, so the chest's +50 must already
            // be counted there.
            var output = App.Run(backend, Student + "call UIPublicPanel OnGiftButton\nwait 1\n" + Village + @"call UIBuildingConstructPanel OnWalk
wait 2
call chestPrefab(Clone) OnTriggerEnter walkingGrandpaPrefab(Clone)/player
wait 1
dump ChestBeadsDisplay
key Escape
wait 3
dump UIBuildingConstructPanel");

            Assert.Contains("game/chest/open -> 200", backend.Log);
            Assert.Contains("chestBeadsText text=\"+50\"", output);
            Assert.Contains("beadsText text=\"Balance: 350\"", output.Split("> dump UIBuildingConstructPanel")[1]);
        }

        [Fact]
        public void J20_GuestsSkinAndWeatherAreKeptForTheNextStart()
        {
            using var backend = new Backend();
            var dir = Programs.NewFolder();
            var first = App.Run(backend, Guest + Village + @"call UISkinSelectionPanel Init
call UISkinSelectionPanel Select 3
print SkinManager.dedGO
call UIWeatherSelectionPanel Init
call UIWeatherSelectionPanel Select 1
print RainEffect.activeSelf", workDir: dir);
            // The second start reads back, from the shared work folder, the skin 3 and weather 1
            // chosen in the first run.
            var second = App.Run(backend, Guest + Village + "print WeatherController.SelectedWeatherId\nprint RainEffect.activeSelf\nprint SaveManager.currentSave.offlineConfig.selectedSkinId\n" +
                "print SkinManager.dedGO", workDir: dir);

            Assert.Contains("SkinManager.dedGO = Samurai", first);
            Assert.Contains("RainEffect.activeSelf = True", first);
            Assert.Contains("WeatherController.SelectedWeatherId = Rain", second);
            Assert.Contains("RainEffect.activeSelf = True", second);
            Assert.Contains("selectedSkinId = 3", second);
            Assert.Contains("SkinManager.dedGO = Samurai", second);
        }

        /// <summary>
        /// Runs the app up to an exercise, then types its answer (the sum of the sequence the backend sent) once the
        /// numbers have been shown, then the rest; with afterWrong, a wrong answer and those commands come first.
        /// </summary>
        static string RunAnswering(Backend backend, string workDir, string before, string after, string afterWrong = null)
        {
            // Every read of the buffer is locked, which suggests output is written into it while
            // the process runs.
            var output = new StringBuilder();
            var process = Programs.Start(Programs.Dll("Start", "Start"), backend.Settings, workDir, output);
            process.StandardInput.WriteLine(before.Replace("\r", ""));
            Match sequence = null;
            // Polls every 200 ms, for at most 90 s, for the "operations" array the backend sent.
            // The assertion prints everything seen so far if the array never came.
            for (var clock = Stopwatch.StartNew(); sequence?.Success != true && clock.Elapsed.TotalSeconds < 90; Thread.Sleep(200))
                lock (output)
                    sequence = Regex.Match(output.ToString(), "\"operations\":(\\[[^\\]]*\\])");
            Assert.True(sequence.Success, output.ToString());
            // The answer is the sum of each element's "operation" string read as an int. For
            // example, operations "3" and "9" give 12, which Type sends as symbol 1, then 2, then
            // submit.
            var answer = JsonNode.Parse(sequence.Groups[1].Value).AsArray().Sum(o => int.Parse((string)o["operation"]));
            string Type(int number) => "wait 12\n" + string.Concat(number.ToString().Select(d => $"call UINumpadInput OnEnterSymbol {d}\n")) + "call UINumpadInput OnSubmit\nwait 4\n";
            // With afterWrong, answer + 1 is typed first, followed by those commands, then the
            // right answer, then after, then quit. All of it is sent in one write, and the waits
            // inside keep the steps apart.
            process.StandardInput.WriteLine((afterWrong == null ? "" : Type(answer + 1) + afterWrong.Replace("\r", "") + "\n") + Type(answer) + after.Replace("\r", "") + "\nquit");
            // If the app has not quit after 120 s it is stopped; the second WaitForExit then waits
            // until it has fully exited.
            if (!process.WaitForExit(120000))
                Programs.Stop(process);
            process.WaitForExit();
            lock (output)
                return output.ToString();
        }

        [Fact]
        public void J19_StudentCompletesTheBackendsActiveQuestWithAnExerciseAndGetsTheNext()
        {
            using var backend = new Backend();
            HomeworkDone(backend);
            var dir = Programs.NewFolder();

            // The backend hands out the first quest not done today.
            var output = RunAnswering(backend, dir, Student + Village + "call UIBuildingConstructPanel OnWalk\nwait 2\ncall Quest1 OnTriggerEnter walkingGrandpaPrefab(Clone)/player\nkey F",
                "dump walkingGrandpaPrefab(Clone)/questsCompletedTodayTextPC\nprint Quest2.Quest.IsActive", "print Quest1.Quest.IsCompleted");
            // A fresh start in the same folder must load the completed first quest and the second
            // one as active.
            var next = App.Run(backend, Student + "print Quest1.Quest.IsCompleted\nprint Quest1.Quest.IsActive\nprint Quest2.Quest.IsActive", workDir: dir);

            Assert.Contains("Quest1.Quest.IsCompleted = False", output);
            Assert.Contains("{\"quest_id\":1}", output);
            Assert.Contains("game/quests/complete -> 200", backend.Log);
            Assert.Contains("questsCompletedTodayTextPC text=\"1/5\"", output);
            Assert.Contains("Quest2.Quest.IsActive = True", output);
            Assert.Contains("Quest1.Quest.IsCompleted = True", next);
            Assert.Contains("Quest1.Quest.IsActive = False", next);
            Assert.Contains("Quest2.Quest.IsActive = True", next);
        }

        [Theory]
        [InlineData("Village", "Summer")]
        [InlineData("VillageSnow", "Snow")]
        [InlineData("SpringVillage", "Spring")]
        [InlineData("Village_Snow_Autumn", "Autumn")]
        public void TheVillagesSceneNameGivesItsSeason(string scene, string season)
        {
            // GetSeasonId is private, so it is reached by reflection. The cases show that a name
            // with both Snow and Autumn gives Autumn, and that a plain "Village" gives Summer.
            var getSeason = typeof(AssetLoader).GetMethod("GetSeasonId", BindingFlags.NonPublic | BindingFlags.Static);

            Assert.Equal(season, getSeason.Invoke(null, new object[] { scene }));
        }
    }
}
