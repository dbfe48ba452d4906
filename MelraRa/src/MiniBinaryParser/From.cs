/*
 * Each factory pairs one reader call with the caller's action inside a private Field symbol, so
 * parsing a field means reading it, then running the callback. Multi-byte values follow the
 * reader's byte order.
 */
using System;

namespace MiniBinaryParser
{
    /// <summary>
    /// Symbols that read one field and hand its value to a callback.
    /// </summary>
    public static class From
    {
        private class Field<T> : Symbol
        {
            private readonly Func<CustomEndianBinaryReader, T> read;
            private readonly Action<T> action;

            public Field(Func<CustomEndianBinaryReader, T> read, Action<T> action)
            {
                this.read = read;
                this.action = action;
            }

            public override bool Parse(CustomEndianBinaryReader reader)
            {
                action(read(reader));
                // Always true: a short read throws EndOfStreamException out of Parse rather than
                // reporting no match, and the action does not run.
                return true;
            }
        }

        public static Symbol Byte(Action<byte> action) => new Field<byte>(r => r.ReadByte(), action);

        public static Symbol SByte(Action<sbyte> action) => new Field<sbyte>(r => r.ReadSByte(), action);

        public static Symbol UInt16(Action<ushort> action) => new Field<ushort>(r => r.ReadUInt16(), action);

        public static Symbol UInt32(Action<uint> action) => new Field<uint>(r => r.ReadUInt32(), action);

        public static Symbol UInt64(Action<ulong> action) => new Field<ulong>(r => r.ReadUInt64(), action);

        /// <summary>
        /// count is captured, so each Parse reads exactly that many bytes or throws.
        /// </summary>
        public static Symbol Bytes(int count, Action<byte[]> action) => new Field<byte[]>(r => r.ReadBytes(count), action);
    }
}
