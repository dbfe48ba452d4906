/*
 * Calls EAnomalyMonitor.Sweep from Unity's frame loop about once per AnomalyLimits.SweepIntervalMs
 * of unscaled time, passing a millisecond counter that this component keeps itself.
 */
using UnityEngine;

namespace MelraRa.Telemetry
{
    public sealed class AnomalyPump : MonoBehaviour
    {
        public EAnomalyMonitor Monitor;
        float _acc;
        long _mono;

        void Update()
        {
            if (Monitor == null) return;
            var dtMs = UnityEngine.Time.unscaledDeltaTime * 1000f;
            _acc += dtMs;
            // Only whole milliseconds are added, so a 16.7 ms frame advances the counter by 16.
            _mono += (long)dtMs;
            if (_acc >= AnomalyLimits.SweepIntervalMs)
            {
                _acc = 0f;
                Monitor.Sweep(_mono);
            }
        }
    }
}
