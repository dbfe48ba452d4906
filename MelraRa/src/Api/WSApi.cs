/*
 * Manages the teacher's websocket connection to a group. ConnectToGroup opens the socket and
 * creates the request helper, and the send methods then pass commands through RequestBuilder to
 * that helper. A negative group or Session.TestVar3 marks the group as local, and most sends then
 * do nothing. The events handler clears stopKeepAlive on the first message and sets it on close,
 * which gates KeepAlive and UpdateChannel.
 */
using System;
using MelraRa.Utils;
using MelraRa.WebSocketApi;
using MelraRa.WebSocketApi.Types;
using MelraRa.WebSocketHelper;
using MelraRa.WebSocketHelper.Types;
using UI;
using UnityEngine;
using ResultEvent = MelraRa.WebSocketApi.Types.ResultEvent;
using SequanceEvent = MelraRa.WebSocketApi.Types.SequanceEvent;
using StatTeacherEvent = MelraRa.WebSocketApi.Types.StatTeacherEvent;

namespace Api
{
    public class WSApi : WSApiBase<WSApiEventsHandler>
    {
        /// <summary>
        /// Starts true so no keep-alive or channel update goes out before the server has sent its
        /// first message.
        /// </summary>
        public bool stopKeepAlive = true;

        private bool isLocalGroup;

        public void ForceCloseAsync()
        {
            websocket?.ForceCloseAsync();
        }

        public void ConnectToGroup(string role, int group)
        {
            // Closes any earlier socket first, so a repeat call replaces the connection; a local
            // group is left with no socket at all.
            ForceCloseAsync();
            isLocalGroup= false;
            if (group < 0 || Session.TestVar3)
            {
                isLocalGroup = true;
                return;
            }
            // Events are re-initialised and pointed back at this instance before the socket
            // exists, so handler callbacks can reach wsApi.
            InitEvents();
            events.SetWsApi(this);
            TeacherPro.TProApp.ResetOnlineUsers();
            // Query carries role, group and token, plus the Engine.IO version 3 and websocket
            // transport parameters.
            string url =ApiHelper.wsUrl + "?role=" + role + "&" + $"group={group}&" 
                + "token=" + ApiHelper.token + "&EIO=3&transport=websocket";
            websocket = new WebSocketEx(url, true, events, WsTarget.ServerWSApi);
            websocket.ConnectAsync();
            // The helper is bound to this socket; StartLesson and ClearRequests go through it
            // without a local-group check.
            requestHelper = new RequestHelper(websocket);
        }

        public void SendRequest(string message, Action<bool> callback = null)
        {
            websocket?.SendAsync(message, callback);
        }

        internal void KeepAlive()
        {
            if (stopKeepAlive)
                return;
            SendKeepAlive();
        }

        internal void UpdateChannel()
        {
            if (stopKeepAlive)
                return;
            SendUpdateChannel();
        }

        private void SendKeepAlive()
        {
            if (isLocalGroup)
                return;
            // Sends the raw string "2" as the payload, not a built command.
            RequestBuilder.CreateAndSendString("keep_alive", requestHelper, "2", false);
        }

        private void SendUpdateChannel()
        {
            if (isLocalGroup)
                return;
            // The payload carries the current UTC time in ISO 8601 with fractional seconds and a Z
            // suffix.
            RequestBuilder.CreateAndSendString("update_channel", requestHelper,
                WSAPICommands.GetCommand("update_channel", DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.FFFZ")),
                false);
        }

        public void StartLesson()
        {
            // Batches two commands in one request: start_lesson, then send_switch with the value
            // "eabacus".
            RequestBuilder.Create("start_lesson")
                .Add("start_lesson", WSAPICommands.GetSimpleCommand("start_lesson"), DataId.None, true)
                .Add("send_switch", WSAPICommands.GetCommand("send_switch",
                "eabacus"), DataId.None, true)
                .Send(requestHelper);
        }


        internal void GenerateSequance(GenSeqInitCmd cmd)
        {
            if (isLocalGroup)
                return;
            RequestBuilder.CreateAndSendString("generate_sequance", requestHelper,
                WSAPICommands.GetCommand("generate_sequance", cmd), true);
        }

        public void SendReplayReady()
        {
            if (isLocalGroup)
                return;
            RequestBuilder.CreateAndSendString("replay_ready", requestHelper, WSAPICommands.GetCommand("replay_ready", true), true);
        }


        public void SequenceCmd(SeqCmdBase cmd)
        {
            if (isLocalGroup)
                return;
            // Sends replay_ready ahead of the custom sequence, in the same batched request.
            RequestBuilder.Create("sequence")
                .Add("replay_ready", WSAPICommands.GetCommand("replay_ready", true), DataId.None, true)
                .Add("generate_sequance_custom", WSAPICommands.GetCommand("generate_sequance_custom", cmd), DataId.None, true)
                .Send(requestHelper);
        }

        internal void ClearRequests()
        {
            requestHelper.ClearRequests();
        }
    }
}
