/*
 * Wraps a TcpClient connected to one IP and port. ConnectAsync opens the connection, keeps its
 * stream and starts a background read loop bound to a lifetime cancellation source. That loop
 * raises OnConnected once and passes each chunk of received bytes to OnReceive. SendAsync writes
 * raw bytes, and SendWebSocket first wraps them in a binary frame header. Disconnect cancels the
 * read loop and closes the client. Sends need ConnectAsync to have set the stream first.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using ApiTest;
using Cysharp.Threading.Tasks;
using UnityEngine;
using Utils;

namespace MelraRa.SimpleSocket
{
	/// <summary>
	/// 	Establishes a connection between server and client, using Sockets
	/// </summary>
	public class SimpleSocket
	{
		public SimpleSocket(string ip, int port)
		{
			IP   = ip;
			Port = port;
		}

		private TcpClient?      tcpClient;
		private NetworkStream?  stream;
		public  bool            EnableLogging { get; internal set; } = true;
		public  string   IP   { get; }
		public  string   Name => $"{IP}:{Port}";
		public  int      Port { get; }

		public Action? OnConnected { get; set; }
		public Action<byte[]>? OnReceive { get; set; }

		private CancellationTokenSource? cancellationToken;

		/// <summary>
		/// True if the read loop has flagged the connection or the TcpClient itself reports
		/// connected.
		/// </summary>
		public bool Connected => _connected || (tcpClient?.Connected ?? false);

		private bool _connected;
		private bool Disconected;
		
		public async UniTask ConnectAsync()
		{
			// Reconnecting closes the previous client first.
			if (tcpClient != null)
				Disconnect();

			Log($"Connecting to {IP}:{Port}");

			// IPAddress.Parse throws FormatException for anything that is not a literal address,
			// such as a host name.
			var ipPoint = new IPEndPoint(IPAddress.Parse(IP), Port);

			tcpClient = new TcpClient {SendTimeout = 5000};

			// Cancels the previous source so an older read loop stops before a new one starts.
			CancelToken();
			cancellationToken = UniTaskHelper.GetLifetimeCancellationTokenSource();

			await tcpClient.ConnectAsync(ipPoint.Address, ipPoint.Port).AsUniTask().AttachExternalCancellation(cancellationToken.Token);

			stream = tcpClient.GetStream();
			// Fire-and-forget: the read loop logs its own errors.
			WaitData().AttachExternalCancellation(cancellationToken.Token).Forget();
		}

		public void Disconnect()
		{
			Log("Disconnecting from server. " + Name);
			CancelToken();
			Disconected = true;
			if(tcpClient != null)
				tcpClient.Close();
			tcpClient = null;
		}

		private void CancelToken()
		{
			if (cancellationToken != null && !cancellationToken.IsCancellationRequested)
				cancellationToken.Cancel();
		}

		internal async UniTask SendAsync(string msg)
		{
			byte[] data = Encoding.UTF8.GetBytes(msg);
			await SendAsync(data);
		}

		internal void SendWebSocket(string msg)
		{
			byte[] responseBytes = Encoding.UTF8.GetBytes(msg);
			SendWebSocket(responseBytes);
		}

		internal void SendWebSocket(byte[] msg)
		{
			// Frame header: 130 marks a final binary frame and the second byte holds the length;
			// payloads over 125 bytes use the 16-bit or 64-bit extended length fields.
			List<byte> webSocketHeader = new List<byte> { 130 }; //к сообщению добавляется такая фигня чтоб его можно было читать прогой
			if (msg.Length <= 125)
				webSocketHeader.Add((byte)msg.Length);
			else if (msg.Length <= ushort.MaxValue)
			{
				// Example: a 300-byte payload gives the header 130, 126, 0x01, 0x2C, with the
				// length in big-endian order.
				webSocketHeader.Add(126);
				webSocketHeader.Add((byte)(msg.Length >> 8));
				webSocketHeader.Add((byte)msg.Length);
			}
			else
			{
				webSocketHeader.Add(127);
				for (int i = 7; i >= 0; i--)
					webSocketHeader.Add((byte)((long)msg.Length >> (8 * i)));
			}
			webSocketHeader.AddRange(msg);

			// Not awaited, so a failed send is only logged.
			SendAsync(webSocketHeader.ToArray()).Forget();
		}

		internal async UniTask SendAsync(byte[] msg, Action<bool>? callback = null)
		{
			try
			{
				// stream is only set by ConnectAsync.
				await stream.WriteAsync(msg, 0, msg.Length).AsUniTask();
				callback?.Invoke(true);
			}
			catch (Exception e)
			{
				callback?.Invoke(false);
				
				DebugEx.LogException(e);
				DebugEx.Log(Name + ": Failed to send message: " + BitConverter.ToString(msg));
			}
		}

		private async UniTask WaitData()
		{
			// Captured locally so a reconnect that replaces the fields does not change what this
			// loop reads or when it stops.
			var token = cancellationToken;
			var readStream = stream;
			try
			{
				while (token != null && !token.IsCancellationRequested)
				{
					if (readStream.CanRead)
					{
						if (!_connected)
						{
							_connected = true;
							OnConnected?.Invoke();
						}

						try
						{
							// Each read takes at most 1024 bytes, so longer messages reach
							// OnReceive in several chunks with no framing.
							var buffer = new byte[1024];

							int messageLength = await readStream.ReadAsync(buffer, 0, buffer.Length, token.Token).AsUniTask();

							if (messageLength > 0 && OnReceive != null)
							{
								IEnumerable<byte> buf = buffer.Take(messageLength);
								OnReceive.Invoke(buf.ToArray());
							}
						}
						catch (ObjectDisposedException ex)
						{
							DebugEx.LogError(ex.Message);
						}
						catch (Exception e)
						{
							DebugEx.LogException(e);
							DebugEx.Log(Name + ": Error while reading data: " + e.Message);
						}
					}
					// Yielding with the token makes cancellation throw here, which the outer catch
					// logs before the finally.
					await UniTask.Yield(token.Token);
				}
			}
			catch (Exception e)
			{
				DebugEx.LogException(e);
				DebugEx.Log(Name + ": Critical error in WaitData: " + e.Message);
			}
			finally
			{
				DebugEx.Log(Name + ": Disconnected from server.");
			}
		}


		public void Log(string message)
		{
			if (EnableLogging)
				DebugEx.Log(Name + ": " + message);
		}
	}
}
