/*
 * Collects this machine's IPv4 addresses and offers small Wi-Fi helpers. GetIPs merges two probes,
 * the outbound-route address from a UDP socket and the first IPv4 address DNS gives for the host
 * name, with the addresses of Ethernet and Wi-Fi adapters that are up, then filters the combined
 * list. GetLocalNetwork trims an address to its first three octets. Refresh runs a
 * NativeWifiPlayer scan as a coroutine on Api.ApiHelper and reports the elapsed seconds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using ManagedNativeWifi;
using Newtonsoft.Json;
using UnityEngine;
using Utils;

namespace MelraRa.Utils
{
	public static class WiFiEx
	{
		public enum ADDRESSFAM
		{
			IPv4,
			IPv6
		};

		/// <summary>
		/// Vendor MAC prefixes of virtual-machine adapters; adapters matching any of them are
		/// skipped by GetIPs.
		/// </summary>
		private static readonly List<string> vmMacs = new List<string>
		{
			"00:05:69", // VMware
			"00:0C:29", // VMware
			"00:50:56", // VMware
			"00:1C:42", // Parallels
			"00:03:FF", // Microsoft Hyper-V
			"00:0F:4B", // Virtual Iron
			"00:16:3E", // Xen
			"08:00:27"
		};

		/// <summary>
		/// Prefixes removed from every GetIPs result, including the two probe results.
		/// </summary>
		private static List<string> disallowedIpAddresses = new List<string> { "192.168.77.", "127.0.0." };

		public static List<string> GetIPs()
		{
			var ips = new List<string> { GetIpSocket(), GetIpAlt() };

			foreach (var adapter in NetworkInterface.GetAllNetworkInterfaces())
			{
				if (adapter.NetworkInterfaceType == NetworkInterfaceType.Ethernet ||
					adapter.NetworkInterfaceType == NetworkInterfaceType.Wireless80211)
				{
					if (adapter.OperationalStatus == OperationalStatus.Up)
					{
						var macAddr = adapter.GetPhysicalAddress().ToString();
						// PhysicalAddress.ToString gives bare hex such as 000C29AB12CD, so colons
						// are stripped from each prefix before comparing.
						if (vmMacs.Any(prefix => macAddr.ToUpper().StartsWith(prefix.Replace(":", string.Empty))))
							continue;

						foreach (var ip in adapter.GetIPProperties().UnicastAddresses)
						{
							if (ip.Address.AddressFamily == AddressFamily.InterNetwork)
							{
								var s = ip.Address.ToString();

								// On Android this filter applies only to adapter addresses, not to
								// the two probe results.
								if (Application.platform != RuntimePlatform.Android ||
									s.StartsWith("172.20.10.")) // only hotspot ips on android
									ips.Add(s);
							}
						}
					}
				}
			}

			// A failed probe returns an empty string, which the last filter drops; Distinct keeps
			// one copy of an address found by several sources.
			return ips.Where(x => disallowedIpAddresses.Exists(y => x.StartsWith(y)) == false).Distinct()
				.Where(x => !string.IsNullOrEmpty(x)).ToList();
		}

		private static string GetIpAlt()
		{
			var localIp = string.Empty;
			try
			{
				var hostEntry = Dns.GetHostEntry(Dns.GetHostName());
				foreach (var ip in hostEntry.AddressList)
				{
					if (ip.AddressFamily == AddressFamily.InterNetwork)
					{
						localIp = ip.ToString();
						break;
					}
				}
			}
			catch (Exception e)
			{
				e.LogException();
			}

			return localIp;
		}

		private static string GetIpSocket()
		{
			var localIp = string.Empty;
			try
			{
				using var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, 0);
				// Connecting a UDP socket sends nothing and only picks a route, so LocalEndPoint
				// shows the address of the interface used for outbound traffic.
				socket.Connect("8.8.8.8", 65530); //< any ip
				var endPoint = socket.LocalEndPoint as IPEndPoint;
				localIp = endPoint.Address.ToString();
			}
			catch (Exception e)
			{
				e.LogException();
			}

			return localIp;
		}

		public static string GetLocalNetwork(string baseIp)
		{
			var temp = baseIp.Split('.');
			if (temp == null || temp.Length < 3)
			{
				new ArgumentException($"Invalid IP address format {baseIp}", nameof(baseIp)).LogException();
				return string.Empty;
			}

			return $"{temp[0]}.{temp[1]}.{temp[2]}.";
		}

		public static string GenerateMacAddress(int index = -1, string separator = "-")
		{
			if (index >= 0)
			{
				// Only the low 16 bits of index are used: 258 gives AA-BB-CC-DD-01-02, and 65536
				// wraps to AA-BB-CC-DD-00-00.
				return $"AA{separator}BB{separator}CC{separator}DD{separator}{(index >> 8) & 0xFF:X2}{separator}{index & 0xFF:X2}";
			}

			var random = new System.Random();

			var macBytes = new byte[6];
			random.NextBytes(macBytes);

			return string.Join(separator, macBytes.Select(b => $"{b:X2}"));
		}

		public static void Refresh(this NativeWifiPlayer nativeWiFi, float timeoutSecond = 300f,
			Action<float> onFinished = null)
		{
			Api.ApiHelper.StartCoroutine(nativeWiFi.WaitScanAsync(timeoutSecond, onFinished));
		}
		
		private static IEnumerator WaitScanAsync(this NativeWifiPlayer nativeWiFi, float timeoutSecond = 300f,
			Action<float> onFinished = null)
		{
			float startTime = Time.realtimeSinceStartup;
			nativeWiFi.Scan();

			while (true)
			{
				var time = Time.realtimeSinceStartup - startTime;
				
				// Timeout and scan completion both end the loop through the same callback; until
				// one happens, the state is polled once per frame.
				if (time > timeoutSecond)
				{
					onFinished?.Invoke(time);
					break;
				}
				
				if (nativeWiFi.GetScanState() != NativeApi.WlanNotificationCodeScanComplete)
				{
					yield return null;
				}
				else
				{
					onFinished?.Invoke(time);
					break;
				}
			}
			
		}
	}
}
