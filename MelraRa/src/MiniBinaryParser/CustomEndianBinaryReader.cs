/*
 * Parses binary data in a fixed byte order. The unsigned 16-, 32- and 64-bit reads all take their
 * bytes from ReadOrdered, which calls the length-checked ReadBytes.
 */
using System;
using System.IO;

namespace MiniBinaryParser
{
    /// <summary>
    /// BinaryReader that reads multi-byte values in the given byte order; a short read throws EndOfStreamException.
    /// </summary>
    public class CustomEndianBinaryReader : BinaryReader
    {
        public readonly Endian Endian;

        public CustomEndianBinaryReader(Endian endian, Stream stream) : base(stream)
        {
            Endian = endian;
        }

        public override byte[] ReadBytes(int count)
        {
            var bytes = base.ReadBytes(count);
            if (bytes.Length < count)
                throw new EndOfStreamException();
            return bytes;
        }

        private byte[] ReadOrdered(int count)
        {
            var bytes = ReadBytes(count);
            // Example: with Endian.Big on a little-endian machine, bytes 00 01 are reversed to 01
            // 00, so ReadUInt16 gives 1.
            if ((Endian == Endian.Little) != BitConverter.IsLittleEndian)
                Array.Reverse(bytes);
            return bytes;
        }

        public override ushort ReadUInt16() => BitConverter.ToUInt16(ReadOrdered(2), 0);

        public override uint ReadUInt32() => BitConverter.ToUInt32(ReadOrdered(4), 0);

        public override ulong ReadUInt64() => BitConverter.ToUInt64(ReadOrdered(8), 0);
    }
}
