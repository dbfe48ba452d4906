// Stands in for Unity's UnityEngine.Time, driven by a real clock in the host loop.
using System.Diagnostics;

namespace UnityEngine
{
    /// <summary>
    /// Unlike Unity, time keeps the frame clock inside FixedUpdate, where Unity returns fixedTime;
    /// only deltaTime switches.
    /// </summary>
    public static class Time
    {
        static readonly Stopwatch Clock = Stopwatch.StartNew();
        static float _deltaTime;
        internal static bool inFixedUpdate;

        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float deltaTime => inFixedUpdate ? fixedDeltaTime : _deltaTime;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        internal static float fixedTime;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }
        public static float realtimeSinceStartup => (float)Clock.Elapsed.TotalSeconds;

        internal static void NextFrame()
        {
            float now = realtimeSinceStartup;
            unscaledDeltaTime = frameCount == 0 ? 0f : now - unscaledTime;
            unscaledTime = now;
            _deltaTime = Mathf.Min(unscaledDeltaTime, 0.3333f) * timeScale;
            time += _deltaTime;
            frameCount++;
        }
    }
}
