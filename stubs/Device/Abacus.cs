// Stands in for the electronic abacus itself: its state, the frames the app sends (SETMODE, TIME, Wi-Fi CFG, TESTSTEP, TestClass1) and its answers, built with the project's own message classes.
using System.Text;
using MelraRa.WebSocketHelper;
using MelraRa.WebSocketHelper.Types;

namespace Device
{
    class Abacus
    {
        // Step indices the app reserves: 198 ends the game, 199 shows a hint.
        const int HintStep = 199;
        // The LEDs count down this long before a step game starts (the app's GetLedFirstDelay allows 4 s).
        const long StepCountdownMs = 4000;
        const int SlotCount = 8;

        public readonly object Gate = new object();
        public string Mac;
        public byte Fw;
        public byte FwSub;
        public byte ProtocolId = 7;
        public int Digits;
        /// <summary>
        /// Battery and Rssi hold fixed values that change only through the `battery` and `rssi`
        /// commands. A real abacus reports a battery level that falls with use and a Wi-Fi level
        /// that moves with its surroundings.
        /// </summary>
        public byte Battery = 90;
        public sbyte Rssi = -55;
        public bool Assigned;
        public uint Owner;
        /// <summary>Another teacher's app, typed in with `owner`, holds the device.</summary>
        public bool OwnerHeld;
        public bool MotoHours = true;
        public bool Busy;
        public volatile bool Off;
        public bool BadCrc;
        public readonly List<Conn> Conns = new List<Conn>();
        public readonly List<(string Ssid, string Password)> Slots = new List<(string, string)>();
        /// <summary>Its address on the home network (--lan), where it answers on 8081 once a Wi-Fi setup has ended.</summary>
        public string LanIp;
        bool onLan;

        bool timeSet;
        long clockOffset;
        int buttons;
        TestRun run;
        TestRun incoming;

        bool stepOn;
        uint stepHash;
        byte stepNo;
        uint stepTarget;
        long stepStart;
        ulong matchTime;
        TestStepState stepState = TestStepState.End;

        public long Now => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() + clockOffset;

        public void Open(Conn conn, string from)
        {
            lock (Gate)
            {
                Conns.Add(conn);
                Program.Log($"#{conn.Id} connected from {from}");
                Send(conn, DataId.MyState, new MyState
                {
                    ProtocolID = ProtocolId,
                    FirmwareVersion = Fw,
                    FirmwareSubVersion = FwSub,
                    HardwareVersion = 1,
                    WiFi_RSSI = Rssi,
                    BatteryLevel = Battery,
                    APcred = (byte)Slots.Count,
                    MAC = Mac,
                    digits = (uint)Digits
                });
            }
        }

        public void Closed(Conn conn)
        {
            lock (Gate)
            {
                if (Conns.Remove(conn))
                    Program.Log($"#{conn.Id} closed");
            }
        }

        public void Receive(Conn conn, byte[] data)
        {
            lock (Gate)
            {
                // The app writes CRC16 big-endian after every frame, so an intact frame checks to 0.
                if (data.Length < 4 || Crc16.ComputeChecksum(data) != 0)
                {
                    Program.Log($"#{conn.Id} refused a frame with a wrong CRC: {BitConverter.ToString(data)}");
                    return;
                }

                var r = new BinaryReader(new MemoryStream(data, 2, data.Length - 4));
                try
                {
                    if (data[0] == 0x81)
                        TaskPacket(conn, data[1] >= 0x80, r);
                    else
                        switch (BitConverter.ToUInt16(data, 0))
                        {
                            case 0x8001:
                                SetMode(conn, r.ReadByte(), r);
                                break;
                            case 0x8011:
                                clockOffset = (long)r.ReadUInt64() - DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                                timeSet = true;
                                Program.Log($"#{conn.Id} TIME: clock set, {clockOffset} ms off this machine's");
                                break;
                            case 0x8015:
                                Config(r.ReadByte(), r.ReadByte(), Text(r, 33), Text(r, 65));
                                break;
                            case 0x8087:
                                TestStep(conn, r.ReadByte(), (TestMode)r.ReadByte(), r.ReadUInt32(), Bcd(r.ReadUInt32()));
                                Send(conn, DataId.StatusStep, Status(true));
                                break;
                            default:
                                Program.Log($"#{conn.Id} unknown frame type: {BitConverter.ToString(data)}");
                                break;
                        }
                }
                catch (EndOfStreamException)
                {
                    Program.Log($"#{conn.Id} frame too short: {BitConverter.ToString(data)}");
                }
            }
        }

