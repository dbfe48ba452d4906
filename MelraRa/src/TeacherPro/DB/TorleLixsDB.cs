/*
 * Keeps an in-memory list of TorleLixStore records mirrored to a SQLite table through TProApp.db.
 * Lookups search the list by mac, Bluetooth name, student user id or IP. Writes change the list
 * first and then persist with InsertAsync, InsertOrReplaceAsync or DeleteAsync. TorlelixsUpdated
 * fires when records are added, removed or cleared, not when fields of an existing record change.
 * Device status commands feed both new and existing records, and a one-time migration copies the
 * older PlayerPrefs configs into the table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using MelraRa;
using MelraRa.Bluetooth;
using MelraRa.Utils;
using JetBrains.Annotations;
using Newtonsoft.Json;
using UnityEngine;
using ESWiFi = MelraRa.ESConfig;
using Utils;
using WebSocketHelper = MelraRa.WebSocketHelper;

namespace TeacherPro.DB {
	public static class TorleLixsDB {
		[CanBeNull]
		public static TorleLixStore GetTorleLixByBluetooth(BluetoothDevice device, bool includeNetworkDevices = false) {
			if (includeNetworkDevices) {
				// With network devices included, the device name is matched against each stored
				// mac through ESUtils.CheckMac; otherwise an exact bluetooth_name match is needed.
				// Returns null when nothing matches.
				return torlelixs.Find(x => ESUtils.CheckMac(x.mac, device.name));
			}
			return torlelixs.Find(x => x.bluetooth_name == device.name);
		}

		public static System.Action TorlelixsUpdated { get; set; }
		#region DB

		private static SQLite.SQLiteAsyncConnection db => TProApp.db;

		/// <summary>
		/// Find returns the first match, so if a mac appears more than once, lookups see only the
		/// first record.
		/// </summary>
		public static List<TorleLixStore> torlelixs = new List<TorleLixStore>();

		public static async UniTask AssignToStudent(Student student, string mac) {
			// The student's current record is unlinked first, so the old link is removed even when
			// the new mac is not found.
			await UnAssignStudent(student);

			var soroban = GetTorleLix(mac);
			if (soroban != null) {
				soroban.SetData(student);
				await db.InsertOrReplaceAsync(soroban);
			} else
				DebugEx.LogError("Not found mac in db: " + mac);
		}

		internal static async UniTask UnAssignStudent(Student student) {
			var soroban = torlelixs.Find(x => x.user_id == student.UserId);
			if (soroban == null)
				return;
			
			// A user_id of 0 marks the record as assigned to no student.
			soroban.user_id = 0;
			await db.InsertOrReplaceAsync(soroban);
		}

		public static TorleLixStore GetTorleLix(string mac) {
			return torlelixs.Find(x => x.mac == mac);
		}

		public static TorleLixStore GetTorleLixForStudent(Student student) {
			return torlelixs.Find(x => x.user_id == student.UserId);
		}

		internal static TorleLixStore GetTorleLixByIp(string ip) {
			return torlelixs.Find(x => x.ip == ip);
		}

		public static async UniTask AddOrUpdateTorleLix(string mac,
		                                                WebSocketHelper.ServerStatusCommand status) {
			var torlelix = GetTorleLix(mac);
			if (torlelix == null) {
				torlelix = new TorleLixStore {mac = mac};
				torlelix.SetData(status);
				// The list and listeners are updated before the database insert is awaited.
				torlelixs.Add(torlelix);
				TorlelixsUpdated?.Invoke();
				ESDebug.PrintSavedTorleLixInfo();
				await db.InsertAsync(torlelix);
			} else {
				if (torlelix.mac != mac)
					DebugEx.LogError("test");
				torlelix.SetData(status);
				await db.InsertOrReplaceAsync(torlelix);
			}
		}

		public static async UniTask AddOrUpdateTorleLix(TorleLixStore torlelix) {
			var prevTorlelix = GetTorleLix(torlelix.mac);
			if (prevTorlelix == null) {
				torlelixs.Add(torlelix);
				TorlelixsUpdated?.Invoke();
				ESDebug.PrintSavedTorleLixInfo();
			} else
				torlelix.id = prevTorlelix.id;

			await db.InsertOrReplaceAsync(torlelix);
		}

		internal static UniTask UpdateIp(string mac, WebSocketHelper.ServerStatusCommand obj) {
			return UpdateIpAndSticker(mac, obj, true);
		}

		internal static async UniTask UpdateIpAndSticker(string mac, WebSocketHelper.ServerStatusCommand result, bool ipOnly = false) {
			var torlelix = GetTorleLix(mac);
			if (torlelix == null)
				return;

			// An empty number from the device is not a change and leaves the stored number as it
			// is below.
			bool needUpdate = torlelix.ip != result.lIP ||
			                  torlelix.sticker != result.sticker ||
			                  !string.IsNullOrEmpty(result.number) && torlelix.number != result.number;

			if (!needUpdate)
				return;

			DebugEx.Log("Db update: " + JsonConvert.SerializeObject(result));
			torlelix.ip = result.lIP;
			if (!string.IsNullOrEmpty(result.number))
				torlelix.number = result.number;
			// With ipOnly the sticker is left unchanged, yet a sticker difference alone still
			// leads to a write.
			if (!ipOnly)
				torlelix.sticker = result.sticker;
			await UpdateESAsync(torlelix);
		}

		internal static async UniTask UpdateESAsync(TorleLixStore torlelix) {
			await db.InsertOrReplaceAsync(torlelix);
		}

		[Obsolete]
		public static async UniTask MigrateFromPlayerPrefs() {
			// A default of 1 makes the first run migrate; the flag is cleared before any work, so
			// the migration runs at most once.
			if (PlayerPrefs.GetInt("NeedMigration", 1) == 0) //Check migration was already done
				return;
			PlayerPrefs.SetInt("NeedMigration", 0);

			var configs = ESWiFi.GetEaConfigs();
			if (configs.Count == 0)
				return; //Nothing

			foreach (var config in configs)
				await AddOrUpdateTorleLix(config.mac,
				                          new WebSocketHelper.ServerStatusCommand
					                          {lIP = config.ip, number = config.number});

			var mac = ESWiFi.LastConfigOld?.mac;
			if (!string.IsNullOrEmpty(mac))
				ESWiFi.SetLastConfig(mac);

			ESWiFi.DeleteAllTorleLixs(); //Clear after migration
		}

		public static List<TorleLixStore> GetTorleLixs() {
			//Check Emulate connect to group
			if (ESManager.I.overrideSavedTorleLixs && DevConfig.IsTestMode) {
				if (!ESManager.I.useFromLast)
					return torlelixs?.Take(ESManager.I.overrideMacsCount).ToList();
				return torlelixs?.TakeLast(ESManager.I.overrideMacsCount).ToList();
			}


			return torlelixs;
		}

		internal static async UniTask DeleteTorleLix(string mac) {
			var torlelix = torlelixs.Find(x => x.mac == mac);
			if (torlelix == null)
				return;
			// Builds a new list rather than removing in place, so a list obtained earlier from
			// GetTorleLixs still contains the record.
			torlelixs = torlelixs.Where(e => e.mac != mac).ToList();
			TorlelixsUpdated?.Invoke();
			ESDebug.PrintSavedTorleLixInfo();
			DebugEx.Log("Deleted: " + mac);
			await db.DeleteAsync(torlelix);
		}

		internal static async UniTask DeleteTorleLixs(List<string> macs) {
			// Deletes one mac at a time; the timer is disposed when the method ends.
			using var t = new UnityCodeTimer("Torlelixs deleted");
			foreach (var mac in macs)
				await DeleteTorleLix(mac);
		}

		internal static async UniTask DeleteAllTorleLixs() {
			// Clears in place, unlike DeleteTorleLix, so earlier references also become empty.
			torlelixs.Clear();
			TorlelixsUpdated?.Invoke();
			await db.DeleteAllAsync<TorleLixStore>();
		}

		public static async UniTask SaveNewEA(string mac, string number = "",
		                                      string ip = "") {
			await AddOrUpdateTorleLix(mac, new WebSocketHelper.ServerStatusCommand {number = number, lIP = ip});
		}

		internal static string GetSticker(string mac) {
			var eso = GetTorleLix(mac);
			if (eso == null)
				return mac;
			return eso.GetSticker();
		}

		#endregion

		internal static async UniTask SaveTorleLixs(IEnumerable<WiFiScanResult> scanResults) {
			foreach (var scanResult in scanResults)
				await SaveNewEA(scanResult.mac, null, scanResult.ip);
		}

		internal static void Save(TorleLix soroban) {
			// Not awaited: the save runs in the background, and an unknown mac is saved as a new
			// record holding only its mac.
			AddOrUpdateTorleLix(GetTorleLix(soroban.MAC) ?? new TorleLixStore {mac = soroban.MAC}).Forget();
		}
	}
}
