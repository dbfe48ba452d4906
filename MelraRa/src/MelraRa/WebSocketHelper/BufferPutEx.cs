/*
 * Builds a sample message: a 16-bit little-endian word, two one-byte flags, a network name padded
 * to 33 and a password padded to 65. It logs the CRC, then appends that CRC and logs the buffer as
 * lowercase hex.
 */
using System;
using System.Globalization;
using System.Text;
using MelraRa.Utils;
using Utils;

namespace MelraRa.WebSocketHelper
{
    internal static class BufferPutEx
    {
        public static void Test()
        {
	        BufferPut bufferPut = new BufferPut("test");
	        string networkSSID = "MyHomeInternet";
	        string networkPassword = "<wifi-password>";
	        bufferPut.WriteUInt16LE(0x8015);
			bufferPut.AddWord8LE(false);
			bufferPut.AddWord8LE(false);
	        bufferPut.Put(networkSSID, 33);
	        bufferPut.Put(networkPassword, 65);
			
	        DebugEx.Log((float)Crc16.ComputeChecksum(bufferPut.GetBytes()));
	        
	        bufferPut.WriteCRC16();
	        DebugEx.Log(BitConverter.ToString(bufferPut.GetBytes()).Replace("-", "").ToLower(CultureInfo.InvariantCulture));
        }
    }
}
