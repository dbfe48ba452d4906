/*
 * Reads and writes the two-byte header at the start of device frames: a flags byte whose bits
 * become eight booleans, then a DataId byte. Init and ToBufferPut use the same bit order, so a
 * parsed header written back yields the same two bytes. GetDataId reads only the id from raw bytes
 * or text, without building a header object.
 */
using MiniBinaryParser;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace MelraRa.WebSocketHelper.Types {
    public class TorleLixBaseResponse {
        public TorleLixBaseResponse(byte[] value) {
            Init(value);
        }

        public TorleLixBaseResponse() {

        }

        protected void Init(byte[] value) {
            // value needs at least one byte, since value[0] is read directly.
            byte _flagsByte = value[0];
            value.Parse(Endian.Big
                , From.Byte(b => _flagsByte = b)
                , From.Byte(b => dataId = (DataId)b)
                );

            // BitArray index 0 is the least significant bit, so finalBit is 0x80 and poweringOff
            // is 0x01; a flags byte of 0xC0 sets only finalBit and assigned.
            BitArray flags = new BitArray(new[] { _flagsByte });
            finalBit = flags[7];
            assigned = flags[6];
            testClass = flags[5];
            isMaster = flags[4];
            timeRq = flags[3];
            ntpTime = flags[2];
            motoHours = flags[1];
            poweringOff = flags[0];
        }

        public bool finalBit;
        public bool assigned;
        public bool testClass;
        public bool isMaster;
        public bool timeRq;
        public bool ntpTime;
        public bool motoHours;
        public bool poweringOff;
        public DataId dataId;

        /// <summary>
        /// Recomputed from the current flag fields on every read.
        /// </summary>
        public ConnectionStatus Status {
            get {
                return MelraRa.Utils.ESUtils.FlagsToConnectionStatus(this);
            }
        }

        /// <summary>
        /// The text is UTF-8 encoded first, so the id is the second encoded byte.
        /// </summary>
        public static DataId GetDataId(string raw) {
            return GetDataId(System.Text.Encoding.UTF8.GetBytes(raw));
        }
        
        public static DataId GetDataId(byte[] bytes) {
            // Fewer than two bytes yields DataId.None instead of an index error; otherwise the
            // second byte is cast without checking that it names a defined DataId.
            if(bytes.Length < 2) {
                return DataId.None;
            }

            return (DataId)bytes[1];
        }

        public BufferPut ToBufferPut() {
            BufferPut buf = new BufferPut(string.Empty, 0);
            BitArray bitArray = this.GetFlags();
            byte[] bytes = new byte[1];

            // CopyTo packs index 0 into the lowest bit, the same order Init reads.
            bitArray.CopyTo(bytes, 0);
            buf.WriteUInt8(bytes[0]);
            buf.WriteUInt8((byte)dataId);

            return buf;
        }

        private BitArray GetFlags() {
            return new BitArray(8) {
                [7] = this.finalBit,
                [6] = this.assigned,
                [5] = this.testClass,
                [4] = this.isMaster,
                [3] = this.timeRq,
                [2] = this.ntpTime,
                [1] = this.motoHours,
                [0] = this.poweringOff
            };
        }

        /// <summary>
        /// Static form of the same bit layout, for building a flags byte without an instance.
        /// </summary>
        public static BitArray GetFlags(bool finalBit, bool assigned, bool testClass, bool isMaster, bool timeRq, bool ntpTime, bool motoHours, bool poweringOff) {
            return new BitArray(8) {
                [7] = finalBit,
                [6] = assigned,
                [5] = testClass,
                [4] = isMaster,
                [3] = timeRq,
                [2] = ntpTime,
                [1] = motoHours,
                [0] = poweringOff
            };
        }
    }
}
