/*
 * Builds a binary message by appending fields to buffer in call order. Each write also records a
 * BufData in data, so GetDebugDataAsText can print a field-by-field dump. The CRC writers checksum
 * everything written so far and then append the result, so they belong after the last field.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using MelraRa.Utils;
using Newtonsoft.Json;

namespace MelraRa.WebSocketHelper
{
	public class BufferPut
	{
		public string tag;
		public int? code;
		public List<byte> buffer = new List<byte>();
		public List<BufData> data = new List<BufData>();

		public BufferPut(string tag, int? code = 0)
		{
			this.tag = tag;
			this.code = code;
		}
		
		public void WriteUInt16LE(ushort value, string name = "")
		{
			buffer.AddRange(BitConverterEx.GetBytes(value, true));
			this.AddDebugData(name, value, 2);
		}
		
		
		public void WriteUInt16BE(ushort value, string name = "")
		{
			buffer.AddRange(BitConverterEx.GetBytes(value, false));
			this.AddDebugData(name, value, 2, false);
		}

		public void AddWord8LE(bool value, string name = "")
		{
			buffer.AddRange(BitConverterEx.GetBytes(value, true));
			this.AddDebugData(name, value, 1);
		}

		/// <summary>
		/// A positive length cuts longer text or pads shorter text with NUL characters, so "abc"
		/// with length 5 becomes abc plus two NULs. Length 0 writes the text unchanged, and length
		/// counts characters before UTF-8 encoding.
		/// </summary>
		public void Put(string value, int length = 0, string name = "")
		{
			string s;
			if (length > 0 && value.Length > length)
				s = value.Substring(0, length);
			else
				s = value.PadRight(length, '\0');
			
			buffer.AddRange(Encoding.UTF8.GetBytes(s));
			this.AddDebugData(name, value, s.Length);
		}
		
		public void Put(byte[] bytes, string name = "")
		{
			buffer.AddRange(bytes);
			this.AddDebugData(name, bytes, bytes.Length);
		}

		/// <summary>
		/// The checksum covers the whole buffer up to this call; its two bytes are then written
		/// big-endian and logged as Crc16.
		/// </summary>
		public void WriteCRC16BE()
		{
			this.WriteUInt16BE(Crc16.ComputeChecksum(buffer.ToArray()), "Crc16");
		}
		
		public void WriteCRC16()
		{
			this.WriteUInt16LE(Crc16.ComputeChecksum(buffer.ToArray()), "Crc16");
		}
		
		public byte[] GetBytes()
		{
			return buffer.ToArray();
		}

		#region Write Methods

		public void WriteUInt8(byte value, string name = "", object customValue = null)
		{
			buffer.Add(value);
			this.AddDebugData(name, value, 1, customValue:customValue);
		}
		
		
		public void WriteUInt32LE(uint value, string name = "", object customValue = null)
		{
			buffer.AddRange(BitConverterEx.GetBytes(value, true));
			this.AddDebugData(name, value, 4, customValue:customValue);
		}
		
		public void WriteUInt64LE(ulong value, string name = "")
		{
			buffer.AddRange(BitConverterEx.GetBytes(value, true));
			this.AddDebugData(name, value, 8);
		}
		
		
		/// <summary>
		/// Each element becomes little-endian bytes written one at a time through WriteUInt8, so
		/// data gets one entry per byte named 0, 1, 2 and so on. A final entry covers the whole
		/// array, with the element count as its Length.
		/// </summary>
		public void WriteUInt8Array(uint[] array, string name = "")
		{
			
			var arrayBytes = array.SelectMany(i => BitConverterEx.GetBytes(i, true));
			int num = 0;
			
			foreach (var b in arrayBytes)
			{
				WriteUInt8(b, (num++).ToString());
			}
			

			this.AddDebugData(name, array, array.Length);
		}

		#endregion

		private void AddDebugData(string name, object value, 
			int length, bool isLittleEndian = true, object customValue = null)
		{
			data.Add(new BufData(name, value, length, isLittleEndian, customValue));
		}

		public string GetDebugDataAsText()
		{
			// A null or empty data list gives an empty string.
			if (!data?.Any() ?? true)
				return string.Empty;
			
			var stringBuilder = new StringBuilder();
			stringBuilder.AppendLine("{");
			foreach (var bufData in data)
			{
				// Unnamed entries are renamed in data itself, not only in the output.
				if (string.IsNullOrEmpty(bufData.Name))
					bufData.Name = "NoName";

				object customValue;
				var oldValue = "";
				if (bufData.customValue == null)
				{
					customValue = bufData.Value;
				}
				else
				{
					oldValue = JsonConvert.SerializeObject(bufData.Value);
					customValue = bufData.customValue;
				}
				
				// Each line reads Name(Length) = value as JSON. With a replacement, WriteUInt8(3,
				// "mode", "Fast") prints mode(1) = "Fast"(3).
				stringBuilder.AppendLine( 
					$"{bufData.Name}({bufData.Length}) = {JsonConvert.SerializeObject(customValue)}" +
					(oldValue.Length > 0 ? "(" + oldValue + ")" : ""));
			}
			
			stringBuilder.AppendLine("}");
			
			return stringBuilder.ToString();
		}

	}
}
