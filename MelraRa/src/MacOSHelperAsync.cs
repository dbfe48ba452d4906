/*
 * Wraps a native macOS library for joining and scanning Wi-Fi. The blocking native calls run
 * inside SafeTask.Run, while MacOSHelper's ConnectActive and ScanActive flags mark the work in
 * progress. A connect request that arrives while Wi-Fi is busy is retried by a coroutine once it
 * frees, but only when checkPassword is set. Scan results are not returned by the scan itself;
 * GetScanWiFiResults reads them afterwards as a JSON array from the native side.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Api;
using MelraRa.WiFiHelpers;
using JetBrains.Annotations;
using MarcosPereira.UnityUtilities;
using Newtonsoft.Json;
using UnityEngine;
using Utils;

public class MacOSHelperAsync
{
    /// <summary>
    /// Holds at most one pending retry; a newer busy request stops the previous coroutine before
    /// starting its own.
    /// </summary>
    private static Coroutine _waitWifiCoroutine;

    [DllImport("MacOSLib", CharSet = CharSet.Unicode)]
    public static extern void ConnectToWiFi_mac(string ssid, string password, bool checkPassword);

    [DllImport("MacOSLib", CharSet = CharSet.Unicode)]
    public static extern string GetConnectToWiFiResult_mac();

    [DllImport("MacOSLib", CharSet = CharSet.Unicode)]
    public static extern void ScanWiFi_mac();

    [DllImport("MacOSLib", CharSet = CharSet.Unicode)]
    public static extern string GetScanWiFiResults_mac();

    public static bool GetConnectToWiFiResult()
    {
        MacOSHelper.CallLog("GetConnectToWiFiResult_mac");
        // The native side returns a string, and only the exact text "true" counts as success.
        return GetConnectToWiFiResult_mac() == "true";
    }

    public static async void ConnectToWiFi(string ssid, string password, bool checkPassword, Action<bool> callback)
    {
        if (DevConfig.IsWiFiSetupTest)
        {
            password = "torlelix";
            checkPassword = true;
        }
        
        if (MacOSHelper.IsWifiBusy(true))
        {
            if (_waitWifiCoroutine != null)
            {
                ApiHelper.StopCoroutine(_waitWifiCoroutine);
            }

            // When busy and checkPassword is false, the request is dropped and the callback is
            // never invoked.
            if (checkPassword)
            {
                _waitWifiCoroutine = ApiHelper.StartCoroutine(
                    WaitWifi(() => ConnectToWiFi(ssid, password, checkPassword, callback)));
            }

            return;
        }

        // The flag is set before the await and cleared after it, so calls made in between see
        // Wi-Fi as busy.
        MacOSHelper.ConnectActive = true;
        bool result = await SafeTask.Run(() =>
        {
            MacOSHelper.CallLog("ConnectToWiFi_mac");
            ConnectToWiFi_mac(ssid, password, checkPassword);

            MacOSHelper.CallLog("GetConnectToWiFiResult_mac");
            var resultText = GetConnectToWiFiResult_mac();
            var result = resultText == "true";

            DebugEx.Log($"ConnectToWifi: {ssid} ({resultText} - {result})");
            return result;
        });
        MacOSHelper.ConnectActive = false;

        // The callback is queued on UMTDispatcher instead of being invoked directly from the await
        // continuation.
        UMTDispatcher.EnqueueAction(() => { callback?.Invoke(result); });
    }

    internal static async Task ScanWiFiAsync()
    {
        if (MacOSHelper.IsWifiBusy(true))
        {
            return;
        }

        MacOSHelper.ScanActive = true;
        // The scan string returned here is discarded; callers fetch it later through
        // GetScanWiFiResults.
        await SafeTask.Run(() =>
        {
            MacOSHelper.CallLog("ScanWiFi_mac");
            ScanWiFi_mac();
            return GetScanWiFiResults_mac();
        });
        MacOSHelper.ScanActive = false;
    }

    [CanBeNull]
    internal static List<WiFiScanResult> GetScanWiFiResults()
    {
        string resultString = GetScanWiFiResults_mac();
        DebugEx.Log("GetScanWiFiResults_mac: " + resultString);

        List<WiFiScanResult> result;
        // Only text shaped like a JSON array is parsed; anything else returns null, and a failed
        // parse also yields null.
        if (!string.IsNullOrEmpty(resultString) && resultString.StartsWith("[") && resultString.EndsWith("]"))
        {
            try
            {
                result = JsonConvert.DeserializeObject<List<WiFiScanResult>>(resultString);
            }
            catch (Exception ex)
            {
                DebugEx.LogException(ex);
                result = default;
            }
        }
        else
        {
            return null;
        }

        return result;
    }

    internal static async void Refresh(Action<float> callback)
    {
        float startTime = UnityEngine.Time.realtimeSinceStartup;
        await ScanWiFiAsync();
        // Task.Delay takes milliseconds, so this waits about 2 ms.
        await Task.Delay(2);
        // Elapsed real seconds; for example, a start at 5.0 and an end at 6.5 pass 1.5 to the
        // callback.
        float time = UnityEngine.Time.realtimeSinceStartup - startTime;
        callback?.Invoke(time);
    }

    private static IEnumerator WaitWifi(Action action)
    {
        // Polls every frame until IsWifiBusy(false) reports not busy, then reruns the stored
        // connect call.
        yield return new WaitWhile(() => MacOSHelper.IsWifiBusy(false));
        action?.Invoke();
    }
}
