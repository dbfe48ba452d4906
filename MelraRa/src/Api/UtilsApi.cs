/*
 * Static entry points for the app version check and for finding a device's IP by MAC. They share
 * one WSApi and one TorleLixWSApi instance, and a lookup URL read once from the lookupUrl
 * command-line argument or a built-in default. An IP lookup goes either over the status websocket
 * or, with offline scanning enabled, through esApi.GetIp and then MacFinder, which can fall back
 * to a local network scan.
 */
using Api.Types;
using MelraRa;
using MelraRa.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Security.Cryptography;
using TeacherPro;
using TeacherPro.DB;
using UnityEngine;
using UnityEngine.Networking;
using WebSocketHelper = MelraRa.WebSocketHelper;

namespace Api
{
	public static class UtilsApi
	{
		public static WSApi wsApi = new WSApi();
		public static MelraRa.WebSocketApi.TorleLixWSApi esApi = new MelraRa.WebSocketApi.TorleLixWSApi();

		private static string Url { get; } = Utils.ApplicationEx.TryGetCmdArg("lookupUrl", out var url) ? url : "wss://dev.server.example:9011/";

		public static void VersionCheck(Action<bool> callback)
		{
			ApiHelper.PostJson(
			ApiHelper.server2Url + "version/check",
			new { quavivex_ar = Application.version },
			(JToken result) =>
			{
				// Only a JSON boolean counts: a true token gives true, while null, the string
				// "true" or any other type gives false.
				if (result != null && result.Type == JTokenType.Boolean)
				{
					callback?.Invoke(result.Value<bool>());
				}
				else
					callback?.Invoke(false);
			},
			"results",
			false,
			RequestTarget.None,
				AutorizationHeader.Bearer,
				false);
		}

        /// <summary>
        /// With offline scan enabled the status comes from GetTorleLixIps and then goes through
        /// OnStatusReceived. Otherwise the callback receives the websocket status reply directly.
        /// </summary>
        public static void GetTorleLixIP(string mac, string defaultIp, bool saveToDatabase, Action<WebSocketHelper.ServerStatusCommand> callback)
        {
            if (AppSettings.IsOfflineScan)
            {
                // In TestVar3 mode the network lookup is skipped, and OnStatusReceived runs with
                // null so the local scan starts from defaultIp.
                if (Session.TestVar3)
                {
                    OnStatusReceived(null);
                    return;
                }
                GetTorleLixIps(mac, OnStatusReceived);
            }
            else
                GetTorleLixIP(mac, callback);


            // Local function capturing mac, defaultIp, saveToDatabase and callback from the
            // enclosing call.
            async void OnStatusReceived(WebSocketHelper.ServerStatusCommand result)
            {
                if (saveToDatabase)
                {
                    var macFinder = new MacFinder();
                    if (result != null)
                        await TorleLixsDB.UpdateIpAndSticker(mac, result, false);
                    // A null result or one with an empty lIP scans starting from defaultIp;
                    // otherwise FindIP uses result.lIP as the first address and keeps
                    // result.number.
                    if (string.IsNullOrEmpty(result?.lIP))
                        macFinder.Find(mac, callback, defaultIp);
                    else
                        macFinder.FindIP(mac, callback, result);

                }
                else
                    callback?.Invoke(result);
            }
        }

        /// <summary>
        /// Sends a status ServerCommand for the MAC, serialized to JSON, over the websocket at Url;
        /// the reply goes straight to the callback.
        /// </summary>
        private static void GetTorleLixIP(string mac, Action<WebSocketHelper.ServerStatusCommand> callback)
        {
            var serverCmd = new WebSocketHelper.ServerCommand(WebSocketHelper.ServerCommandType.status, mac);
            
            var json = JsonConvert.SerializeObject(serverCmd);

            ApiHelper.SendRequestTypeWS(Url, json, callback, WsTarget.Api);
        }

        public static void GetTorleLixIps(string mac, Action<WebSocketHelper.ServerStatusCommand> callback)
        {
            ESDebug.UpdateOnlineStartScanTime(mac);
            esApi.GetIp(Url, mac, callback);
        }
    }
}
