/*
 * Abstract contract that every platform's Wi-Fi helper implements. PlatformsManager both
 * implements it and forwards each call to the helper picked for the running platform.
 */
using System;
using System.Collections.Generic;

namespace MelraRa.WiFiHelpers
{
    public abstract class PlatformHelper : OperationsHelper
    {
        public abstract bool IsWiFiSetupSupport();

        public abstract bool IsMobileDataSupport();

        public abstract void Init();

        public abstract void Unload();

        public abstract bool CheckLocationEnabled();

        public abstract bool CheckLocationPermission();

        public abstract void RequestLocationPermissions(Action<bool> callback);

        public abstract bool CheckCameraPermission();

        public abstract void RequestCameraPermissions(Action<bool> callback);

        public abstract void LocationTurnOn();

        public abstract bool GetWiFiState();

        public abstract bool CheckNoMobile(bool needConnected = false);

        /// <summary>
        /// torlelixOnly asks the helper to return only networks whose names pass the app's name
        /// check.
        /// </summary>
        public abstract void ScanWiFi(Action<List<WiFiScanResult>> callback, bool torlelixOnly);

        public abstract void StopScan();

        /// <summary>
        /// The synchronous form returns the SSID directly, and the overload below delivers it
        /// through a callback.
        /// </summary>
        public abstract string GetSSID();

        public abstract void GetSSID(Action<WiFiScanResult> callback = null);

        public abstract void ConnectToWiFi(string ssid, string password, string type,
            bool checkPassword, Action<bool> callback);

        public abstract void ConnectToSavedWiFi(string ssid, Action<bool> callback);

        public abstract void StopWiFiConnect();
    }
}
