/*
 * Sets up anomaly telemetry before the first scene loads, but only when EAnomalyConfig.Enabled is
 * on. It builds envelope metadata from a persisted install id, a fresh session id and application
 * details. It boots the shared EAnomalyMonitor with an on-disk spool if none exists yet, then
 * hands that monitor to an AnomalyPump and an AnomalyUploadDriver on persistent GameObjects.
 */
using System;
using MelraRa.TestGame;
using UnityEngine;

namespace MelraRa.Telemetry
{
    /// <summary>Автозапуск телеметрии в TEACHER_PRO. Один AnomalyPump, один драйвер.</summary>
    public static class AnomalyBoot
    {
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        static void Boot()
        {
            if (!EAnomalyConfig.Enabled) return;

            // The install id survives restarts in PlayerPrefs; on first run it becomes a new GUID
            // in "N" form (32 hex digits, no dashes) and is saved at once.
            var install = PlayerPrefs.GetString("EAnomaly.InstallId", null);
            if (string.IsNullOrEmpty(install))
            {
                install = Guid.NewGuid().ToString("N");
                PlayerPrefs.SetString("EAnomaly.InstallId", install);
                PlayerPrefs.Save();
            }

            var meta = new EnvelopeMeta
            {
                InstallId  = install,
                SessionId  = Guid.NewGuid().ToString("N"),
                AppVersion = Application.version,
                BuildFlavor = "TEACHER_PRO",
                Platform    = Application.platform.ToString(),
                UnityVersion= Application.unityVersion,
                FullCapture = false
            };

            // UserId is set only for a signed-in, non-guest session with a non-zero id; the
            // OnLogin handler below repeats this check on the same meta object.
            if (Singleton<Session>.CheckInstance(true) && !Singleton<Session>.I.IsGuest && Singleton<Session>.I.UserId != 0)
                meta.UserId = Singleton<Session>.I.UserId;

            if (EAnomalyMonitor.I == null)
            {
                EAnomalyMonitor.BootDefault(
                    System.IO.Path.Combine(Application.persistentDataPath, "eanomaly-spool"),
                    ESManager.DeviceLocalSealKey(), meta);
                // Half-written .tmp files are cleared here, before the pump and upload driver are
                // created.
                EAnomalyMonitor.I.Spool.RecoverOnStart();
            }

            var pump = new GameObject("AnomalyPump");
            // DontDestroyOnLoad keeps both driver objects alive across scene changes.
            UnityEngine.Object.DontDestroyOnLoad(pump);
            pump.AddComponent<AnomalyPump>().Monitor = EAnomalyMonitor.I;

            var drv = new GameObject("AnomalyUploadDriver");
            UnityEngine.Object.DontDestroyOnLoad(drv);
            drv.AddComponent<AnomalyUploadDriver>().Monitor = EAnomalyMonitor.I;

            Session.OnLogin += () =>
            {
                if (Singleton<Session>.CheckInstance(true) && !Singleton<Session>.I.IsGuest && Singleton<Session>.I.UserId != 0)
                    meta.UserId = Singleton<Session>.I.UserId;
            };
        }
    }
}
