/*
 * Implements the Android platform helper by passing permission, network, scan and connect requests
 * to native helper classes through AndroidUtils and turning their callbacks into C# actions.
 * InitStatic must run first, since it picks the location permission that the location checks and
 * requests use. Permission waits and Wi-Fi scans run as coroutines held in static fields, so a new
 * request stops the one already running. A scan restarts itself until it finds matching networks
 * or is stopped, and the SSID query falls back to the last usable answer this instance has seen.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Api;
using MelraRa.Utils;
using UnityEngine;
using UnityEngine.Android;
using Utils;

namespace MelraRa.WiFiHelpers
{
    internal class AndroidHelper : PlatformHelper
    {
        /// <summary>
        /// Set once in InitStatic and null until then.
        /// </summary>
        public static string                locationPermission;
        private static ANDROID_VERSION_CODES _sdkVersion;

        /// <summary>
        /// Static, so permission waits and scans are shared by all instances; each new request
        /// stops the running coroutine through these fields.
        /// </summary>
        private static Coroutine _permissionRequestCoroutine;
        private static Coroutine _scanWifiCoroutine;
        private Coroutine        _connectCoroutine;
        /// <summary>
        /// Counts scan attempts since the last ScanWiFi: at 0 the next wait is 5 seconds, after
        /// that 10.
        /// </summary>
        private static int       _rescanCount;

        public static ANDROID_VERSION_CODES GetSdkVersion()
        {
            // The native reply is parsed as an integer, so a reply that is not numeric makes
            // int.Parse throw.
            return (ANDROID_VERSION_CODES)int.Parse( AndroidUtils.Call("com.soroban.wifihelper.Utils", "GetSdkInt", "0"));
        }

        public static bool CheckLocationPermissionStatic()
        {
            return Permission.HasUserAuthorizedPermission(locationPermission);
        }
        
        public static void RequestLocationPermissionsStatic(Action<bool> callback)
        {
            RequestPermission(locationPermission,
                Session.GetLanguageString("LocationPermissionHint"), callback);
        }

        public static void InitStatic()
        {
            // Later Init calls on any instance return here, so the setup runs only once per
            // process.
            if(_init)
                return;
            _init = true;
            
            AndroidUtils.Init();
            _sdkVersion = GetSdkVersion();
            
            // SDK Q and newer get the fine location permission, older versions get coarse.
            locationPermission =
                _sdkVersion >= ANDROID_VERSION_CODES.Q
                    ? Permission.FineLocation
                    : Permission.CoarseLocation;
        }

        private static bool _init;

        
        public override void Init()
        {
           InitStatic();
        }

        public override void Unload()
        {
        }

        public override bool CheckLocationEnabled()
        {
            return Input.location.isEnabledByUser;
        }

        public override bool CheckLocationPermission()
        {
            return CheckLocationPermissionStatic();
        }

        public override bool CheckCameraPermission()
        {
            return Permission.HasUserAuthorizedPermission(Permission.Camera);
        }

        public override void RequestCameraPermissions(Action<bool> callback)
        {
            // The denial hint is fixed text here, while the location request takes its hint from a
            // language string.
            RequestPermission( Permission.Camera,
                "Программе необходим доступ к камере для сканирования QR меток", callback);
        }

        public override void RequestLocationPermissions(Action<bool> callback)
        {
            RequestLocationPermissionsStatic(callback);
        }
        
        public override void LocationTurnOn()
        {
            AndroidUtils.Call("com.soroban.wifihelper.PermissionHelper", "openLocationSettings");
        }

        public override bool GetWiFiState()
        {
            // If the reply does not parse as a bool, TryParse leaves result false, so an
            // unreadable reply counts as not connected.
            bool.TryParse(AndroidUtils.Call("com.soroban.wifihelper.WifiHelper", "getWiFiConnected","false"), out var result);
            return result;
        }

        public override bool CheckNoMobile(bool needConnected = false)
        {
            string connectType = AndroidUtils.Call("com.soroban.wifihelper.WifiHelper", "getNetworkType", "false");

            // For example, a reply starting with "TYPE_WIFI" passes in both modes, "NotConnected"
            // passes only when needConnected is false, and any other type returns false.
            if (needConnected)
                return connectType.StartsWith("TYPE_WIFI");

            return connectType.StartsWith("TYPE_WIFI") || connectType == "NotConnected";
        }

        public override string GetSSID()
        {
            string        invalidJniResponse = "Invalid Response From JNI";
            WiFiScanResult result              = AndroidUtils.CallT<WiFiScanResult>("com.soroban.wifihelper.WifiHelper", "getSSID", invalidJniResponse);

            // A null reply returns the sentinel text itself, not null, so callers must compare
            // against that text.
            if (result == null)
                return invalidJniResponse;
            
            return result.GetSSID();
        }

        public override void GetSSID(Action<WiFiScanResult> callback = null)
        {
            bool allowed = Permission.HasUserAuthorizedPermission(locationPermission);
            // Stops any pending permission wait and scan first, so their callbacks cannot fire
            // next to this query.
            if (_permissionRequestCoroutine != null)
                ApiHelper.StopCoroutine(_permissionRequestCoroutine);

            StopScan();
            
            if (!allowed)
            {
                // The granted flag is ignored: the SSID is read once the request reports, falling
                // back to the last known value if the read fails.
                RequestLocationPermissions(b => { SsidUpdate(callback); });
                return;
            }

            SsidUpdate(callback);
        }

        /// <summary>
        /// Last usable SSID reply, kept per instance; it stays null until the first good reply, so
        /// SsidUpdate can pass null to its callback.
        /// </summary>
        private WiFiScanResult lastSsid;

        private static void RequestPermission(string permission, string deniedMsg, Action<bool> callback)
        {
            if (_permissionRequestCoroutine != null)
                ApiHelper.StopCoroutine(_permissionRequestCoroutine);


            // The native request gets the permission name, localized title, hint and settings
            // text, and reports the user's answer through the CallbackStore.
            AndroidUtils.Call<string>(
                "com.soroban.wifihelper.PermissionHelper", "requestPermission",
                new object[]
                {
                    permission,
                    Session.GetLanguageString("AccessDenied"),
                    deniedMsg,
                    Session.GetLanguageString("HintGameSettingsText"),
                    new CallbackStore<string>((result, b) => { callback.Invoke(result); })
                });

            // A polling coroutine runs alongside the native request. With needRescan false, it
            // reports true once the grant appears instead of starting a scan.
            _permissionRequestCoroutine = ApiHelper.StartCoroutine(WaitPermission(permission, list => { callback?.Invoke(true); }, false));
        }

        public static IEnumerator WaitPermission(string permission, Action<List<WiFiScanResult>> callback, bool needRescan = true, bool torlelixOnly = true)
        {
            bool isPermission;

            // Polls every 0.1 seconds and never ends while the permission is denied, which is why
            // callers stop the previous coroutine before starting a new one.
            do
            {
                isPermission = Permission.HasUserAuthorizedPermission(permission);

                yield return new WaitForSeconds(0.1f);
            } while (!isPermission);

            // Waits one more second after the grant before scanning or reporting.
            yield return new WaitForSeconds(1f);

            if(needRescan)
                ReScanWiFi(callback, torlelixOnly);
            else
                callback?.Invoke(null);
        }

        public static IEnumerator WaitAndScan(Action<List<WiFiScanResult>> callback, bool torlelixOnly)
        {
            // With a fresh count the first attempt comes after 5 seconds, and each retry after
            // another 10.
            yield return new WaitForSeconds(_rescanCount == 0 ? 5f : 10f);

            _rescanCount++;
            
            RequestWiFiScan(list =>
            {
                // With torlelixOnly false every network passes; otherwise only SSIDs that
                // CheckWiFiName accepts are kept.
                List<WiFiScanResult> filtered = list?.Where(result => !torlelixOnly || ESUtils.CheckWiFiName(result.SSID)).ToList();
                if (filtered != null && filtered.Count > 0)
                {
                    callback.Invoke(filtered);
                }
                else
                {
                    // A null or empty result schedules another attempt, so scanning repeats until
                    // something matches or StopScan is called.
                    ReScanWiFi(callback, torlelixOnly);
                }
            });
        }
        
        
        public override void ScanWiFi(Action<List<WiFiScanResult>> callback, bool torlelixOnly)
        {
            // Reset so that a fresh scan waits only 5 seconds before its first attempt.
            _rescanCount = 0;
            bool allowed = Permission.HasUserAuthorizedPermission(locationPermission);
            if (_permissionRequestCoroutine != null)
                ApiHelper.StopCoroutine(_permissionRequestCoroutine);

            StopScan();
            
            if (!allowed)
            {
                // Uses the system permission request directly, not RequestPermission, and
                // WaitPermission starts the scan once it sees the grant.
                Permission.RequestUserPermission(locationPermission);
                _permissionRequestCoroutine = ApiHelper.StartCoroutine(WaitPermission(locationPermission, callback, true, torlelixOnly));
                return;
            }

            _scanWifiCoroutine = ApiHelper.StartCoroutine(WaitAndScan(callback, torlelixOnly));
        }

        public override void StopScan()
        {
            StopScanStatic();
        }

        private static void StopScanStatic()
        {
            if (_scanWifiCoroutine != null)
                ApiHelper.StopCoroutine(_scanWifiCoroutine);
        }

        private static void RequestWiFiScan(Action<List<WiFiScanResult>> callback)
        {
            AndroidUtils.Call<List<WiFiScanResult>>("com.soroban.wifihelper.WifiHelper", "scanWifi",
                    new object[] { new CallbackStore<List<WiFiScanResult>>((b, list) => ScanWiFiDone(callback, list)) }
                );
        }

        private static void ScanWiFiDone(Action<List<WiFiScanResult>> callback, List<WiFiScanResult> list)
        {
            callback.Invoke(list);
        }

        private static void ReScanWiFi(Action<List<WiFiScanResult>> callback, bool torlelixOnly)
        {
            // Stops the current scan coroutine before starting the next, so only one scan runs at
            // a time.
            StopScanStatic();
            _scanWifiCoroutine = ApiHelper.StartCoroutine(WaitAndScan(callback, torlelixOnly));
        }

        private void SsidUpdate(Action<WiFiScanResult> callback)
        {
            string        invalidJniResponse = "Invalid Response From JNI";
            WiFiScanResult result              = AndroidUtils.CallT<WiFiScanResult>("com.soroban.wifihelper.WifiHelper", "getSSID", invalidJniResponse);

            
            // A null, empty or "<unknown ssid>" reply counts as no answer and is replaced by the
            // last good one.
            if (result == null || string.IsNullOrEmpty(result.SSID) || result.SSID.Contains("<unknown ssid>"))
                result = lastSsid;
            else
                lastSsid = result;
            
            
            // The callback is queued through UMTDispatcher rather than invoked directly.
            UMTDispatcher.EnqueueAction(() => { callback?.Invoke(result); });
        }
        

        public override void ConnectToWiFi(string ssid, string password, string type, bool checkPassword, Action<bool> callback)
        {
            // An empty or null password forces the "open" type, whatever the caller passed.
            if (string.IsNullOrEmpty(password))
                type = "open";

            // Stops any earlier connect coroutine, so only one is tracked in _connectCoroutine.
            if (_connectCoroutine != null)
                ApiHelper.StopCoroutine(_connectCoroutine);

            _connectCoroutine = ApiHelper.StartCoroutine(WaitAndConnect(ssid, password, type, callback));
        }

        public override void ConnectToSavedWiFi(string ssid, Action<bool> callback)
        {
            // Success here needs the reply to equal the marker text exactly, while WaitAndConnect
            // accepts any reply that contains it.
            AndroidUtils.Call<string>("com.soroban.wifihelper.WifiHelper", "connectToSavedWiFi",
                new object[]
                {
                    ssid,
                    new CallbackStore<string>((b, s) => callback.Invoke(s == "Wifi Change happen"))
                });
        }

        public override void StopWiFiConnect()
        {
            if (_connectCoroutine != null)
                ApiHelper.StopCoroutine(_connectCoroutine);
        }

        public override bool IsMobileDataSupport() => true;
        public override bool IsWiFiSetupSupport() => true;

        private IEnumerator WaitAndConnect(string ssid, string password, string type, Action<bool> callback)
        {
            AndroidUtils.Call<string>("com.soroban.wifihelper.WifiHelper", "connectToAP", new object[]
            {
                ssid,
                password,
                type,
                new CallbackStore<string>((b, s) =>
                {
                    // Any reply containing the marker reports true; every other reply reports
                    // false.
                    if (s.Contains("Wifi Change happen"))
                        callback?.Invoke(true);
                    else
                        callback?.Invoke(false);
                })
            });
            // The native call returns its result through the callback, so the coroutine ends right
            // after making the call.
            yield break;
        }
    }
}
