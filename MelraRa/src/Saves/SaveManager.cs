/*
 * Loads, migrates and deletes per-user save files in the persistent data folder. CreateSave looks
 * for a save under the old name, decrypts it if needed, and moves it to the new path when the two
 * differ. It then parses that text, or the file at the new path, into T, or returns a defaulted
 * instance. InitSaveFile keeps currentSave matched to the session's save name.
 */
using System;
using System.IO;
using Api;
using JetBrains.Annotations;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Utils;

namespace Saves
{
	static class SaveManager
	{
		public static SaveFile currentSave;

    public static string UserName => Singleton<Session>.NoInstance() ? Session.DEFAULT_TOKEN : Singleton<Session>.I.UserKey;

    /// <summary>
    /// The id-based name is used only with the new API and a live session. Otherwise it equals
    /// UserName, so the old and new paths match and nothing is migrated.
    /// </summary>
    public static string SaveName => Session.IsOldApi || Singleton<Session>.NoInstance() ? UserName : $"id{Singleton<Session>.I.UserId}";

    [NotNull]
		public static T CreateSave<T>(string name, string oldName, bool encrypt) where T : SaveBase, new()
		{
			var ext = encrypt ? ".bin" : ".sav";
			var path = GetPath(name, ext);
			var cachedSave = string.Empty;
            var oldPath = string.Empty;
			try
			{
                    oldPath = Path.Combine(Application.persistentDataPath, oldName + ext);
				
				if (!string.IsNullOrEmpty(oldPath) && File.Exists(oldPath))
				{
					cachedSave = File.ReadAllText(oldPath);
					if (encrypt)
						cachedSave = Decrypt(cachedSave);

					if (oldPath != path)
					{
						// Decrypt returns empty on failure, so an old file that cannot be
						// decrypted is left where it is.
						if (!string.IsNullOrEmpty(cachedSave))
						{
							try
							{
								var dir = Path.GetDirectoryName(path);
								if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
									Directory.CreateDirectory(dir);

								var toWrite = encrypt ? Encrypt(cachedSave) : cachedSave;
								File.WriteAllText(path, toWrite);
								// The old file is deleted only after the write to the new path
								// succeeds.
								File.Delete(oldPath);
							}
							catch (Exception e)
							{
								DebugEx.LogError("Migration write failed: " + e.Message);
							}
						}
					}
				}
				
			}
			catch (Exception e)
			{
				DebugEx.LogError(e.Message + ": " + oldName);
			}

			var save = new T();
			save.SetPath(name, path, encrypt);
			save.SetDefaults();

			try
			{
				var fromCache = !string.IsNullOrEmpty(cachedSave);
				if (fromCache || File.Exists(path))
				{
					var json = fromCache ? cachedSave : File.ReadAllText(path);
					// Text from the old path was already decrypted, so only a fresh read is
					// decrypted here.
					if (encrypt && !fromCache)
						json = Decrypt(json);

					// Empty text, such as from a failed decryption, falls through to the defaulted
					// save.
					if (!string.IsNullOrEmpty(json))
					{
						var fromJson = JsonConvert.DeserializeObject<T>(json);
						fromJson.SetPath(name, path, encrypt);

						return fromJson;
					}
				}
			}
			catch (Exception e)
			{
				DebugEx.LogException(e);
				try
				{
					// A file that fails to parse is kept as a .corrupted copy and removed, so the
					// next load starts from defaults.
					if (File.Exists(path))
					{
						File.Copy(path, path + ".corrupted", true);
						File.Delete(path);
					}
				}
				catch { }
			}

			return save;
		}

		public static string GetPath(string name, string ext)
		{
			return Path.Combine(Application.persistentDataPath, name + ext);
		}
		
		public static string Encrypt(string text) {
			var desEncryption = new DESEncryption();
			return desEncryption.Encrypt(text, new string(SecurePlayerPrefs.GetPass()));
		}

		public static bool InitSaveFile()
		{
			// Returns true only when a new save was created.
			if (currentSave == null || currentSave.name != SaveName) {
				currentSave = CreateSave<SaveFile>(SaveName, UserName, !DevConfig.TestSaves);
				return true;
			}
			return false;
		}

		public static void RemoveSaveAndCache() {
			foreach (var file in Directory.GetFiles(Application.persistentDataPath))
				if (file.EndsWith(".bin") || file.EndsWith(".sav")) {
					File.Delete(file);
					DebugEx.Log("Deleted save file: " + file);
				}
			// The true argument also unloads objects loaded from the bundles before the cache is
			// cleared.
			AssetBundle.UnloadAllAssetBundles(true);
			if (!Caching.ClearCache()) LogHelper.ReportWarning("Unable to clear asset bundles cache");
		}

		private static string Decrypt(string text) {
			var encryption = new DESEncryption();
			return encryption.TryDecrypt(text, new string(SecurePlayerPrefs.GetPass()), out var result) ? result : string.Empty;
		}
	}
}
