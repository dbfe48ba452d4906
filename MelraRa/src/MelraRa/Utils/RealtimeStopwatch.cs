/*
 * Runs one process-wide stopwatch, which Unity starts at load. The properties read its elapsed
 * time and throw if read before Init.
 */
using System.Diagnostics;
using UnityEngine;

namespace MelraRa.Utils
{
    public static class RealtimeStopwatch
    {
        private static Stopwatch s_stopwatch;
        public static double ElapsedSeconds => s_stopwatch.Elapsed.TotalSeconds;
        public static long ElapsedMilliseconds => s_stopwatch.ElapsedMilliseconds;
        public static float realtimeSinceStartup => (float)ElapsedSeconds;

        [RuntimeInitializeOnLoadMethod]
        private static void Init()
        {
            s_stopwatch = Stopwatch.StartNew();
            s_stopwatch.Start();
        }
    }
}
