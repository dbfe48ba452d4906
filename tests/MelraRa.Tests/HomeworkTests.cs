using System.Linq;
using System.Text.RegularExpressions;
using Api.Types;
using Xunit;

namespace MelraRa.Tests
{
    public class HomeworkTests
    {
        // The seeded student signs in (a student lands in the homework) and turns the character's animations off in the
        // settings: the backend's bundles hold no animation clips.
        internal const string SignIn =
            "wait 3\ncall UIGreetings OnStartBtn\ncall UIUserTypePanel OnUser\nset UIAuthorizationPanel.login.text student@example.com\n" +
            "set UIAuthorizationPanel.password.text student\ncall UIAuthorizationPanel OnStartButton\nwait 4\n" +
            "call UIPublicPanel ToggleSettings true\nset UIPublicPanel.animationToggle.isOn false\ncall UIPublicPanel ToggleSettings false\n";

        // The sequence is shown, a wrong answer is typed on the numpad and sent, and the second try is skipped.
        const string AnswerWrong = "wait 13\ncall NewRoomController/numpadInput/Key9 onClick\ncall NewRoomController/numpadInput/Key9 onClick\n" +
            "call NewRoomController/numpadInput/Key9 onClick\ncall NewRoomController/numpadInput/Key9 onClick\nprint NewRoomController.displayInput.text\n" +
            "call NewRoomController/numpadInput/Submit onClick\nwait 2\ncall NewRoomController Skip\nwait 2\n";

        static int Count(string text, string part) => Regex.Matches(text, Regex.Escape(part)).Count;

        [Fact]
        public void J09_ManualHomeworkIsPlayedBackedUpResumedAndWritten()
        {
            using var backend = new Backend();
            var workDir = Programs.NewFolder();

            var first = App.Run(backend, SignIn + "dump HomeworkController\ncall HomeworkController OnSubmit\n" + AnswerWrong, workDir: workDir);
            // Signed in again from the saved credentials; the homework's time is ended (as the debug panel does) before the answer.
            var second = App.Run(backend, "wait 7\ncall HomeworkController OnSubmit\ncall NewRoomController EndHomework\n" + AnswerWrong + "dump HomeworkController",
                workDir: workDir);

            Assert.Contains("daysText text=\" (0/10)\"", first);
            Assert.Contains("text=\"Plus and minus\"", first);
            Assert.Contains("No saved homework", first);
            Assert.Contains("POST /panel/homework/getSequance -> 200", backend.Log);
            Assert.Equal(2, Count(backend.Log, "POST /panel/homework/commit-seq -> 200"));
            Assert.Contains("Found saved homework", second);
            // The answer kept in the save file and the new one are written together.
            var results = Regex.Match(second, @"homework_id=\d+\s*&results=(\[.*\])").Groups[1].Value;
            Assert.Equal(2, Count(results, "\"answer\":\"9999\""));
            Assert.Contains("POST /panel/homework/student -> 200", backend.Log);
            // The written homework is closed, and the next one is offered.
            Assert.Contains("Saved homework not found", second);
            Assert.Contains("text=\"Multiplication\"", second);
            Assert.Contains("NewRoomController.displayInput.text = 9999", first);

            // On a touch screen the answer is set on the room's abacus: the upper beads of the last two columns give 5, then 55,
            // and the answer sent keeps as many digits as the right answer has (one, on topic S4).
            using var touch = new Backend();
            var beads = App.Run(touch, SignIn + "call HomeworkController OnSubmit\nwait 13\ncall NewRoomController/abacus/column4/bead0 OnClick\nwait 1\n" +
                "print NewRoomController.abacus.currentNumber\ncall NewRoomController/abacus/column3/bead0 OnClick\nwait 1\n" +
                "print NewRoomController.abacus.currentNumber\ncall NewRoomController OnSubmit\nwait 2", "/platform=Android");
            Assert.Contains("NewRoomController.abacus.currentNumber = 5\n", beads.Replace("\r", ""));
            Assert.Contains("NewRoomController.abacus.currentNumber = 55", beads);
            Assert.Contains("Submit result: 5.", beads);
            Assert.DoesNotContain("[Exception]", beads);
        }

