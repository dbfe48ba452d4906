using System.IO;
using MelraRa.WebSocketHelper;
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
    }
}
