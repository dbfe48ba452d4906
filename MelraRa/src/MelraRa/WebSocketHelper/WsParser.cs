/*
 * Turns received frames into typed response objects. Each entry point reads the data id through
 * TorleLixBaseResponse.GetDataId and builds the matching Msg<T> wrapper, or a bare
 * TorleLixBaseResponse for ids without a payload class. The result comes back cast to the
 * requested type or as null; the entry points differ in which exceptions they absorb and in taking
 * bytes or a hex string. GetTypeForDataId returns the same id-to-type mapping without parsing, and
 * AppMsgBase gives payload classes helpers for slicing bytes and converting between bytes, hex,
 * decimal and ASCII.
 */
using MelraRa.Utils;
using MelraRa.WebSocketHelper.Types;
using System;
using System.Linq;

namespace MelraRa.WebSocketHelper
{
    public static class WsParser
    {
        public static T Parse<T>(byte[] message) where T : TorleLixBaseResponse
        {
            // A structurally invalid frame is reported and dropped instead of being thrown to the caller.
            try
            {
                object tmp;
                return Parse<T>(message, out tmp);
            }
            catch (Exception ex) when (ex is IndexOutOfRangeException
                                      || ex is System.ArgumentOutOfRangeException
                                      || ex is System.ArgumentException
                                      || ex is System.IO.EndOfStreamException
                                      || ex is OverflowException)
            {
                MelraRa.Utils.AnomalySeverity.Expected("?", "malformed-frame",
                    $"{typeof(T).Name} structurally invalid ({ex.GetType().Name}, {message?.Length ?? 0}B) - dropped");
                return null;
            }
        }

        /// <summary>
        /// Unknown data ids fall back to a bare TorleLixBaseResponse, so asking for a specific T
        /// then gives null.
        /// </summary>
        private static T Parse<T>(byte[] message, out object temp) where T : TorleLixBaseResponse
        {
            // Every object is built by this switch and then cast, so asking for the wrong T gives
            // null rather than an exception; e.g. a Status frame requested as Msg<ReadSSID> yields
            // null.
            var dataId = TorleLixBaseResponse.GetDataId(message);
            switch (dataId)
            {
                case DataId.MyState:
                    temp = new Msg<MyState>(message);
                    break;
                case DataId.ReadSSID:
                    temp = new Msg<ReadSSID>(message);
                    break;
                case DataId.SetModeAck:
                    temp = new Msg<SetModeAck>(message);
                    break;
                case DataId.Status:
                // Status and StatusStep share one payload class.
                case DataId.StatusStep:
                    temp = new Msg<EStatus>(message);
                    break;
                case DataId.TestClass1Ack:
                    temp = new Msg<TestClass1Ack>(message);
                    break;
                case DataId.TestClass1Summary:
                    temp = new Msg<TestClass1Summary>(message);
                    break;
                case DataId.TestClass1Stats:
                    temp = new Msg<TestClass1Stats>(message);
                    break;
                // GeneratedSeq has no payload class and gets the same bare response as unknown
                // ids.
                case DataId.GeneratedSeq:
                    temp = new TorleLixBaseResponse(message); break;
                default:
                    temp = new TorleLixBaseResponse(message); break;
            }

            return temp as T;
        }

        /// <summary>
        /// Same dispatch as Parse&lt;T&gt;, but every exception is caught and only its message is
        /// logged; the cast to T is made here from the built object.
        /// </summary>
        public static T ParseDynamic<T>(byte[] message) where T : TorleLixBaseResponse
        {
            try
            {
                object tmp;
                var baseResponse = Parse<TorleLixBaseResponse>(message, out tmp);
                return tmp as T;
            }
            catch (Exception e)
            {
                global::Utils.DebugEx.Log(e.Message, "", false, null);
                return null;
            }
        }

        /// <summary>
        /// Accepts hex with or without hyphens and returns the built object untyped; e.g. "0A-1B"
        /// becomes "0A1B" and then the bytes 0x0A, 0x1B. Exceptions here are not caught.
        /// </summary>
        public static object Parse(string raw)
        {
            if (string.IsNullOrEmpty(raw)) return null;
            var message = StringToByteArray(raw.Replace("-", ""));
            if (message.Length == 0) return null;
            object temp;
            Parse<TorleLixBaseResponse>(message, out temp);
            return temp;
        }

        /// <summary>
        /// Takes digit pairs at even offsets, so it expects an even count of hex digits; with an
        /// odd count the last Substring call throws ArgumentOutOfRangeException.
        /// </summary>
        public static byte[] StringToByteArray(string hex)
        {
            return Enumerable.Range(0, hex.Length)
                .Where(x => x % 2 == 0)
                .Select(x => Convert.ToByte(hex.Substring(x, 2), 16))
                .ToArray();
        }

