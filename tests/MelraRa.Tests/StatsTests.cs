/*
 * Checks statistics and achievements. Scripted Player runs solve one example and then dump the
 * statistics or achievements panel, asserting on the dumps and the backend log. A guest run must
 * build its statistics from local saves without any stat request. The last test fills
 * GameTypesSaves directly and reads the field rows that GetStat produces for the panel.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Saves;
using Xunit;

namespace MelraRa.Tests
{
    public class StatsTests
    {
        // One PlusMinus example solved right, the sum read off the screen.
        static void SolveOne(Player app)
        {
            app.Choose("PlusMinus");
            app.Type("wait 2\ncall GameSettings OnSpeedChange 8\ncall ManualStarter OnStartBtn\nwait 8");
            app.Answer(int.Parse(app.Print("UISorobanGamePanel.nextCorrectAnswer")));
            app.Type("wait 4");
        }

        [Fact]
        public void J11_StatisticsListTheDayByGameAndOpenTheDayView()
        {
            using var backend = new Backend();
            using var app = new Player(backend, Player.Student);

            SolveOne(app);
            app.Type("call UISorobanPanel GoStatPanel\nwait 2\ncall UIStatPanel OnPieChart");
            // The list is dumped before its date item is clicked, which opens the day view dumped
            // next.
            var list = app.Dump("UIPrimeController/sorobanStatPanel");
            app.Type("call UIPrimeController/sorobanStatPanel/content/itemDatePrefab(Clone) OnClick\nwait 1");
            var day = app.Dump("UIPrimeController/sorobanNewStatPanel");
            app.Quit();

            Assert.Contains("GET /panel/user/stat/simulator -> 200", backend.Log);
            // The patterns allow \r? so they match with either line ending.
            Assert.Matches(@"itemDatePrefab\(Clone\)\r?\n\s+date text=""\d{4}-\d\d-\d\d""", list);
            Assert.Contains("PlusMinus2 text=\"1\"", list);
            Assert.Matches(@"pieChart\r?\n\s+RGBA\(0\.000, 1\.000, 0\.000", list);
            Assert.Matches(@"parentMind\r?\n\s+itemViewPrefab\(Clone\)\r?\n\s+label text=""1\.6 sec - 1/1""", day);
        }

        [Fact]
        public void GuestStatisticsComeFromTheLocalSaves()
        {
            using var backend = new Backend();
            using var app = new Player(backend, Player.Guest);

            app.Choose("Multiply");
            app.Type("wait 2\ncall ManualStarter OnStartBtn\nwait 2");
            // A multiplication answer is the product of the two printed operands.
            app.Answer(int.Parse(app.Print("UISorobanMultiplyPanel.currentResponse.abacus")) * int.Parse(app.Print("UISorobanMultiplyPanel.currentResponse.factor")));
            app.Type("wait 4\ncall UISorobanMultiplyPanel GoStatPanel\nwait 2");
            var list = app.Dump("UIPrimeController/sorobanStatPanel/content");
            app.Quit();

            Assert.Contains("Multiply0 text=\"1\"", list);
            // No stat request of either form reaches the backend for a guest.
            Assert.DoesNotContain("getStatNew", backend.Log);
            Assert.DoesNotContain("user/stat", backend.Log);
        }

        [Fact]
        public void J12_AchievementsShowTheAwardsAndQuestTotals()
        {
            using var backend = new Backend();
            using var app = new Player(backend, Player.Student);

            SolveOne(app);
            // The action count is the number of comma-separated items: a sequence such as 3,-1,2
            // has two commas and 3 actions, and the panel must show the same number.
            var ops = Regex.Matches(app.Print("Session.currentSequenceResponse.sequence"), ",").Count + 1;
            app.Type("call UISorobanPanel GoAchievementsPanel\nwait 2");
            var panel = app.Dump("UIPrimeController/achievementsPanel");
            app.Quit();

            Assert.Contains("GET /panel/awards -> 200", backend.Log);
            // The quests path is logged with the backend's own URL folded in, and that URL is
            // removed before matching.
            Assert.Contains("GET /game/quests/stats -> 200", backend.Log.Replace($"/http:/127.0.0.1:{backend.Port}", ""));
            Assert.Contains($"actionsText text=\"{ops}\"", panel);
            Assert.Contains("olympicCountText text=\"0\"", panel);
            Assert.Contains("questsCountText text=\"0\"", panel);
        }

        [Theory]
        [InlineData(GameType.PlusMinus, new[] { 0, 1, 1 }, "2")]
        [InlineData(GameType.Minus, new[] { 1, 0, 0, 1 }, "15")]
        public void LocalStatLineHoldsTheTopSelectedTopicAndTheFieldsThePanelReads(GameType type, int[] topic, string top)
        {
            Session.IsNewApi = false;
            var saves = new GameTypesSaves();

            // Each Add call fills one of its two arguments and passes null for the other: one
            // plain record and one multiplication record.
            saves.Add(new StatisticsRequest { gameType = type, theme = new Topic { data = topic }, speed = 1.5f, digits = 2, actions = 5, result = 1, calculate = 1 }, null);
            saves.Add(null, new MultStatisticsRequest { digits = 1, factor = 7, time = 3.25f });

            // Field 1 is left out of both comparisons. In the plain line, 5 actions read as 4, and
            // the topic arrays 0,1,1 and 1,0,0,1 give top topics 2 and 15.
            Assert.Equal(new[] { "1", top, "1.5", "2", "4", "1", "1" }, saves.GetStat(type).data[0].fields.Where((f, i) => i != 1));
            Assert.Equal(new[] { "1", "1", "7", "3.25", "1", "1", "0" }, saves.GetStat(GameType.Multiply).data[0].fields.Where((f, i) => i != 1));
        }
    }
}