        [Fact]
        public void J10_AutoHomeworkGoesFromTheMapToItsSetAndWritesEachAnswerWithTheTimerLeft()
        {
            using var backend = new Backend();

            // No sign-in reaches the old API (Session.RequestLogin has no caller): the student is given the two values that an
            // old-API sign-in with hw_type "auto" sets. A wrong answer is sent, and the second try declined.
            var output = App.Run(backend, SignIn + "set Session.IsNewApi false\nset Session.HomeworkType Auto\ncall UIGameTypePanel OnHomeworkLoad\nwait 3\n" +
                "dump HomeworkController\ncall HomeworkController OnSubmit\nwait 13\ndump UIPrimeController/timerPanel\nset UISorobanGamePanel.answerInput.text 9999\n" +
                "set DisplayController.board.inputField.text 9999\ncall UIPrimeController/keyboardPanel/Button onClick\nwait 2\n" +
                "call UISorobanGamePanel OnDenyReplay\nwait 3");

            Assert.Contains("POST /api/getAutoHWMap -> 200", backend.Log);
            Assert.Contains("cyclesTxt text=\"Cycles done: 0/10\"", output);
            Assert.Matches("Speed\"\\s+TextMeshProUGUI text=\"1.2\"", output);
            Assert.Contains("POST /api/getDedSeq -> 200", backend.Log);
            // The countdown runs while the numbers are shown.
            Assert.Matches("timerLabel text=\"09:[45]\\d\"", output);
            Assert.Contains("POST /api/writeAutoHWStat -> 200", backend.Log);
            var stat = Regex.Match(output, @"&result=(\d)\s*&brief_timer=(\d+)\s*&end_point=(\d)").Groups;
            Assert.Equal(("0", "0"), (stat[1].Value, stat[3].Value));
            Assert.InRange(int.Parse(stat[2].Value), 580, 599);
            Assert.Contains("&input_answer=9999", output);
            // The next set is loaded for the time left.
            Assert.Equal(2, Count(backend.Log, "POST /api/getAutoHWSet -> 200"));
        }

        [Theory]
        [InlineData("+4 -3 +2", 3)]
        [InlineData("-5 +12", 7)]
        [InlineData("41x3", 123)]
        public void AnswerIsTheSumOrForMultiplicationTheProduct(string sequence, int answer)
        {
            var seq = sequence.Contains("x")
                ? new GameSequence(sequence)
                : new GameSequence { operations = sequence.Split(' ').Select(o => new Operation { operation = o }).ToArray() };

            Assert.Equal(answer, seq.GetResult());
        }

        [Theory]
        [InlineData("3/10", "4/10", 10)]
        [InlineData("0/7", "1/7", 7)]
        [InlineData("done", "done", 0)]
        public void AutoHomeworkCyclesCountUpToTheirTotal(string cycles, string next, int all)
        {
            Assert.Equal(next, SorobanUtility.GetNextCyclesDone(cycles));
            Assert.Equal(all, new AutoHomeworkMap { cycles_done = cycles }.AllCyclesCount);
        }

        [Theory]
        [InlineData(600f, "10:00")]
        [InlineData(599.9f, "09:59")]
        [InlineData(3661f, "61:01")]
        public void AutoHomeworkTimerShowsWholeMinutesAndSeconds(float seconds, string shown)
        {
            Assert.Equal(shown, SorobanUtility.TimeFormatter(seconds));
        }

        [Theory]
        [InlineData(1.5f, 5, 10f)]
        [InlineData(0.55f, 10, 25f)]
        [InlineData(0.45f, 10, 26f)]
        [InlineData(0.35f, 10, 25f)]
        [InlineData(0.2f, 10, 20f)]
        public void RightAnswerAddsBonusTimeByTheSequenceSpeed(float delay, int length, float seconds)
        {
            Assert.Equal(seconds, SorobanUtility.GetBonusTime(delay, length), 3);
        }
    }
}
