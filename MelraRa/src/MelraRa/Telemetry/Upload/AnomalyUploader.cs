/*
 * Uploads spooled anomaly batches one file at a time, with at most one post outstanding. PumpOnce
 * checks the in-flight flag and the gates, reads the oldest ready file and posts it with the
 * ingest key and an optional bearer token. The file is deleted only on a success response. Each
 * early return reports its outcome at once; a post reports one when the poster calls back.
 */
using System;
using System.IO;

namespace MelraRa.Telemetry.Upload
{
    public sealed class UploadGates
    {
        // While set, the upload pump skips.
        public bool LessonActive;
        public string Jwt;
    }

    public sealed class AnomalyUploader
    {
        private readonly IAnomalyHttpPoster _poster;
        private readonly string _url;
        private readonly string _ingestKey;
        /// <summary>
        /// Blocks new posts until the poster calls back or UploadTimeoutMs has passed since
        /// _inFlightStart.
        /// </summary>
        private bool _inFlight;
        private long _inFlightStart;

        public AnomalyUploader(IAnomalyHttpPoster poster, string url, string ingestKey)
        {
            _poster = poster;
            _url = url;
            _ingestKey = ingestKey;
        }

        /// <summary>Direct send of a single envelope.</summary>
        public void Upload(AnomalyEnvelope env, Action<AnomalyPostResult> done)
        {
            // Upload skips the spool and the in-flight flag and sends no bearer token.
            var bytes = AnomalyGzip.Compress(AnomalyEnvelopeWriter.ToNdjson(env));
            _poster.Post(new AnomalyPostRequest { Url = _url, GzipBody = bytes, IngestKey = _ingestKey }, done);
        }

        /// <summary>
        /// Pump the spool: if LessonActive, skip. Otherwise pick the OLDEST sealed ready file,
        /// send it, and delete ONLY on 2xx.
        /// </summary>
        public void PumpOnce(AnomalySpool spool, UploadGates gates, long nowMono, Action<UploadOutcome> onOutcome)
        {
            if (_inFlight)
            {
                // A post outstanding for at least UploadTimeoutMs is given up, and this call goes
                // on to send. A shorter one makes this call report Busy.
                if (nowMono - _inFlightStart >= AnomalyLimits.UploadTimeoutMs) _inFlight = false;
                else { Fire(onOutcome, UploadOutcome.Busy); return; }
            }

            if (gates != null && gates.LessonActive) { Fire(onOutcome, UploadOutcome.Skipped); return; }

            var ready = FirstReady(spool);
            if (ready == null) { Fire(onOutcome, UploadOutcome.Empty); return; }

            byte[] body;
            // A read failure reports Retry without marking anything in flight, so the next pump
            // tries the same oldest file again.
            try { body = File.ReadAllBytes(ready); }
            catch { Fire(onOutcome, UploadOutcome.Retry); return; }

            _inFlight = true;
            _inFlightStart = nowMono;
            var req = new AnomalyPostRequest
            {
                Url = _url,
                GzipBody = body,
                IngestKey = _ingestKey,
                JwtBearer = gates?.Jwt
            };

            _poster.Post(req, res =>
            {
                _inFlight = false;
                // 202 is checked explicitly alongside Ok; a null result falls through to Retry.
                if (res != null && (res.StatusCode == 202 || res.Ok))
                {
                    // The closure captured ready, so the file deleted is the one that was read,
                    // even if newer files were sealed in the meantime.
                    spool.Delete(ready);   // ACK-gated: only delete on 202 / 2xx
                    Fire(onOutcome, UploadOutcome.Delivered);
                }
                else if (res != null && (res.StatusCode == 401
                         || res.StatusCode == 403))
                {
                    // No session / invalid bearer: keep the file for the next login.
                    Fire(onOutcome, UploadOutcome.AuthPaused);
                }
                else
                {
                    // Failed files are not removed; they stay in the spool and are retried oldest
                    // first on later pumps.
                    Fire(onOutcome, UploadOutcome.Retry);  // keep for backoff
                }
            });
        }

        private static void Fire(Action<UploadOutcome> cb, UploadOutcome o) { if (cb != null) cb(o); }

        private static string FirstReady(AnomalySpool spool)
        {
            // ReadyFiles() is sorted OLDEST first.
            foreach (var f in spool.ReadyFiles()) return f;
            // Reached only when ReadyFiles yields nothing.
            return null;
        }
    }
}
