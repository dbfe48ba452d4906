/*
 * Wraps application payloads in a response frame and holds a few plain data types. Msg<T> lets the
 * base response handle the frame through its constructor and ToBufferPut, then hands the same byte
 * array to its payload's Init for reading and the same buffer to the payload's ToBytes for
 * writing. A payload class therefore deals only with its own fields.
 */
using DevHelpers;
using MelraRa.Utils;
using MelraRa.WebSocketHelper.Types;
using MiniBinaryParser;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MelraRa.WebSocketHelper
{
    public class Msg<T> : TorleLixBaseResponse where T : AppMsgBase, IMsg, new()
    {
        public T AppMsg { get; set; } = new();

        public Msg() { }
        
        public Msg(byte[] message) : base(message)
        {
            // The payload gets the whole message, not a slice; payload classes skip the leading
            // bytes themselves through GetBytesForParse.
            AppMsg.Init(message);
        }

        public byte[] ToBytes()
        {
            var buf = ToBufferPut();
            return AppMsg.ToBytes(buf);
        }
    }

    public class TestClass1Ack : AppMsgBase, IMsg
    {
        public uint testHash;
        public TestClassStatus testAck;

        public override void Init(byte[] message)
        {
            // Fields are read in the same order ToBytes writes them: a four-byte little-endian
            // hash, then one status byte.
            var temp = GetBytesForParse(message);
            
            temp.Parse(Endian.Little,
                From.UInt32(b => testHash = b),
                From.Byte(obj => testAck = (TestClassStatus)obj)
            );
        }

        public byte[] ToBytes(BufferPut buf)
        {
            buf.WriteUInt32LE(testHash);
            buf.WriteUInt8((byte)testAck);
            buf.WriteCRC16BE();
            return buf.GetBytes();
        }
    }

    [System.Diagnostics.DebuggerDisplay("{DebuggerDisplay, nq}")]
    public class TestTaskOptions
    {
        public uint testHash;
        public int[] sequence;
        public int[] timeoutsMultipliers;
        public bool inString;
        public ulong startTime;
        public ushort timeoutHint;
        public ushort timeoutCheck;
        public ulong endTime;
        
        private readonly DateTime _createdTime;

        public TestTaskOptions()
        {
            _createdTime = DateTime.Now;
        }

        public string DebuggerDisplay
        {
            get
            {
                // endTime is read as Unix milliseconds, and the shown value is how far that
                // instant lies after construction, printed in the constant ("c") TimeSpan format;
                // e.g. an end 90 seconds after creation shows 00:01:30.
                var time = DateTimeOffset.FromUnixTimeMilliseconds((long)endTime).LocalDateTime;
                return $" {time - _createdTime:c}\n ";
            }
        }
    }

    public static class Constants
    {
        /// <summary>
        /// Four of the statuses map to the same "success" text, so callers cannot tell them apart
        /// from this string alone.
        /// </summary>
        public static Dictionary<AssignStatus, string> AssignStatusDescription = new()
        {
            { AssignStatus.WS_SETMODE_RESP_OK, "success" },
            { AssignStatus.WS_SETMODE_RESP_ASSIGN_NEW, "success" },
            { AssignStatus.WS_SETMODE_RESP_ASSIGN_AGAIN, "success" },
            { AssignStatus.WS_SETMODE_RESP_ASSIGN_CHANGED, "success" },
            { AssignStatus.WS_SETMODE_RESP_UNRECOGNIZED, "unknown error" },
            { AssignStatus.WS_SETMODE_RESP_BUSY, "buzy" },
            { AssignStatus.WS_SETMODE_RESP_EXPIRED, "no motorhours" },
            { AssignStatus.WS_SETMODE_RESP_INVALID, "wrong token" },
            { AssignStatus.WS_SETMODE_RESP_NOT_MASTER, "not master" },
            { AssignStatus.WS_SETMODE_RESP_NOT_MATCHED, "taken" }
        };
    }
}
