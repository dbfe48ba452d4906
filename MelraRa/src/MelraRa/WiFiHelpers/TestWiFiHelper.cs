using System;
using System.Collections.Generic;
using AR.Utils;
using UnityEngine;
using Utils;

namespace MelraRa.WiFiHelpers
{
    /// <summary>
    /// Empty component that exists only so TestWiFiHelper has a MonoBehaviour to schedule delayed
    /// calls on.
    /// </summary>
    class TestWiFiHelperMonoBehaviour : MonoBehaviour
    {
        
    }
    public class TestWiFiHelper : PlatformHelper
    {
        /// <summary>
        /// Static switches that GetWiFiState and CheckNoMobile read, so tests can change them at
        /// any time. With the defaults, Wi-Fi reports on and CheckNoMobile returns false.
        /// </summary>
        public static bool wifiEnabled = true;
        public static bool mobileDataEnabled = true;
        MonoBehaviour go;

        public override void Init()
        {
            go = new GameObject("TestWiFiHelper").AddComponent<TestWiFiHelperMonoBehaviour>();
        }

        public override void Unload()
        {
        }

        public override bool CheckLocationEnabled()
        {
            return true;
        }

        public override bool CheckLocationPermission()
        {
            return true;
        }

        public override bool CheckCameraPermission()
        {
            throw new NotImplementedException();
        }

        public override void RequestCameraPermissions(Action<bool> callback)
        {
            throw new NotImplementedException();
        }

        public override void RequestLocationPermissions(Action<bool> callback)
        {
            callback?.Invoke(true);
        }

        public override void LocationTurnOn()
        {
        }

        public override bool GetWiFiState()
        {
            return wifiEnabled;
        }

        public override bool CheckNoMobile(bool needConnected = false)
        {
            return !mobileDataEnabled;
        }


        /// <summary>
        /// Ignores torlelixOnly and, after the delay argument of 1, always hands back the same two
        /// fixed entries.
        /// </summary>
        public override void ScanWiFi(Action<List<WiFiScanResult>> callback, bool torlelixOnly)
        {
            go.Invoke(() => callback.Invoke(new List<WiFiScanResult>()
                {
                    new WiFiScanResult()
                    {
                        SSID = "e-soroban_dsdsdfsdv",
                        capabilities = "capabilities",
                        mac = "FDFF dFDF  dfFD F"
                    },
                    new WiFiScanResult()
                    {
                        SSID = "eabacus 2",
                        capabilities = "capabilities",
                        mac = "FDFF dFDF  dfFD 23"
                    },
                }),
                1);
        }

        public override void StopScan()
        {
        }

        public override void GetSSID(Action<WiFiScanResult> callback = null)
        {
            callback?.Invoke(new WiFiScanResult()
            {
                SSID = "MyHomeInternet"
            });
        }

        public override void ConnectToWiFi(string ssid, string password, string type, bool checkPassword,
            Action<bool> callback)
        {
            // Random.Range with integer bounds excludes the upper bound, so the result is 0 or 1
            // and the connect succeeds about half the time.
            go.Invoke(() => callback?.Invoke(UnityEngine.Random.Range(0, 2) == 1), 1);
        }

        public override void ConnectToSavedWiFi(string ssid, Action<bool> callback)
        {
            // Saved networks always connect successfully after the same delay as ConnectToWiFi.
            go.Invoke(() => callback?.Invoke(true), 1);
        }

        public override void StopWiFiConnect()
        {
        }

        public override bool IsMobileDataSupport()
        {
            return true;
        }

        public override bool IsWiFiSetupSupport()
        {
            return true;
        }

        public override string GetSSID()
        {
            throw new NotImplementedException();
        }
    }
}
