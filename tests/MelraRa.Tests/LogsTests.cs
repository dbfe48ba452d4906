/*
 * Seeds the app's persistent folder with a leftover error-log file and a backdated session log. It
 * then runs the app so that it throws twice, and checks both the stub backend's log and the
 * folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace MelraRa.Tests
{
    public class LogsTests
    {
        [Fact]
        public void J27_AnErrorSendsTheLogOnceInTenSecondsAndALeftoverRetryFileGoesOutAtStart()
        {
            using var backend = new Backend();
            var workDir = Programs.NewFolder();
            var persistent = Path.Combine(workDir, "data", "persistent");
            var leftover = Path.Combine(Directory.CreateDirectory(Path.Combine(persistent, "ErrorLogs")).FullName, "01012026_000000_Guest_1.0.0.log");
            File.WriteAllText(leftover, "left over from an earlier run");
            var oldLog = Path.Combine(Directory.CreateDirectory(Path.Combine(persistent, "Logs")).FullName, "01012026_000000.log");
            File.WriteAllText(oldLog, "an old session");
            // Eight days back in creation time is the age the later check expects the app to clear
            // away.
            File.SetCreationTimeUtc(oldLog, DateTime.UtcNow.AddDays(-8));

            // The two throws are one second apart, so both fall inside the ten-second window the
            // test name speaks of.
            var output = App.Run(backend, "wait 4\ncall ErrorReporting ThrowError\nwait 1\ncall ErrorReporting ThrowError\nwait 2", workDir: workDir);

            // The id the backend receives is the leftover's file name without its .log extension.
            Assert.Contains("id_error=01012026_000000_Guest_1.0.0", backend.Log);
            Assert.False(File.Exists(leftover));
            Assert.Equal(2, Regex.Matches(backend.Log, "=== error report").Count);
            Assert.Contains("desc=Exception: Test Exception for Error Reporting", backend.Log);
            Assert.False(File.Exists(oldLog));
            // Single: with the backdated log removed, only this run's own log is left.
            var log = Directory.GetFiles(Path.Combine(persistent, "Logs"), "*.log").Single();
            Assert.Contains("Test Exception for Error Reporting", File.ReadAllText(log));
        }
    }
}
