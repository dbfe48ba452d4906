using System;
using System.Collections;
using System.Collections.Generic;
using ManagedNativeWifi;
using Newtonsoft.Json;
using UnityEngine;
using Utils;

namespace MelraRa.Utils
{
	public static class WiFiEx
	{
		/// <summary>
		/// Starts the scan coroutine and returns at once; completion is reported only through
		/// onFinished, in seconds elapsed.
		/// </summary>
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
				
				if (time > timeoutSecond)
				{
					onFinished?.Invoke(time);
					break;
				}
				
				// Checks once per frame; onFinished fires once, either on scan completion or after
				// the timeout.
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
