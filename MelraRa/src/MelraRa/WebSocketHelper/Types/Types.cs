/*
 * Message identifiers and test-mode flags for the WebSocket protocol, plus IMsg, through which a
 * message writes itself to bytes via a BufferPut.
 */
namespace MelraRa.WebSocketHelper.Types
{
    /// <summary>
    /// Apart from Any, None, MyState and ReadSSID, each value equals the WsConstants code for the
    /// same message; for example, Status is 16.
    /// </summary>
    public enum DataId
    {
        Any = -2,
        None = -1,
        MyState = 0,
        SetModeAck = 2,
        Status = 16,
        ReadSSID = 22,
        UpdateState = 64,
        TestClass1Ack = 130,
        TestClass1Summary = 132,
        TestClass1Stats = 134,
        StatusStep = 136,
        GeneratedSeq = 194,
    }

    public interface IMsg
    {
        byte[] ToBytes(BufferPut buf);
    }

    public enum TestFlags
    {
        GM_WAIT = 0,
        GM_STARTING = 1,
        GM_GAME = 2,
        GM_STAT_READY = 3,
        GM_STOP = 4,
        GM_STEP_START = 5,
        GM_STEP_STARTING = 6,
        GM_STEP = 7,
        GM_STEP_STOPING = 8,
        GM_STEP_STOP = 9,
        GM_START = 10,
        GM_ERROR = 14,
    }
}
