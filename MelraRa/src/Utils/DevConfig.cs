namespace Utils
{
    /// <summary>
    /// Developer switches, each at the value a shipped build has.
    /// </summary>
    public static class DevConfig
    {
        public static bool IsTestMode = false;
        public static bool IsTestRunnerMode = false;
        public static bool IsBuildTest = false;
        public static bool IsDebugUI = false;
        public static bool IsSuperUser = false;
        public static bool IsWiFiSetupTest = false;
        public static bool IsNeedUpdate = false;
        public static bool TestSaves = false;
        public static bool TestLog = false;
        public static bool UseTestGameSettings = false;
        public static bool ShowESButtonForGuest = false;
        public static bool DisableEsScanner = false;
        public static bool EmulateWiFiSend = false;
        public static bool noCloseTorleLixs = false;
        public static bool reconnectNextRequest = false;
        public static bool UseSimulator = false;

        /// <summary>
        /// Address of the abacus simulator, given as /simulatorUrl=...; the default is the device
        /// stand-in on this machine.
        /// </summary>
        public static string SimulatorUrl =>
            ApplicationEx.TryGetCmdArg("simulatorUrl", out var url) ? url : "ws://127.0.0.1:8081/";

        /// <summary>
        /// A shipped build has every scene.
        /// </summary>
        public static bool CheckSceneEnabled(string sceneName)
        {
            return true;
        }

        /// <summary>
        /// A shipped build runs no startup test.
        /// </summary>
        public static void RunStartupTest()
        {
        }
    }
}
