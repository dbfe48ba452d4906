/*
 * Bridges the Wi-Fi setup operations to native macOS functions linked into the player under the
 * "__Internal" library name, and otherwise relies on the inherited Windows helper behaviour. Init
 * must run first so the native side gets its three logging callbacks before anything else is
 * called. Scans run as a coroutine that keeps asking the async helper to refresh and read results
 * until a matching network shows up or 24 rounds pass. Static scan and connect flags, together
 * with a shared timestamp, let other code ask whether a Wi-Fi call is in progress or started too
 * recently.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using MelraRa.UI;
using MelraRa.Utils;
using UnityEngine;
using UnityEngine.UIElements;
using Utils;
using DebugEx = Utils.DebugEx;
using Object = UnityEngine.Object;

namespace MelraRa.WiFiHelpers
{
    class MacOSHelper : WindowsHelper
    {
        /// <summary>
        /// "__Internal" makes the P/Invoke calls resolve against code statically linked into the
        /// application instead of a separate dynamic library.
        /// </summary>
        public const string LibName = "__Internal";

        /// <summary>
        /// Held in static fields so the delegates stay reachable for as long as the native side
        /// keeps the pointers made from them in LogsInit.
        /// </summary>
        static Action<string> _logCallback;
        static Action<string> _logWarningCallback;
        static Action<string> _logErrorCallback;

        [DllImport(LibName)]
        public static extern void InitLogs_mac(IntPtr logCallback, IntPtr logWarningCallback, IntPtr logErrorCallback);

        [DllImport(LibName)]
        public static extern bool GetWiFiState_mac();

        [DllImport(LibName)]
        public static extern string GetSSID_mac();


        public override bool CheckCameraPermission()
        {
            throw new NotImplementedException();
        }

        public override bool CheckLocationEnabled()
        {
            return true;
        }

        public override bool CheckLocationPermission()
        {
            return true;
        }

        public override bool CheckNoMobile(bool needConnected = false)
        {
            return base.CheckNoMobile(needConnected);
        }

        /// <summary>
        /// Reuses the password currently held by the WiFiSetup singleton and turns password
        /// checking off.
        /// </summary>
        public override void ConnectToSavedWiFi(string ssid, Action<bool> callback)
        {
            MacOSHelperAsync.ConnectToWiFi(ssid, Singleton<WiFiSetup>.I.currentPassword, false, callback);
        }

        /// <summary>
        /// The type argument is not passed on; only SSID, password and the check flag reach the
        /// async helper.
        /// </summary>
        public override void ConnectToWiFi(string ssid, string password, string type, bool checkPassword,
            Action<bool> callback)
        {
            MacOSHelperAsync.ConnectToWiFi(ssid, password, checkPassword, callback);
        }

        /// <summary>
        /// The native SSID read is synchronous, so the callback runs before this method returns;
        /// with a null callback the native function is never called.
        /// </summary>
        public override void GetSSID(Action<WiFiScanResult> callback = null)
        {
            CallLog(nameof(GetSSID_mac));
            callback?.Invoke(new WiFiScanResult()
            {
                SSID = GetSSID_mac()
            });
        }

        public override bool GetWiFiState()
        {
            CallLog(nameof(GetWiFiState_mac));
            return GetWiFiState_mac();
        }

        public override void Init()
        {
            LogsInit();
        }

        static bool _logInit;

        /// <summary>
        /// Guarded by _logInit so a second Init adds no more lambdas to the delegates and does not
        /// register with the native side again.
        /// </summary>
        public static void LogsInit()
        {
            if (_logInit)
                return;
            _logInit = true;

            _logCallback += text => DebugEx.Log(text);
            _logWarningCallback += text => DebugEx.LogWarning(text);
            _logErrorCallback += text => DebugEx.LogError(text);

            CallLog(nameof(InitLogs_mac));
            InitLogs_mac(_logCallback.ActionToIntPtr(), _logWarningCallback.ActionToIntPtr(),
                _logErrorCallback.ActionToIntPtr());
        }

        public override bool IsMobileDataSupport()
        {
            return false;
        }

        public override bool IsWiFiSetupSupport()
        {
            return true;
        }

        public override void LocationTurnOn()
        {
        }

        public override void RequestCameraPermissions(Action<bool> callback)
        {
            base.RequestCameraPermissions(callback);
        }

        public override void RequestLocationPermissions(Action<bool> callback)
        {
            callback?.Invoke(true);
        }
        
        /// <summary>
        /// The two flags are read by IsWifiBusy; _lastScanActiveTime is stamped whenever either
        /// flag is set to true.
        /// </summary>
        static bool scanActive;
        static bool connectActive;
        static float _lastScanActiveTime;
        static bool _prevActive;
        public static bool ScanActive
        {
            get => scanActive;
            set
            {
                if (value)
                {
                    _lastScanActiveTime = Time.realtimeSinceStartup;
                }

                scanActive = value;
            }
        }

        public static bool ConnectActive
        {
            get => connectActive;
            set
            {
                if (value)
                {
                    _lastScanActiveTime = Time.realtimeSinceStartup;
                }

                connectActive = value;
            }
        }

        /// <summary>
        /// Returns true while a scan or connect is flagged, and also for 5 seconds after either
        /// flag was last set true. For example, if a scan is set active at 10 s and cleared at 12
        /// s, a call at 13 s sees 3 s, logs an error and returns true, while a call at 16 s returns
        /// false. The timestamp starts at 0, so calls in the first 5 s after startup also return
        /// true.
        /// </summary>
        public static bool IsWifiBusy(bool log = false)
        {
            var busy = ScanActive || ConnectActive;
            if (log && busy)
            {
                if (ScanActive)
                    DebugEx.Log("Cancel: other scanTask active");
                if (ConnectActive)
                    DebugEx.Log("Cancel: other connectTask active");
            }

            var time = Time.realtimeSinceStartup - _lastScanActiveTime;
            if (!busy && time < 5f)
            {
                DebugEx.LogError($"Cancel wifi call: {time}");
                return true;
            }
            return busy;
        }

        /// <summary>
        /// StopScan runs before the new coroutine starts, and the coroutine is kept in
        /// _scanWiFiCoroutine, a field inherited from the base class.
        /// </summary>
        public override void ScanWiFi(Action<List<WiFiScanResult>> callback, bool torlelixOnly)
        {
            StopScan();
            _scanWiFiCoroutine = Api.ApiHelper.StartCoroutine(ScanWifiAsync(callback, torlelixOnly));
        }

        /// <summary>
        /// Each round waits about 4 s, so the maximum of 24 rounds takes roughly 96 s plus refresh
        /// time. If no round yields a match, the callback gets an empty list, or null when the
        /// helper never returned networks.
        /// </summary>
        System.Collections.IEnumerator ScanWifiAsync(Action<List<WiFiScanResult>> callback, bool torlelixOnly)
        {
            List<WiFiScanResult> results = null;
            int scanCount = 0;

            DebugEx.Log("Wifi Refresh start");
            bool needRefresh = false;
            var startTime = Time.realtimeSinceStartup;
            
            // Sets needRefresh and never clears it, so once any refresh reports completion, every
            // later round starts another refresh.
            Action<float> refreshCallback = (f) =>
            {
                DebugEx.Log($"Wifi Refresh end: {f} s");
                needRefresh = true;
            };
            
            MacOSHelperAsync.Refresh(refreshCallback);
            do
            {
                yield return new WaitForSeconds(2);
                if (needRefresh)
                {
                    DebugEx.Log("Wifi Refresh start");
                    MacOSHelperAsync.Refresh(refreshCallback);
                }
                yield return new WaitForSeconds(2);
                
                
                // Results are read after the second wait whether or not the latest refresh has
                // finished.
                var networks = MacOSHelperAsync.GetScanWiFiResults();
                List<WiFiScanResult> list = null;
                if (networks != null)
                {
                    // Keeps one entry per SSID so the same network seen several times is listed
                    // once.
                    list = networks.DistinctBy(result => result.SSID).ToList();

                    if (torlelixOnly)
                    {
                        results = list.Where(s =>
                            ESUtils.CheckWiFiName(s.SSID)).ToList();
                    }
                    else
                    {
                        results = list.ToList();
                    }
                }
                else
                {
                    DebugEx.Log("networks == null");
                }
                
                
                // A null or empty result counts as not found and triggers another round.
                if (results?.Any() == true)
                    break;
                
                DebugEx.Log("WiFi network not found. Scan Again");
                scanCount++;

            } while (scanCount < 24);

            DebugEx.Log($"Scan time: {Time.realtimeSinceStartup-startTime}");
            
            if (callback == null)
                yield break;

            // Passed to InvokeInMainThread so the callback runs on the main thread.
            callback.InvokeInMainThread(results);
        }

        public override void StopScan()
        {
            base.StopScan();
        }

        public override void StopWiFiConnect()
        {
        }

        public override void Unload()
        {
        }
        public static void CallLog(string method)
        {
            DebugEx.Log($"Call {method}".AddColorTag(Colors.DarkGreen));
        }
    }
}
