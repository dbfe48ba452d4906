/*
 * Abstracts a Bluetooth adapter behind UniTask-based calls. Init takes a BluetoothCallback. The
 * other members check classic and BLE setup support, switch the adapter on or off, run discovery,
 * connect to a BluetoothDevice, and send raw bytes or text. Both SendAsync overloads accept an
 * optional Action<bool> callback.
 */
using Cysharp.Threading.Tasks;
using System;
using UnityEngine;
using MelraRa.Utils;

namespace MelraRa.Bluetooth
{
    public interface IBluetoothHelper
    {
        BluetoothCallback Callback { get; }
        bool Connected { get; }
        bool EnableLogging { get; set; }
        UniTask RequestBluetoothPermissionsAsync();
        void Init(BluetoothCallback callback);
        void ResetCallback();
        void DeInit();
        bool IsClassicBluetoothSetupSupport();
        bool IsBLESetupSupport();
        bool EnableBluetooth();
        bool DisableBluetooth();
        bool IsBluetoothEnabled();
        bool StartDiscovery();
        bool CancelDiscovery();
        bool IsDiscovering();
        UniTask ConnectAsync(BluetoothDevice device);
        void Disconnect();
        UniTask SendAsync(byte[] bytes, Action<bool> callback = null);
        UniTask SendAsync(string msg, Action<bool> callback = null);
        void TestCallback(string msg);
    }
}
