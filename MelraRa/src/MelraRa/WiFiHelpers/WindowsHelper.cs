/*
 * Windows implementation of PlatformHelper: permission and location checks report true and
 * permission requests grant at once. Scanning uses ManagedNativeWifi's NativeWifiPlayer, and
 * connecting uses SimpleWifi access points. Init creates both Wi-Fi objects and must run before
 * scanning or connecting; a failed creation is logged and leaves that field null. Scans run as a
 * coroutine on Api.ApiHelper, one at a time, and results go back through InvokeInMainThread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Security.AccessControl;
using System.Threading;
using System.Threading.Tasks;
using MelraRa.Utils;
using JetBrains.Annotations;
using ManagedNativeWifi;
using SimpleWifi;
using UnityEngine;
using Utils;
using AuthRequest = SimpleWifi.AuthRequest;
using Thread = System.Threading.Thread;
using Task = System.Threading.Tasks.Task;

namespace MelraRa.WiFiHelpers
{
	public class WindowsHelper : PlatformHelper
	{
		
		/// <summary>
		/// Handle of the running scan, kept so ScanWiFi and StopScan can cancel it.
		/// </summary>
		private protected Coroutine _scanWiFiCoroutine; 
		
		
		[CanBeNull] private Wifi _wifi;
		[CanBeNull] private NativeWifiPlayer nativeWiFi;

		public override void Init()
		{
			// Both objects are created only while _wifi is null, so repeated Init calls after a
			// success do nothing.
			if (this._wifi == null)
			{
				try
				{
					this._wifi = new Wifi();
				}
				catch (Exception e)
				{
					e.LogException();
				}
				
				try
				{
					nativeWiFi = new NativeWifiPlayer();
				}
				catch (Exception e)
				{
					e.LogException();
				}
			}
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
			return true;
		}

		public override void RequestCameraPermissions(Action<bool> callback)
		{
			callback?.Invoke(true);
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
			// /wifi=ssid,... on the command line is the OS Wi-Fi that the host's interface list does not show: it is on.
			if (ApplicationEx.HasCmdArg("wifi"))
				return true;

			var nicType = new List<string>();

			
			foreach (var netInterface in NetworkInterface.GetAllNetworkInterfaces())
			{
				if (netInterface.OperationalStatus == OperationalStatus.Up)
				{
					nicType.Add(netInterface.NetworkInterfaceType.ToString());
				}
			}
			
			
			// Matches type names such as Wireless80211 on any interface that is up.
			return nicType.Exists(i => i.Contains("Wireless"));
		}
		
		public override bool CheckNoMobile(bool needConnected = false)
		{
			return true;
		}
		
		//callback загружается в mainthread
		public override void ScanWiFi(Action<List<WiFiScanResult>> callback, bool torlelixOnly)
		{
			// Cancels any earlier scan, so only one coroutine reports to a callback.
			StopScan();
			
			_scanWiFiCoroutine = Api.ApiHelper.StartCoroutine(ScanWifiAsync(callback, torlelixOnly));
		}

		public override void StopScan()
		{
			if (_scanWiFiCoroutine != null)
				Api.ApiHelper.StopCoroutine(_scanWiFiCoroutine);
		}

		public override string GetSSID()
		{
			// Only the first connected network is reported; with none connected, an empty string
			// is returned.
			var networkIdentifiers = NativeWifi.EnumerateConnectedNetworkSsids()?.ToList();

			if (networkIdentifiers?.Count > 0)
			{
				return new WiFiScanResult(networkIdentifiers[0]).SSID;
			}

			return string.Empty;
		}
		
		public override void GetSSID(Action<WiFiScanResult> callback = null)
		{
			var networkIdentifiers = NativeWifi.EnumerateConnectedNetworkSsids()?.ToList();

			if (networkIdentifiers?.Count > 0)
			{
				callback?.InvokeInMainThread(new WiFiScanResult(networkIdentifiers[0]));
				return;
			}
			
			callback?.InvokeInMainThread(null);
		}

		public override void ConnectToWiFi(string ssid, string password, string type, bool checkPassword, 
			Action<bool> callback)
		{
			// The access point is found by exact name among those SimpleWifi currently sees. If it
			// is absent or _wifi is null, false is reported without trying to connect.
			List<AccessPoint> aps = this._wifi?.GetAccessPoints();
			
			AccessPoint wifiAccessPoint = aps?.Find(point => point.Name == ssid);
			
			if (wifiAccessPoint != null)
			{
				wifiAccessPoint.ConnectAsync(new AuthRequest(wifiAccessPoint) {Password = password}, true, 
					b=> callback?.InvokeInMainThread(b));
			}
			else
			{
				callback?.InvokeInMainThread(false);
			}
		}

		public override void ConnectToSavedWiFi(string ssid, Action<bool> callback)
		{
			// Runs an unfiltered scan first and connects only if the SSID shows up. The request
			// carries no password and relies on a profile saved earlier.
			ScanWiFi(list =>
			{
				if (list.Any(result => result.SSID == ssid))
				{
					List<AccessPoint> aps = this._wifi?.GetAccessPoints();
					var wifiAccessPoint = aps?.Find(point => point.Name == ssid);
					if (wifiAccessPoint != null)
					{
						wifiAccessPoint.ConnectAsync(new AuthRequest(wifiAccessPoint)
							, false, b=> callback?.InvokeInMainThread(b));
					}
					else
					{
						callback?.InvokeInMainThread(false);
					}
				}
				else
				{
					callback?.InvokeInMainThread(false);
				}
				
			}, false);
		}

		public override void StopWiFiConnect()
		{
		}

		private System.Collections.IEnumerator ScanWifiAsync(
			Action<List<WiFiScanResult>> callback,
			bool torlelixOnly
		)
		{
			int scanCount = 0;
			List<WiFiScanResult> resultList = null;
			
			DebugEx.Log($"WiFi Refresh start");
			var needRefresh = false;
			float startTime = Time.realtimeSinceStartup;
			// Once a Refresh finishes, needRefresh makes each later pass start another one.
			nativeWiFi.Refresh(timeoutSecond: 120f, onFinished: diff=>
			{
				DebugEx.Log($"{scanCount}: WiFi Refresh end: {diff} s");
				needRefresh = true;
			});
			
			yield return new WaitForSeconds(2);
			
			while (true)
			{
				if (needRefresh)
				{
					DebugEx.Log($"{scanCount}: WiFi Refresh start");
					nativeWiFi.Refresh(timeoutSecond: 120f, onFinished: diff=>
					{
						DebugEx.Log($"{scanCount}: WiFi Refresh end: {diff} s");
						needRefresh = true;
					});
				}
				
				yield return new WaitForSeconds(2);
				
				var networkGroups = nativeWiFi?.EnumerateAvailableNetworkGroups().ToList();
				
				
				IEnumerable<WiFiScanResult> uniqWifiNetwork = null;
				if (networkGroups != null)
				{
					uniqWifiNetwork =
						networkGroups.DistinctBy(result => result.Ssid.ToString()).Select(s => new WiFiScanResult(s));
					if (torlelixOnly)
					{
						resultList = uniqWifiNetwork.Where(s => 
							ESUtils.CheckWiFiName(s.SSID)).ToList();
					}
					else
					{
						resultList = uniqWifiNetwork.ToList();
					}
				}
				else
				{
					DebugEx.Log("networkGroups == null");
				}
			
				var nets = uniqWifiNetwork?.Count();
				var netnames = string.Empty;
				// Aggregate throws on an empty sequence, hence the count check; nets is null when
				// enumeration failed.
				if (nets > 0)
				{
					netnames = uniqWifiNetwork?.Select(x => x.SSID).Aggregate((x, y) => x + ", " + y);
				}
				DebugEx.Log($"WiFi networks: {nets}, {netnames}");
				
				
				if (resultList?.Count > 0)
				{
					break;
				}
				else
				{
					DebugEx.Log("WiFi network not found. Scan Again");
				}

				// Checks happen about every 4 seconds, the first at 4 s, so the 24th empty pass,
				// near 96 s, gives up. The callback then gets the last result, which can be empty
				// or null.
				if (++scanCount >= 24)
				{
					break;
				}
				
				yield return new WaitForSeconds(2);
			}
			
			DebugEx.Log($"Scan time: {Time.realtimeSinceStartup - startTime}");
			
			callback?.InvokeInMainThread(resultList);
		}


		public override bool IsMobileDataSupport() => false;
		public override bool IsWiFiSetupSupport() => true;
	}
}
