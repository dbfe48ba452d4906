// Stands in for Unity's UnityEngine.Application: paths under the host's data folder (StreamingAssets beside the build), platform, product facts, log events and Quit.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public enum SystemLanguage
    {
        Afrikaans = 0, Belarusian = 3, Czech = 7, English = 10, Estonian = 11, German = 15, Italian = 21, Polish = 27,
        Romanian = 29, Russian = 30, Ukrainian = 38, Unknown = 42, Georgian = 43
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;
        public static event Action quitting;

        public static string dataPath => Dir("");
        public static string persistentDataPath => Dir("persistent");
        public static string streamingAssetsPath => EngineHost.StreamingAssetsPath;
        public static string temporaryCachePath => Dir("cache");
        public static string productName => EngineHost.ProductName;
        public static string version => EngineHost.Version;
        public static string identifier => EngineHost.Identifier;
        public static string unityVersion => "2021.3.0f1";
        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static int targetFrameRate { get; set; } = -1;

        // The host's own OS, or the player that "/platform=WindowsPlayer" names (the Wi-Fi setup runs on the Windows player's helper).
        public static RuntimePlatform platform { get; } =
            Array.Find(Environment.GetCommandLineArgs(), a => a.StartsWith("/platform=")) is string a ? (RuntimePlatform)Enum.Parse(typeof(RuntimePlatform), a.Substring(10)) :
            RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? RuntimePlatform.WindowsPlayer :
            RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;

        public static SystemLanguage systemLanguage =>
            Enum.TryParse(Thread.CurrentThread.CurrentUICulture.Parent.EnglishName, out SystemLanguage l) ? l : SystemLanguage.English;

        /// <summary>
        /// Unity changes which stack traces logs of that type get; this stub ignores both
        /// arguments.
        /// </summary>
        public static void SetStackTraceLogType(LogType logType, StackTraceLogType stackTraceType) { }
        /// <summary>
        /// Unity opens the URL in the system's default handler; this stub only logs it.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("[OpenURL] " + url);
        public static void Quit() => Quit(0);

        /// <summary>
        /// Unity shuts the player down; here only the first call counts: it records the exit code,
        /// broadcasts OnApplicationQuit and raises quitting, and EngineHost.Run leaves its loop
        /// once it next checks quitCode.
        /// </summary>
        public static void Quit(int exitCode)
        {
            if (EngineHost.quitCode != null) return;
            EngineHost.quitCode = exitCode;
            World.Broadcast("OnApplicationQuit");
            Messages.Safe(quitting);
        }

        static string Dir(string sub)
        {
            var d = Path.GetFullPath(Path.Combine(EngineHost.DataPath, sub));
            Directory.CreateDirectory(d);
            return d;
        }

        [ThreadStatic] static bool _inLog;

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            if (_inLog) return;
            _inLog = true;
            try
            {
                Messages.Safe(logMessageReceivedThreaded, condition, stackTrace, type);
                if (EngineHost.IsMainThread) Messages.Safe(logMessageReceived, condition, stackTrace, type);
            }
            finally { _inLog = false; }
        }
    }
}
