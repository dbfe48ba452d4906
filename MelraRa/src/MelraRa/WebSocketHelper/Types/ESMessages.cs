/*
 * Binary device messages that read fields from the bytes GetBytesForParse returns for a frame,
 * then write the same fields back into a BufferPut ending with a big-endian CRC16. A message only
 * round-trips if Init and ToBytes use the same field order, widths and byte order. Most layouts
 * are little-endian, but EStatusBase's first six bytes are big-endian. EStatus extends EStatusBase
 * with step data that is read only for StatusStep frames, and TestClass1Stats also turns its
 * per-item stats into a readable list of mistakes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MiniBinaryParser;
using MelraRa.Utils;
using UnityEngine;

namespace MelraRa.WebSocketHelper.Types
{
	public class EStatus : EStatusBase, IMsg
	{
		public byte step;
		public byte rawState;
		public int btnCount;
		public TestStepState state;
		public bool IncludeStepData;
		public uint testHash;
		public ulong matchTime;

		public override void Init(byte[] message) {
			base.Init(message);
			var cmd = TorleLixBaseResponse.GetDataId(message);
			// Step data starts after the eight base bytes (six big-endian, then RSSI and battery).
			// For any other DataId, IncludeStepData and the step fields are left as they were.
			if(cmd == DataId.StatusStep) {
				IncludeStepData = true;
				var withoutHeader = GetBytesForParse(message);
				withoutHeader.Skip(8).ToArray().Parse(Endian.Little
					, From.UInt32(b => testHash = b)
					, From.Byte(b => step = b)
					, From.Byte(b => {
						// Newer firmware packs a button count into the top three bits and the
						// state into the low five: 0x65 (0110 0101) gives btnCount 3 and state 5.
						// Older values are matched to TestStepState by OldTestStepState member
						// name, leaving state at its default if no name matches, and rawState and
						// btnCount unset.
						if(AppSettings.ES_3_114_OR_NEWER == true) {
							rawState = b;
							btnCount = b >> 5;
							state = (TestStepState)(b & 0x1F);
						} else {
							Enum.TryParse(((OldTestStepState)b).ToString(), out state);
						}
					})
					, From.UInt64(b => matchTime = b)
				);
			}
		}

		public byte[] ToBytes(BufferPut buf) {
			buf.WriteUInt8((byte)TestFlags);
			byte[] digitsBytes = GetBytesFromInt(Digits, 3);
			buf.Put(digitsBytes);
			buf.WriteUInt16BE(NTPping);
			buf.WriteUInt8((byte)WiFi_RSSI);
			buf.WriteUInt8(BatteryLevel);

			if(IncludeStepData) {
				buf.WriteUInt32LE(testHash);
				buf.WriteUInt8(step);
				// Always written in the packed layout, whatever the firmware setting: btnCount 3
				// and state 5 give (3 << 5) | 5 = 0x65; the byte cast drops any btnCount bits
				// above three.
				byte lastBytes = (byte)((btnCount << 5) | (((byte)this.state) & 0x1F));
				buf.WriteUInt8(lastBytes);
				buf.WriteUInt64LE(matchTime);
			}

			buf.WriteCRC16BE();
			return buf.GetBytes();
		}
	}

	public class EStatusBase : AppMsgBase, IMsg {
		public string DigitsRaw;

		public ushort NTPping;
		public int Digits;

		//wifi, battery
		public sbyte WiFi_RSSI;

		public byte BatteryLevel;

		/// <summary>
		/// Holds -1 until Init reads the flags byte; if written before that, the byte cast sends
		/// 0xFF.
		/// </summary>
		public TestFlags TestFlags = (TestFlags)(-1);

		public override void Init(byte[] message) {
			var withoutHeader = GetBytesForParse(message);
			// Digits is kept both as hex text and as a number taken from the same three bytes.
			withoutHeader.Take(6).ToArray().Parse(Endian.Big
				, From.Byte(b => TestFlags = (TestFlags)b)
				, From.Bytes(3, bytes => {
					DigitsRaw = GetHexFromBytes(bytes);
					Digits = GetIntFromBytes(bytes);
				})
				, From.UInt16(obj => NTPping = obj));

			withoutHeader.Skip(6).ToArray().Parse(Endian.Little
				, From.SByte(b => WiFi_RSSI = b), From.Byte(b => BatteryLevel = b));
		}

		public byte[] ToBytes(BufferPut buf) {
			buf.WriteUInt8((byte)TestFlags);
			byte[] digitsBytes = GetBytesFromInt(Digits, 3);
			buf.Put(digitsBytes);
			buf.WriteUInt16BE(NTPping);
			buf.WriteUInt8((byte)WiFi_RSSI);
			buf.WriteUInt8(BatteryLevel);

			buf.WriteCRC16BE();
			return buf.GetBytes();
		}
	}

    [Serializable]
	public class MyState : AppMsgBase, IMsg {
		public byte ProtocolID;
		public byte FirmwareVersion;
		public byte FirmwareSubVersion;
		public byte HardwareVersion;
		public uint codeImgCRC32;
		public byte BootType;
		public sbyte WiFi_RSSI;
		public byte BatteryLevel;
		public byte APcred;
		public byte DeviceFlags;
		public byte dummyS2;
		public uint digits;
		public string MAC;

		/// <summary>
		/// A fixed 25-byte little-endian layout. The eight-byte MAC field keeps only its first six
		/// bytes, formatted by BitConverter.ToString as hyphen-separated hex pairs.
		/// </summary>
		public override void Init(byte[] message) {
			GetBytesForParse(message).Parse(Endian.Little
				, From.Byte(b => ProtocolID = b)
				, From.Byte(b => FirmwareVersion = b)
				, From.Byte(b => FirmwareSubVersion = b)
				, From.Byte(b => HardwareVersion = b)
				, From.UInt32(b => codeImgCRC32 = b)
				, From.Byte(b => BootType = b)
				, From.SByte(b => WiFi_RSSI = b)
				, From.Byte(b => BatteryLevel = b)
				, From.Byte(b => APcred = b)
				, From.Byte(b => DeviceFlags = b)
				, From.Bytes(8, bytes =>
					MAC = BitConverter.ToString(bytes.Take(6).ToArray()))
				, From.Byte(b => dummyS2 = b)
				, From.Bytes(3, bytes => digits = (uint)GetIntFromBytes(bytes))
			);
		}

		public byte[] ToBytes(BufferPut buf) {
			buf.WriteUInt8(ProtocolID);
			buf.WriteUInt8(FirmwareVersion);
			buf.WriteUInt8(FirmwareSubVersion);
			buf.WriteUInt8(HardwareVersion);
			buf.WriteUInt32LE(codeImgCRC32);
			buf.WriteUInt8(BootType);
			buf.WriteUInt8((byte)WiFi_RSSI);
			buf.WriteUInt8(BatteryLevel);
			buf.WriteUInt8(APcred);
			buf.WriteUInt8(DeviceFlags);
			byte[] mac = GetBytesFromHex(MAC);
			// Array.Resize pads the MAC bytes with zeros to the eight-byte field Init expects, or
			// cuts anything past eight.
			Array.Resize(ref mac, 8);
			buf.Put(mac);
			buf.WriteUInt8( dummyS2);
			byte[] digitsBytes = GetBytesFromInt((int)digits, 3);
			buf.Put(digitsBytes);

			buf.WriteCRC16BE();
			return buf.GetBytes();
		}
	}


	public class TestClass1Stats : AppMsgBase, IMsg
	{
		public byte offset;
		public byte count;
		public uint testHash;
		public uint[] stats;

		public override void Init(byte[] message) {
			// The stats field is 48 << 1 = 96 bytes handed to GetUInt16Array; ToBytes writes back
			// at most 48 entries as little-endian 16-bit values.
			GetBytesForParse(message).Parse(Endian.Little
				, From.Byte(b => offset = b)
				, From.Byte(b => count = b)
				, From.UInt32(obj => testHash = obj)
				, From.Bytes(48 << 1, bytes => stats = bytes.GetUInt16Array()));
		}

        public string GetMistakesString(TaskGame game) {
            return GetMistakesString(stats, game);
        }

        /// <summary>
        /// A zero in stats marks that sequence item as a mistake, so stats needs at least as many
        /// entries as the sequence. Multiply games list the items, the first with a leading space.
        /// Otherwise each mistake is prefixed by the sum of the earlier values, and index 0 by 0:
        /// sequence 3, 4, 5 with stats 1, 0, 0 gives 34, 75. The result is null when nothing is
        /// wrong.
        /// </summary>
        public static string GetMistakesString(uint[] stats, TaskGame game, int multIndex = -1) {
			string resultString = null;
			var seq = game.GetSequenceStrings(multIndex);
			for(int i = 0; i < seq.Count; i++) {
				if(stats[i] == 0) { //mistake
					if(game.multiply) {
						if(resultString == null) {
							resultString = resultString + " " + seq[i];
						} else {
							resultString = resultString + ", " + seq[i];
						}
					} else {
						if(i == 0) {
							resultString = resultString + "0" + seq[i];
						} else {
							if(resultString == null) {
								int lastNums = CalculateLastNums(seq, i);
								resultString += string.Format("{0}{1}", lastNums, seq[i]);
							} else {
								int lastNums = CalculateLastNums(seq, i);
								resultString += string.Format(", {0}{1}", lastNums, seq[i]);
							}
						}
					}
				}
			}
            return resultString;
		}

		private static int CalculateLastNums(List<string> seq, int i)
		{
			int lastNums = 0;
			for(int n = 0; n < i; n++)
			{
				// Every earlier entry must parse as an integer, or Convert.ToInt32 throws
				// FormatException.
				lastNums += Convert.ToInt32(seq[n]);
			}
			return lastNums;
		}

		public byte[] ToBytes(BufferPut buf) {
			buf.WriteUInt8(offset);
			buf.WriteUInt8(count);
			buf.WriteUInt32LE(testHash);
			for(int i = 0; i < 48 && stats != null && i < stats.Length; i++) {
				buf.WriteUInt16LE((ushort)stats[i]);
			}
			buf.WriteCRC16BE();
			return buf.GetBytes();
		}
	}

	public class TestClass1Summary : AppMsgBase, IMsg
	{
		public ushort okNum;
		public bool canceled;
		public ushort rawOkNum;
		public ushort okAverageMs;
		public ushort dummy;
		public uint testHash;
		public uint a0,a1,a2,a3,a4,a5,a6,a7;
		public int digits;

        public override void Init(byte[] message) {
			GetBytesForParse(message).Parse(Endian.Little
				, From.UInt16(obj => {
					rawOkNum = obj;
					// The first word packs a cancel flag: 4096 or more means canceled, and okNum
					// is the remainder, so 4100 gives 4. rawOkNum keeps the packed value for
					// ToBytes.
					if (obj >= 4096)
					{
                        okNum = (ushort)(obj - 4096);
						canceled = true;
                    }
                    else
					{
						okNum = obj;
					}
				})
				, From.UInt16(obj => okAverageMs = obj)
				, From.UInt16(obj => dummy = obj)
				, From.UInt32(obj => testHash = obj)
				, From.UInt32(obj => a0 = obj)
				, From.UInt32(obj => a1 = obj)
				, From.UInt32(obj => a2 = obj)
				, From.UInt32(obj => a3 = obj)
				, From.UInt32(obj => a4 = obj)
				, From.UInt32(obj => a5 = obj)
				, From.UInt32(obj => a6 = obj)
				, From.UInt32(obj => a7 = obj));
		}

		public byte[] ToBytes(BufferPut buf) {
			buf.WriteUInt16LE(rawOkNum);
			buf.WriteUInt16LE(okAverageMs);
			buf.WriteUInt16LE(dummy);
			buf.WriteUInt32LE(testHash);
			buf.WriteUInt32LE(a0);
			buf.WriteUInt32LE(a1);
			buf.WriteUInt32LE(a2);
			buf.WriteUInt32LE(a3);
			buf.WriteUInt32LE(a4);
			buf.WriteUInt32LE(a5);
			buf.WriteUInt32LE(a6);
			buf.WriteUInt32LE(a7);
			buf.WriteCRC16BE();
			return buf.GetBytes();
		}
	}

	public class ReadSSID : AppMsgBase, IMsg {
		public byte ssidIdx {
			get; set;
		}
		public uint pwdCRC32 {
			get; set;
		}
		public string readSsid {
			get; set;
		}
		public List<byte> readSsidRaw {
			get; private set;
		}

		public override void Init(byte[] message) {
			GetBytesForParse(message).Parse(Endian.Little
				, From.Byte(b => ssidIdx = b)
				, From.UInt32(u => pwdCRC32 = u)
				, From.Bytes(32, bytes => {
					readSsidRaw = bytes.ToList();
					// The SSID ends at the first zero byte, or at the end of the decoded text if
					// there is none. The clamp also keeps Substring in range when the text is
					// shorter than that position; readSsidRaw keeps all 32 bytes.
					int firstZero = Array.IndexOf(bytes, (byte)0);
					string ssidText = GetASCIIString(bytes);
					if(firstZero < 0 || firstZero > ssidText.Length) {
						firstZero = ssidText.Length;
					}
					readSsid = ssidText.Substring(0, firstZero);
				}));
		}

		public byte[] ToBytes(BufferPut buf) {
			buf.WriteUInt8(this.ssidIdx);
			buf.WriteUInt32LE(pwdCRC32);
			// A null SSID is written as an empty string in the fixed 32-byte field.
			buf.Put((readSsid != null ? readSsid : String.Empty), 32);
			buf.WriteCRC16BE();
			return buf.GetBytes();
		}
	}

    public class SetModeAck : AppMsgBase, IMsg
    {
        public byte status;
        public uint masterToken;
        public AssignStatus cmdAck;

        /// <summary>
        /// Six bytes: status, a little-endian 32-bit token, and the acknowledgement byte cast to
        /// AssignStatus.
        /// </summary>
        public override void Init(byte[] message) {
            GetBytesForParse(message).Parse(Endian.Little
                , From.Byte(b => status = b)
                , From.UInt32(u => masterToken = u)
                , From.Byte(b => cmdAck = (AssignStatus)b)
                );
        }

        public byte[] ToBytes(BufferPut buf) {
            buf.WriteUInt8(status);
            buf.WriteUInt32LE(masterToken);
            buf.WriteUInt8((byte)cmdAck);
            buf.WriteCRC16BE();
            return buf.GetBytes();
        }
    }
}