        void SetMode(Conn conn, byte protocol, BinaryReader r)
        {
            var cmd = r.ReadByte();
            switch (cmd)
            {
                case 0x00:
                    Send(conn, DataId.Status, Status(false));
                    break;
                case 0x03:
                    Program.Log($"#{conn.Id} POWEROFF");
                    PowerOff();
                    break;
                case 0x04:
                    // Followed by 0xF1 it ends the Wi-Fi setup: the abacus restarts and joins the saved network.
                    var setupEnd = r.BaseStream.Position < r.BaseStream.Length && r.ReadByte() == 0xF1;
                    Program.Log($"#{conn.Id} RESET{(setupEnd ? " after Wi-Fi setup" : "")}");
                    Reset();
                    if (setupEnd)
                        JoinLan();
                    break;
                case 0x08:
                    var idx = r.ReadByte();
                    var slot = idx < Slots.Count ? Slots[idx] : ("", "");
                    Send(conn, DataId.ReadSSID, new ReadSSID { ssidIdx = idx, readSsid = slot.Item1, pwdCRC32 = Crc32(slot.Item2) });
                    break;
                case 0x10:
                    Assign(conn, r.ReadUInt32());
                    break;
                case 0x11:
                    Unassign(conn);
                    break;
                case 0x80:
                case 0x81:
                    run?.Acked(cmd == 0x80);
                    break;
                case 0x82:
                    Program.Log($"#{conn.Id} ABORT TEST");
                    run?.Abort(Now);
                    Ack(conn, AssignStatus.WS_SETMODE_RESP_OK);
                    break;
                case 0x34:
                    Program.Log($"#{conn.Id} colour sensor test");
                    break;
                case 0x91:
                case 0x93:
                case 0x98:
                case 0x99:
                case 0x9F:
                    var colours = r.ReadBytes(cmd == 0x99 || cmd == 0x93 ? 7 : cmd == 0x9F ? 0 : 6);
                    var shown = r.BaseStream.Length - r.BaseStream.Position >= 4 ? $", digits {Bcd(r.ReadUInt32())}" : "";
                    Program.Log($"#{conn.Id} LED mode 0x{cmd:X2}: colours {BitConverter.ToString(colours)}{shown}");
                    // The hint and hint-off modes are answered with a status.
                    if (cmd == 0x99 || cmd == 0x9F)
                        Send(conn, DataId.Status, Status(false));
                    break;
                default:
                    Program.Log($"#{conn.Id} unknown SETMODE command 0x{cmd:X2} (protocol {protocol})");
                    Ack(conn, AssignStatus.WS_SETMODE_RESP_UNRECOGNIZED);
                    break;
            }
        }

        void Assign(Conn conn, uint token)
        {
            AssignStatus code;
            if (!MotoHours)
                code = AssignStatus.WS_SETMODE_RESP_EXPIRED;
            else if (Busy)
                code = AssignStatus.WS_SETMODE_RESP_BUSY;
            else if (token == 0)
                code = AssignStatus.WS_SETMODE_RESP_INVALID;
            else if (!Assigned)
                code = AssignStatus.WS_SETMODE_RESP_ASSIGN_NEW;
            else if (Owner == token)
                code = AssignStatus.WS_SETMODE_RESP_ASSIGN_AGAIN;
            // Another owner that is still there keeps the device; one that has gone is replaced.
            else if (OwnerHeld || Conns.Any(c => c.IsMaster && c != conn))
                code = AssignStatus.WS_SETMODE_RESP_NOT_MATCHED;
            else
                code = AssignStatus.WS_SETMODE_RESP_ASSIGN_CHANGED;

            if (code <= AssignStatus.WS_SETMODE_RESP_ASSIGN_CHANGED)
            {
                if (Owner != token)
                    Conns.ForEach(c => c.IsMaster = false);
                Assigned = true;
                Owner = token;
                conn.IsMaster = true;
            }

            Program.Log($"#{conn.Id} ASSIGN token {token}: {code}");
            Ack(conn, code);
        }

