/*
 * Runs device setup over a list of scan results one at a time. The constructor queues one task per
 * result, and Connect starts an async loop. For each task, the loop builds a fresh setup helper
 * over Wi-Fi or Bluetooth. It then waits until that helper reports Completed or Skip, or until
 * this setup stops being the target page's current setup. Helper progress is passed on to the
 * caller's IProgress, and CompletedAll is reported after the loop drains the queue. Stop cancels
 * the run, clears the queue and stops the current helper.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace MelraRa
{
	public class EsSetup
	{
		private readonly Queue<EsSetupTask>      _scanResults = new Queue<EsSetupTask>();
		/// <summary>
		/// The total fixed at construction, so activeStep can count against it while the queue
		/// shrinks.
		/// </summary>
		private readonly int                     allCount;
		private readonly IProgress<(TorleLix, SetupState)> callbackAction;

		private ESSetupHelper _currentSetupHelper;
		public  bool          IsLastAbacus { get; internal set; }
		/// <summary>
		/// False when no target page is attached, which ends the wait loop.
		/// </summary>
		public  bool          IsActive     => targetPage?.currentSetup == this;

		public  int                              activeStep { get; internal set; }
		private CancellationTokenSource          cancellationToken;
		internal UI.FinishPage targetPage;

		public EsSetup(List<WiFiScanResult> scanResults, IProgress<(TorleLix, SetupState)> callback)
		{
			callbackAction = callback;
			allCount       = scanResults.Count;

			foreach (WiFiScanResult result in scanResults)
				_scanResults.Enqueue(new EsSetupTask(result));
		}

		public void ConnectAsync()
		{
			Connect();
		}

		public void Connect()
		{
			// Cancels any earlier run first; the local copy lets the continuation dispose this
			// run's source and not a later one.
			cancellationToken?.Cancel();
			cancellationToken = new CancellationTokenSource();

			CancellationTokenSource ct = cancellationToken;

			ConnectingAllAsync(ct)
				.ContinueWith(() => DisposeCancellationToken(ct))
				.Forget();
		}

		private async UniTask ConnectingAllAsync(CancellationTokenSource cancellationToken = null)
		{
			while (_scanResults.Count > 0)
			{
				var toNext = false;
				EsSetupTask currentResult = _scanResults.Dequeue();

				if (_scanResults.Count == 0)
					IsLastAbacus = true;

				// Example: with 3 results, the first dequeue leaves 2 queued, giving step 1; the
				// last gives 3. Clamp keeps it in 1..allCount.
				activeStep = Mathf.Clamp(allCount - _scanResults.Count, 1, allCount);

				// Only auto setup passes the device's SSID; manual setup passes an empty string.
				string lastAlreadySavedSsid = Singleton<WiFiSetup>.I.isAutoSetup ? currentResult.result.SSID : string.Empty;

				if (_currentSetupHelper != null)
				{
					_currentSetupHelper.StopWaiting();
					_currentSetupHelper.Stop();
				}

				_currentSetupHelper = new ESSetupHelper(this);

				Action<TorleLix, SetupState> helperCallback = (e, state) =>
				{
					// toNext is captured per iteration, so a late callback from an older helper
					// cannot advance a newer step.
					if (state == SetupState.Completed || state == SetupState.Skip) toNext = true;

					callbackAction?.Report((e, state));
				};

				if (currentResult.ConnectionType == WebSocketHelper.EsConnectionType.WiFi)
					_currentSetupHelper.InitByWiFi(lastAlreadySavedSsid, Singleton<WiFiSetup>.I.currentSsid, Singleton<WiFiSetup>.I.currentPassword, helperCallback);
				else
					_currentSetupHelper.InitByBluetooth(
						lastAlreadySavedSsid, currentResult.result.BluetoothAddress, Singleton<WiFiSetup>.I.currentSsid, Singleton<WiFiSetup>.I.currentPassword,
						helperCallback);

				// Cancellation makes the wait throw, so the loop ends without reporting
				// CompletedAll.
				await UniTask.WaitUntil(() => toNext || !IsActive, cancellationToken: cancellationToken.Token);

				if (!IsActive)
					return;
			}

			if (_scanResults.Count == 0)
				callbackAction?.Report((null, SetupState.CompletedAll));
		}

		private void DisposeCancellationToken(CancellationTokenSource cts)
		{
			if (cts == null) return;

			cts.Dispose();

			// Clears the field only when it still holds this source, so a newer run's source is
			// kept.
			if (cts == cancellationToken) cancellationToken = null;
		}

		internal void Stop()
		{
			cancellationToken?.Cancel();
			DisposeCancellationToken(cancellationToken);
			cancellationToken = null;
			_scanResults.Clear();
			StopCurrentHelper();
		}

		private void StopCurrentHelper()
		{
			_currentSetupHelper?.Stop();
			_currentSetupHelper?.StopWaiting();
		}

		public ESSetupHelper GetCurrentSetupHelper()
		{
			return _currentSetupHelper;
		}

		internal int GetErrorCount()
		{
			// Returns 0 before any helper exists.
			return _currentSetupHelper?.errorCount ?? 0;
		}
	}

	internal class EsSetupTask
	{
		internal WiFiScanResult               result;
		internal WebSocketHelper.EsConnectionType ConnectionType => result.ConnectionType;

		internal EsSetupTask(WiFiScanResult result)
		{
			this.result = result;
		}

		public string Mac => result.mac;
	}
}
