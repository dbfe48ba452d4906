/*
 * Converts integers and booleans to and from bytes in a chosen byte order, little-endian by
 * default. BitConverter works in the host's order, so ProcessEndian reverses the array whenever
 * the requested order differs from the host's.
 */
using System;
using System.Collections.Generic;

namespace MelraRa.Utils
{
    internal static class BitConverterEx
    {
        public static IEnumerable<byte> GetBytes(ushort value, bool isLittleEndian = true)
        {
            // BitConverter returns a new array, so reversing it touches no caller data.
            byte[] result = BitConverter.GetBytes(value);
            ProcessEndian(ref result, isLittleEndian);
            return result;
        }

        public static IEnumerable<byte> GetBytes(uint value, bool isLittleEndian = true)
        {
            byte[] result = BitConverter.GetBytes(value);
            ProcessEndian(ref result, isLittleEndian);
            return result;
        }

        public static IEnumerable<byte> GetBytes(ulong value, bool isLittleEndian = true)
        {
            byte[] result = BitConverter.GetBytes(value);
            ProcessEndian(ref result, isLittleEndian);
            return result;
        }

        public static uint ToUInt32(byte[] bytes, bool isLittleEndian = true)
        {
            // When the orders differ, the caller's own array is reversed in place before the read,
            // so the caller sees it reversed afterwards. Example: {0x01, 0x00, 0x00, 0x00} read as
            // little-endian gives 1.
            ProcessEndian(ref bytes, isLittleEndian);
            return BitConverter.ToUInt32(bytes, 0);
        }

        /// <summary>
        /// This reads 16 bits but returns them widened to uint; it also reverses the caller's array
        /// in place when the orders differ.
        /// </summary>
        public static uint ToUInt16(byte[] bytes, bool isLittleEndian = true)
        {
            ProcessEndian(ref bytes, isLittleEndian);
            return BitConverter.ToUInt16(bytes, 0);
        }

        /// <summary>Convert byte array to uint array (each 2 bytes = 1 uint16)</summary>
        /// <param name="bytes">Source byte array</param>
        /// <returns>Converted uint array</returns>
        internal static uint[] GetUInt16Array(this byte[] bytes)
        {
            var result = new List<uint>();
            // Bytes are taken in pairs (i, i+1) and each pair is read little-endian, so {0x34,
            // 0x12} gives 0x1234 (4660). The loop reads bytes[i + 1], so the input length must be
            // even.
            for (int i = 0; i < bytes.Length; i += 2)
            {
                result.Add(ToUInt16(new byte[] { bytes[i], bytes[i + 1] }));
            }
            return result.ToArray();
        }

        internal static IEnumerable<byte> GetBytes(bool value, bool isLittleEndian = true)
        {
            // A bool is a single byte, so the reversal never changes it.
            byte[] result = BitConverter.GetBytes(value);
            ProcessEndian(ref result, isLittleEndian);
            return result;
        }

        private static void ProcessEndian(ref byte[] result, bool isLittleEndian)
        {
            // Matching orders need no change. Otherwise the whole array is reversed.
            if (isLittleEndian == BitConverter.IsLittleEndian)
                return;
            Array.Reverse(result);
        }
    }
}
