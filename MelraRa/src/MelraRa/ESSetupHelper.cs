/*
 * Runs the phone-side flow that gives a device the home Wi-Fi name and password and then brings
 * the phone back to the home network. InitByWiFi or InitByBluetooth stores the parameters and
 * calls Send. Send joins the device hotspot when needed and passes the result to SendData.
 * SendData opens the setup socket, reads the SSIDs the device has saved, then writes the
 * credentials. Each step reports its state through InvokeSetupCallback, and WaitConnect retries
 * every five seconds until IsSetupSkippable reports Skip or ReadSSIDMessage reports Completed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using AR.Utils;
using Api;
using Cysharp.Threading.Tasks;
using MelraRa.UI;
using MelraRa.Utils;
using MelraRa.WebSocketHelper;
using MelraRa.WiFiHelpers;
using UnityEngine;
using Debug = Utils.DebugEx;
using Types = MelraRa.WebSocketHelper.Types;
using Utils;
using WebSocketSharp;
using Msg = MelraRa.WebSocketHelper.Msg<MelraRa.WebSocketHelper.Types.ReadSSID>;

namespace MelraRa
{
	public class ESSetupHelper
	{
		// The device hotspot, or /setupAddress=ws://host:port/ from the command line.
		public static readonly string SetupAddress =
			ApplicationEx.TryGetCmdArg("setupAddress", out var address) ? address : "ws://192.168.77.1:8081/";

		//отслеживание ошибок
		internal int errorCount = 0;
		/// <summary>
		/// Counts failures to join the hotspot or the home network; IsSetupSkippable gives up at 5,
		/// like errorCount.
		/// </summary>
		private int errorWiFiCount = 0;

		private Action<TorleLix, SetupState> _setupCallback;
		private SetupState _currentState;
		private Coroutine _waitConnectCoroutine;
		private Coroutine sendWiFiSuccessCoroutine;


		/// <summary>
		/// Armed by ReadSSIDMessage so that only the first successful connect callback after it
		/// reports Completed.
		/// </summary>
		private bool _needWiFiCallback;

		private string _torlelixSSID;
		private string _torlelixBluetoothName;
		private string _torlelixBluetoothAdress;
		private string _networkSSID;
		private string _password;

		/// <summary>
		/// The device being configured; SendData disconnects it and fetches a fresh one on every
		/// resend.
		/// </summary>
		private TorleLix _currentTorleLix;
		private EsSetup esSetup;

		#region New
		public async UniTask InitByWiFiAsync(string torlelixSSID, string networkSSID, string password,
			IProgress<SetupState> progress)
		{
			// The no-op callback replaces any earlier one, so progress is seen only through
			// _currentState, which the wait below polls.
			InitByWiFi(torlelixSSID, networkSSID, password, (_, _1) => { });
			// Waits until setup ends, either Completed or Skip.
			await UniTask.WaitUntil(() => _currentState == SetupState.Completed || _currentState == SetupState.Skip);
		}

		private async UniTask<bool> ConnectAsync()
		{
			InvokeSetupCallback(SetupState.ConnectToAbacusWiFi);
			if (WiFiSetup.I.isAutoSetup)
			{
				if (ConnectionType == EsConnectionType.WiFi)
				{
					int errors = 0;
					// Попытка подключения к сороботу с интервалом
					while (errors < 3)
					{
						var result = await PlatformsManager.I.ConnectToWiFiAsync(_torlelixSSID, string.Empty, "open", false);
						Debug.Log($"[ESSetupHelper] Connect to TorleLix WiFi SSID '{_torlelixSSID}' result: {result}");
						if (result)
							return true;
						else
						{
							// Each failure, including the third, is followed by a 2-second pause,
							// so three failures return false after about 6 seconds of delays plus
							// the connect attempts.
							errors++;
							await UniTask.Delay(2000);
						}
					}

					return false;
				}
				else return true;
			}
			else return true;
		}

		private CancellationTokenSource bluetoothCts;
		private CancellationTokenSource wifiCts;
		/// <summary>
		/// A second call cancels the first, so only the latest SSID read reaches the
		/// popup-or-record decision.
		/// </summary>
		public async UniTask CheckSavedWiFiAsync()
		{
			// Уже работает кейст. Отменить его и попробовать задачу заново
			if (wifiCts != null)
			{
				wifiCts.Cancel();
				wifiCts.Dispose();
			}
			InvokeSetupCallback(SetupState.CheckSavedWiFi);
			wifiCts = new CancellationTokenSource();

			// Пробуем получить и проверить сохраненный SSID на сороботе
			await UniTask.Delay(TimeSpan.FromSeconds(1), cancellationToken: wifiCts.Token);
			// StopWaiting cancels and drops this token source, so a successful read also ends the
			// WaitConnect retry loop.
			List<Types.ReadSSID> savedSSIDs = await _currentTorleLix.GetAllSavedSSIDsAsync(wifiCts.Token);
			// получили что хотели. Отменяем ожидания
			if (savedSSIDs != null) StopWaiting();
			// Если в память сороботу записан не наш SSID - то показываем сообщение
			// о том, что подключение не будет работать с другим SSID
			var hasSavedSSID = ESUtils.CheckForOtherNetworkSaved(savedSSIDs, _networkSSID);
			Debug.Log($"Has saved SSID: {hasSavedSSID}");
			if (hasSavedSSID)
				WiFiSetup.I.ShowAlreadySavedPopup(savedSSIDs);
			else SendRecordWiFiData();
		}
		#endregion

		/// <summary>
		/// False when no EsSetup was given, which makes SendData only clean up.
		/// </summary>
		public bool IsActive => esSetup?.IsActive ?? false;

		/// <summary>
		/// Only InitByBluetooth assigns this; the hotspot branches in Send and ConnectAsync run
		/// only when it is WiFi.
		/// </summary>
		public EsConnectionType ConnectionType { get; private set; }

		public ESSetupHelper(EsSetup esSetup)
		{
			this.esSetup = esSetup;
		}

		public void InitByWiFi(string torlelixSSID, string networkSSID, string password,
			Action<TorleLix, SetupState> callback)
		{
			_torlelixSSID = torlelixSSID;
			_networkSSID = networkSSID;
			_password = password;

			_setupCallback = callback;

			errorCount = 0;
			errorWiFiCount = 0;

			Send();
		}

		public void InitByBluetooth(string name, string address, string networkSSID, string password,
			Action<TorleLix, SetupState> callback)
		{
			ConnectionType = EsConnectionType.Bluetooth;

			_torlelixBluetoothName = name;
			_torlelixBluetoothAdress = address;
			_networkSSID = networkSSID;
			_password = password;

			_setupCallback = callback;

			errorCount = 0;
			errorWiFiCount = 0;

			Send();
		}

		/// <summary>
		/// Stops a pending success sequence first, so a restart cannot finish the previous attempt.
		/// </summary>
		private void Send()
		{
			if (sendWiFiSuccessCoroutine != null)
			{
				ApiHelper.StopCoroutine(sendWiFiSuccessCoroutine);
				sendWiFiSuccessCoroutine = null;
			}

			InvokeSetupCallback(SetupState.ConnectToAbacusWiFi);
			if (WiFiSetup.I.isAutoSetup)
			{
				if (ConnectionType == EsConnectionType.WiFi)
				{
					PlatformsManager.I.ConnectToWiFi(_torlelixSSID, string.Empty, "open", false, SendData);
				}
				else
				{
					SendData(true);
				}
			}
			else
			{
				SendData(true);
			}
		}

		/// <summary>
		/// A success restarts the whole device session; a failure retries Send after 2 seconds only
		/// while the state is Prepeare.
		/// </summary>
		private void SendData(bool success)
		{
			// Cleanup only; nothing more runs when the setup is no longer active.
			if (!IsActive)
			{
				Stop();
				StopWaiting();
				return;
			}

			Debug.Log("SendData: " + success);

			if (success)
			{
				if (_currentTorleLix != null)
				{
					ESManager.I.Disconnect(_currentTorleLix);
				}

				_currentTorleLix = ESManager.I.GetTorleLixForSetup(_torlelixSSID, _torlelixBluetoothAdress,
					ConnectionType);
				errorWiFiCount = 0;

				if (DevConfig.EmulateWiFiSend)
					ApiHelper.Invoke(() => { ReadSSIDMessage(); }, 3f);
				else
				{
					InvokeSetupCallback(SetupState.SendWiFiToAbacus);
					StopWaiting();
					// Отправка в сороботную сеть
					_currentTorleLix.SetWebSocketMode(SetupAddress, ESMode.Setup);
					
					// После этого уже будет работать цикл, пытающийся подключиться к основной сети
					_waitConnectCoroutine = ApiHelper.StartCoroutine(WaitConnect());
					// Зачищает очередь
					_currentTorleLix.requestHelper.ClearRequests();
					// Здесь должны проверить сохраненный SSID
					CheckSavedWiFiAsync().Forget();
				}
			}
			else if (_currentState == SetupState.Prepeare)
			{
				if (IsSetupSkippable()) return;

				// Failures while the mobile data page is shown do not count toward the skip limit.
				if (!Singleton<SetupPages>.I.CheckActive<MobileDataPage>()) errorWiFiCount++;

				Debug.Log("Send again.");
				ApiHelper.Invoke(Send, 2f);
			}
		}

		/// <summary>
		/// The reply counts as success only if the SSID read back starts with the chosen network
		/// name, so a device that kept another network shows the not-set-up error.
		/// </summary>
		public void SendRecordWiFiData()
		{
			RequestBuilder.Create("RecordWiFiData")
				.Add(RequestData.WIFIStartData(_currentTorleLix, WsCommands.SERVER_COMMAND_STATUS_REQUEST),
					Types.DataId.Status)
				.Add(RequestData.RecordWiFiData(_networkSSID, _password))
				.Add(RequestData.ModeAfterSSidData(0), Types.DataId.ReadSSID)
				.OnComplete((req, success) =>
				{
					Debug.Log("SendModeAfterSSid Complete");
					Msg res = req.response as Msg;
					// Получен ответ и он успешен и Полученное значение SSID соответсвует тому, что выбирал пользователь
					if (success && (res != null) && res.AppMsg?.readSsid?.StartsWith(_networkSSID) == true)
					{
						// Записываем данные о том, что эсоробан установлен для последнего подключения

						Debug.Log($"{req.torlelix.Title}: SendWiFiSuccess());");
						sendWiFiSuccessCoroutine = ApiHelper.StartCoroutine(SendWiFiSuccess());
					}
					else ESManager.I.ShowNotSetupError(req.torlelix, () => WiFiSetup.ShowSetup());
				})
				.Send(_currentTorleLix.requestHelper);
		}

		/// <summary>
		/// Without a session the server report is skipped and the completion handler runs directly
		/// with success.
		/// </summary>
		private IEnumerator SendWiFiSuccess()
		{
			if (Session.I != null)
			{
				RequestBuilder.Create("SendSuccessWiFi")
					.Add(RequestData.SuccessWifiData(_currentTorleLix), Types.DataId.None, 1f)
					.OnComplete(OnSendSuccessWiFiComplete)
					.Send(_currentTorleLix.requestHelper);
			} else OnSendSuccessWiFiComplete(null, true);
			yield break;
		}

		private void OnSendSuccessWiFiComplete(TorleLixRequest request, bool success)
		{
			if (success)
			{
				// Both steps are queued on the dispatcher instead of running inside the request
				// callback.
				UMTDispatcher.EnqueueAction(() =>
				{
					ESConfig.UpdateLastConfig(_currentTorleLix.MAC);
					ReadSSIDMessage();
				});
			}
			else Debug.LogError("SendSuccessWiFi error");
		}

		public void ReadSSIDMessage()
		{
			// When FinishPage's IsLastAbacus is false, setup completes here without moving the
			// phone back to the home network.
			if (WiFiSetup.I.isAutoSetup && Singleton<SetupPages>.I.GetPage<FinishPage>().IsLastAbacus)
			{
				InvokeSetupCallback(SetupState.ConnectToHomeWiFi);
				StopWaiting();
				_waitConnectCoroutine = ApiHelper.StartCoroutine(WaitConnect());

				_needWiFiCallback = true;
				// Over Bluetooth, or if the phone is already on the home network or the user skipped
				// Wi-Fi, the phone is not asked to switch networks.
				if (string.Equals(PlatformsManager.I.GetSSID(), WiFiSetup.I.currentSsid,
					    StringComparison.Ordinal) ||
				    WiFiSetup.I.SkipWiFi || ConnectionType == EsConnectionType.Bluetooth)
				{
					OnConnectCallback()?.Invoke(true);
				}
				else
				{
					PlatformsManager.I.ConnectToSavedWiFi(WiFiSetup.I.currentSsid, OnConnectCallback());
				}
			}
			else
			{
				StopWaiting();
				InvokeSetupCallback(SetupState.Completed);
			}
		}

		/// <summary>
		/// Builds a new delegate on each call; a failed result still counts as success if the phone
		/// already reports the target SSID.
		/// </summary>
		private Action<bool> OnConnectCallback() => (success) =>
		{
			success = success || PlatformsManager.I.GetSSID() == WiFiSetup.I.currentSsid;
			if (success) errorWiFiCount = 0;

			if (success)
			{
				UMTDispatcher.EnqueueAction(() =>
				{
					if (_needWiFiCallback)
					{
						_needWiFiCallback = false;
						StopWaiting();
						InvokeSetupCallback(SetupState.Completed);
					}
				});
			}
			else Debug.LogWarning("ConnectToSavedWiFi: false");
		};

		internal void StopWaiting()
		{
			if (_waitConnectCoroutine != null)
				ApiHelper.StopCoroutine(_waitConnectCoroutine);
			// The token source is cancelled but not disposed here, and nulling it keeps
			// CheckSavedWiFiAsync from cancelling it again.
			wifiCts?.Cancel(); wifiCts = null;
		}

		#region OnMessage

		public void Stop()
		{
			// Nothing is closed before the first SendData success has picked a device.
			if (_currentTorleLix == null) return;
			_currentTorleLix.UnAssign();
			_currentTorleLix.ForceCloseAsync();
			// The close is not awaited; marking the socket deleted is what separates it from live
			// connections.
			if (_currentTorleLix.webSocket != null) _currentTorleLix.webSocket.Deleted = true;
		}

		/// <summary>
		/// SendData and ReadSSIDMessage both restart this coroutine, which makes a loop. If every
		/// round times out the same way, errorCount is 1 after the first 5-second round and 5 after
		/// the fifth. The sixth round, about 30 seconds in, then reports Skip.
		/// </summary>
		private IEnumerator WaitConnect()
		{
			yield return new WaitForSeconds(5f);
			if (IsSetupSkippable()) yield break;

			if (_currentState != SetupState.ConnectToHomeWiFi)
			{
				Debug.Log("Send again from WaitConnect");
				SendData(true);
				if (!Singleton<SetupPages>.I.CheckActive<MobileDataPage>()) errorCount++;
			}
			else if (_currentState == SetupState.ConnectToHomeWiFi)
			{
				Debug.Log("Connect again to " + WiFiSetup.I.currentSsid + " from WaitConnect");
				// Retries after a 1-second delay; that call restarts this coroutine for the next
				// round.
				ApiHelper.helper.Invoke(() => { ReadSSIDMessage(); }, 1f);
				if (!Singleton<SetupPages>.I.CheckActive<MobileDataPage>()) errorWiFiCount++;
			}
		}
		#endregion

		public bool IsSetupSkippable()
		{
			// A multi-device finish page is never skipped, however many errors have been counted.
			if (Singleton<SetupPages>.I.CheckActive<FinishPage>() && Singleton<SetupPages>.I.GetPage<FinishPage>().IsMultSetup)
				return false;
			if (errorCount >= 5 || errorWiFiCount >= 5)
			{
				StopWaiting();
				InvokeSetupCallback(SetupState.Skip);
				Debug.Log($"Skip {_torlelixSSID}. Errors: {errorCount}, WiFi errors: {errorWiFiCount}");
				return true;
			}

			return false;
		}

		private void InvokeSetupCallback(SetupState state)
		{
			// The state is stored before the callback so that the callback and InitByWiFiAsync's
			// poll see the new value.
			_currentState = state;
			_setupCallback?.Invoke(_currentTorleLix, state);
		}

		#region Support


		public TorleLix GetCurrentTorleLix()
		{
			return _currentTorleLix;
		}

		#endregion
	}
}
