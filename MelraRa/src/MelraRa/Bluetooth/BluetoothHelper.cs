/*
 * Presents a SimpleSocket link to a fixed host and port through the Bluetooth helper interface,
 * plus a plain device record and a callback type. Init must run first, because it creates the
 * socket that EnableLogging, Connected, ConnectAsync, Disconnect and both SendAsync overloads
 * dereference. Each received packet goes raw to OnRawMsgReceived, then decoded as UTF-8 to
 * OnMsgReceived. Discovery is simulated, and most platform queries simply return false.
 */
using System;
using MelraRa.SimpleSocket;
using UnityEngine;
using Utils;
using Cysharp.Threading.Tasks;

namespace MelraRa.Bluetooth
{
	#region ICallback
	public class BluetoothDevice
	{
		public string name { get; set; }
		public string address { get; set; }
		public byte[] addressBytes { get; set; }
		public string rawAddress { get; set; }
		/// <summary>
		/// Only code in the same assembly can set this.
		/// </summary>
		public DateTime FoundTime { get; internal set; }

		public BluetoothDevice() { }
		public BluetoothDevice(string name)
		{
			this.name = name;
		}
		
		public BluetoothDevice(string name, string address)
		{
			this.name = name;
			this.address = address;
		}
	}

	public class BluetoothCallback : global::Bluetooth.Helpers.BluetoothEvents
	{
	}
	#endregion

	public class TestBluetoothHelper : IBluetoothHelper
	{
		private bool _init;
		protected SimpleSocket.SimpleSocket socket;
		
		public bool EnableLogging
		{
			get => socket.EnableLogging;
			set => socket.EnableLogging = value;
		}

		public bool Connected => socket.Connected;

		public BluetoothCallback Callback { get; private set; }
		public static string TestBluetoothDevice { get; set; }

		public void Init(BluetoothCallback callback)
		{
			// Later calls return here, so a second Init cannot install a new callback, and after
			// ResetCallback nothing restores one.
			if (_init) return;
			_init = true;

			Callback = callback;

			socket = new SimpleSocket.SimpleSocket("192.168.50.63", 4401);
			socket.OnConnected += () =>
			{
                Callback?.OnConnected?.Invoke("Connected to Test Bluetooth Device");
            };
			
			socket.OnReceive += data =>
			{
				if (Callback != null) Callback.OnRawMsgReceived?.Invoke(data);

				// The bytes are decoded even when no callback is set; malformed UTF-8 sequences
				// become replacement characters rather than throwing.
				string msg = System.Text.Encoding.UTF8.GetString(data);
				if (Callback != null) Callback.OnMsgReceived?.Invoke(msg);
			};
		}

		void IBluetoothHelper.ResetCallback()
		{
			Callback = null;
		}

		public async UniTask RequestBluetoothPermissionsAsync()
		{
			await UniTask.Yield();
		}

		public bool CancelDiscovery()
		{
			return false;
		}

		public UniTask ConnectAsync(BluetoothDevice device)
		{
			return socket.ConnectAsync();
		}

		public bool DisableBluetooth()
		{
			return false;
		}

		public void Disconnect()
		{
			socket.Disconnect();
		}

		public bool EnableBluetooth()
		{
			return false;
		}

		public bool IsBluetoothEnabled()
		{
			return false;
		}

		public bool IsDiscovering()
		{
			return false;
		}

		public bool StartDiscovery()
		{
			// Fire-and-forget: true is returned at once, and one device named by the static
			// TestBluetoothDevice is reported about 500 ms later unless the lifetime token cancels
			// first. The report comes from the thread pool.
			UniTask.RunOnThreadPool(async () =>
			{
				await UniTask.Delay(500, cancellationToken:ApiTest.UniTaskHelper.GetCancellationTokenLifetime());
				Callback?.OnDeviceFound?.Invoke(new BluetoothDevice()
				{
					name = TestBluetoothDevice,
					address = "00:11:22:33:44:55"
				});
			}, cancellationToken: ApiTest.UniTaskHelper.GetCancellationTokenLifetime()).Forget();
			return true;
		}

		public async UniTask SendAsync(string msg, Action<bool> callback = null)
		{
			await socket.SendAsync(msg);
		}

		public async UniTask SendAsync(byte[] bytes, Action<bool> callback = null)
		{
			await socket.SendAsync(bytes, callback);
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
			return true;
		}

		public bool IsBLESetupSupport()
		{
			return false;
		}
	}

	
}
