/*
 * Turns one protocol frame into a redacted FrameSummary. RedactionTable maps a direction and data
 * id to a reason, using fixed id sets. Redactor then records the id, length, CRC outcome and a
 * salted HMAC-SHA256 digest. Raw hex appears only under full capture for ids in no set, and the
 * reason name is attached for every reason except None.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace MelraRa.Telemetry
{
    /// <summary>Closed redaction reasons (+ None).</summary>
    public enum RedactionReason
    {
        /// <summary>
        /// None is the only reason that leaves the summary's Redaction field null.
        /// </summary>
        None,
        Credential,
        DeviceReport,
        LessonContent,
        UnknownDefault
    }

    /// <summary>
    /// The closed redaction table.
    /// Recv: `0x02` = Credential; `0x00`, `0x10`, `0x16`, `0x82`, `0x84`, `0x86`, `0x88` =
    /// LessonContent; `0x40` = Safe.
    /// Send: `0x01` SetMode = Credential; `0x00`, `0x03`, `0x04`, `0x05`, `0x10`, `0x11`,
    /// `0x81`, `0x87` = Safe.
    /// Any id in neither list → UnknownDefault.
    /// </summary>
    public static class RedactionTable
    {
        const byte RECV_MYSTATE = 0x00, RECV_SETMODEACK = 0x02, RECV_STATUS = 0x10,
                   RECV_READSSID = 0x16, RECV_UPDATESTATE = 0x40,
                   RECV_TC1ACK = 0x82, RECV_TC1SUMMARY = 0x84, RECV_TC1STATS = 0x86,
                   RECV_STATUSSTEP = 0x88;
        const byte SEND_SETMODE = 0x01;

        static readonly HashSet<byte> RecvCredential = new HashSet<byte> { RECV_SETMODEACK };
        static readonly HashSet<byte> RecvLesson = new HashSet<byte>
        { RECV_MYSTATE, RECV_STATUS, RECV_READSSID, RECV_TC1ACK, RECV_TC1SUMMARY, RECV_TC1STATS, RECV_STATUSSTEP };
        static readonly HashSet<byte> RecvSafe = new HashSet<byte> { RECV_UPDATESTATE };
        static readonly HashSet<byte> SendSafe = new HashSet<byte> { 0x00, 0x03, 0x04, 0x05, 0x10, 0x11, 0x81, 0x87 };

        /// <summary>
        /// Only the exact, case-sensitive string "send" takes the send branch. Any other value,
        /// including null, is classified with the receive sets.
        /// </summary>
        public static RedactionReason Classify(string dir, byte id)
        {
            if (dir == "send")
            {
                // SetMode is checked before the safe set, so it is never reported as safe.
                if (id == SEND_SETMODE) return RedactionReason.Credential;
                return SendSafe.Contains(id) ? RedactionReason.None : RedactionReason.UnknownDefault;
            }
            // The receive sets are checked in order: credential, then lesson content, then safe.
            // An id found in none of them falls through to UnknownDefault.
            if (RecvCredential.Contains(id)) return RedactionReason.Credential;
            if (RecvLesson.Contains(id)) return RedactionReason.LessonContent;
            if (RecvSafe.Contains(id)) return RedactionReason.None;
            return RedactionReason.UnknownDefault;
        }

        /// <summary>Hex of a record is permitted ONLY under full capture and only for the
        /// unknown default.</summary>
        public static bool HexPermitted(RedactionReason reason, bool fullCapture)
        {
            // Both conditions must hold, so Credential, LessonContent and None frames never carry
            // hex, even under full capture.
            return fullCapture && reason == RedactionReason.UnknownDefault;
        }
    }

    /// <summary>Summarises + redacts a frame for the recorder rings.</summary>
    public static class Redactor
    {
        /// <summary>
        /// DataId is written as "0x" plus two uppercase hex digits. A null frame gives Len 0, is
        /// digested as an empty array, and never produces hex.
        /// </summary>
        public static FrameSummary Summarise(string dir, byte id, byte[] frame, bool crcOk,
            bool fullCapture, byte[] salt)
        {
            RedactionReason reason = RedactionTable.Classify(dir, id);
            return new FrameSummary
            {
                Dir = dir,
                DataId = "0x" + id.ToString("X2"),
                Len = frame == null ? 0 : frame.Length,
                CrcResult = crcOk ? "ok" : "bad",
                FrameDigest = Digest(frame, salt),
                Redaction = reason == RedactionReason.None ? null : reason.ToString(),
                Hex = RedactionTable.HexPermitted(reason, fullCapture) && frame != null ? ToHex(frame) : null
            };
        }

        /// <summary>Salted 16-hex-digit HMAC-SHA256 digest of the frame.</summary>
        static string Digest(byte[] frame, byte[] salt)
        {
            // A null frame and an empty frame therefore give the same digest.
            if (frame == null) frame = new byte[0];
            // A null salt becomes an empty HMAC key. The same frame and salt always give the same
            // digest, so equal frames can be matched without storing their bytes.
            using (var h = new HMACSHA256(salt ?? new byte[0]))
            {
                byte[] mac = h.ComputeHash(frame);
                var sb = new StringBuilder(16);
                // Only the first 8 of the 32 MAC bytes are kept, as 16 lowercase hex characters.
                for (int i = 0; i < 8 && i < mac.Length; i++) sb.Append(mac[i].ToString("x2"));
                return sb.ToString();
            }
        }

        static string ToHex(byte[] b)
        {
            // The output is uppercase and dash-separated, so two bytes give a five-character
            // string such as "0A-FF". Three characters per byte is an upper bound on the length.
            var sb = new StringBuilder(b.Length * 3);
            for (int i = 0; i < b.Length; i++)
            {
                if (i > 0) sb.Append('-');
                sb.Append(b[i].ToString("X2"));
            }
            return sb.ToString();
        }
    }
}
