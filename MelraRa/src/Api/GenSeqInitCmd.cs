/*
 * Parameters that WSApi.GenerateSequance wraps into a "generate_sequance" command; type stays "0"
 * unless reassigned.
 */
using MelraRa.WebSocketHelper;

namespace Api
{
    class GenSeqInitCmd
    {
        public string opnum;
        public int digits;
        public float speed;
        public string optype;
        public int actions;
        public int[] topic;
        public int game;
        public float time_hint;
        public int count_type;
        public string type = "0";
    }
}
