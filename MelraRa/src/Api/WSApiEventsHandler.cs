/*
 * Receives websocket callbacks for WSApi, parses each message with WSApiParser and dispatches on
 * the event key. Student connect and disconnect events update TProApp's online list and raise
 * connectStudentChanged. A sequance event stores the current hash, and result events are checked
 * against it before receivedResultCall fires. The lifecycle callbacks drive WSApi's keep-alive
 * flag and clear pending requests on close. SetWsApi must run before the socket delivers anything,
 * since the callbacks dereference wsApi.
 */
using System;
using MelraRa.WebSocketApi;
using MelraRa.WebSocketApi.Types;
using MelraRa.WebSocketHelper;
using TeacherPro;
using Utils;
using ResultEvent = MelraRa.WebSocketApi.Types.ResultEvent;
using SequanceEvent = MelraRa.WebSocketApi.Types.SequanceEvent;
using StatTeacherEvent = MelraRa.WebSocketApi.Types.StatTeacherEvent;
using UnityEngine.AI;
using UnityEngine;
using UI;

namespace Api
{
    public class WSApiEventsHandler : WebSocketHelpers.IWebSocketEvents
    {
        WSApi wsApi;

        /// <summary>
        /// Static, so subscribers see events from every handler instance; it receives the student
        /// id and true on connect or false on disconnect.
        /// </summary>
        public static Action<int, bool> connectStudentChanged;

        public static Action<string> receivedStatusEACall;
        public static Action<string> receivedStatisticCall;
        public static Action<ResultEvent> receivedResultCall;
        public static Action<StatTeacherEvent> receivedStatTeacherCall;
        public static Action<string> connectedTeacherCall;
        public static Action<string> disconnectedTeacherCall;

        public static Action<string> receivedSeqCall;

        /// <summary>
        /// Hash of the latest sequance event; it is null until the first one arrives, so only
        /// hashless results pass until then.
        /// </summary>
        private string _currentHash;


        public void SetWsApi(WSApi wSApi)
        {
            wsApi = wSApi;
        }

        public override void OnOpen()
        {

        }

        public override void OnFirstMessage()
        {
            // Läuft Keepalive
            wsApi.stopKeepAlive = false;
        }

        public override void OnMessage(MessageData data)
        {
            // Logs every message, empty ones included, before the empty check.
            MelraRa.Utils.ESDebug.LogReceive(wsApi.websocket, null, wsApi.websocket.Url.Host + ": " + data.Data, null, false);

            if (string.IsNullOrEmpty(data.Data))
                return;

            WsApiBase eventType = WSApiParser.GetEventType(data.Data);

            // Messages the parser cannot classify are dropped without logging.
            if (eventType == null)
            {
                return;
            }
            switch (eventType.key)
            {
                case WSApiEvent.connect_student:
                    int id = eventType.GetInt();
                    TeacherPro.TProApp.ConnectStudent(id);
                    connectStudentChanged?.Invoke(id, true);
                    break;

                case WSApiEvent.disconnect_student:
                    int disconnectedId = eventType.GetInt();
                    TeacherPro.TProApp.DisconnectStudent(disconnectedId);
                    connectStudentChanged?.Invoke(disconnectedId, false);
                    break;

                case WSApiEvent.sequance:
                    SequanceEvent currentSeq = eventType.Get<SequanceEvent>();
                    _currentHash = currentSeq.hashSequence;
                    break;

                case WSApiEvent.info_group_student:

                    break;

                case WSApiEvent.status_eabacus:

                    break;

                case WSApiEvent.statistic_student:

                    break;

                case WSApiEvent.info_lesson:
                    InfoLessonEvent infoLessonEvent = eventType.Get<InfoLessonEvent>();
                    TeacherPro.TProApp.ConnectStudents(infoLessonEvent.users);
                    break;

                case WSApiEvent.result:
                    ResultEvent result = eventType.Get<ResultEvent>();
                    // Correctness is computed from the response before any subscriber sees the
                    // result.
                    result.result.CheckCorrect(result.responseInt);
                    var statPanel = TProUIManager.I.GetPanel<StatGamePanel>();
                    var currentGame = statPanel?.currentGame;
                    // In a multiplication game the speed is overwritten from the open stats panel,
                    // scaled by 1000, so a game speed of 1.5 becomes 1500.
                    if (currentGame != null && currentGame.gameType == GameType.Mult)
                        result.result.speed = currentGame.speed * 1000;
					// A result with no hash always passes. One with a hash must match the last
					// sequance event; a result from an older sequence that arrives after a new
					// sequance is only logged as a warning.
					if (string.IsNullOrEmpty(result.result.hashSequence) 
                        || _currentHash == result.result.hashSequence)
						receivedResultCall?.Invoke(result);
					else
						DebugEx.LogWarning("WSApiResult: _currentHash != result.result.hashSequence");
					break;

                case WSApiEvent.stat_teacher:
                    StatTeacherEvent statTeacherEvent = eventType.Get<StatTeacherEvent>();
                    break;

                case WSApiEvent.connect_teacher:

                    break;

                case WSApiEvent.disconnect_teacher:

                    break;

                case WSApiEvent.none:
                    // Only id 40 triggers a reply; every other unkeyed message is ignored.
                    if (eventType.id == 40)//Verincrease нужно ответить, чтобы продолжилась генерация
                        wsApi.StartLesson();
                    break;

                case WSApiEvent.start_lesson_response:

                    break;
            }
        }

        public override void OnError(ErrorData data)
        {
            DebugEx.Log("Error: " + data.Message);
        }

        public override void OnClose(MelraRa.WebSocketApi.CloseData data)
        {
            // Stops keep-alives and drops requests still pending on the closed socket.
            wsApi.stopKeepAlive = true;
            wsApi.ClearRequests();
        }
    }
}
