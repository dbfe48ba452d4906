/*
 * Logs hardware and OS details at startup. On Windows and macOS players it then checks the OS
 * version, the RAM and, on Windows, 64-bit support against minimums, and opens a warning panel
 * listing the requirements when any check fails.
 */
using Utils;
using UnityEngine;

/// <summary>
/// Order 100 runs this component's Start after scripts at the default order 0.
/// </summary>
[DefaultExecutionOrder(100)]
public class SystemInfoLogger : MonoBehaviour
{
    public const int MinWinOSVersion = 10;
    public const int MinMacOSVersion = 11;
    public const string MinWinOSArchitecture = "X64";
    public const string MinMacOSArchitecture = "ARM";
    public const int MinRamGB = 4;
    public const int MinDiscSpaceMB = 400;

    void Start()
    {
        LogInfo();

        var splitOperatingSystem = SystemInfo.operatingSystem.Split(' ');
        if (Application.platform != RuntimePlatform.WindowsPlayer && Application.platform != RuntimePlatform.OSXPlayer)
        {
            DebugEx.LogWarning("Skipping OS version check: not Windows platform");
            return;
        }

        // On Windows the second word of the OS string is taken as the version number, on macOS the major
        // part of the last word; if it is not an integer the check is abandoned.
        bool isMac = Application.platform == RuntimePlatform.OSXPlayer;
        // e.g. "Mac OS X 13.4.1" gives 13 and "Windows 10 (10.0.0) 64bit" gives 10.
        string versionWord = isMac ? splitOperatingSystem[splitOperatingSystem.Length - 1].Split('.')[0] : splitOperatingSystem[1];
        if (!int.TryParse(versionWord, out int version))
        {
            DebugEx.LogError(@"FormatException: Input string was not in a correct format." + SystemInfo.operatingSystem);
            return;
        }
        
        // RAM is reported in megabytes, so the floor is 4 × 1024 = 4096 MB; macOS skips the 64bit
        // check.
        if (version < (isMac ? MinMacOSVersion : MinWinOSVersion) || SystemInfo.systemMemorySize < MinRamGB * 1024 || (!isMac && !SystemInfo.operatingSystem.Contains("64bit")))
        {
            UIPrimeController.I.GoUpdateSystemWarningPanel(true);
            // All six minimums fill the localized text; disc space is shown but not measured here.
            UIUpdateSystemWarningPanel.I.SetText(string.Format(Session.GetLanguageString("UpdateSystemWarning"),
                MinWinOSVersion, MinMacOSVersion, MinWinOSArchitecture, MinMacOSArchitecture, MinRamGB, MinDiscSpaceMB));
        }
    }

    private void LogInfo()
    {
        DebugEx.Log("System info:\r\n" +
            "    Operating System: " + SystemInfo.operatingSystem + "\r\n" +
            "    Processor: " + SystemInfo.processorType + $"\r\n    Processor Cores: {SystemInfo.processorCount}\r\n" +
            $"    RAM: {SystemInfo.systemMemorySize} MB");
    }
}
