/*
 * Builds byte frames for a device protocol and queues them for sending. Most RequestData methods
 * fill a BufferPut with the little-endian 0x8001 set-mode word, a protocol byte, a command byte
 * and a payload. Each of those methods appends a big-endian CRC16 as its last write.
 * RequestBuilder wraps these buffers, or plain strings, in TorleLixRequest objects. It attaches
 * callbacks to the most recently added request and hands the whole batch to
 * RequestHelper.SendAndWaitRequest. SendAsync turns that callback flow into an awaitable result by
 * polling a flag on each Update frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelraRa.Utils;
using JetBrains.Annotations;
using Newtonsoft.Json;
using UnityEngine;
using Utils;

namespace MelraRa.WebSocketHelper
{
    /// <summary>
    /// One queued message, holding either raw bytes or a string. The builder fills its routing and
    /// logging fields, and the sending side fills the response, raw response and timing fields.
    /// </summary>
    public class TorleLixRequest
    {
        public readonly byte[] rawData;
        internal readonly bool isRaw;
        public readonly Types.DataId responseId;
        public string data;
        public Types.TorleLixBaseResponse response;
        public Action<TorleLixRequest, bool> callback;
        public string tag;
        public TorleLix torlelix;
        public int? code;
        public string DebugData;
        public string urlHost;
        internal float sendTime;
        internal string rawResponse;
        internal float requestTime;
        internal bool forceLog;
        internal float timeout = 1f;
        /// <summary>
        /// The field is volatile, so reads and writes of the flag are not cached across threads.
        /// </summary>
        private volatile bool _sentToWire;
        internal bool SentToWire
        {
            get => _sentToWire;
            // This is a one-way latch. Assigning true sets the flag and assigning false is
            // ignored, so once a request is marked as sent it stays marked.
            set
            {
                if (value) _sentToWire = true;
            }
        }
        internal Action<bool> transportAcceptHook;
        /// <summary>
        /// The byte-payload form marks the request as raw and takes its own timeout. The string
        /// form below leaves isRaw false, rawData null and timeout at its default of 1.
        /// </summary>
        public TorleLixRequest(byte[] rawData, Types.DataId responseId = Types.DataId.None, float timeout = 1f)
        {
            this.rawData = rawData;
            isRaw = true;
            this.responseId = responseId;
            this.timeout = timeout;
        }

        public TorleLixRequest(string data, Types.DataId responseId = Types.DataId.None)
        {
            this.data = data;
            this.responseId = responseId;
        }
    }

    /// <summary>
    /// Fluent collector. Add and AddRange append requests, while OnComplete and OnTransportAccept
    /// only decorate the request appended last. Send then hands the whole list over in one call.
    /// </summary>
    public class RequestBuilder
    {
        public List<TorleLixRequest> requests;
        public string tag;
        public TorleLix torlelix;

        /// <summary>
        /// Awaitable wrapper over Send. It installs a callback on the last request that records
        /// success, sends, then checks the done flag every Update until the flag flips or the token
        /// cancels. Because OnComplete replaces the last request's callback, any callback set
        /// earlier on that request is replaced. The builder must already hold at least one request.
        /// </summary>
        internal async Cysharp.Threading.Tasks.UniTask<bool> SendAsync(TorleLix soroban,
            System.Threading.CancellationToken cancellationToken)
        {
            var done = false;
            var result = false;
            // Set up completion before sending so a dropped message cannot be missed.
            OnComplete((req, success) =>
            {
                done = true;
                result = success;
            });
            Send(soroban);
            // SuppressCancellationThrow turns cancellation into a true return value instead of an
            // exception. So canceled is true only when the token fired before done was set, and
            // the method then returns false.
            var canceled = await Cysharp.Threading.Tasks.UniTask.WaitUntil(
                () => done,
                Cysharp.Threading.Tasks.PlayerLoopTiming.Update,
                cancellationToken).SuppressCancellationThrow();
            if (canceled)
            {
                global::Utils.DebugEx.LogWarning("RequestBuilder.SendAsync was canceled.");
                return false;
            }
            return result;
        }

        public static RequestBuilder Create(string tag)
        {
            return new RequestBuilder { tag = tag };
        }

        /// <summary>
        /// One-shot helper that builds a single-request builder and sends it at once. No completion
        /// callback can be attached on this path.
        /// </summary>
        public static void CreateAndSend(string tag, RequestHelper helper, BufferPut buf,
            Types.DataId responseId = Types.DataId.None, float timeout = 1f)
        {
            Create(tag).Add(buf, responseId, timeout).Send(helper);
        }

        /// <summary>
        /// The tag serves both as the builder tag and as the single request's tag, and responseId
        /// stays None.
        /// </summary>
        public static void CreateAndSendString(string tag, RequestHelper helper, string data, bool forceLog = false)
        {
            Create(tag).Add(tag, data, forceLog: forceLog).Send(helper);
        }

        /// <summary>
        /// Copies the buffer's tag, code and a text dump of its contents onto the request so the
        /// sending side can log them. The request list is created on first use.
        /// </summary>
        public RequestBuilder Add(BufferPut buf,
            Types.DataId responseId = Types.DataId.None,
            float timeout = 1f, bool forceLog = false)
        {
            requests ??= new List<TorleLixRequest>();
            requests.Add(new TorleLixRequest(buf.GetBytes(), responseId, timeout)
            {
                tag = buf.tag, code = buf.code, DebugData = buf.GetDebugDataAsText(), forceLog = forceLog
            });
            return this;
        }

        public RequestBuilder Add(string tag, string data, Types.DataId responseId = Types.DataId.None,
            bool forceLog = false)
        {
            requests ??= new List<TorleLixRequest>();
            requests.Add(new TorleLixRequest(data, responseId) { tag = tag, DebugData = data, forceLog = forceLog });
            return this;
        }

        /// <summary>
        /// Acts on requests.Last(). If nothing has been added yet, Last throws on the null or empty
        /// list, so Add must come first.
        /// </summary>
        public RequestBuilder OnComplete(Action<TorleLixRequest, bool> onComplete)
        {
            requests.Last().callback = onComplete;
            return this;
        }

        /// <summary>
        /// Registers a transport accept hook on the last added request.
        /// </summary>
        public RequestBuilder OnTransportAccept(Action<bool> hook)
        {
            // Like OnComplete, this needs at least one request already added.
            requests.Last().transportAcceptHook = hook;
            return this;
        }

        /// <summary>
        /// Routes through the TorleLix's requestHelper, the same path SendAsync uses.
        /// </summary>
        internal void Send(TorleLix torlelix)
        {
            Send(torlelix.requestHelper);
        }

        /// <summary>
        /// Send and SendAsFirst differ only in the boolean passed to SendAndWaitRequest: true here,
        /// false there. Both return the builder for chaining.
        /// </summary>
        public RequestBuilder Send(RequestHelper helper)
        {
            helper.SendAndWaitRequest(this, true);
            return this;
        }

        public RequestBuilder SendAsFirst(RequestHelper helper)
        {
            helper.SendAndWaitRequest(this, false);
            return this;
        }

        /// <summary>
        /// Every buffer gets the same responseId, timeout and forceLog. An empty list adds nothing
        /// and leaves requests as it was, which may still be null.
        /// </summary>
        public RequestBuilder AddRange(List<BufferPut> data, Types.DataId responseId,
            float timeout = 1f, bool forceLog = false)
        {
            foreach (var b in data)
            {
                Add(b, responseId, timeout, forceLog);
            }

            return this;
        }
    }

    public static class RequestData
    {
        /// <summary>
        /// Used in place of a TorleLix protocol byte when EACommandData or AssignData receives a
        /// null torlelix.
        /// </summary>
        internal static byte DefaultProtocolID { get; set; } = 7;
        private static int wrongReq;


        /// <summary>
        /// This is the only builder here that appends no CRC; it writes just the "ES0" string
        /// through Put.
        /// </summary>
        public static BufferPut BluetoothHandshake()
        {
            var buf = new BufferPut("BluetoothHandshake", 0);
            buf.Put("ES0", 0, "");
            return buf;
        }

        private static uint ServerToken => ClassSessionToken.Value;

        /// <summary>
        /// Copies each byte unchanged and then appends the CRC16, so the result is the input
        /// followed by two checksum bytes. A null array throws before any buffer is made.
        /// </summary>
        public static BufferPut BytesData(byte[] data)
        {
            if (data == null) throw new ArgumentNullException(nameof(data));

            var buf = new BufferPut("BufferPut", 0);

            foreach (var d in data)
                buf.WriteUInt8(d);

            buf.WriteCRC16BE();
            return buf;
        }

        public static BufferPut EACommandData([CanBeNull] TorleLix torlelix,
            WsCommands command = WsCommands.SERVER_COMMAND_STATUS_REQUEST)
        {
            // The command value serves three roles: its name becomes the buffer tag, its numeric
            // value becomes the BufferPut code, and that value is also written as the command byte
            // after the protocol id.
            var buf = new BufferPut($"{command}", (byte)command);
            buf.WriteUInt16LE(0x8001, "WS_MSG_SETMODE");
            buf.WriteUInt8(torlelix?.ProtocolID ?? DefaultProtocolID, "ProtocolID");
            buf.WriteUInt8((byte)command, $"Command = {command}");
            buf.WriteCRC16BE(); /* Calculate crc and Add checksum to checkbuf */

            return buf;
        }

        //WS_MSG_CONNECT_SEA:0x98
        public static BufferPut ColorsSEAData(TorleLix torlelix, ColorsEA colorsEA = null)
        {
            // Zero fields fall back to per-slot defaults. LP1 and LP2 fall back to zero, so they
            // go out as given, while a zero LN1, LN2 or LB1 becomes 7 and a zero LB2 becomes 10. A
            // null colorsEA is replaced by a new ColorsEA whose values go through the same
            // fallbacks.
            colorsEA ??= new ColorsEA();

            var buf = new BufferPut("WS_MSG_CONNECT_SEA", 0);
            buf.WriteUInt16LE(0x8001, "WS_MSG_SETMODE");
            buf.WriteUInt8(torlelix.ProtocolID); // Protocol ID -> Set mode
            buf.WriteUInt8(0x98);
            buf.WriteUInt8(colorsEA.LP1 != 0 ? colorsEA.LP1 : (byte)0); // color LP1
            buf.WriteUInt8(colorsEA.LP2 != 0 ? colorsEA.LP2 : (byte)0);
            buf.WriteUInt8(colorsEA.LN1 != 0 ? colorsEA.LN1 : (byte)7);
            buf.WriteUInt8(colorsEA.LN2 != 0 ? colorsEA.LN2 : (byte)7);
            buf.WriteUInt8(colorsEA.LB1 != 0 ? colorsEA.LB1 : (byte)7);
            buf.WriteUInt8(colorsEA.LB2 != 0 ? colorsEA.LB2 : (byte)10);
            buf.WriteCRC16BE(); /* Calculate crc and Add checksum to checkbuf */
            return buf;
        }

        //WS_MSG_CONNECT_SEA:0x99
        public static BufferPut ColorsSEACheckData(TorleLix torlelix, ColorsEA colorsEA,
            byte lb2Color = 10,
            byte lDColor = 2)
        {
            // Unlike ColorsSEAData, LN1 and LN2 fall back to 0 here. The caller chooses the
            // fallbacks for LB2 and LD, and a hex digits field follows the seven color bytes.
            var buf = new BufferPut("WS_MSG_CONNECT_SEA_CHECK_MODE", 0);
            buf.WriteUInt16LE(0x8001, "WS_MSG_SETMODE");
            buf.WriteUInt8(torlelix.ProtocolID); // Protocol ID -> Set mode
            buf.WriteUInt8(0x99);
            buf.WriteUInt8(colorsEA.LP1 != 0 ? colorsEA.LP1 : (byte)0); // color LP1
            buf.WriteUInt8(colorsEA.LP2 != 0 ? colorsEA.LP2 : (byte)0);
            buf.WriteUInt8(colorsEA.LN1 != 0 ? colorsEA.LN1 : (byte)0);
            buf.WriteUInt8(colorsEA.LN2 != 0 ? colorsEA.LN2 : (byte)0);
            buf.WriteUInt8(colorsEA.LB1 != 0 ? colorsEA.LB1 : (byte)7);
            buf.WriteUInt8(colorsEA.LB2 != 0 ? colorsEA.LB2 : lb2Color);
            buf.WriteUInt8(colorsEA.LD != 0 ? colorsEA.LD : lDColor);
            // The text of digits is read as hexadecimal; Convert.ToUInt32 with base 16 accepts the
            // 0x prefix. So "1234" is sent as 0x1234 (4660), written little-endian as 34 12 00 00.
            // Non-hex text throws FormatException, and more than eight hex digits throw
            // OverflowException.
            buf.WriteUInt32LE(Convert.ToUInt32("0x" + colorsEA.digits, 16), "digits", colorsEA.digits);
            buf.WriteCRC16BE(); /* Calculate crc and Add checksum to checkbuf */
            return buf;
        }

        //WS_MSG_CONNECT_SEA:0x91
        public static BufferPut ColorsMEAData(TorleLix torlelix, ColorsEA colorsEA)
        {
            // Same layout as ColorsSEAData, except LB2 falls back to 0 and a hex digits field
            // follows the six color bytes.
            var buf = new BufferPut("WS_MSG_CONNECT_SEA", 0);
            buf.WriteUInt16LE(0x8001, "WS_MSG_SETMODE");
            buf.WriteUInt8(torlelix.ProtocolID); // Protocol ID -> Set mode
            buf.WriteUInt8(0x91);
            buf.WriteUInt8(colorsEA.LP1 != 0 ? colorsEA.LP1 : (byte)0); // color LP1
            buf.WriteUInt8(colorsEA.LP2 != 0 ? colorsEA.LP2 : (byte)0);
            buf.WriteUInt8(colorsEA.LN1 != 0 ? colorsEA.LN1 : (byte)7);
            buf.WriteUInt8(colorsEA.LN2 != 0 ? colorsEA.LN2 : (byte)7);
            buf.WriteUInt8(colorsEA.LB1 != 0 ? colorsEA.LB1 : (byte)7);
            buf.WriteUInt8(colorsEA.LB2 != 0 ? colorsEA.LB2 : (byte)0);
            buf.WriteUInt32LE(Convert.ToUInt32("0x" + colorsEA.digits, 16), "digits", colorsEA.digits);
            buf.WriteCRC16BE(); /* Calculate crc and Add checksum to checkbuf */
            return buf;
        }

        public static BufferPut OffMEA(TorleLix torlelix)
        {
            var buf = new BufferPut("SeaOff", 0);
            buf.WriteUInt16LE(0x8001, "WS_MSG_SETMODE");
            buf.WriteUInt8(torlelix.ProtocolID); // Protocol ID -> Set mode
            buf.WriteUInt8(0x9F);
            buf.WriteCRC16BE(); /* Calculate crc and Add checksum to checkbuf */
            return buf;
        }

        /// <summary>
        /// Sends fixed color bytes after the 0x93 command, followed by a digits field.
        /// </summary>
        public static BufferPut BackInputModeMEA(TorleLix torlelix, int digits)
        {
            var buf = new BufferPut("SeaOff", 0);
            buf.WriteUInt16LE(0x8001, "WS_MSG_SETMODE");
            buf.WriteUInt8(torlelix.ProtocolID); // Protocol ID -> Set mode
            buf.WriteUInt8(0x93);
            buf.WriteUInt8(0);
            buf.WriteUInt8(0);
            buf.WriteUInt8(7);
            buf.WriteUInt8(7);
            buf.WriteUInt8(7);
            buf.WriteUInt8(10);
            buf.WriteUInt8(0);
            // The int's decimal text is parsed as hex, so digits 250 is sent as 0x250 (592). A
            // negative value produces text that Convert rejects with FormatException.
            buf.WriteUInt32LE(Convert.ToUInt32("0x" + digits, 16), "digits", digits);
            buf.WriteCRC16BE(); /* Calculate crc and Add checksum to checkbuf */
            return buf;
        }

        [SetupWiFi]
        public static BufferPut WIFIStartData(TorleLix torlelix,
            WsCommands command = WsCommands.SERVER_COMMAND_STATUS_REQUEST)
        {
            // The command only shapes the tag and the BufferPut code. The frame itself is the
            // set-mode word, two zero bytes and the CRC.
            var buf = new BufferPut($"{command}", (byte)command);
            buf.WriteUInt16LE(0x8001, "WS_MSG_SETMODE");
            buf.WriteUInt8(0x00);
            buf.WriteUInt8(0x00);
            buf.WriteCRC16BE(); /* Calculate crc and Add checksum to checkbuf */

            return buf;
        }

        //In method RecordWiFiData(WS_SSID ssid, String password):
        [SetupWiFi]
        public static BufferPut RecordWiFiData(string ssid, string password)
        {
            // The tag shows the SSID but uses asterisks in place of the password. The 0x8015 word
            // replaces the set-mode word used elsewhere.
            var buf = new BufferPut($"RecordWiFiData, {ssid}, ***", 0);
            buf.WriteUInt16LE(0x8015, "WS_MSG_CFG"); //Type, case WS_MSG_CFG == 0x8015
            buf.WriteUInt8(0x00, "SSID cfg");
            buf.WriteUInt8(0x00, "SSID idx");
            buf.Put(ssid, 33, "SSID");
            buf.Put(password, 65, "Password");
            buf.WriteCRC16BE(); /* Calculate crc and Add checksum to checkbuf */

            return buf;
        }

        //In method SendModeAfterSSid(WS_SSID ssid, uint8_t ssididx, uint8_t mode, uint16_t timeout)
        [SetupWiFi]
        public static BufferPut ModeAfterSSidData(byte ssidIdx = 0)
        {
            var buf = new BufferPut("SendModeAfterSSid", 0);
            buf.WriteUInt16LE(0x8001, "WS_MSG_SETMODE");
            buf.WriteUInt8(0);
            buf.WriteUInt8(0x08);
            buf.WriteUInt8(ssidIdx, nameof(ssidIdx));
            buf.WriteCRC16BE();
            return buf;
        }

        //In method SendSuccessWifi(WS_SSID ssid, uint8_t ssididx)
        [SetupWiFi]
        public static BufferPut SuccessWifiData(TorleLix torlelix)
        {
            var buf = new BufferPut("SendSuccessWifi", 0);
            buf.WriteUInt16LE(0x8001, "WS_MSG_SETMODE");
            buf.WriteUInt8(0x00);
            buf.WriteUInt8(0x04);
            buf.WriteUInt8(0xf1);
            buf.WriteCRC16BE(); /* Calculate crc and Add checksum to checkbuf */
            return buf;
        }

        //In method SendTime(uint64 time)
        public static BufferPut TimeData()
        {
            var tim = ESUtils.GetNowUnixTime();
            // tim is rendered as milliseconds after the Unix epoch only for the tag's time label.
            // The frame carries tim as a raw 64-bit little-endian value after the 0x8011 word.
            var buf = new BufferPut($"SendTime: {new DateTime(1970, 1, 1).AddMilliseconds(tim):T}", 0);
            buf.WriteUInt16LE(0x8011, "");
            buf.WriteUInt64LE(tim, "");
            buf.WriteCRC16BE(); /* Calculate crc and Add checksum to checkbuf */
            return buf;
        }

        //In method AssignSendData(uint16_t timeout)
        public static BufferPut AssignData(
            [CanBeNull] TorleLix torlelix,
            uint digitsOnEA = (uint)0x00FFFFFF //on MelraRa
        )
        {
            // The BufferPut code 16 equals the 0x10 mode byte written below. The protocol byte
            // falls back to DefaultProtocolID when torlelix is null. Then the session token and
            // digitsOnEA follow as 32-bit little-endian values; the default digitsOnEA,
            // 0x00FFFFFF, has its low three bytes set.
            var buf = new BufferPut("Assign", 16);
            buf.WriteUInt16LE(0x8001, "WS_MSG_SETMODE");
            buf.WriteUInt8(torlelix?.ProtocolID ?? DefaultProtocolID, "ProtocolID", null);
            buf.WriteUInt8(0x10); // set "Assign" mode
            // ServerToken reads ClassSessionToken.Value on each call, so the frame carries
            // whatever value is current at build time.
            buf.WriteUInt32LE(ServerToken, "ServerToken");
            buf.WriteUInt32LE(digitsOnEA); // 4 байта, на тактильном экране показывает сумму наращиваний всех приемников
            buf.WriteCRC16BE(); /* Calculate crc and Add checksum to checkbuf */
            return buf;
        }

        //In method SendSeaOff
        public static BufferPut SeaOffData(TorleLix torlelix)
        {
            // Produces the same bytes as OffMEA: the set-mode word, protocol id, 0x9F and the CRC.
            var buf = new BufferPut("SeaOff", 0);
            buf.WriteUInt16LE(0x8001, "WS_MSG_SETMODE");
            buf.WriteUInt8(torlelix.ProtocolID); // Protocol ID -> Set mode
            buf.WriteUInt8(0x9F);
            buf.WriteCRC16BE(); /* Calculate crc and Add checksum to checkbuf */
            return buf;
        }

        /// <summary>
        /// Splits a test sequence into chunks of up to 20 packed entries, each its own
        /// CRC-terminated frame tagged with its start index. The first frame carries the full
        /// header: hash, start time, timeouts and sequence length. Later frames carry only the hash
        /// and their slice. An empty sequence yields an empty list.
        /// </summary>
        public static List<BufferPut> TestClass1Data(TestTaskOptions testTaskOptions)
        {
            global::Utils.DebugEx.Log(
                $"{StringEx.AddColorTag("SendTestClass1", Colors.BlueViolet)}: {testTaskOptions.startTime - ESUtils.GetNowUnixTime()}"
                +"\n" + JsonConvert.SerializeObject(testTaskOptions, Formatting.Indented));

            var lst = new List<BufferPut>();
            var testHash = testTaskOptions.testHash;
            var tgtLength = testTaskOptions.sequence.Length;
            var timeoutsMultipliers = testTaskOptions.timeoutsMultipliers ?? Array.Empty<int>();

            // Each entry packs into one uint. Bit 31 is always set, bits from 24 up hold the
            // multiplier minus one, and the low bits hold the sequence item parsed as hex. For
            // example, multiplier 3 and item "1A2B" give 0x80000000 | 0x02000000 | 0x1A2B =
            // 0x82001A2B. A missing or zero multiplier falls back to 1, which packs as 0, and a
            // hex value wider than 24 bits overlaps the timeout bits.
            var packed = new uint[tgtLength];
            var number_shifted = 1 << 31;
            var interval_shifted = 1;
            for (var i = 0; i < tgtLength; i++)
            {
                var timeOut = ((timeoutsMultipliers.Length > i && timeoutsMultipliers.Length != 0 &&
                                timeoutsMultipliers[i] != 0
                    ? timeoutsMultipliers[i]
                    : interval_shifted) - 1) << 24;
                var number = Convert.ToInt32("0x" + testTaskOptions.sequence[i], 16);
                packed[i] = (uint)(number_shifted | timeOut | number);
            }


            var countSendStart = 0;
            var asyncMatch = !DevConfig.IsTestMode;
            // interval is both the chunk size and the msgStep byte. asyncMatchT and asyncShowT are
            // 20 and 10 only when inString is set; otherwise both are 0.
            byte interval = 20;
            byte asyncMatchT = testTaskOptions.inString ? (byte)20 : (byte)0;
            byte asyncShowT = testTaskOptions.inString ? (byte)10 : (byte)0;
            while (countSendStart < tgtLength)
            {
                // endPackage is true when this chunk reaches the end of the sequence. In the first
                // branch it is always false, so those frames write flag 0; in the else branch it
                // is always true, so they write 128. With 45 entries, chunks start at 0, 20 and
                // 40, and only the chunk at 40 takes the else branch, with flag 128 and offset 5.
                var endPackage = countSendStart + interval >= tgtLength;
                int res;
                BufferPut bufPut;
                if (countSendStart + interval < tgtLength)
                {
                    var tmpArr = ArrayEx.Slice(packed, countSendStart, countSendStart + interval);
                    if (countSendStart == 0)
                    {
                        // Opening frame of a multi-chunk sequence. WriteUInt16LE(129) emits 0x81
                        // then 0x00, the same two leading bytes that continuation frames write as
                        // 129 followed by flag 0.
                        bufPut = new BufferPut($"SendTestClass1_{countSendStart}", 129);
                        bufPut.WriteUInt16LE(129);
                        // msgCnt is the start index cast to byte, so start indexes above 255 wrap;
                        // for example, start 260 is sent as 4.
                        bufPut.WriteUInt8((byte)countSendStart, "msgCnt");
                        bufPut.WriteUInt8(interval, "msgStep");
                        bufPut.WriteUInt32LE(testHash, "testHash");
                        bufPut.WriteUInt64LE(testTaskOptions.startTime, "startTime");
                        bufPut.WriteUInt16LE(testTaskOptions.timeoutHint, "timeoutHint");
                        bufPut.WriteUInt16LE(testTaskOptions.timeoutCheck, "timeoutCheck");
                        bufPut.WriteUInt16LE((ushort)tgtLength, "sequenceLength");
                        bufPut.WriteUInt8(asyncMatchT, "asyncMatchT");
                        bufPut.WriteUInt8(asyncShowT, "asyncShowT");
                        bufPut.WriteUInt8Array(tmpArr, "tmpArr");
                        res = 1;
                    }
                    else
                    {
                        bufPut = new BufferPut($"SendTestClass1_{countSendStart}", 129);
                        bufPut.WriteUInt8(129);
                        bufPut.WriteUInt8((byte)(endPackage ? 128 : 0));
                        bufPut.WriteUInt8((byte)countSendStart, "msgCnt");
                        bufPut.WriteUInt8(interval, "msgStep");
                        bufPut.WriteUInt32LE(testHash, "testHash");
                        bufPut.WriteUInt8Array(tmpArr, "tmpArr");
                        res = 1;
                    }
                }
                else
                {
                    var tmpArr = ArrayEx.Slice(packed, countSendStart);
                    if (countSendStart == 0)
                    {
                        // Single-frame case for 20 entries or fewer. The flag is 128 at once,
                        // offset holds the full length, and two zero bytes sit where the
                        // multi-chunk header carries asyncMatchT and asyncShowT.
                        bufPut = new BufferPut($"SendTestClass1_{countSendStart}", 129);
                        bufPut.WriteUInt8(129);
                        bufPut.WriteUInt8(128);
                        bufPut.WriteUInt8((byte)countSendStart, "msgCnt");
                        bufPut.WriteUInt8((byte)tgtLength, "offset");
                        bufPut.WriteUInt32LE(testHash, "testHash");
                        bufPut.WriteUInt64LE(testTaskOptions.startTime, "startTime");
                        bufPut.WriteUInt16LE(testTaskOptions.timeoutHint, "timeoutHint");
                        bufPut.WriteUInt16LE(testTaskOptions.timeoutCheck, "timeoutCheck");
                        bufPut.WriteUInt16LE((ushort)tgtLength, "sequenceLength");
                        bufPut.WriteUInt8(0, "");
                        bufPut.WriteUInt8(0, "");
                        bufPut.WriteUInt8Array(tmpArr, "tmpArr");
                        res = 1;
                    }
                    else
                    {
                        bufPut = new BufferPut($"SendTestClass1_{countSendStart}", 129);
                        bufPut.WriteUInt8(129);
                        bufPut.WriteUInt8((byte)(endPackage ? 128 : 0));
                        bufPut.WriteUInt8((byte)countSendStart, "msgCnt");
                        // In the last chunk of a multi-frame sequence, offset is the count of
                        // remaining entries, not a position.
                        bufPut.WriteUInt8((byte)(tgtLength - countSendStart), "offset");
                        bufPut.WriteUInt32LE(testHash, "testHash");
                        bufPut.WriteUInt8Array(tmpArr, "tmpArr");
                        res = 1;
                    }
                }

                // Every branch sets res to 1, so each chunk is checksummed and added.
                if (res == 1)
                {
                    bufPut.WriteCRC16BE(); /* Calculate crc and Add checksum to checkbuf */
                    lst.Add(bufPut);
                }

                // Stepping by interval past tgtLength ends the loop after the final, shorter
                // chunk.
                countSendStart += interval;
            }

            return lst;
        }

        public static BufferPut TestStepData(byte testOfs, TestMode testMode, uint testHash, uint tgtNumber,
            ushort timeOutMatch)
        {
            // The code 0x87 equals the low byte of the 0x8087 message word. tgtNumber's decimal
            // text is read as hex, so 1234 is sent as 0x1234 (4660), and the original number is
            // passed alongside as the debug value.
            var buf = new BufferPut("TestStep", 0x87);
            buf.WriteUInt16LE(0x8087, "MSG_TESTSTEP");
            buf.WriteUInt8(testOfs, "testOfs");
            buf.WriteUInt8((byte)testMode, "testMode", testMode.ToString());
            buf.WriteUInt32LE(testHash, "testHash");
            buf.WriteUInt32LE(Convert.ToUInt32("0x" + tgtNumber, 16), "tgtNumber", tgtNumber);
            buf.WriteUInt16LE(timeOutMatch, "timeOutMatch");
            buf.WriteCRC16BE();
            return buf;
        }
    }
}