        /// <summary>
        /// Matches the switch in the private Parse case for case; ids without a case, GeneratedSeq
        /// included, map to TorleLixBaseResponse.
        /// </summary>
        public static Type GetTypeForDataId(DataId dataId)
        {
            var type = typeof(TorleLixBaseResponse);
            switch (dataId)
            {
                case DataId.ReadSSID:
                    type = typeof(Msg<ReadSSID>);
                    break;
                case DataId.SetModeAck:
                    type = typeof(Msg<SetModeAck>);
                    break;
                case DataId.TestClass1Ack:
                    type = typeof(Msg<TestClass1Ack>);
                    break;
                case DataId.TestClass1Summary:
                    type = typeof(Msg<TestClass1Summary>);
                    break;
                case DataId.TestClass1Stats:
                    type = typeof(Msg<TestClass1Stats>);
                    break;
                case DataId.MyState:
                    type = typeof(Msg<MyState>);
                    break;
                case DataId.Status:
                case DataId.StatusStep:
                    type = typeof(Msg<EStatus>);
                    break;
            }

            return type;
        }
    }
}

namespace MelraRa.WebSocketHelper.Types
{
#region Classes

    public class AppMsgBase
    {
        public virtual void Init(byte[] message)
        {
        }

        protected byte[] GetBytesForParse(byte[] message)
        {
            // Drops the first two bytes of the frame, so payload offsets count from zero after
            // them.
            return message.Skip(2).ToArray();
        }

        /// <summary>
        /// Appends one zero byte so a three-byte value fills the four bytes the 32-bit conversion
        /// reads.
        /// </summary>
        protected uint GetBit24(byte[] bytes, bool isLittleEndian)
        {
            var temp = bytes.ToList();
            temp.Add(0);
            bytes = temp.ToArray();
            return BitConverterEx.ToUInt32(bytes, isLittleEndian);
        }

        protected string GetASCIIString(byte[] bytes)
        {
            return System.Text.Encoding.ASCII.GetString(bytes);
        }

        protected string GetHexFromBytes(byte[] bytes)
        {
            return BitConverter.ToString(bytes).Replace("-", string.Empty);
        }

        protected byte[] GetBytesFromHex(string hex)
        {
            // Hyphens and colons are stripped, so "0A:1B" and "0A-1B" both give 0x0A, 0x1B.
            hex = hex.Replace("-", string.Empty).Replace(":", string.Empty);
            var numberChars = hex.Length;
            var bytes = new byte[numberChars / 2];
            for (var i = 0; i < numberChars; i += 2)
                bytes[i / 2] = Convert.ToByte(hex.Substring(i, 2), 16);
            return bytes;
        }

        protected int GetIntFromBytes(byte[] bytes)
        {
            // The bytes are written as hex digits and that text is parsed as decimal: 0x12, 0x34
            // gives "1234" and then 1234. A byte with a digit above 9, such as 0x1A, makes
            // Int32.Parse throw FormatException.
            return Int32.Parse(GetHexFromBytes(bytes));
        }

        protected byte[] GetBytesFromInt(int value, int byteCount)
        {
            // Inverse of GetIntFromBytes: the decimal digits, left-padded with zeros to two per
            // byte, are read back as hex pairs. 1234 with byteCount 2 gives 0x12, 0x34, while
            // 12345 with byteCount 2 throws.
            var hexValueStr = value.ToString(System.Globalization.CultureInfo.InvariantCulture);
            if (hexValueStr.Length > byteCount * 2)
                throw new ArgumentOutOfRangeException(nameof(value), "Value exceeds the maximum allowed for the specified byte count.");

            var paddedHexValue = hexValueStr.PadLeft(byteCount * 2, '0');
            return GetBytesFromHex(paddedHexValue);
        }
    }

    internal class ColorsLed
    {
        public const byte OFF = 0x00;
        public const byte RED = 0x01;
        public const byte GREEN = 0x02;
        public const byte YELLOW = 0x03;
        public const byte BLUE = 0x04;
        public const byte VIOLET = 0x05;
        public const byte CYAN = 0x06;
        public const byte WHITE = 0x07;
        public const byte ORANGE = 0x0A;
        public const byte ORANGE_L = 0x0B;
        public const byte YELLOW_LL = 0x0C;
        public const byte WHITE_LL = 0x0E;
    }
#endregion
}
