// Stands in for UnityEngine.Screen, Cursor and QualitySettings: plain settings of a screen that is not there.
namespace UnityEngine
{
    public enum ScreenOrientation { Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5 }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
    }

    public static class Screen
    {
        /// <summary>
        /// These can be set here and read 1920 by 1080 until set. Unity's width and height are
        /// read-only.
        /// </summary>
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
        public static bool fullScreen { get; set; }
        public static int sleepTimeout { get; set; }
        public static bool autorotateToPortrait { get; set; }
        public static bool autorotateToPortraitUpsideDown { get; set; }
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
    }

    public static class QualitySettings
    {
        static int level;
        public static int vSyncCount { get; set; } = 1;
        public static int GetQualityLevel() => level;
        /// <summary>
        /// Only the index is stored; applyExpensiveChanges is ignored.
        /// </summary>
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) => level = index;
    }
}
