/*
 * Fields of a group-student info event, added on top of the WsApiBase event data.
 */
using MelraRa.WebSocketApi.Types;


namespace Api
{
    class InfoGroupStudentEvent : WsApiBase
    {
        public string date_start;
        public string lesson_id;
        public string sequence;
        public string stat;
        public string type;
    }
}