        void Unassign(Conn conn)
        {
            var code = AssignStatus.WS_SETMODE_RESP_OK;
            if (Assigned && !conn.IsMaster)
                code = AssignStatus.WS_SETMODE_RESP_NOT_MASTER;
            else
                Free();
            Program.Log($"#{conn.Id} UNASSIGN: {code}");
            Ack(conn, code);
        }

        /// <summary>With a saved network and a home address (--lan) the abacus answers there on 8081.</summary>
        public void JoinLan()
        {
            if (Slots.Count == 0 || LanIp == null || onLan)
                return;
            onLan = true;
            _ = Link.Listen(LanIp, 8081, this).ContinueWith(t => Program.Log($"not on the home network: {t.Exception?.GetBaseException().Message}"), TaskContinuationOptions.OnlyOnFaulted);
        }

        public void Free()
        {
            Assigned = false;
            Owner = 0;
            OwnerHeld = false;
            Conns.ForEach(c => c.IsMaster = false);
        }

        void Ack(Conn conn, AssignStatus code)
        {
            Send(conn, DataId.SetModeAck, new SetModeAck { status = (byte)Flags(), masterToken = Owner, cmdAck = code });
        }

        /// <summary>Slot idx takes a new network and the others move down; an empty SSID deletes slot idx and the others move up.</summary>
        void Config(byte cfg, byte idx, string ssid, string password)
        {
            Slots.RemoveAll(s => s.Ssid == ssid);
            if (ssid.Length == 0)
            {
                if (idx < Slots.Count)
                    Slots.RemoveAt(idx);
            }
            else
            {
                Slots.Insert(Math.Min(idx, Slots.Count), (ssid, password));
                if (Slots.Count > SlotCount)
                    Slots.RemoveAt(SlotCount);
            }

            Program.Log($"Wi-Fi CFG {cfg} slot {idx}: {(ssid.Length == 0 ? "deleted" : $"\"{ssid}\" saved")}; slots: {string.Join(", ", Slots.Select(s => s.Ssid))}");
        }

        void TaskPacket(Conn conn, bool final, BinaryReader r)
        {
            var msgCnt = r.ReadByte();
            r.ReadByte();
            var hash = r.ReadUInt32();
            if (msgCnt == 0)
                incoming = new TestRun(hash, r.ReadUInt64(), r.ReadUInt16(), r.ReadUInt16(), r.ReadUInt16(), r.ReadByte(), r.ReadByte());
            var words = new List<uint>();
            while (r.BaseStream.Length - r.BaseStream.Position >= 4)
                words.Add(r.ReadUInt32());
            if (incoming?.Hash == hash)
                incoming.Add(msgCnt, words);
            if (!final)
                return;

            TestClassStatus code;
            if (incoming?.Hash != hash)
                code = TestClassStatus.WS_ACK_TESTCLASS_ERROR_DATA;
            else if (!incoming.Complete)
                code = TestClassStatus.WS_ACK_TESTCLASS_ERROR_LENGTH;
            else if (!MotoHours)
                code = TestClassStatus.WS_ACK_TESTCLASS_ERROR_EXPIRED;
            else if (!conn.IsMaster)
                code = TestClassStatus.WS_ACK_TESTCLASS_ERROR_CONFLICT;
            else if (run != null && run.Running && run.Hash != hash)
                code = TestClassStatus.WS_ACK_TESTCLASS_ERROR_BUSY;
            else if (!timeSet)
                code = TestClassStatus.WS_ACK_TESTCLASS_ERROR_NO_TIME;
            else if ((long)incoming.End < Now)
                code = TestClassStatus.WS_ACK_TESTCLASS_ERROR_TIME;
            else
                code = TestClassStatus.WS_ACK_TESTCLASS_OK;

            // A resend of the task already running is acknowledged again without restarting it.
            if (code == TestClassStatus.WS_ACK_TESTCLASS_OK && run?.Hash != hash)
                run = incoming;
            Program.Log($"#{conn.Id} TestClass1 {hash}: {incoming?.Describe(Now) ?? "first packet missing"} -> {code}");
            incoming = null;
            Send(conn, DataId.TestClass1Ack, new TestClass1Ack { testHash = hash, testAck = code });
        }

