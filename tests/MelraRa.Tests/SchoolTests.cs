/*
 * Runs the school app both end to end and in process. Scripted runs drive it through sign-in,
 * lessons, the school board and the offline cache, then assert on its printed output and on the
 * backend's request log. The in-process tests build abacus objects, parse a lesson script, check
 * soroban examples and save lesson progress directly. The scripts are chained, so ToSchool and
 * FirstLesson both run after SignIn. In-process tests advance the engine by hand through Frames.
 * The save test swaps EngineHost.DataPath for a fresh folder and puts it back afterwards.
 */
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using School;
using UnityEngine;
using Xunit;

namespace MelraRa.Tests
{
    public class SchoolTests
    {
        /// <summary>
        /// Scripts are newline-separated commands: wait pauses, call invokes a method on a named
        /// object, set assigns a member, and print writes a value to the output. This one passes
        /// the greeting and user-type panels, fills in the pupil account and presses start.
        /// </summary>
        public const string SignIn = "wait 3\ncall UIGreetings OnStartBtn\ncall UIUserTypePanel OnUser\n" +
            "set UIAuthorizationPanel.login.text student@example.com\nset UIAuthorizationPanel.password.text student\n" +
            "call UIAuthorizationPanel OnStartButton\nwait 6\n";

        /// <summary>
        /// Opens the school after the same sign-in; the board test starts from here.
        /// </summary>
        const string ToSchool = SignIn + "call Session LoadSchool\nwait 2\n";

        // The school app's lessons window, its one theme and the theme's first lesson.
        const string FirstLesson = "call UILessonPanel.lessonsBtn OnClick\nwait 2\ncall prefabTheme(Clone) SetActiveContent\nwait 1\n" +
            "print prefabTheme(Clone)/contentLessons/LessonButton(Clone).button.colors.normalColor\n";

