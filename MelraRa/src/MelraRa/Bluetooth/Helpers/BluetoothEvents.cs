using System;
using MelraRa.Bluetooth;

namespace Bluetooth.Helpers
{
	/// <summary>
	/// What a Bluetooth transport reports to the one who set these.
	/// </summary>
	public class BluetoothEvents
	{
		public Action<BluetoothDevice> OnDeviceFound { get; set; }
		public Action<string> OnConnected { get; set; }
		public Action<string> OnConnectionFailed { get; set; }
		public Action<string> OnConnectionLost { get; set; }
		public Action<string> OnDisconnected { get; set; }
		public Action<string> OnIOException { get; set; }
		public Action<string> OnMsgReceived { get; set; }
		public Action<byte[]> OnRawMsgReceived { get; set; }
	}
}
