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
        const string Mac = "AA-BB-CC-DD-EE-01";

        // A guest opens the abacus settings (the lesson menu's abacus panel): its list is filled from the sweep.
        const string OpenAbacusPanel = "wait 3\ncall UIUserTypePanel OnGuest\nwait 2\ncall ESButton ShowSettings\n";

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
            using var abacus = new Abacus($"--lookup ws://127.0.0.1:{backend.Port}/");

            var output = App.Run(backend, OpenAbacusPanel + "wait 6\nprint ESConfig.LastMAC\nprint ESManager.IsSelectedConnected");

            Assert.Contains("Found from scanner: 127.0.0.1", output);
            Assert.Contains("ESConfig.LastMAC = " + Mac, output);
            Assert.Contains($"lookup <- {{\"cmd\":\"status\",\"mac\":\"{Mac}\"}}", backend.Log);
            Assert.Contains("Return from cache", output);
            Assert.Contains("ESManager.IsSelectedConnected = True", output);
            Assert.Contains("ASSIGN_NEW", abacus.Log);
        }

        [Fact]
        public void J29_AssignedWithTheClassTokenKeptThroughResetAndPowerOffThenUnassigned()
        {
            using var backend = new Backend();
            using var abacus = new Abacus($"--lookup ws://127.0.0.1:{backend.Port}/");
            var app = Task.Run(() => App.Run(backend, OpenAbacusPanel +
                "wait 40\ncall SchoolAbacusPanel.abacusOnOffToggle TurnOff\ncall SchoolAbacusPanel AbacusOnOffToggle\nwait 2"));

            WaitFor(() => abacus.Log, "TIME: clock set");
            abacus.Type("reset");
            WaitFor(() => abacus.Log, "TIME: clock set", 2);
            abacus.Type("poweroff");
            Thread.Sleep(2000);
            abacus.Type("poweron");
            var output = app.Result;

            var tokens = Regex.Matches(abacus.Log, @"ASSIGN token (\d+): WS_SETMODE_RESP_ASSIGN_NEW").Select(m => m.Groups[1].Value).ToList();
            Assert.Equal(3, tokens.Count);
            Assert.Single(tokens.Distinct());
            Assert.Contains("SERVER_COMMAND_STATUS_REQUEST", output);
            Assert.Contains("Reconnected:", output);
            Assert.Contains("Powering Off", output);
            Assert.Contains("UNASSIGN: WS_SETMODE_RESP_OK", abacus.Log);
            Assert.DoesNotContain("at MelraRa.WebSocketHelper.RequestHelper", output);
        }
    }
}
