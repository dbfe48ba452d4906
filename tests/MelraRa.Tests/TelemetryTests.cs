/*
 * Checks the anomaly telemetry path. One end-to-end run drives the app against a fake backend and
 * abacus. It checks that a frame with an unknown data id becomes a gzipped batch in the spool only
 * when the telemetry switch is given, and that the pump then uploads and removes it. The
 * in-process tests call AnomalyUploader.PumpOnce with a stub poster to pin how each HTTP status
 * maps to an outcome, whether the batch file stays, and how an unanswered post holds the pump. The
 * monitor test sets the static EAnomalyConfig.Enabled and resets it in finally, because that flag
 * is shared by the whole process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using MelraRa.Telemetry;
using MelraRa.Telemetry.Upload;
using Xunit;

namespace MelraRa.Tests
{
    // J37 runs from the start; the in-process tests switch the telemetry on for themselves and off again.
    public class TelemetryTests
    {
        const string Mac = "AA-BB-CC-DD-EE-01";

        /// <summary>
        /// Stub poster that counts calls. With a null status it never invokes the callback, which
        /// stands for a post that stays unanswered.
        /// </summary>
        sealed class Poster : IAnomalyHttpPoster
        {
            public readonly int? Status;
            public int Posts;

            public Poster(int? status) => Status = status;

            public void Post(AnomalyPostRequest request, Action<AnomalyPostResult> done)
            {
                Posts++;
                if (Status != null)
                    done(new AnomalyPostResult { StatusCode = Status.Value });
            }
        }

        /// <summary>
        /// Decompresses a sealed batch and splits it into records, one per line; RemoveEmptyEntries
        /// keeps a trailing newline from adding an empty record.
        /// </summary>
        static string[] Lines(string file)
        {
            using var gz = new GZipStream(File.OpenRead(file), CompressionMode.Decompress);
            return new StreamReader(gz).ReadToEnd().Split('\n', StringSplitOptions.RemoveEmptyEntries);
        }

        [Fact]
        public void J37_FrameWithAnUnknownDataIdIsSealedToTheSpoolAndUploadedOnlyWithTheSetting()
        {
            using var backend = new Backend();
            using var abacus = new Abacus();
            var assigns = 0;

            // A guest opens the abacus settings, the sweep connects the abacus, and once it is assigned it sends the unknown frame.
            (Task<string> app, string spool) Run(string args, int seconds)
            {
                var workDir = Programs.NewFolder();
                var app = Task.Run(() => App.Run(backend, $"wait 3\ncall UIUserTypePanel OnGuest\nwait 2\ncall ESButton ShowSettings\nwait {seconds}", args, workDir));
                // The abacus log builds up across both runs, so the n-th run must wait for the
                // n-th ASSIGN before it types; otherwise the second run's frame could go out
                // before the second app has the abacus. After 30 s it types anyway.
                assigns++;
                var clock = Stopwatch.StartNew();
                while (Regex.Matches(abacus.Log, "ASSIGN token").Count < assigns && clock.Elapsed.TotalSeconds < 30)
                    Thread.Sleep(100);
                abacus.Type("unknownid");
                return (app, Path.Combine(workDir, "data", "persistent", "eanomaly-spool"));
            }

            // The run without /telemetry is the control: it must never create its spool folder.
            var (off, offSpool) = Run("", 10);
            off.Wait();
            var (on, spool) = Run($"/telemetry /telemetryUrl=http://127.0.0.1:{backend.Port}/ea-telemetry/v1/eabacus-telemetry", 30);
            var wait = Stopwatch.StartNew();
            // Polls for up to 15 s; if no .ready file appeared, First() below throws.
            while ((!Directory.Exists(spool) || !Directory.EnumerateFiles(spool, "*.ready").Any()) && wait.Elapsed.TotalSeconds < 15)
                Thread.Sleep(20);
            var file = Directory.EnumerateFiles(spool, "*.ready").First();
            var lines = Lines(file);
            // Takes the size while the file still exists, since a delivered batch is deleted from
            // the spool.
            var batch = $"telemetry: batch of {new FileInfo(file).Length} bytes";
            var output = on.Result;

            // One such entry is expected for each of the two runs.
            Assert.Equal(2, Regex.Matches(abacus.Log, "-> 126").Count);
            Assert.False(Directory.Exists(offSpool));
            // The first record is the schema header and the second is the anomaly itself, tagged
            // with the abacus MAC.
            Assert.Contains("\"schema\":\"eabacus-anomaly/1\"", lines[0]);
            Assert.Contains("\"code\":\"A1_UNKNOWN_DATAID\"", lines[1]);
            Assert.Contains($"\"mac\":\"{Mac}\"", lines[1]);
            // The driver pumps the spool every 15 s; the backend answers 202 and the batch leaves the spool.
            Assert.Single(Regex.Matches(backend.Log, "telemetry: batch"));
            Assert.Contains(batch, backend.Log);
            Assert.Contains("[EAnomaly] Pump: delivered", output);
            Assert.False(File.Exists(file));
        }

        [Theory]
        [InlineData(202, UploadOutcome.Delivered, false)]
        [InlineData(401, UploadOutcome.AuthPaused, true)]
        [InlineData(403, UploadOutcome.AuthPaused, true)]
        [InlineData(500, UploadOutcome.Retry, true)]
        [InlineData(0, UploadOutcome.Retry, true)]
        public void UploadDeletesTheBatchOnlyWhenAccepted(int status, UploadOutcome expected, bool kept)
        {
            var spool = new AnomalySpool(Programs.NewFolder());
            var file = spool.SealIncident(new byte[] { 1, 2, 3 }, "batch");
            UploadOutcome? outcome = null;

            // Only 202 leads to deletion. 401 and 403 pause for auth, while 500 and status 0 are
            // retried, and in each of those cases the batch stays for a later pump.
            new AnomalyUploader(new Poster(status), "http://127.0.0.1:1/", "key").PumpOnce(spool, new UploadGates(), 0, o => outcome = o);

            Assert.Equal(expected, outcome);
            Assert.Equal(kept, File.Exists(file));
        }

        [Fact]
        public void UnansweredUploadBlocksThePumpFor15Seconds()
        {
            var spool = new AnomalySpool(Programs.NewFolder());
            spool.SealIncident(new byte[] { 1 }, "batch");
            var poster = new Poster(null);
            var uploader = new AnomalyUploader(poster, "http://127.0.0.1:1/", "key");
            UploadOutcome? outcome = null;

            // The first pump at 1000 ms posts and gets no answer. At 15999 ms, 14999 ms later, the
            // pump still reports Busy. At 16000 ms, exactly 15000 ms later, it posts again, which
            // makes two posts.
            uploader.PumpOnce(spool, null, 1000, o => outcome = o);
            uploader.PumpOnce(spool, null, 15999, o => outcome = o);
            Assert.Equal(UploadOutcome.Busy, outcome);
            uploader.PumpOnce(spool, null, 16000, o => outcome = o);

            Assert.Equal(2, poster.Posts);
        }

        [Fact]
        public void RepeatsOfAnAnomalyWithin3SecondsAreCoalesced()
        {
            EAnomalyConfig.Enabled = true;
            try
            {
                var monitor = new EAnomalyMonitor(new AnomalySpool(Programs.NewFolder()), new byte[32], null);
                // With timestamps 0, 2999 and 3000, the 3000 repeat comes only 1 ms after 2999 yet
                // still opens a second incident. So the 3 s window counts from the first
                // occurrence, and 2999 falls inside it.
                foreach (var mono in new[] { 0L, 2999L, 3000L })
                    monitor.OnFrameRecv(Mac, null, 0x7E, false, new byte[] { 0x7E }, true, mono);

                Assert.Equal(2, monitor.Spool.ReadyFiles().Count());
            }
            finally
            {
                EAnomalyConfig.Enabled = false;
            }
        }
    }
}
