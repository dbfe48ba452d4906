/*
 * Receives calls from the Android plugin through a Java proxy and passes each one to the matching
 * BluetoothCallback delegate. Every method only enqueues its work on UMTDispatcher, so the
 * delegates run later from that queue, not on the calling Java thread. A null callback or delegate
 * is skipped.
 */
using System;
using MelraRa.Bluetooth;
using UnityEngine;
using Utils;

namespace MelraRa.WiFiHelpers.Utils.Types
{
	internal class AndroidBluetoothPluginCallback : AndroidJavaProxy
	{
		private readonly BluetoothCallback callback;

		/// <summary>
		/// The Java interface name must match the plugin's, and AndroidJavaProxy dispatches by
		/// method name, so renaming these methods stops delivery.
		/// </summary>
		public AndroidBluetoothPluginCallback(BluetoothCallback callback) : base(
			"com.soroban.wifihelper.BluetoothPluginCallback")
		{
			this.callback = callback;
		}

		public void OnDeviceFound(string device)
		{
			UMTDispatcher.EnqueueAction(() =>
			{
				DebugEx.Log("OnDeviceFound: " + device);
				if (this.callback != null)
				{
					BluetoothDevice result = null;
					
					try
					{
						// A parse failure is logged, and no device is reported.
						result = JsonUtility.FromJson<BluetoothDevice>(device);
					}
					catch (Exception e)
					{
						e.LogException();
					}

					if (result != null)
					{
						this.callback.OnDeviceFound?.Invoke(result);
					}
				}
			});
		}

		public void OnConnected(string arg)
		{
			UMTDispatcher.EnqueueAction(() => this.callback?.OnConnected?.Invoke(arg));
		}

		public void OnConnectionFailed(string arg)
		{
			UMTDispatcher.EnqueueAction(() => this.callback?.OnConnectionFailed?.Invoke(arg));
		}

		public void OnConnectionLost(string arg)
		{
			UMTDispatcher.EnqueueAction(() => { this.callback?.OnConnectionLost?.Invoke(arg); });
		}

		public void OnDisconnect(string message)
		{
			UMTDispatcher.EnqueueAction(() => { this.callback?.OnDisconnected?.Invoke(message); });
		}
		
		public void OnIOException(string message)
		{
			UMTDispatcher.EnqueueAction(() => { this.callback?.OnIOException?.Invoke(message); });
		}

		public void OnMsgReceived(string message)
		{
			UMTDispatcher.EnqueueAction(() =>
			{
				DebugEx.Log("OnMsgReceived: " + message);
				if (this.callback != null)
				{
					// The message arrives Base64-encoded; decoding runs first, so the raw bytes
					// are delivered before the original string.
					var bytes = Convert.FromBase64String(message);
					this.callback.OnRawMsgReceived?.Invoke(bytes);
					this.callback.OnMsgReceived?.Invoke(message);
				}
			});
		}
	}
}
