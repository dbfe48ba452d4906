using System;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace MelraRa.Tests
{
    public class AbacusTests
    {
        /// <summary>
        /// The MAC the test abacus reports. It is looked for in the app's output, the backend log
        /// and the abacus log.
        /// </summary>
        const string Mac = "AA-BB-CC-DD-EE-01";

        // A guest opens the abacus settings (the lesson menu's abacus panel): its list is filled from the sweep.
        const string OpenAbacusPanel = "wait 3\ncall UIUserTypePanel OnGuest\nwait 2\ncall ESButton ShowSettings\n";

        // An abacus set up earlier sits on the home network at an address of its own (port 8081 there), which the sweep probes.
        static string Lan() => $"127.0.1.{Programs.FreePort() % 250 + 1}";

        /// <summary>
        /// The abacus gets the backend's lookup address and a free port of its own.
        /// </summary>
        static Abacus HomeAbacus(Backend backend, string lan) =>
            new Abacus($"--lan {lan} --wifi HomeNet --lookup ws://127.0.0.1:{backend.Port}/", Programs.FreePort());

        /// <summary>
        /// This points the sweep at this test's address instead of 127.0.0.1. If Settings lacks
        /// that exact text, Replace changes nothing and the sweep probes 127.0.0.1.
        /// </summary>
        static string Run(Backend backend, string lan, string commands) =>
            App.Run(null, commands, backend.Settings.Replace("/scanIps=127.0.0.1", "/scanIps=" + lan));

        /// <summary>
        /// Polls every 200 ms until the text, matched literally, appears count times. On timeout
        /// the message carries the whole log, so a failure shows what did arrive.
        /// </summary>
        static void WaitFor(Func<string> log, string text, int count = 1, int seconds = 30)
        {
            var watch = Stopwatch.StartNew();
            while (Regex.Matches(log(), Regex.Escape(text)).Count < count)
            {
                if (watch.Elapsed.TotalSeconds > seconds)
                    throw new TimeoutException($"no \"{text}\" in:\n{log()}");
                Thread.Sleep(200);
            }
        }

        [Fact]
        public void J28_SweepFindsTheAbacusAndTheLookupConnectsItFromTheCache()
        {
            using var backend = new Backend();
            var lan = Lan();
            using var abacus = HomeAbacus(backend, lan);

            // The wait 6 gives the sweep and lookup time before the values are printed as "name =
            // value".
            var output = Run(backend, lan, OpenAbacusPanel + "wait 6\nprint ESConfig.LastMAC\nprint ESManager.IsSelectedConnected");

            Assert.Contains("Found from scanner: " + lan, output);
            Assert.Contains("ESConfig.LastMAC = " + Mac, output);
            Assert.Contains($"lookup <- {{\"cmd\":\"status\",\"mac\":\"{Mac}\"}}", backend.Log);
            Assert.Contains("Return from cache", output);
            Assert.Contains("ESManager.IsSelectedConnected = True", output);
            Assert.Contains("ASSIGN_NEW", abacus.Log);
        }

        [Fact]
        public void FrameWithABrokenCrcIsRefusedByTheSweep()
        {
            using var backend = new Backend();
            var lan = Lan();
            using var abacus = HomeAbacus(backend, lan);
            // The CRC is broken before the app starts, so the very state the sweep reads already
            // carries the broken CRC.
            abacus.Type("badcrc");

            var output = Run(backend, lan, OpenAbacusPanel + "wait 6\nprint ESConfig.LastMAC");

            Assert.Contains("MyState sent with a wrong CRC", abacus.Log);
            Assert.Contains($"Scanner ws://{lan}:8081/: Wrong CRC", output);
            Assert.Contains("ESConfig.LastMAC = null", output);
            Assert.DoesNotContain("ASSIGN", abacus.Log);
        }

        [Fact]
        public void AbacusSetUpEarlierIsFoundAgainAtSignInFromItsSavedRecord()
        {
            var lan = Lan();
            // The backend already holds a record of this MAC at the LAN address. The abacus itself
            // gets no lookup address.
            using var backend = new Backend($"--device {Mac}={lan}");
            using var abacus = new Abacus("--lan " + lan, Programs.FreePort());
            // Setup goes to this abacus's own port, and the sweep goes to its LAN address.
            var settings = backend.Settings.Replace("/setupAddress=ws://127.0.0.1:8081/", $"/setupAddress=ws://127.0.0.1:{abacus.Port}/").Replace("/scanIps=127.0.0.1", "/scanIps=" + lan);
            // Both runs share this folder, so the second start sees what the wizard saved.
            var workDir = Programs.NewFolder();

            // The Wi-Fi wizard sets the abacus up on the home network and saves it.
            var setup = App.Run(null, "wait 4\ncall ESMonitor ShowSetup\nwait 1\ncall StartPage OnBlueLed\nwait 12\ncall SetupPages NextPage\nwait 6\n" +
                "call SetupPages/WiFiSelectPage/content/eabacusItemPrefab(Clone) OnSelect\nwait 1\nset PasswordPage.passwordInputField.text secret123\n" +
                "call SetupPages NextPage\nwait 40\ndump SetupPages", settings + " /platform=WindowsPlayer /wifi=HomeNet:secret123,e-soroban-01", workDir);
            // At the next start the signed-in student's scanner looks it up by its saved MAC.
            var output = App.Run(null, "wait 3\ncall UIGreetings OnStartBtn\ncall UIUserTypePanel OnUser\nset UIAuthorizationPanel.login.text student@example.com\n" +
                "set UIAuthorizationPanel.password.text student\ncall UIAuthorizationPanel OnStartButton\nwait 20\nprint ESConfig.LastEANumber\nprint ESManager.IsSelectedConnected",
                settings, workDir);

            Assert.Contains("countText text=\"Abacuses set up: 1\"", setup);
            Assert.Contains("ESConfig.LastEANumber = 1", output);
            Assert.Matches($"Db update: .*\"lIP\":\"{Regex.Escape(lan)}\"", output);
            Assert.Contains("Found from scanner: " + lan, output);
            Assert.Contains("ESManager.IsSelectedConnected = True", output);
        }

        [Fact]
        public void J29_AssignedWithTheClassTokenKeptThroughResetAndPowerOffThenUnassigned()
        {
            using var backend = new Backend();
            var lan = Lan();
            using var abacus = HomeAbacus(backend, lan);
            // The app runs in the background so the test can type into the abacus meanwhile. The
            // wait 40 leaves room for the reset and the power cycle.
            var app = Task.Run(() => Run(backend, lan, OpenAbacusPanel +
                "wait 40\ncall SchoolAbacusPanel.abacusOnOffToggle TurnOff\ncall SchoolAbacusPanel AbacusOnOffToggle\nwait 2"));

            WaitFor(() => abacus.Log, "TIME: clock set");
            abacus.Type("reset");
            // A second clock set means the app has set the abacus up again after the reset.
            WaitFor(() => abacus.Log, "TIME: clock set", 2);
            abacus.Type("poweroff");
            Thread.Sleep(2000);
            abacus.Type("poweron");
            var output = app.Result;

            var tokens = Regex.Matches(abacus.Log, @"ASSIGN token (\d+): WS_SETMODE_RESP_ASSIGN_NEW").Select(m => m.Groups[1].Value).ToList();
            // Expects one assignment at the start, one after the reset and one after power-on, all
            // with the same class token.
            Assert.Equal(3, tokens.Count);
            Assert.Single(tokens.Distinct());
            Assert.Contains("SERVER_COMMAND_STATUS_REQUEST", output);
            Assert.Contains("Reconnected:", output);
            Assert.Contains("Powering Off", output);
            Assert.Contains("UNASSIGN: WS_SETMODE_RESP_OK", abacus.Log);
            // No exception trace from RequestHelper may reach the output while reconnecting.
            Assert.DoesNotContain("at MelraRa.WebSocketHelper.RequestHelper", output);
        }

        [Fact]
        public void J30_TimedTaskIsCheckedOnTheAbacusAndItsSummaryAndStatsAcknowledged()
        {
            using var backend = new Backend();
            var lan = Lan();
            using var abacus = HomeAbacus(backend, lan);
            // The debug entry of the timed task: running sums 1, 3, 6, each checked for 2 s, starting 3 s after it is sent.
            var app = Task.Run(() => Run(backend, lan, OpenAbacusPanel + "wait 8\ncall ESManager SendTestTask [1,2,3]\nwait 14"));

            WaitFor(() => abacus.Log, "WS_ACK_TESTCLASS_OK");
            // Times count from the acknowledgement. The windows are 3–5 s, 5–7 s and 7–9 s, and
            // the digits land at 3.5 s, 5.5 s and 7.5 s. 1 and 6 match the sums 1 and 6, but 4 is
            // not 3, giving 2 of 3.
            foreach (var digits in new[] { 1, 4, 6 })
            {
                Thread.Sleep(digits == 1 ? 3500 : 2000);
                abacus.Type("digits " + digits);
            }
            var output = app.Result;

            Assert.Contains("3 steps [1 3 6]", abacus.Log);
            Assert.Contains("finished: 2 of 3 correct", abacus.Log);
            Assert.Matches("TestClass1Summary .*\"okNum\":2", output);
            Assert.Contains("SERVER_COMMAND_SUMMARY_RECEIVED", output);
            Assert.Contains("SERVER_COMMAND_STOP_SENDING_STATISTICS", output);
        }

        [Fact]
        public void J31_HomeworkStepsGoToTheAbacusAndAnUnansweredStepGetsItsHint()
        {
            using var backend = new Backend();
            var lan = Lan();
            using var abacus = HomeAbacus(backend, lan);
            // The student signs in (landing in the homework, animations off), picks the abacus, and starts the homework.
            var app = Task.Run(() => Run(backend, lan,
                "wait 3\ncall UIGreetings OnStartBtn\ncall UIUserTypePanel OnUser\nset UIAuthorizationPanel.login.text student@example.com\n" +
                "set UIAuthorizationPanel.password.text student\ncall UIAuthorizationPanel OnStartButton\nwait 4\n" +
                "call UIPublicPanel ToggleSettings true\nset UIPublicPanel.animationToggle.isOn false\ncall UIPublicPanel ToggleSettings false\n" +
                "call ESButton ShowSettings\nwait 7\ncall UILessonPanel.menuLeanWindow TurnOff\ncall HomeworkController OnSubmit\nwait 25"));

            // The first running sum is set on the beads; the second is left unanswered.
            WaitFor(() => abacus.Log, "TESTSTEP Step step 0 target ", seconds: 60);
            // Step 0's target is read from the abacus log and then set on the beads.
            var first = Regex.Match(abacus.Log, @"TESTSTEP Step step 0 target (\d+)").Groups[1].Value;
            abacus.Type("digits " + first);
            var output = app.Result;

            // The first operations array in the output is the homework. The second target is the
            // sum of its first two operations, so "+5" and "-2" give 3.
            var sums = Regex.Match(output, "\"operations\":\\[(.*?)\\]").Groups[1].Value;
            var second = Regex.Matches(sums, @"""operation"":""([-+]\d+)""").Take(2).Sum(m => int.Parse(m.Groups[1].Value));
            Assert.Contains($"step 0: {first} is correct", abacus.Log);
            // Step 0 was answered in time, so it must get no hint.
            Assert.DoesNotContain("TESTSTEP Hint step 0 ", abacus.Log);
            Assert.Contains($"TESTSTEP Hint step 1 target {second}: HintShow", abacus.Log);
            // This is the hint line the app writes for step 1.
            Assert.Contains("Подсказка на шаг 1", output);
        }

        [Fact]
        public void J31_LessonStepOnTheAbacusGetsItsHintWhenItsTimeIsUp()
        {
            using var backend = new Backend();
            var lan = Lan();
            using var abacus = HomeAbacus(backend, lan);

            // The school app: the pupil picks the abacus, closes the menu and opens the first lesson; its abacus step (2, 1) is left unanswered.
            var output = App.Run(null, SchoolTests.SignIn + "call ESButton OpenSettings\nwait 7\ncall SchoolAbacusPanel CloseAbacus\n" +
                "call UILessonPanel.menuLeanWindow TurnOff\ncall UILessonPanel.lessonsBtn OnClick\nwait 2\ncall prefabTheme(Clone) SetActiveContent\nwait 1\n" +
                "call prefabTheme(Clone)/contentLessons/LessonButton(Clone)/button onClick\nwait 20",
                backend.Settings.Replace("/scanIps=127.0.0.1", "/scanIps=" + lan) + " /school");

            Assert.Contains("TESTSTEP Step step 1 target 2: WaitUserInput", abacus.Log);
            Assert.Contains("TESTSTEP Hint step 1 target 2: HintShow", abacus.Log);
            Assert.Contains("Подсказка на шаг 1", output);
        }

        [Fact]
        public void J33_MonitorRowShowsTheAbacusAndItsLogLines()
        {
            using var backend = new Backend();
            var lan = Lan();
            using var abacus = HomeAbacus(backend, lan);

            // The monitor's debug UI is a developer's switch; a row opens that device's log, a log line its full text.
            var output = Run(backend, lan, "wait 3\ncall UIUserTypePanel OnGuest\nwait 2\ncall ESMonitor.debugUI SetActive true\ncall ESButton ShowSettings\nwait 7\n" +
                "print ESMonitor/content/itemPrefab(Clone)/abacusNumberText.text\nprint ESMonitor/content/itemPrefab(Clone)/pingText.text\n" +
                "call ESMonitor/content/itemPrefab(Clone) OnClick\nprint ESMonitor.torlelixSelectedView.title.text\n" +
                "call ESMonitor/torlelixSelectedView/logsRect/Content/logItemViewPrefab(Clone) OnClick\nprint ESMonitor.torlelixSelectedView.selectedLogText.text\n" +
                "call ESMonitor ShareLogs");

            // The row's number text is three lines: v3.120, the MAC and the address.
            Assert.Contains($"abacusNumberText.text = v3.120\n{Mac}\n{lan}", output);
            Assert.Matches(@"pingText.text = Ping: \d+\.\dms", output);
            Assert.Contains($"title.text = {Mac} {lan}", output);
            Assert.Contains("selectedLogText.text = Connecting: ", output);
            // The shared log file holds the device's lines.
            var shared = Regex.Match(output, @"\[NativeShare\] Send Logs\.\.\.: Log file\. \[(.*)\]").Groups[1].Value;
            Assert.Contains("Found from scanner: " + lan, System.IO.File.ReadAllText(shared));
        }

        [Fact]
        public void QrCodeShownToTheCameraIsReadOnTheSetupsPasswordPage()
        {
            const string text = "WIFI:S:HomeNet;T:WPA;P:secret123;;";
            var picture = System.IO.Path.Combine(Programs.NewFolder(), "qr.pgm");
            // The PGM (P5) header gives width, height and maximum 255, followed by one byte per
            // pixel. The red channel serves as grey since the code is black and white.
            var texture = new UnityEngine.GameObject().AddComponent<QrCodeGenerate>().GenerateQrCode(text, 120, 120);
            var grey = texture.GetPixels(0, 0, 120, 120).Select(c => (byte)(c.r * 255)).ToArray();
            System.IO.File.WriteAllBytes(picture, System.Text.Encoding.ASCII.GetBytes("P5\n120 120\n255\n").Concat(grey).ToArray());
            using var backend = new Backend();
            // This abacus gets no LAN address; only setup is used here.
            using var abacus = new Abacus("", Programs.FreePort());
            var settings = backend.Settings.Replace("/setupAddress=ws://127.0.0.1:8081/", $"/setupAddress=ws://127.0.0.1:{abacus.Port}/");

            var output = App.Run(null, "wait 4\ncall ESMonitor ShowSetup\nwait 1\ncall StartPage OnBlueLed\nwait 12\ncall SetupPages NextPage\nwait 6\n" +
                "call SetupPages/WiFiSelectPage/content/eabacusItemPrefab(Clone) OnSelect\nwait 1\nprint PasswordPage.qrScannerButton.activeSelf\n" +
                "call PasswordPage ScanQRCode\nwait 3", settings + $" /platform=WindowsPlayer /wifi=HomeNet:secret123,e-soroban-01 /camera={picture}");

            Assert.Contains("qrScannerButton.activeSelf = True", output);
            // Only output after the scan command counts, so the text must come from the read
            // picture.
            Assert.Contains(text, output.Substring(output.IndexOf("> call PasswordPage ScanQRCode")));
        }

        [Theory]
        [InlineData("127.0.0.5", "ws://127.0.0.5:8081/")]
        [InlineData("ws://127.0.0.5:8160/", "ws://127.0.0.5:8160/")]
        [InlineData("http://127.0.0.5/setup", "ws://127.0.0.5:8081/setup")]
        public void ProbeGoesToTheAbacusPortUnlessOneIsGiven(string address, string url)
        {
            Assert.Equal(url, new MelraRa.ESLocalScanner.LocalScanner(address).Url);
        }

        [Fact]
        public void SweepRangeSkipsKnownAddressesStopsAt255AndRunsDownOnA88Subnet()
        {
            // On the 88 subnet the range runs down from 255. The known .252 is left out, leaving
            // five addresses.
            var range = MelraRa.ESLocalScanner.LocalScanner.CreateLocalRange("127.0.88.9", 250, 10, new() { "127.0.88.252" });

            Assert.Equal(new[] { "127.0.88.255", "127.0.88.254", "127.0.88.253", "127.0.88.251", "127.0.88.250" }, range);
        }

        [Fact]
        public void ScannedResultIsFreshButASavedDeviceNeverIs()
        {
            var scanned = new ScanResult(new MelraRa.ESLocalScanner.LocalScanner("127.0.0.5") { MAC = Mac });
            var saved = new ScanResult(new TorleLixStore { mac = Mac, ip = "127.0.0.5" });

            // A scan result counts as fresh, while a record built from a saved device never does.
            Assert.True(scanned.CheckTime(out _));
            Assert.False(saved.CheckTime(out _));
            // Both have the same MAC and address, so the comparer keeps just one of them.
            Assert.Single(new[] { scanned }.Union(new[] { saved }, new DefaultScanResultComparer()));
        }

        // A step is matched on as many low digits as its target has; a hint keeps the beads above them.
        [Theory]
        [InlineData(34u, 12334u, 34u, 12334u)]
        [InlineData(34u, 12345u, 45u, 12334u)]
        [InlineData(0u, 2034u, 4u, 2030u)]
        public void StepIsMatchedOnTheTargetsDigitsAndAHintKeepsTheHigherBeads(uint target, uint beads, uint matched, uint hint)
        {
            // With target 34 and beads 12345, two digits are compared, so 45 is matched. The hint
            // keeps 123 and puts 34 below it, giving 12334. Target 0 still counts as one digit:
            // 2034 gives 4 and 2030.
            Assert.Equal(matched, MelraRa.Utils.ESUtils.GetWithoutHigh(target, beads));
            Assert.Equal(hint, MelraRa.Utils.ESUtils.GetWithHigh(target, beads));
        }

        [Theory]
        [InlineData(6000, 2f)]
        [InlineData(3000, 0f)]
        [InlineData(-5000, 0f)]
        public void LedCountdownLeavesTheSecondsBeforeItsLastFour(int startsInMs, float delay)
        {
            // The offset is added as long so a negative startsInMs gives a start in the past. The
            // range below allows for the time between this line and the call.
            var start = (ulong)((long)MelraRa.Utils.ESUtils.GetNowUnixTime() + startsInMs);

            // The delay is the seconds before the last four. For example, 6000 ms gives 2 s, while
            // 3000 ms and a past start give 0.
            Assert.InRange(MelraRa.TestGame.TestStepGameManager.GetLedFirstDelay(start), delay - 0.1f, delay);
        }

        [Theory]
        [InlineData(false, false, new[] { 1, 3, 2 }, 7500)]
        [InlineData(false, true, new[] { 1, 3, 2 }, 6000)]
        [InlineData(true, false, new[] { 2 }, 7500)]
        public void TimedTaskSendsRunningSumsOrTheAnswerOnlyWithHintTimeOutsideStringMode(bool inMind, bool inString, int[] sent, int durationMs)
        {
            // The running sums are 1, 3, 2. Three steps of a 2000 ms check plus a 500 ms hint make
            // 7500 ms; string mode drops the hint time, giving 6000. In the mind, only the answer
            // 2 is sent, and it is checked over the whole duration.
            var game = new TaskGame(0f) { sequence = new[] { "+1", "+2", "-1" }, timeoutCheck = 2000, timeoutHint = 500, timeoutsMultipliers = new[] { 1 }, inMind = inMind, inString = inString };

            Manager().SendEATask(game);

            Assert.Equal(sent, Options(game).sequence);
            // Start and end each read the clock: they may lie a millisecond closer.
            Assert.InRange(Options(game).endTime - Options(game).startTime, (ulong)durationMs - 2, (ulong)durationMs);
            Assert.Equal(inMind ? durationMs : 2000, Options(game).timeoutCheck);
        }

        [Fact]
        public void MultiplicationTaskSendsTheProductOfEachPair()
        {
            // The operands pair up as 3×4 = 12 and 2×5 = 10. Multipliers 2 and 1 give 1000×2 +
            // 1000×1 = 3000 ms.
            var sequence = new Api.Types.GameSequence { operations = new[] { "3", "4", "2", "5" }.Select(o => new Api.Types.Operation(o)).ToArray() };
            var game = new TaskGame(sequence, 0f) { gameType = GameType.Mult, timeoutCheck = 1000, timeoutsMultipliers = new[] { 2, 1 } };

            Manager().SendEATask(game);

            Assert.Equal(new[] { 12, 10 }, Options(game).sequence);
            Assert.Equal(new[] { "+12", "+10" }, game.sequence);
            Assert.InRange(Options(game).endTime - Options(game).startTime, 2998ul, 3000ul);
        }

        /// <summary>
        /// This reads the private field "options" by name, so renaming it breaks these tests.
        /// </summary>
        static MelraRa.WebSocketHelper.TestTaskOptions Options(TaskGame game) =>
            (MelraRa.WebSocketHelper.TestTaskOptions)typeof(TaskGame).GetField("options", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(game);

        // An inactive object's components wait for their Awake: no database is opened.
        static ESManager Manager()
        {
            var go = new UnityEngine.GameObject();
            go.SetActive(false);
            return go.AddComponent<ESManager>();
        }
    }
}