        void TestStep(Conn conn, byte ofs, TestMode mode, uint hash, uint target)
        {
            var was = (stepState, stepNo);
            if (mode == TestMode.EndGame)
            {
                stepOn = false;
                stepState = TestStepState.End;
            }
            else if (!MotoHours)
                StepError(TestStepState.ErrorExpired, hash);
            else if (!Assigned)
                StepError(TestStepState.ErrorAssign, hash);
            else if (run != null && run.Running)
                StepError(TestStepState.ErrorOtherGameActive, run.Hash);
            else if (stepOn && hash != stepHash && stepState < TestStepState.Stop)
                StepError(TestStepState.ErrorBadHash, stepHash);
            else
            {
                if (!stepOn || stepState >= TestStepState.Stop)
                {
                    stepOn = true;
                    stepHash = hash;
                    stepStart = Now + StepCountdownMs;
                    matchTime = (ulong)stepStart;
                    stepState = TestStepState.WaitStartTime;
                }

                if (stepState != TestStepState.WaitStartTime)
                {
                    if (ofs != stepNo || stepTarget != target)
                        stepState = TestStepState.WaitUserInput;
                    if (mode == TestMode.Hint || ofs == HintStep)
                        stepState = TestStepState.HintShow;
                    else if (stepState == TestStepState.HintShow)
                        stepState = TestStepState.WaitUserInput;
                }

                stepNo = ofs;
                stepTarget = target;
                Match();
            }

            if (was != (stepState, stepNo))
                Program.Log($"#{conn.Id} TESTSTEP {mode} step {ofs} target {target}: {stepState}");
        }

        void StepError(TestStepState state, uint hash)
        {
            stepOn = true;
            stepState = state;
            stepHash = hash;
        }

        /// <summary>A step counts as answered once the beads show its target in the target's own digits.</summary>
        void Match()
        {
            if (stepOn && stepState == TestStepState.WaitUserInput && Shows(stepTarget))
            {
                stepState = TestStepState.CorrectAnswer;
                matchTime = (ulong)Now;
                Program.Log($"step {stepNo}: {Digits} is correct");
            }
        }

        public bool Shows(uint target) => Digits % (int)Math.Pow(10, target.ToString().Length) == target;

        public void Tick()
        {
            if (Off)
                return;
            if (stepOn && stepState == TestStepState.WaitStartTime && Now >= stepStart)
            {
                stepState = TestStepState.WaitUserInput;
                Match();
            }

            run?.Tick(this);
            if (run != null && run.Reported)
                run = null;
        }

        public void SetDigits(int value)
        {
            Digits = value;
            Match();
            run?.Tick(this);
        }

        public void Press()
        {
            // The status carries a 3-bit press count; the app reports each change but not a return to 0.
            buttons = buttons % 7 + 1;
        }

        /// <summary>A status under a data id that the app doesn't know (126).</summary>
        public void SendUnknownId()
        {
            foreach (var c in Conns)
                Send(c, (DataId)126, Status(false));
        }

