/*
 * Sends socket-related log text to the Unity console and to ESManager's OnLogMessage event, and
 * can drop repeated console lines per host and tag. Log is the central method: the Warning, Error,
 * Send and Receive methods and the TorleLix overloads all call it, and each first decides whether
 * the console line should appear. Repeats are tracked in latestLogs, a static map from "host_tag"
 * to the last message. VerifyLogChange both reads and overwrites that map, so every check also
 * records the message. The rest of the class keeps per-device scan counters in TorleLixsDB and
 * formats them as a table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using JetBrains.Annotations;
using TeacherPro.DB;
using UnityEngine;
using Utils;

namespace MelraRa.Utils
{
    public static class ESDebug
    {
        /// <summary>
        /// Holds the last message seen for each "host_tag" key. It is written only while
        /// ESManager.suppressDuplicateLogs is true, and ResetWebSocketLogs clears it one host at a
        /// time.
        /// </summary>
        private static readonly Dictionary<string, string> latestLogs = new Dictionary<string, string>();
        /// <summary>
        /// Set to Time.realtimeSinceStartup whenever a scan counter changes.
        /// </summary>
        private static float esLogChangeTime;

        /// <summary>
        /// The checks below may turn off console output, but OnLogMessage still fires for any
        /// non-null socket, with the colored or type-tagged text.
        /// </summary>
        public static void Log([CanBeNull] WebSocketApi.WebSocketEx webSocket, string message, WSLogType type = WSLogType.Normal,
            bool needUnityLog = true, bool useActiveOnlySettings = true)
        {
            // With no ESManager, the text goes straight to the console and no event is raised, so
            // the settings read below never meet a missing instance.
            if (Singleton<ESManager>.NoInstance())
            {
                message.Log();
                return;
            }

            // When the manager asks for it, devices whose soroban reports IsActive == false stay
            // out of the console, unless DevConfig.TestLog is on. A null soroban does not count as
            // inactive.
            if (!DevConfig.TestLog && useActiveOnlySettings && Singleton<ESManager>.I.notShowInactiveTorleLixInLog &&
                webSocket != null && webSocket.soroban?.IsActive == false)
            {
                needUnityLog = false;
            }

            // Send and Received are skipped here because LogSend and LogReceive run their own
            // repeat check before calling.
            if (needUnityLog && webSocket != null && type != WSLogType.Send && type != WSLogType.Received)
            {
                var tag = type.ToString();
                // Setup mode always prints. Otherwise the type name becomes the tag, so with
                // suppression on, two identical Warning texts in a row on one host print only
                // once.
                needUnityLog = webSocket.soroban?.mode == WebSocketHelper.ESMode.Setup ||
                               VerifyLogChange(webSocket, tag, message) == true;
            }

            if (type == WSLogType.Warning)
            {
                if (needUnityLog)
                    message.LogWarning();

                // The color is added after the console call, so only the event text carries the
                // color tag.
                message = message.AddColorTag(Colors.Goldenrod);
            }
            else if (type == WSLogType.Error)
            {
                if (needUnityLog)
                    message.LogError();

                message = message.AddColorTag(Colors.IndianRed);
            }
            else if (type == WSLogType.Send || type == WSLogType.Received)
            {
                // The type marker is added before printing, so the console and the event see the
                // same text.
                message = message.AddLogType(type);
                if (needUnityLog)
                    message.Log();
            }
            else
            {
                if (needUnityLog)
                    message.Log();
            }

            // With no socket there is no soroban to report, so the event is not raised.
            if (webSocket != null)
                Singleton<ESManager>.I.OnLogMessage?.Invoke(webSocket.soroban, type, message);
        }

        public static void LogWarning(WebSocketApi.WebSocketEx webSocket, string message)
        {
            Log(webSocket, message, WSLogType.Warning);
        }

        public static void LogError(WebSocketApi.WebSocketEx webSocket, string message)
        {
            Log(webSocket, message, WSLogType.Error);
        }

        internal static void LogWarning(TorleLix soroban, string message)
        {
            LogWarning(soroban?.webSocket, message);
        }

        internal static void LogReceive([CanBeNull] WebSocketApi.WebSocketEx webSocket, string title, string message,
            string rawMessage = null, bool force = false)
        {
            // A null socket, force or Setup mode short-circuits before VerifyLogChange, so those
            // calls neither read nor update latestLogs. When rawMessage is given, it is the text
            // compared, with the title as the tag.
            var logChanged = webSocket == null || force ||
                             webSocket.soroban?.mode == WebSocketHelper.ESMode.Setup ||
                             VerifyLogChange(webSocket, title, rawMessage ?? message);
            // Received is exempt from Log's own repeat check, so this flag alone decides console
            // output.
            Log(webSocket, message, WSLogType.Received, Singleton<ESManager>.I == null || logChanged);
        }

        internal static void LogSend([CanBeNull] WebSocketApi.WebSocketEx webSocket, WebSocketHelper.TorleLixRequest req,
            WSLogType type,
            string customMsg = "", bool force = false)
        {
            // && binds tighter than ||, so this reads force || forceLog || (socket && Setup) ||
            // VerifyLogChange. With a null socket the check still runs, under the key "_" plus the
            // tag, because the host is null.
            var logChanged = force || req.forceLog || webSocket != null &&
                webSocket.soroban?.mode == WebSocketHelper.ESMode.Setup ||
                             VerifyLogChange(webSocket, req.tag, req.DebugData);
            // When a device is attached, the payload is shown as BitConverter's dash-separated hex
            // plus Base64; rawData {0x01, 0xAB} gives "01-AB" and "Aas=". Otherwise the host,
            // custom text, tag and data string are used.
            var msgResult = webSocket?.soroban is { } soroban
                ? $"{customMsg} {req.tag} ({soroban.Title}): " +
                  $"{BitConverter.ToString(req.rawData)}\nBase64: {Convert.ToBase64String(req.rawData)}\n"
                : $"{req.urlHost}{customMsg} {req.tag}: {req.data}\n";
            msgResult += $"\n{req.DebugData}";
            Log(webSocket, msgResult, type, force || req.forceLog ||
                                            logChanged);
        }

        internal static void LogSend(WebSocketHelper.TorleLixRequest req, WSLogType type,
            string customMsg = "", bool force = false)
        {
            // With no socket, the message uses the URL form and Log raises no event.
            LogSend(null, req, type, customMsg, force);
        }

        internal static void ResetWebSocketLogs(Uri url)
        {
            // The matches are copied with ToList first, because removing from a Dictionary while
            // enumerating it throws. The trailing "_" keeps host "ab" from matching keys of host
            // "abc".
            var logs = latestLogs.Where(x =>
                x.Key.StartsWith(url.Host + "_")).ToList();

            foreach (var log in logs)
            {
                latestLogs.Remove(log.Key);
            }
        }

        internal static void Log(TorleLix torlelix, string message)
        {
            Log(torlelix?.webSocket, message);
        }

        internal static void LogError(TorleLix torleLix, string message)
        {
            LogError(torleLix?.webSocket, message);
        }

        public static bool VerifyLogChange([CanBeNull] WebSocketApi.WebSocketEx webSocketEx, string key, string message)
        {
            // An empty or null tag shares the host's "default" slot.
            if (string.IsNullOrEmpty(key))
                key = "default";
            // A null socket gives a null host, which makes keys such as "_default".
            key = webSocketEx?.Url.Host + "_" + key;
            return VerifyLogChange(key, message);
        }

        private static bool VerifyLogChange(string key, string message)
        {
            // With suppression off or no manager, every message counts as changed and nothing is
            // stored.
            if (Singleton<ESManager>.I?.suppressDuplicateLogs != true)
                return true;

            // Only the latest message per key is kept, so for one key "A", "A", "B", "A" returns
            // true, false, true, true.
            if (latestLogs.TryGetValue(key, out var value) && value == message)
                return false;

            latestLogs[key] = message;
            return true;
        }

        internal static void PrintSavedTorleLixInfo()
        {
            $"TorleLixs count: {TorleLixsDB.torlelixs?.Count}".Log();
            // GetLogs returns an empty string when there is no device list, and then nothing more
            // is printed.
            var value = GetLogs();
            if (!string.IsNullOrEmpty(value))
                value.Log();
        }

        public static string GetLogs()
        {
            var devices = TorleLixsDB.torlelixs;
            if (devices != null)
            {
                // Each row matches this header: mac, (ip), the offline start/end/found counts,
                // then the online ones. Null entries are skipped.
                var message = new StringBuilder().AppendLine("MAC (IP) Offline/Online (Start/End/Found)");
                foreach (var t in devices)
                {
                    if (t != null)
                    {
                        message.Append(t.mac + " (" + t.ip + ") " +
                                       $"({t.OfflineScanStartCount}/{t.OfflineScanEndCount}/{t.OfflineScanFoundCount}) " +
                                       $"({t.OnlineScanStartCount}/{t.OnlineScanEndCount}/{t.OnlineScanFoundCount})").Append('\n');
                    }
                }

                return message.ToString();
            }

            return string.Empty;
        }

        internal static void UpdateLogTime()
        {
            esLogChangeTime = Time.realtimeSinceStartup;
        }

        /// <summary>
        /// These counters only change for devices already in TorleLixsDB; unknown IPs or MACs are
        /// ignored.
        /// </summary>
        internal static void UpdateOfflineStartScanTime(string ip)
        {
            var torlelix = TorleLixsDB.GetTorleLixByIp(ip);
            if (torlelix != null)
            {
                torlelix.OfflineScanStartCount++;
                UpdateLogTime();
            }
        }

        internal static void UpdateOfflineEndScanTime(string ip)
        {
            var torlelix = TorleLixsDB.GetTorleLixByIp(ip);
            if (torlelix != null)
            {
                torlelix.OfflineScanEndCount++;
                UpdateLogTime();
            }
        }

        internal static void UpdateOfflineFoundScanTime(string ip)
        {
            var torlelix = TorleLixsDB.GetTorleLixByIp(ip);
            if (torlelix != null)
            {
                torlelix.OfflineScanFoundCount++;
                UpdateLogTime();
            }
        }

        /// <summary>
        /// The online counters find devices by MAC, while the offline ones use IP. Each hit bumps
        /// one counter and stamps esLogChangeTime.
        /// </summary>
        internal static void UpdateOnlineStartScanTime(string mac)
        {
            var torlelix = TorleLixsDB.GetTorleLix(mac);
            if (torlelix != null)
            {
                torlelix.OnlineScanStartCount++;
                UpdateLogTime();
            }
        }

        internal static void UpdateOnlineEndScanTime(string mac)
        {
            var torlelix = TorleLixsDB.GetTorleLix(mac);
            if (torlelix != null)
            {
                torlelix.OnlineScanEndCount++;
                UpdateLogTime();
            }
        }

        internal static void UpdateOnlineFoundScanTime(string mac)
        {
            var torlelix = TorleLixsDB.GetTorleLix(mac);
            if (torlelix != null)
            {
                torlelix.OnlineScanFoundCount++;
                UpdateLogTime();
            }
        }
    }
}
