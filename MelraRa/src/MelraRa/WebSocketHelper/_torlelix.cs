using System;

namespace MelraRa.WebSocketHelper
{
    public enum ServerCommandType
    {
        status
    }


    /// <summary>
    /// Acknowledgement codes from the device. The values are not contiguous, so match them by name
    /// and not by arithmetic.
    /// </summary>
    public enum TestClassStatus
    {
        WS_ACK_TESTCLASS_OK = 0,
        /// <summary>
        /// Takes the value 1 because it follows OK = 0.
        /// </summary>
        WS_ACK_TESTCLASS_ERROR_DATA,
        WS_ACK_TESTCLASS_ERROR_BUSY = 8,
        WS_ACK_TESTCLASS_ERROR_TIME = 9,
        WS_ACK_TESTCLASS_ERROR_LENGTH = 16,
        WS_ACK_TESTCLASS_ERROR_NO_TIME = 17,
        WS_ACK_TESTCLASS_ERROR_CONFLICT = 32,
        WS_ACK_TESTCLASS_ERROR_EXPIRED = 48,
    }


    public enum EsConnectionType
    {
        Network,
        Bluetooth,
        // Another name of Network: devices are made as Network, yet CloseAsync, ForceCloseAsync and
        // ForceReconnect act only on WebSocket, and RequestHelper sends only on Network.
        WebSocket = Network,
        // Another name of Network: a Wi-Fi setup keeps the default type, and EsSetup/ESSetupHelper
        // join the hotspot only on WiFi and treat anything else as Bluetooth.
        WiFi = Network
    }

    /// <summary>
    /// States of the tick state machine. The negative values come before assignment, and Reconnect
    /// and NOP have fixed numbers set apart from the sequence.
    /// </summary>
    public enum TickFSMstate
    {
        None = -2,
        IpUpdating = -1,
        /// <summary>
        /// Counting from 0 up to TestStepSent = 7 depends on this order, so inserting a member
        /// renumbers everything after it.
        /// </summary>
        JustAssigned,
        StatusRequestSent,
        TestClass1,
        TestClass1sent,
        DeassertTestModeSent,
        GenerateSequenceSent,
        TestStep,
        TestStepSent,
        Reconnect = 10,
        NOP = 100
    }

    public enum TrafficOptMode
    {
        Disabled,
        Shadow,
        Active
    }

    /// <summary>
    /// Codes 0 to 3 mean success; codes from 129 upward are refusals.
    /// </summary>
    public enum AssignStatus
    {
        WS_SETMODE_RESP_OK = 0,
        WS_SETMODE_RESP_ASSIGN_NEW = 1,
        WS_SETMODE_RESP_ASSIGN_AGAIN = 2,
        WS_SETMODE_RESP_ASSIGN_CHANGED = 3,
        WS_SETMODE_RESP_UNRECOGNIZED = 129,
        WS_SETMODE_RESP_BUSY = 130,
        WS_SETMODE_RESP_EXPIRED = 131,
        WS_SETMODE_RESP_INVALID = 132,
        WS_SETMODE_RESP_NOT_MASTER = 133,
        WS_SETMODE_RESP_NOT_MATCHED = 134,
    }

    public enum ConnectionStatus
    {
        Disconnected,
        Unassigned,
        WaitingTest,
        TestTask,
        MotoHoursExpired,
        PoweringOff,
        Connected,
        Reconnecting,
        OwnedByOther
    }

    public enum ESMode
    {
        Setup,
        Connected,
        // Its own value: nothing sets it, and the checks naming it (no keep-alive, always active, not
        // counted as connected) would change Setup or Connected devices if it shared their value.
        Disabled
    }

    /// <summary>
    /// Kept only for older numbering. The error and stop codes differ from TestStepState, so values
    /// must not be cast between the two enums.
    /// </summary>
    [Obsolete]
    public enum OldTestStepState
    {
        WaitStartTime = 0,
        WaitUserInput = 1,
        HintShow = 2,
        CorrectAnswer = 3,
        Error100 = 100,
        Error_OtherGameActive = 101,
        Error_BadParameter = 102,
        Error_BadHash = 103,
        Stop = 200,
        End = 201,
    }

    public enum TestMode
    {
        Step = 0,
        Hint = 1,
        EndGame = 200,
    }

    public enum TestStepState
    {
        WaitStartTime = 0,
        WaitUserInput = 1,
        HintShow = 2,
        CorrectAnswer = 3,
        Stop = 8,
        End = 9,
        Error100 = 16,
        ErrorOtherGameActive = 17,
        ErrorBadParameter = 18,
        ErrorBadHash = 19,
        ErrorExpired = 20,
        ErrorAssign = 21,
    }

    /// <summary>
    /// Numeric command codes sent to the device; the wire format depends on these values.
    /// </summary>
    public enum WsCommands
    {
        SERVER_COMMAND_STATUS_REQUEST = 0,
        SERVER_COMMAND_POWEROFF = 3,
        SERVER_COMMAND_RESET = 4,
        SERVER_COMMAND_DISCONNECT = 5,
        SERVER_COMMAND_ASSIGN = 16,
        SERVER_COMMAND_UNASSIGN = 17,
        SERVER_COMMAND_COLORSENSORTEST = 52,
        SERVER_COMMAND_SUMMARY_RECEIVED = 128,
        SERVER_COMMAND_STOP_SENDING_STATISTICS = 129,
        WS_SETMODE_CMD_ABORT_TEST = 130,
        MSG_TESTSTEP = 135,
    }

    /// <summary>
    /// Message type ids on the wire. The values must stay in line with the device.
    /// </summary>
    public enum WsConstants
    {
        WS_MSG_SETMODE = 1,
        WS_MSG_SETMODEACK = 2,
        WS_MSG_STATUS = 16,
        WS_MSG_TIME = 17,
        WS_MSG_UPDATE_STATE = 64,
        WS_MSG_TESTCLASS1 = 129,
        WS_MSG_TESTCLASS1ACK = 130,
        WS_MSG_TESTCLASS1SUMMARY = 132,
        WS_MSG_TESTCLASS1STATS = 134,
        WS_MSG_STATUSSTEP = 136,
        WS_MSG_CONNECT_MEA = 145,
        WS_MSG_CONNECT_MEA_INPUT_MODE = 147,
        WS_MSG_CONNECT_SEA = 152,
        WS_MSG_CONNECT_SEA_CHECK_MODE = 153,
        /// <summary>
        /// The two OFF messages share the value 159, so a switch cannot tell them apart.
        /// </summary>
        WS_MSG_CONNECT_MEA_OFF = 159,
        WS_MSG_CONNECT_SEA_OFF = 159,
        WS_MSG_GENERATE_SEQ = 193,
        WS_MSG_GENERATED_SEQ = 194,
    }
}
