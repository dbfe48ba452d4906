/*
 * Fallback helper for platforms without Wi-Fi setup. It reports no support for Wi-Fi setup or
 * mobile data, Init and Unload do nothing, and every other member throws NotImplementedException.
 * Callers therefore have to check IsWiFiSetupSupport first, which PlatformsManager does for most
 * calls before it forwards them here.
 */
using System;
using System.Collections.Generic;

namespace MelraRa.WiFiHelpers
{
    /// <summary>
    /// Chosen by PlatformsManager for iPhone and for any platform it does not list.
    /// </summary>
    class NotSupportedPlatform : PlatformHelper
    {
        public override bool CheckCameraPermission()
        {
            throw new NotImplementedException();
        }

        public override bool CheckLocationEnabled()
        {
            throw new NotImplementedException();
        }

        public override bool CheckLocationPermission()
        {
            throw new NotImplementedException();
        }

        public override bool CheckNoMobile(bool needConnected = false)
        {
            throw new NotImplementedException();
        }

        public override void ConnectToSavedWiFi(string ssid, Action<bool> callback)
        {
            throw new NotImplementedException();
        }

        public override void ConnectToWiFi(string ssid, string password, string type, bool checkPassword,
            Action<bool> callback)
        {
            throw new NotImplementedException();
        }

        public override void GetSSID(Action<WiFiScanResult> callback = null)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// PlatformsManager forwards the synchronous GetSSID without a support check, so calling it
        /// on this platform throws.
        /// </summary>
        public override string GetSSID()
        {
            throw new NotImplementedException();
        }

        public override bool GetWiFiState()
        {
            throw new NotImplementedException();
        }

        public override void Init()
        {
        }

        public override bool IsMobileDataSupport()
        {
            return false;
        }

        /// <summary>
        /// Returning false makes PlatformsManager answer most calls itself with fixed defaults
        /// instead of reaching the throwing members.
        /// </summary>
        public override bool IsWiFiSetupSupport()
        {
            return false;
        }

        public override void LocationTurnOn()
        {
            throw new NotImplementedException();
        }

        public override void RequestCameraPermissions(Action<bool> callback)
        {
            throw new NotImplementedException();
        }

        public override void RequestLocationPermissions(Action<bool> callback)
        {
            throw new NotImplementedException();
        }

        public override void ScanWiFi(Action<List<WiFiScanResult>> callback, bool torlelixOnly)
        {
            throw new NotImplementedException();
        }

        public override void StopScan()
        {
            throw new NotImplementedException();
        }

        public override void StopWiFiConnect()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Left empty so PlatformsManager.Unload can forward here without throwing.
        /// </summary>
        public override void Unload()
        {
        }
    }
}