        /// <summary>
        /// The test has two phases that share one work folder. The first uses App.Run to finish the
        /// lesson online. The second starts the app as a process so the test can watch its output
        /// while the backend is stopped partway through.
        /// </summary>
        [Fact]
        public void J23_SchoolAppDownloadsALessonRunsItToTheEndAndOpensItAgainFromTheCacheOffline()
        {
            // The backend is not in a using, because the second phase disposes it mid-test to take
            // the app offline.
            var backend = new Backend();
            // The same folder goes to both phases, so the second start finds the first one's saved
            // sign-in and cached lesson file.
            var work = Programs.NewFolder();
            try
            {
                // stubs/Server's lesson1: audio, abacus (2, 1), mind (6, -2), control; the mind step is answered wrong first, at its "=", and runs again.
                var first = App.Run(backend, SignIn + FirstLesson + "call prefabTheme(Clone)/contentLessons/LessonButton(Clone)/button onClick\nwait 6\n" +
                    "call NewRoomController/abacus/column4/bead4 OnClick\nwait 1\ncall NewRoomController/abacus/column4/bead5 OnClick\nwait 2\n" +
                    "call NewRoomController OnSubmit\nwait 20\ncall NewRoomController OnSubmit\nwait 18\n" +
                    "call NewRoomController/abacus/column4/bead4 OnClick\nwait 1\ncall NewRoomController/abacus/column4/bead5 OnClick\nwait 1\n" +
                    "call NewRoomController/abacus/column4/bead6 OnClick\nwait 1\ncall NewRoomController OnSubmit\nwait 8\nprint UILessonPanel.endLeanWindow.On\n" +
                    "print SkinManager.skinPrefabs.Count", "/school", work);

                // The lesson file is fetched once here; the final assertion checks that it was
                // never fetched again.
                Assert.Contains("GET /English/lesson1/lesson1.csv -> 200", backend.Log);
                // The submits trace the script: beads 4 and 5 give 3, the abacus step's 2 + 1. The
                // bare submit sends 0 and is wrong. Beads 4, 5 and 6 then give 4, the rerun mind
                // step's 6 - 2.
                Assert.Contains("Submit result: 3. True", first);
                Assert.Contains("Submit result: 0. False", first);
                Assert.Contains("Submit result: 4. True", first);
                Assert.Contains("game_topic=s4", first);
                Assert.Contains("UILessonPanel.endLeanWindow.On = True", first);
                // The school app has no classroom teacher, and its skin manager has the skins.
                Assert.Contains("SkinManager.skinPrefabs.Count = 3", first);
                // Neither a logged exception in the output nor a call to the backend's error-save
                // path is allowed.
                Assert.DoesNotContain("[Exception]", first);
                Assert.DoesNotContain("panel/error/save", backend.Log);

                // The next start signs in by itself and shows the lesson done; with the backend stopped the lesson opens from the cache.
                var output = new StringBuilder();
                // Reads the builder under a lock, because the started process's output arrives
                // while the test is polling it.
                string Output()
                {
                    lock (output)
                        return output.ToString();
                }
                // Starts the Start program as its own process with the backend settings plus
                // /school in the shared folder. No sign-in script is sent, since the saved
                // credentials must do it.
                var app = Programs.Start(Programs.Dll("Start", "Start"), backend.Settings + " /school", work, output);
                // Only a wait and the lesson list are sent at first; the printed normalColor line
                // marks that the list is on screen.
                app.StandardInput.WriteLine("wait 8\n" + FirstLesson);
                // Polls for up to 600 × 100 ms, about a minute. This way the lesson list loads
                // while the backend is still up, and only the lesson itself must come from the
                // cache.
                for (var i = 0; i < 600 && !Output().Contains("normalColor = "); i++)
                    Thread.Sleep(100);
                // From here on the app has no server for the lesson click that follows.
                backend.Dispose();
                // The script ends with quit so the process can exit by itself.
                app.StandardInput.WriteLine("call prefabTheme(Clone)/contentLessons/LessonButton(Clone)/button onClick\nwait 4\nprint LessonsController.inLesson\nquit");
                // Gives the process a minute to quit and stops it otherwise; the untimed
                // WaitForExit then waits until the exit has completed.
                if (!app.WaitForExit(60000))
                    Programs.Stop(app);
                app.WaitForExit();

                // This button colour is the one that marks the lesson as done in the second start.
                Assert.Contains("normalColor = RGBA(0.267, 0.871, 0.804, 1.000)", Output());
                Assert.Contains("LessonsController.inLesson = True", Output());
                // Exactly one request for the lesson file over both phases means the offline open
                // was served from the cache.
                Assert.Single(Regex.Matches(backend.Log, "GET /English/lesson1/lesson1.csv"));
            }
            finally
            {
                // Disposed here on every path, so a failure before the mid-test stop does not
                // leave the backend running.
                backend.Dispose();
            }
        }

        /// <summary>
        /// Topic S4 allows 12 + 2 but not 12 + 3, the same cases as the CheckExample theory below.
        /// The printed "12 + 3: S4 = False" line shows that the app ran that check.
        /// </summary>
        [Fact]
        public void J24_BoardRejectsAnExampleBeyondTheTopicAndTeachesAnAllowedOne()
        {
            using var backend = new Backend();

            // The board is opened through the event manager's click with an empty argument and the
            // board's name. Then one example is refused, one is accepted, and its result 14 is
            // entered.
            var output = App.Run(backend, ToSchool +
                "call Session.EventManager OnClick {} RoomController/schoolBoard\nwait 1\n" +
                "set SchoolBoard.exampleField.text 12+3\ncall UISchoolPanel OnSubmit\nwait 1\nprint UIWarning.message.text\n" +
                "set SchoolBoard.exampleField.text 12+2\ncall UISchoolPanel OnSubmit\nwait 8\nprint SchoolBoard.equalSignText.gameObject.activeSelf\n" +
                "set SchoolBoard.resultField.text 14\ncall UISchoolPanel OnSubmit\nwait 3\nprint SchoolBoard.startText.gameObject.activeSelf");

            Assert.Contains("12 + 3: S4 = False", output);
            Assert.Contains("UIWarning.message.text = Wrong example", output);
            Assert.Contains("SchoolBoard.equalSignText.gameObject.activeSelf = True", output);
            Assert.Contains("SchoolBoard.startText.gameObject.activeSelf = True", output);
            // The teacher praises the right answer.
            Assert.Contains("Play animation", output.Substring(output.LastIndexOf("resultField.text 14")));
            Assert.DoesNotContain("[Exception]", output);
        }

