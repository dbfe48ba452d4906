using System;
using System.Collections.Generic;
using Api;
using MelraRa.UI;
using MelraRa.Utils;
using MelraRa.WebSocketHelper;
using TeacherPro.DB;
using UnityEngine;
using Utils;
using Random = UnityEngine.Random;
using AR.Utils;
using UnityEngine.Networking;

namespace MelraRa
{
	/// <summary>
	/// Polls for previously used devices every timeToScan seconds while scanning is allowed, and
	/// drops every connection when it stops being allowed.
	/// </summary>
	public class ESScanner : Singleton<ESScanner>
	{
		[Tooltip("Не дожидаться авторизации")]
		private bool noWaitUser;

		private float timeToScan = 10;
		public float timeToReset = 30;
		private float _timer = 0;
		private int reconnectDelay = 5;


		private bool _prevNeedScanValue;
		/// <summary>
		/// Флаг игнорирования состояние авторизации (учитель, студент)
		/// Если TRUE - то искать сороботы без авторизации
		/// Если FALSE - то искать сороботы только при авторизации
		/// </summary>
		private bool _ignoreUserAuth;

		/// <summary>
		/// Идет ли сейчас урок?
		/// Если да, то все методы поиска отключаются
		/// </summary>
		[Obsolete]
		private bool LessonActive;

		public ScanMode ScanMode
		{
			get { return Session.IS_SCHOOL_APP ? ScanMode.LastSelected : ScanMode.All; }
		}


		public static void StopScan()
		{
			ESManager.I.DisconnectAll();
		}

		public void ForceScanAll()
		{
			_ignoreUserAuth = true;
			// Setting the timer to the full interval makes the next Update run ScanAll at once;
			// _ignoreUserAuth keeps scanning going even for a guest session.
			_timer = timeToScan;
		}

		public void ScanAll()
		{
			if (!ESConfig.TorleLixOn || LessonActive || DevConfig.DisableEsScanner || DevConfig.IsTestRunnerMode) return;
			//Логиним только уже ранее использованные сороботы
			List<TorleLixStore> _torlelixsDb;
			if (Session.IS_TEACHER_APP)
			{
				_torlelixsDb = TorleLixsDB.GetTorleLixs(); // назвал так чтобы было по единообразнее как и везде
			}
			else
			{
				TorleLixStore last = ESConfig.LastConfig;
				// Outside the teacher app only the single last configured device is searched; with
				// no last config nothing is scanned.
				_torlelixsDb = last == null ? null : new List<TorleLixStore>() { last };
			}
			if (_torlelixsDb != null)
				foreach (TorleLixStore _torleLix in _torlelixsDb)
				{
					// Bluetooth devices are skipped here; this scanner only looks for devices over
					// the network.
					if (_torleLix.IsBluetooth()) continue;
					if (ESManager.I.Torlelixs.ContainsKey(_torleLix.mac))
					{
						TorleLix es = ESManager.I.Torlelixs[_torleLix.mac];
						// A device that is already known is never reconnected here; going inactive
						// past timeToReset only logs a warning.
						if (es.LastActiveSeconds >= timeToReset) ESDebug.LogWarning(es, $"{timeToReset} inactive");
					}
					else
					{
						// Пробуем всегда по IP задоступности сороботов и поиск по mac чтобы получить ip.
						Api.UtilsApi.GetTorleLixIP(_torleLix.mac, _torleLix.ip, true, x => OnTorleLixFound(x));
					}
				}
		}

		private static void OnTorleLixFound(WebSocketHelper.ServerStatusCommand x)
		{
			if (x == null) return;

			// The known-device check is repeated because the lookup answers later, and the same
			// device may have connected in the meantime.
			if (!string.IsNullOrEmpty(x?.mac)
				&& !ESManager.I.Torlelixs.ContainsKey(x.mac) // Если такого эсоробана еще нет, либо он отстуствует
				)
			{
				ESManager.I.ConnectByServerStatus(x);
			}
		}

		private void Update()
		{
			ESLocalScanner.LocalScanManager.Update();

			bool needScan = Session.NoInstance() || !Session.I.IsGuest || noWaitUser && DevConfig.IsTestMode;
			// Acts only on a change of the flag, so StopScan or the immediate scan runs once per
			// transition rather than every frame.
			if (needScan != _prevNeedScanValue)
			{
				if (!needScan)
					StopScan();
				else
				{
					_timer = 0.0f;
					ScanAll();
				}

				_prevNeedScanValue = needScan;
			}

			// With scanning not needed the timer is frozen, unless ForceScanAll has set
			// _ignoreUserAuth.
			if (!needScan && !_ignoreUserAuth) return;

			_timer += Time.deltaTime;
			if (_timer >= timeToScan)
			{
				_timer = 0.0f;
				ScanAll();
			}
		}
	}
}
