/*
 * Message shape for lesson info: an integer user list plus a nested group record whose fields are
 * all kept as strings.
 */
using Api;

namespace MelraRa.WebSocketApi.Types {
    internal class InfoLessonEvent : WsApiBase {
        public int[] users;

        public class Group_Info {
            public string date_start;
            public string lesson_id;
            public string sequence;
            public string stat;
            public string type;
        }
        public Group_Info group_info;
    }
}