        // Each click is column:bead on a five-column abacus; bead 0 is the upper bead, 3 to 6 the lower ones.
        [Theory]
        [InlineData("4:3", 1)]
        [InlineData("4:3 4:5", 3)]
        [InlineData("4:3 4:5 4:4", 1)]
        [InlineData("4:0 4:6", 9)]
        [InlineData("4:0 4:6 4:0", 4)]
        [InlineData("3:4 4:0", 25)]
        public void J25_BeadClicksSetTheNumber(string clicks, int number)
        {
            // The root starts inactive, so every component is added and wired before any of them
            // wakes; it is activated only after the touch input points at this abacus.
            var root = new GameObject("school");
            root.SetActive(false);
            var abacus = Add<AbacusController>(root.transform, "abacus");
            abacus.settings.gameObject.SetActive(false);
            // Five columns of seven beads, indices 0 to 6 matching top2bottomItems, each bead
            // placed 0.1 above the previous one on the local y axis.
            abacus.abacusColumns = Enumerable.Range(0, 5).Select(c =>
            {
                var column = Add<AbacusColumn>(abacus.transform, "column" + c);
                // With animSpeed 10, bead moves are expected to finish within the 20 frames each
                // click is given.
                column.animSpeed = 10f;
                column.top2bottomItems = Enumerable.Range(0, 7).Select(k =>
                {
                    var bead = Add<AbacusKnuckle>(column.transform, "bead" + k);
                    bead.transform.localPosition = new Vector3(0f, k * 0.1f, 0f);
                    return bead;
                }).ToArray();
                return column;
            }).ToArray();
            // The touch input measures the beads' travel; its own abacus is the one above.
            var touch = Add<AbacusNew>(root.transform, "touch");
            // The abacus the touch input came with is deactivated before it is replaced, so only
            // the abacus built here is live when the root wakes.
            touch.abacusController.gameObject.SetActive(false);
            touch.abacusController = abacus;
            root.SetActive(true);
            // Two frames let the components start before the abacus becomes controllable, and two
            // more pass before the first click.
            Frames(2);
            abacus.ToggleControllable(true);
            Frames(2);

            // A click such as "4:3" splits into column 4 and bead 3, which index abacusColumns and
            // then top2bottomItems.
            foreach (var click in clicks.Split(' ').Select(c => c.Split(':').Select(int.Parse).ToArray()))
            {
                abacus.abacusColumns[click[0]].top2bottomItems[click[1]].OnClick();
                Frames(20);
            }

            // The cases trace as follows. Bead 3 alone gives 1, bead 5 then raises it to 3, and
            // clicking bead 4 while it is up leaves 1. Bead 0 adds 5 (4 + 5 = 9), and a second
            // click on it takes the 5 away, leaving 4. Column 3 holds tens, so 3:4 with 4:0 gives
            // 2 × 10 + 5 = 25.
            Assert.Equal(number, abacus.currentNumber);
            // Destroying takes effect at the end of a frame, so one frame is stepped before the
            // next test uses the shared engine.
            Object.Destroy(root);
            Frames(1);
        }

        /// <summary>
        /// Creates a named child under parent; SetParent with false keeps its local transform.
        /// Returns the component added to it.
        /// </summary>
        static T Add<T>(Transform parent, string name) where T : Component
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            return go.AddComponent<T>();
        }

        /// <summary>
        /// Advances the engine by hand. Each step first sleeps 20 ms, so each frame spans some real
        /// time, and then runs one EngineHost.Step; 20 frames therefore take at least 400 ms.
        /// </summary>
        static void Frames(int count)
        {
            for (var i = 0; i < count; i++)
            {
                Thread.Sleep(20);
                EngineHost.Step();
            }
        }

