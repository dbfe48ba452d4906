/*
 * Wraps native iOS functions linked into the app binary ("__Internal") for Bluetooth state and
 * scanning. Init stores the callback and passes the static foundAction delegate to native code as
 * a pointer, so devices found by a scan arrive through it into Callback.OnDeviceFound. Connecting,
 * disconnecting and sending do no work here, and Connected has no setter, so it stays false.
 */
using System;
using Utils;
using Cysharp.Threading.Tasks;
using System.Runtime.InteropServices;

namespace MelraRa.Bluetooth.Helpers
{
	internal class IOSBluetoothHelper : IBluetoothHelper
	{
		/// <summary>
		/// Never assigned, so it is always false.
		/// </summary>
		public bool Connected { get; }
		public bool EnableLogging { get; set; }
		public BluetoothCallback Callback { get; private set; }

		/// <summary>
		/// Kept in a static field so the delegate handed to native code stays referenced after Init
		/// returns; a later Init replaces it.
		/// </summary>
		public static Action<BluetoothDevice> foundAction;
		
		[DllImport("__Internal")]
		private static extern void InitBluetooth_ios(IntPtr foundCallback);
		[DllImport("__Internal")]
		private static extern bool IsBluetoothEnabled_ios();
		[DllImport("__Internal")]
		public static extern string GetBluetoothStateString_ios();
		[DllImport("__Internal")]
		private static extern bool IsBluetoothScanning_ios();
		[DllImport("__Internal")]
		private static extern bool StartScan_ios();
		[DllImport("__Internal")]
		private static extern bool StopScan_ios();


		public void Init(BluetoothCallback callback)
		{
			Callback = callback;
			foundAction = device =>
			{
				// Runs on native callbacks; after ResetCallback, Callback is null and the device is
				// ignored.
				Callback?.OnDeviceFound(device);
			};
			// Must run before the scan calls so native code has somewhere to report found devices.
			InitBluetooth_ios(MonoPCallback.ActionToIntPtr(foundAction));
		}

		void IBluetoothHelper.ResetCallback()
		{
			Callback = null;
		}

		public async UniTask RequestBluetoothPermissionsAsync()
		{
		}

		public bool CancelDiscovery()
		{
			// The native result is ignored; this reports true even if stopping failed.
			StopScan_ios();
			return true;
		}

		public async UniTask ConnectAsync(BluetoothDevice device)
		{
			await UniTask.Yield();
		}

		public bool DisableBluetooth()
		{
			return false;
		}

		public void Disconnect()
		{
		}

		public bool EnableBluetooth()
		{
			// No native Bluetooth call is made: it requests data through Example.GetSomeData, logs
			// the reply's two fields at error level and returns true.
			Example.GetSomeData("dsd", x => 
			{
				DebugEx.LogError(x.ValueStr + " " + x.ValueInt);
			});
			return true;
		}

		public bool IsBluetoothEnabled()
		{
			return IsBluetoothEnabled_ios();
		}

		public bool IsDiscovering()
		{
			// Reflects the native scanner state, which StartDiscovery and CancelDiscovery change.
			return IsBluetoothScanning_ios();
		}

		public bool StartDiscovery()
		{
			return StartScan_ios();
		}

		public UniTask SendAsync(string msg, Action<bool> callback = null)
		{
			throw new NotImplementedException("SendAsync(string msg) is not implemented in IOSBluetoothHelper.");
		}

		public UniTask SendAsync(byte[] bytes, Action<bool> callback = null)
		{
			throw new NotImplementedException("SendAsync(byte[] data) is not implemented in IOSBluetoothHelper.");
		}
		
		public void TestCallback(string msg)
		{
			throw new NotImplementedException();
		}

		public void DeInit()
		{
			throw new NotImplementedException();
		}

		public bool IsClassicBluetoothSetupSupport()
		{
			return false;
		}
		
		public bool IsBLESetupSupport()
		{
			return false;
		}
	}
}
