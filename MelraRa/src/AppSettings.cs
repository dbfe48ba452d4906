using System.Collections.Generic;
using Api;
using School;
using TeacherPro;
using TeacherPro.Lessons;
using UnityEngine;
using Utils;

/// <summary>
/// App-wide constants and electronic abacus firmware checks.
/// </summary>
public static class AppSettings
{
    /// <summary>
    /// Every supported language maps to an empty string, so only the key set carries meaning.
    /// </summary>
    public static readonly Dictionary<SystemLanguage, string> AppLangs = new Dictionary<SystemLanguage, string>
    {
        {SystemLanguage.English, "" },
        {SystemLanguage.Russian, "" },
        {SystemLanguage.Ukrainian, "" },
        {SystemLanguage.Polish, "" },
        {SystemLanguage.Romanian, "" },
        {SystemLanguage.Italian, "" },
        {SystemLanguage.Estonian, "" },
        {SystemLanguage.German, "" },
        {SystemLanguage.Czech, "" },
    };

    public static BundleHelpers BundleHelpers = null;
    public const string ConnectivityBuild = "conn-hardening 2026-07-13r9 [B1 B2 B4 B7 B8 staleD2-reclaim teardown-STATE-poll+TEARDOWN-WIDE-gengate(all-ingress,top,fail-closed)+OnOpen-contain+admission-seal boundedstart-progress] telemetry-v2.1";
	
    /// <summary>
    /// Passed into the app as a compile-time constant, so the branch not taken can be dropped at
    /// build time.
    /// </summary>
    public const bool MultSeq = true; // true - последовательность (1 хлопок для каждой задачи), false - обычное умножение
    
    public static bool IsOfflineScan = true; // true - оффлайн режим сканирования, false - онлайн режим сканирования
	
    public const int OverrideFontSize = 16;
    public const int targetFontSize = 25;

    public static System.Version ESMinVersion = new System.Version(3, 112);

    private static System.Version currentVersion;

    /// <summary>
    /// True when the firmware major.minor is below 3.112; for example (3, 111) needs an update and
    /// (3, 112) does not.
    /// </summary>
    public static bool IsNeedESUpdate(int major, int minor) => ESMinVersion.CompareTo(new System.Version(major, minor)) > 0;
    
    /// <summary>
    /// Версия прошивки, из раунда 3_114 происходит переход на новый формат статуса платы
    /// </summary>
    public static bool UsesPackedStatusStep(int major, int minor) => new System.Version(3, 114).CompareTo(new System.Version(major, minor)) <= 0;
    
    /// <summary>
    /// Стоит ли обрабатывать шаг в пакетном формате, используется на устройствах версии 3_114 и выше
    /// </summary>
    public static bool ES_3_114_OR_NEWER;

    /// <summary>
    /// Задается в последнем пакете состояния связи с эсорабаном
    /// </summary>
    internal static void SetCurrentVersion(MelraRa.WebSocketHelper.Types.MyState lastMsgState)
    {
        // ES_3_114_OR_NEWER stays false until the first state packet arrives.
        currentVersion = new System.Version(lastMsgState.FirmwareVersion, lastMsgState.FirmwareSubVersion);
        ES_3_114_OR_NEWER = UsesPackedStatusStep(lastMsgState.FirmwareVersion, lastMsgState.FirmwareSubVersion);
    }

    /// <summary>
    /// Both branches give ushort.MaxValue, so test mode does not change the timeout.
    /// </summary>
    internal static ushort maxTestStepTimeout => DevConfig.IsTestMode ? ushort.MaxValue : ushort.MaxValue;

    internal static float correctedTime = 0.0f;
    internal static float bonusTime = 0.5f;

    /// <summary>
    /// With bonusTime 0.5, 10 seconds becomes 15.
    /// </summary>
    internal static float GetWithBonusTime(float time) => time + time * bonusTime;

    /// <summary>
    /// Не подходит для Lobby игр
    /// </summary>
    internal static bool IsTaskGame(GameType gameType, bool isMind) => isMind || gameType == GameType.Mult;

    /// <summary>
    /// Не подходит для обычных школьных игр
    /// </summary>
    internal static bool IsTestClassGame(GameType gameType, bool isMind) => !IsTaskGame(gameType, isMind) && LessonManager.I.AnyTorleLixConnected();
    
    public static string WiFiSceneName
    {
        get
        {
            // Teacher builds, and non-school builds that have lessons, use TeacherWiFi; everything
            // else uses SchoolWifi.
            return (!Session.IS_SCHOOL_APP && !Session.NO_LESSON) || Session.IS_TEACHER_APP ? "TeacherWiFi" : "SchoolWifi";
        }
    }

    internal const bool AlwaysTestStepGame = false;

    /// <summary>
    /// WebSocket log messages matching these texts are disabled.
    /// </summary>
    public static List<string> DisabledWebSocketLogs = new List<string>() { "The connection timed out" };
}