        // The abacus rules: each column's move must be a formula of the topic or an earlier one.
        [Theory]
        [InlineData(12, 2, "S4", true)]
        [InlineData(12, 3, "S4", false)]
        [InlineData(2, 3, "B3", true)]
        [InlineData(7, -2, "S2", true)]
        [InlineData(43, -21, "S1", false)]
        [InlineData(9, 1, "F1", true)]
        public void BoardExampleIsCheckedColumnByColumnAgainstTheTopic(int left, int right, string topic, bool allowed)
        {
            // Each case passes the left operand, the signed right operand and the topic code; 7
            // with -2 is a subtraction.
            Assert.Equal(allowed, SorobanUtility.CheckExample(left, right, topic));
        }

        [Fact]
        public void LessonScriptRowsBecomeStatesAndAControlRowNeedsNoClip()
        {
            var creator = new GameObject("creator").AddComponent<LessonCreator>();
            // A zero-length clip is enough: the audio row names intro, and the state must hold
            // this very object.
            var intro = AudioClip.Create("intro", 0, 1, 44100, false);

            // Rows are semicolon separated after a header, starting with order and type. In the
            // abacus row, 4 and 2 become checkTime and hintTime and s4 and plus become topic and
            // game type. set5 sets setFirst and leaves 5 as the first operation, error1 gives
            // errorOrder 1, and hide sets hide.
            creator.CreateComplexLesson("order;type\r\n1;audio;intro\r\n" +
                "2;abacus;4;2;abacus;string;s4;plus;false;false;false;set5;-3;error1;hide\r\n" +
                "3;mind;2;0;mind;seq;false;minus;false;false;false;nullify\r\n" +
                "4;control;3;S4;plusminus;mind;1;+1;+2\r\n", new[] { intro }.ToList(), out var states);

            Assert.Equal(new[] { TypeAction.Audio, TypeAction.Abacus, TypeAction.Mind, TypeAction.Control }, states.Select(s => s.typeAction));
            Assert.Same(intro, states[0].clip);
            var abacus = states[1];
            Assert.True(abacus.setFirst && abacus.inline && abacus.hide && abacus.eabacus);
            Assert.Equal(new[] { "5", "-3" }, abacus.operations);
            Assert.Equal(1, abacus.errorOrder);
            Assert.Equal((4f, 2f, "s4", GameType.Plus), (abacus.checkTime, abacus.hintTime, abacus.topic, abacus.gameType));
            Assert.True(states[2].nullify);
            Assert.Equal(new[] { "0" }, states[2].operations);
            var control = states[3];
            // The control row carries no clip, and its S4 comes back lower-cased as s4.
            Assert.Null(control.clip);
            Assert.Equal(("s4", GameType.PlusMinus, false, 1), (control.topic, control.gameType, control.eabacus, control.width));
            Assert.Equal(new[] { "+1", "+2" }, control.operations);
        }

        [Fact]
        public void SavedLessonKeepsItsLastStateAndStaysFinished()
        {
            // DataPath is restored in finally, so Application.persistentDataPath points into the
            // fresh folder only for this test.
            var dataPath = EngineHost.DataPath;
            EngineHost.DataPath = Programs.NewFolder();
            Lesson[] saved;
            try
            {
                // The Saves folder is made here rather than left to SaveLesson.
                Directory.CreateDirectory(Path.Combine(Application.persistentDataPath, "Saves"));
                var progress = new GameObject("progress").AddComponent<SaveLoadLessonsProgress>();

                // Saving a lesson name again replaces its entry: state 4 then 2 leaves 2, yet
                // isOver stays true once set.
                progress.SaveLesson(new Lesson("Lesson 1", "lesson1") { currState = 4, isOver = true });
                progress.SaveLesson(new Lesson("Lesson 1", "lesson1") { currState = 2 });
                progress.SaveLesson(new Lesson("Lesson 2", "lesson2") { currState = 1 });

                // Read back as JSON before the data path is restored.
                saved = JsonConvert.DeserializeObject<Lesson[]>(File.ReadAllText(Path.Combine(Application.persistentDataPath, "Saves", "AllowedLessons.json")));
            }
            finally
            {
                EngineHost.DataPath = dataPath;
            }
            // The order follows first saving, so Lesson 1 comes before Lesson 2.
            Assert.Equal(new[] { ("Lesson 1", 2, true), ("Lesson 2", 1, false) }, saved.Select(l => (l.name, l.currState, l.isOver)));
        }
    }
}
