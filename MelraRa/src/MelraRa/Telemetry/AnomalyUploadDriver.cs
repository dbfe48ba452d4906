/*
 * Unity component that hands the monitor's spool to an AnomalyUploader on a timer and logs each
 * outcome. Start builds the uploader only when shadow mode is off and both a backend URL and an
 * ingest key are set. Without an uploader, Update and the test action do nothing. Update adds up
 * unscaled frame time; about every 15 seconds it refreshes the shared UploadGates from the current
 * transaction key and runs one pump pass. SendTestAnomaly seals a synthetic record into the same
 * spool and pumps at once, so the record takes the same upload path as real anomalies.
 */
using System;
using System.Collections.Generic;
using NaughtyAttributes;
using UnityEngine;
using MelraRa.Telemetry.Upload;

namespace MelraRa.Telemetry
{
    /// <summary>
    /// Drives the anomaly uploader: pumps spooled files to the backend on a fixed cadence.
    /// </summary>
    public sealed class AnomalyUploadDriver : MonoBehaviour
    {
        /// <summary>
        /// Assigned from outside this class; Update and SendTestAnomaly return early while it is
        /// null.
        /// </summary>
        public EAnomalyMonitor Monitor;
        AnomalyUploader _uploader;
        UploadGates _gates;
        /// <summary>
        /// Milliseconds of unscaled time since the last pump; set back to zero at each pump.
        /// </summary>
        float _acc;

        void Start()
        {
            // The gates are always created, so RefreshGates has an object to write to even when no
            // uploader is built.
            _gates = new UploadGates();

            // The config is read only once, here. Later changes to these static settings do not
            // create or remove the uploader.
            if (!EAnomalyConfig.ShadowMode
                && !string.IsNullOrEmpty(EAnomalyConfig.BackendUrl)
                && !string.IsNullOrEmpty(EAnomalyConfig.IngestKey))
            {
                var poster = new UnityWebRequestPoster(this);
                _uploader = new AnomalyUploader(poster, EAnomalyConfig.BackendUrl, EAnomalyConfig.IngestKey);
            }
        }

        void Update()
        {
            if (_uploader == null || Monitor == null) return;
            // Unscaled delta keeps the pump going while Time.timeScale is zero or slowed.
            _acc += Time.unscaledDeltaTime * 1000f;

            // Pump spooled files on a ~15s cadence.
            if (_acc >= 15000f)
            {
                // Resetting to zero instead of subtracting 15000 drops the overshoot. With 16 ms
                // frames, for example, the pump fires after 938 frames, at 15008 ms, and the count
                // starts again from zero.
                _acc = 0f;
                RefreshGates();
                // The uploader uses this realtimeSinceStartup value in milliseconds to time out a
                // post still in flight. It must therefore come from the same clock on every call.
                _uploader.PumpOnce(
                    Monitor.Spool,
                    _gates,
                    (long)(Time.realtimeSinceStartup * 1000f),
                    OnPumpOutcome
                );
            }
        }

        /// <summary>
        /// Manual test: creates a synthetic anomaly and seals it to spool immediately.
        /// Call from Unity context menu, the inspector button or code.
        /// </summary>
        [Button("Send test anomaly")]
        [ContextMenu("Telemetry/Send test anomaly")]
        void SendTestAnomaly()
        {
            // Both the uploader and the monitor are needed, because the record is sealed into
            // Monitor.Spool and then pumped.
            if (_uploader == null || Monitor == null)
            {
                Debug.LogError("[EAnomaly] Cannot send test: uploader or Monitor not configured");
                return;
            }

            // Create a minimal test envelope
            var envelope = new AnomalyEnvelope
            {
                AppVersion = Application.version,
                BuildFlavor = "TEACHER_PRO",
                Platform = Application.platform.ToString(),
                UnityVersion = Application.unityVersion,
                InstallId = "test-install",
                SessionId = "test-session-" + DateTime.UtcNow.Ticks,
                UserId = Singleton<Session>.I.CurrentUserId,
                BatchSeq = 0,
                FullCapture = false,
                Records =
                {
                    new AnomalyRecord
                    {
                        MonoMs = (long)(Time.realtimeSinceStartup * 1000f),
                        UtcMs = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
                        Mac = "TEST-00-00-00-00-01",
                        Category = "test",
                        Code = "TEST_MANUAL_UPLOAD",
                        Severity = "Info",
                        Message = "Manual test anomaly from Unity Editor",
                        FsmTape = new List<AnomalyFsmStep>
                        {
                            new AnomalyFsmStep
                            {
                                MonoMs = 0,
                                ChangedMask = FsmChangedMask.Mode | FsmChangedMask.TickFSM,
                                Mode = "Connected",
                                TickFSM = "NOP",
                                IsConnected = true,
                                TransportConnected = true,
                            }
                        }
                    }
                }
            };

            // Serialize and seal to spool
            var ndjson = AnomalyEnvelopeWriter.ToNdjson(envelope);
            // The record goes through the same NDJSON-then-gzip encoding that the monitor uses for
            // real anomalies, sealed under the fixed key "manual-test".
            var bytes = AnomalyGzip.Compress(ndjson);
            Monitor.Spool.SealIncident(bytes, "manual-test");

            // Trigger an immediate pump.
            RefreshGates();
            // If an earlier post is still in flight, this call reports Busy and sends nothing. The
            // sealed file stays in the spool for the next timed pump.
            _uploader.PumpOnce(
                Monitor.Spool,
                _gates,
                (long)(Time.realtimeSinceStartup * 1000f),
                OnPumpOutcome
            );
        }

        /// <summary>
        /// Refresh upload gates from Api.ApiHelper.TransactionKey.
        /// </summary>
        void RefreshGates()
        {
            // LessonActive is always cleared here, so pumps started from this component never
            // report Skipped.
            _gates.LessonActive = false;

            // Populate JWT from session
            if (!string.IsNullOrEmpty(Api.ApiHelper.TransactionKey))
            {
                // A null or empty transaction key becomes a null Jwt, which the uploader copies
                // into the request's JwtBearer.
                _gates.Jwt = Api.ApiHelper.TransactionKey;
            }
            else
            {
                _gates.Jwt = null;
            }
        }

        /// <summary>
        /// Callback from uploader pump outcome, used for logging/diagnostics.
        /// </summary>
        void OnPumpOutcome(UploadOutcome outcome)
        {
            // Busy and Empty fall to the default branch and are not logged, so a timed pump with
            // nothing ready stays silent.
            switch (outcome)
            {
                case UploadOutcome.Delivered:
                    Debug.Log("[EAnomaly] Pump: delivered");
                    break;
                case UploadOutcome.AuthPaused:
                    Debug.LogWarning("[EAnomaly] Pump: auth paused (401/403)");
                    break;
                case UploadOutcome.Retry:
                    Debug.LogWarning("[EAnomaly] Pump: retry (transient error)");
                    break;
                case UploadOutcome.Skipped:
                    Debug.Log("[EAnomaly] Pump: skipped (lesson active)");
                    break;
                default:
                    break;
            }
        }
    }
}
