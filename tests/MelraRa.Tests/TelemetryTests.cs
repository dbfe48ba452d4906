using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using MelraRa.Telemetry;
using MelraRa.Telemetry.Upload;
using UnityEngine;
using Xunit;

namespace MelraRa.Tests
{
    // In-process: the telemetry is off as shipped, so each test switches it on for itself and off again.
    public class TelemetryTests
    {
        const string Mac = "AA-BB-CC-DD-EE-01";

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

        static string[] Lines(string file)
        {
            using var gz = new GZipStream(File.OpenRead(file), CompressionMode.Decompress);
            return new StreamReader(gz).ReadToEnd().Split('\n', StringSplitOptions.RemoveEmptyEntries);
        }

        [Fact]
        public void J37_UnknownFrameIsSealedToTheSpoolAndUploadedByTheDriver()
        {
            using var backend = new Backend();
            var dataPath = EngineHost.DataPath;
            var backendUrl = EAnomalyConfig.BackendUrl;
            EngineHost.DataPath = Programs.NewFolder();
            EAnomalyConfig.Enabled = true;
            EAnomalyConfig.BackendUrl = $"http://127.0.0.1:{backend.Port}/ea-telemetry/v1/eabacus-telemetry";
            try
            {
                // The player's loader runs this [RuntimeInitializeOnLoadMethod] before the first scene.
                typeof(AnomalyBoot).GetMethod("Boot", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
                EAnomalyMonitor.I.OnFrameRecv(Mac, null, 0x7E, false, new byte[] { 0x7E, 0x80, 1, 2, 3, 0x12, 0x34 }, true, 0);

                var file = Assert.Single(EAnomalyMonitor.I.Spool.ReadyFiles());
                var lines = Lines(file);
                Assert.Contains("\"schema\":\"eabacus-anomaly/1\"", lines[0]);
                Assert.Contains("\"recordCount\":1", lines[0]);
                Assert.Contains("\"code\":\"A1_UNKNOWN_DATAID\"", lines[1]);
                Assert.Contains($"\"mac\":\"{Mac}\"", lines[1]);
                var batch = $"telemetry: batch of {new FileInfo(file).Length} bytes";

                // The driver pumps the spool every 15 s.
                var clock = Stopwatch.StartNew();
                while ((File.Exists(file) || !backend.Log.Contains(batch)) && clock.Elapsed.TotalSeconds < 30)
                {
                    EngineHost.Step();
                    System.Threading.Thread.Sleep(20);
                }

                Assert.False(File.Exists(file));
                Assert.Contains(batch, backend.Log);
            }
            finally
            {
                foreach (var name in new[] { "AnomalyPump", "AnomalyUploadDriver" })
                    UnityEngine.Object.DestroyImmediate(GameObject.Find(name));
                EAnomalyMonitor.I = null;
                EAnomalyConfig.Enabled = false;
                EAnomalyConfig.BackendUrl = backendUrl;
                EngineHost.DataPath = dataPath;
            }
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
