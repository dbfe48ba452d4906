/*
 * Single entry point for Wi-Fi setup that picks a platform helper once and forwards calls to it.
 * StaticInit creates the shared instance and runs Init, which stores the helper in a static field,
 * so every member that uses the helper needs Init to have run. Most forwarding methods first check
 * IsWiFiSetupSupport and, when it is false, return permissive defaults: true for checks and
 * permissions, null for scan and SSID results, false for connects. The manager also holds the
 * currently selected device and Wi-Fi network for the setup UI.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using MelraRa.UI;
using UnityEngine;
using Utils;

namespace MelraRa.WiFiHelpers
{
    class PlatformsManager : PlatformHelper
    {
        /// <summary>
        /// Set once by StaticInit, and later calls keep the first instance.
        /// </summary>
        public static PlatformsManager I;
        public WiFiScanResult currentAbacus;
        public WiFiScanResult currentWiFi;

        /// <summary>
        /// Static, so it is shared by all instances and is null until the first Init.
        /// </summary>
        static PlatformHelper _currentHelper;

        bool _init;

        /// <summary>
        /// Wraps the callback form in a task that polls each Update until the callback has set
        /// success. A callback fired synchronously inside ConnectToWiFi still works, because the
        /// captured variable is already set when the first poll runs. Cancelling the token ends the
        /// wait with UniTask's cancellation exception instead of a result.
        /// </summary>
        internal async Cysharp.Threading.Tasks.UniTask<bool> ConnectToWiFiAsync(string ssid, string password,
            string type, bool checkPassword,
            CancellationToken cancellationToken = default)
        {
            bool? success = default;
            
            ConnectToWiFi(ssid, password, type, checkPassword, (result) => success = result);

            await Cysharp.Threading.Tasks.UniTask.WaitUntil(() => success.HasValue,
                Cysharp.Threading.Tasks.PlayerLoopTiming.Update, cancellationToken);

            return success.Value;
        }

        /// <summary>
        /// Windows players and the editor get WindowsHelper, Android gets AndroidHelper, macOS
        /// player and editor get MacOSHelper, and iPhone and every other platform get
        /// NotSupportedPlatform.
        /// </summary>
        static PlatformHelper GetPlatformHelper()
        {
            switch (ApplicationEx.platform)
            {
                case RuntimePlatform.WindowsPlayer:
                case RuntimePlatform.WindowsEditor:
                    return new WindowsHelper();
                case RuntimePlatform.Android:
                    return new AndroidHelper();
                case RuntimePlatform.IPhonePlayer:
                    return new NotSupportedPlatform();
                case RuntimePlatform.OSXPlayer:
                    return new MacOSHelper();
                case RuntimePlatform.OSXEditor:
                    return new MacOSHelper();
                default:
                    return new NotSupportedPlatform();
            }
        }

        /// <summary>
        /// _init is per instance while _currentHelper is static, so Init on a second instance would
        /// replace the shared helper.
        /// </summary>
        public override void Init()
        {
            if (_init)
                return;

            _init = true;

            _currentHelper = GetPlatformHelper();

            _currentHelper.Init();
        }

        public static void StaticInit()
        {
            if (I != null)
                return;
            I = new PlatformsManager();
            I.Init();
        }

        public override void Unload()
        {
            _currentHelper.Unload();
        }

        public override bool CheckLocationEnabled()
        {
            // When setup is unsupported the check reports success, so callers can go on without a
            // platform answer.
            if (IsWiFiSetupSupport() == false)
                return true;

            return _currentHelper.CheckLocationEnabled();
        }

        public override bool CheckLocationPermission()
        {
            if (IsWiFiSetupSupport() == false)
                return true;

            return _currentHelper.CheckLocationPermission();
        }

        public override bool CheckCameraPermission()
        {
            if (IsWiFiSetupSupport() == false)
                return true;

            return _currentHelper.CheckCameraPermission();
        }

        public override void RequestCameraPermissions(Action<bool> callback)
        {
            if (IsWiFiSetupSupport() == false)
            {
                callback?.Invoke(true);
                return;
            }

            _currentHelper.RequestCameraPermissions(callback);
        }

        public override void RequestLocationPermissions(Action<bool> callback)
        {
            if (IsWiFiSetupSupport() == false)
            {
                callback?.Invoke(true);
                return;
            }

            _currentHelper.RequestLocationPermissions(callback);
        }

        public override void LocationTurnOn()
        {
            if (IsWiFiSetupSupport() == false)
                return;

            _currentHelper.LocationTurnOn();
        }

        public override bool GetWiFiState()
        {
            if (IsWiFiSetupSupport() == false)
                return true;
            return _currentHelper.GetWiFiState();
        }

        public override bool CheckNoMobile(bool needConnected = false)
        {
            if (IsWiFiSetupSupport() == false)
                return true;

            return _currentHelper.CheckNoMobile(needConnected);
        }

        public override void ScanWiFi(Action<List<WiFiScanResult>> callback, bool torlelixOnly)
        {
            if (IsWiFiSetupSupport() == false)
            {
                // A null list, not an empty one, means scanning is unsupported, so callbacks must
                // handle null.
                callback?.Invoke(null);
                return;
            }

            _currentHelper.ScanWiFi(callback, torlelixOnly);
        }

        /// <summary>
        /// Does nothing when Wi-Fi setup is unsupported.
        /// </summary>
        public override void StopScan()
        {
            if (IsWiFiSetupSupport() == false)
                return;

            _currentHelper.StopScan();
        }

        /// <summary>
        /// Not guarded; the unsupported helper and the test helper both throw here.
        /// </summary>
        public override string GetSSID()
        {
            return _currentHelper.GetSSID();
        }
        public override void GetSSID(Action<WiFiScanResult> callback = null)
        {
            if (IsWiFiSetupSupport() == false)
            {
                callback?.Invoke(null);
                return;
            }

            _currentHelper.GetSSID(callback);
        }
        
        public override void ConnectToWiFi(string ssid, string password, string type, bool checkPassword,
            Action<bool> callback)
        {
            if (IsWiFiSetupSupport() == false)
            {
                callback?.Invoke(false);
                return;
            }

            _currentHelper.ConnectToWiFi(ssid, password, type, checkPassword, callback);
        }

        public override void ConnectToSavedWiFi(string ssid, Action<bool> callback)
        {
            if (IsWiFiSetupSupport() == false)
            {
                callback?.Invoke(false);
                return;
            }

            _currentHelper.ConnectToSavedWiFi(ssid, callback);
        }

        /// <summary>
        /// Does nothing when Wi-Fi setup is unsupported.
        /// </summary>
        public override void StopWiFiConnect()
        {
            if (IsWiFiSetupSupport() == false)
                return;

            _currentHelper.StopWiFiConnect();
        }


        /// <summary>
        /// Besides storing the selection, pushes it to the ESSelectPage of the SetupPages singleton
        /// so the page shows it.
        /// </summary>
        public void SelectEA(WiFiScanResult result)
        {
            currentAbacus = result;
            Singleton<SetupPages>.I.GetPage<ESSelectPage>().UpdateSelect(currentAbacus);
        }

        public void SelectWifi(WiFiScanResult result)
        {
            currentWiFi = result;
        }

        void OnDestroy()
        {
            PlayerPrefs.Save();
        }

        /// <summary>
        /// Not guarded, and it reads the static helper directly, so it needs Init to have run.
        /// </summary>
        public override bool IsMobileDataSupport()
        {
            return _currentHelper.IsMobileDataSupport();
        }

        
        public override bool IsWiFiSetupSupport()
        {
            // Every guarded method calls this first, so all of them depend on _currentHelper being
            // set by Init.
            return _currentHelper.IsWiFiSetupSupport();
        }
    }
}