        TestFlags Flags()
        {
            if (run != null && !run.Reported)
                return run.Flags(Now);
            if (stepOn)
                return stepState != TestStepState.WaitStartTime ? TestFlags.GM_STEP
                    : Now < stepStart - StepCountdownMs / 2 ? TestFlags.GM_STEP_START : TestFlags.GM_STEP_STARTING;
            return TestFlags.GM_WAIT;
        }

        EStatus Status(bool step)
        {
            return new EStatus
            {
                TestFlags = Flags(),
                Digits = Digits,
                WiFi_RSSI = Rssi,
                BatteryLevel = Battery,
                IncludeStepData = step,
                testHash = stepHash,
                step = stepNo,
                btnCount = buttons,
                state = stepState,
                matchTime = matchTime
            };
        }

        public void PowerOff()
        {
            Off = true;
            var conns = Conns.ToList();
            foreach (var c in conns)
                Send(c, DataId.Status, Status(false));
            // The sockets drop a moment after the last status, as the power fades: websocket-sharp loses a frame
            // that a close follows at once.
            _ = Task.Delay(300).ContinueWith(_ => conns.ForEach(c => c.Close()));

            Restart();
            Program.Log("powered off");
        }

        public void Reset()
        {
            Conns.ForEach(c => c.Close());
            Restart();
            Program.Log("restarted: assignment, clock and task are gone");
        }

        void Restart()
        {
            Free();
            timeSet = false;
            clockOffset = 0;
            run = null;
            incoming = null;
            stepOn = false;
            stepState = TestStepState.End;
        }

        public void Send<T>(Conn conn, DataId id, T msg) where T : AppMsgBase, IMsg, new()
        {
            var frame = new Msg<T>
            {
                AppMsg = msg,
                dataId = id,
                finalBit = true,
                assigned = Assigned,
                testClass = run != null && !run.Reported,
                isMaster = conn.IsMaster,
                timeRq = !timeSet,
                ntpTime = timeSet,
                motoHours = MotoHours,
                poweringOff = Off
            }.ToBytes();
            if (BadCrc)
            {
                BadCrc = false;
                frame[frame.Length - 1] ^= 0xFF;
                Program.Log($"#{conn.Id} {id} sent with a wrong CRC");
            }

            if (id != DataId.Status && id != DataId.StatusStep)
                Program.Log($"#{conn.Id} -> {id}");
            conn.Send(frame);
        }

        public string Describe()
        {
            return $"{Mac} fw {Fw}.{FwSub}, digits {Digits}, battery {Battery}%, rssi {Rssi}, {(Off ? "off" : "on")}, "
                + $"{(Assigned ? $"assigned to {Owner}{(OwnerHeld ? " (held by another app)" : "")}" : "unassigned")}, "
                + $"clock {(timeSet ? "set" : "not set")}, motohours {(MotoHours ? "ok" : "expired")}{(Busy ? ", busy" : "")}, "
                + $"flags {Flags()}, step game {(stepOn ? $"step {stepNo} target {stepTarget} {stepState}" : "off")}, "
                + $"task {run?.Describe(Now) ?? "none"}, sockets {string.Join(" ", Conns.Select(c => $"#{c.Id}{(c.IsMaster ? "(master)" : "")}"))}, "
                + $"Wi-Fi slots [{string.Join(", ", Slots.Select(s => s.Ssid))}]";
        }

        /// <summary>The app writes numbers as decimal digits in hex nibbles: 1234 travels as 0x1234.</summary>
        public static uint Bcd(uint value) => uint.TryParse(value.ToString("X"), out var n) ? n : 0;

        static string Text(BinaryReader r, int length) => Encoding.UTF8.GetString(r.ReadBytes(length)).Split('\0')[0];

        static uint Crc32(string text)
        {
            uint crc = 0xFFFFFFFF;
            foreach (var b in Encoding.UTF8.GetBytes(text))
            {
                crc ^= b;
                for (var i = 0; i < 8; i++)
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
            }

            return ~crc;
        }
    }
}
