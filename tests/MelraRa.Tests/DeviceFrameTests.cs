using System.IO;
using MelraRa.WebSocketHelper;
using MelraRa.WebSocketHelper.Types;
using MiniBinaryParser;
using Xunit;

namespace MelraRa.Tests
{
    public class DeviceFrameTests
    {
        private static byte[] Frame()
        {
            var buf = new BufferPut("test");
            buf.WriteUInt8(0x10);
            buf.WriteUInt8(0x01);
            buf.WriteUInt32LE(0xA1B2C3D4);
            buf.WriteUInt16BE(0x1234);
            buf.WriteCRC16BE();
            return buf.GetBytes();
        }

        [Fact]
        public void FrameWithItsCrcChecksToZeroAndABrokenOneDoesNot()
        {
            var frame = Frame();
            Assert.Equal(0, Crc16.ComputeChecksum(frame));

            frame[3] ^= 0x40;
            Assert.NotEqual(0, Crc16.ComputeChecksum(frame));
        }

        [Fact]
        public void ParseReadsFieldsInTheGivenByteOrder()
        {
            uint little = 0, big = 0;
            ushort word = 0;
            var frame = Frame();

            frame.Parse(Endian.Little, From.Bytes(2, _ => { }), From.UInt32(v => little = v));
            frame.Parse(Endian.Big, From.Bytes(2, _ => { }), From.UInt32(v => big = v), From.UInt16(v => word = v));

            Assert.Equal(0xA1B2C3D4u, little);
            Assert.Equal(0xD4C3B2A1u, big);
            Assert.Equal(0x1234, word);
        }

        [Fact]
        public void ShortFrameThrowsEndOfStream()
        {
            var frame = new byte[] { 1, 2, 3 };
            Assert.Throws<EndOfStreamException>(() => frame.Parse(Endian.Little, From.UInt32(_ => { })));
        }

        [Fact]
        public void MyStateWrittenByToBytesIsReadBackByWsParser()
        {
            var frame = new Msg<MyState>
            {
                dataId = DataId.MyState,
                finalBit = true,
                assigned = true,
                timeRq = true,
                poweringOff = true,
                AppMsg = new MyState { ProtocolID = 7, FirmwareVersion = 3, FirmwareSubVersion = 120, WiFi_RSSI = -55, BatteryLevel = 90, MAC = "AA-BB-CC-DD-EE-01", digits = 123456 }
            }.ToBytes();

            Assert.Equal(0, Crc16.ComputeChecksum(frame));
            var msg = WsParser.Parse<Msg<MyState>>(frame);
            Assert.Equal((true, true, false, true, true), (msg.finalBit, msg.assigned, msg.isMaster, msg.timeRq, msg.poweringOff));
            Assert.Equal((7, 3, 120, -55, 90), (msg.AppMsg.ProtocolID, msg.AppMsg.FirmwareVersion, msg.AppMsg.FirmwareSubVersion, (int)msg.AppMsg.WiFi_RSSI, msg.AppMsg.BatteryLevel));
            Assert.Equal("AA-BB-CC-DD-EE-01", msg.AppMsg.MAC);
            Assert.Equal(123456u, msg.AppMsg.digits);
            Assert.Null(WsParser.Parse<Msg<EStatus>>(frame));
        }

        [Fact]
        public void StepStatusWrittenByToBytesIsReadBackByWsParser()
        {
            AppSettings.ES_3_114_OR_NEWER = true;
            var frame = new Msg<EStatus>
            {
                dataId = DataId.StatusStep,
                isMaster = true,
                AppMsg = new EStatus
                {
                    TestFlags = TestFlags.GM_STEP, Digits = 4321, WiFi_RSSI = -60, BatteryLevel = 15, IncludeStepData = true,
                    testHash = 0xCAFE0001, step = 3, btnCount = 2, state = TestStepState.CorrectAnswer, matchTime = 1797000000123
                }
            }.ToBytes();

            var msg = WsParser.Parse<Msg<EStatus>>(frame);
            var s = msg.AppMsg;
            Assert.True(msg.isMaster);
            Assert.Equal((TestFlags.GM_STEP, 4321, -60, 15), (s.TestFlags, s.Digits, (int)s.WiFi_RSSI, s.BatteryLevel));
            Assert.Equal((0xCAFE0001u, 3, 2, TestStepState.CorrectAnswer, 1797000000123ul), (s.testHash, (int)s.step, s.btnCount, s.state, s.matchTime));
        }
    }
}
