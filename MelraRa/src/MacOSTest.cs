/*
 * Manual test component that initializes PlatformsManager on Start and exposes handlers for log
 * setup, a Wi-Fi connect and a scan. Once a second it also triggers a PlatformsManager scan and
 * logs the raw native scan string.
 */
using System.Runtime.InteropServices;
using MelraRa.WiFiHelpers;
using Utils;


public class MacOSTest : UnityEngine.MonoBehaviour
{
    [DllImport("MacOSHelper", EntryPoint = "ShowMessage_mac")]
    private static extern void ShowMessage_mac();

    private float _timer;

    private PlatformsManager _platformsManager;

    public void Start()
    {
        PlatformsManager.StaticInit();
    }

    public void OnClick()
    {
        MacOSHelper.LogsInit();
    }

    public void OnWiFiConnect()
    {
        // With checkPassword false, a busy Wi-Fi state drops this request instead of retrying it.
        MacOSHelperAsync.ConnectToWiFi("MyHomeInternet", "torlelix", false, result =>
        {
            DebugEx.Log("Result: " + result);
        });
    }

    public void OnScanWifi()
    {
        // The returned task is not awaited, so the handler returns before the scan ends.
        MacOSHelperAsync.ScanWiFiAsync();
    }

    public void Update()
    {
        _timer += UnityEngine.Time.deltaTime;
        if (_timer >= 1f)
        {
            // The timer is reset to zero rather than reduced by 1, so any overshoot such as 1.02
            // is dropped.
            _timer = 0f;

            PlatformsManager.I.ScanWiFi((X) => { }, false);

            MacOSHelper.CallLog("GetScanWiFiResults_mac");
            DebugEx.Log(MacOSHelperAsync.GetScanWiFiResults_mac());
        }
    }
}
