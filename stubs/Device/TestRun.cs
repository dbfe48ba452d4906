// Stands in for the abacus's timed task (TestClass1): it gathers the task's packets, checks the beads against each running sum in its time window and reports Summary and Stats until the app acknowledges them.
using MelraRa.WebSocketHelper;
using MelraRa.WebSocketHelper.Types;

namespace Device
{
    class TestRun
    {
        // TestClass1Stats carries 48 step results per frame.
        const int StatsPerFrame = 48;
        // The cancel mark the app takes off okNum.
        const int CanceledMark = 4096;
        const long ResendMs = 1000;

        public readonly uint Hash;
        readonly ulong start;
        readonly ushort timeoutHint;
        readonly ushort timeoutCheck;
        readonly int length;
        readonly byte asyncMatchT;
        readonly SortedDictionary<int, List<uint>> parts = new SortedDictionary<int, List<uint>>();
        uint[] targets;
        long[] stepStarts;
        ushort[] times;
        bool done;
        bool canceled;
        bool summaryAcked;
        bool statsAcked;
        long lastSent;

        public TestRun(uint hash, ulong start, ushort timeoutHint, ushort timeoutCheck, ushort length, byte asyncMatchT, byte asyncShowT)
        {
            Hash = hash;
            this.start = start;
            this.timeoutHint = timeoutHint;
            this.timeoutCheck = timeoutCheck;
            this.length = length;
            this.asyncMatchT = asyncMatchT;
        }

        public bool Running => !done;
        public bool Reported => done && summaryAcked && statsAcked;
        public bool Complete => targets != null || Assemble();
        public ulong End => (ulong)stepStarts[length];

        public void Add(int offset, List<uint> words) => parts[offset] = words;

        /// <summary>
        /// Each word is 0x80000000 | (multiplier - 1) &lt;&lt; 24 | the running sum in BCD; a step lasts its multiplier
        /// times timeoutCheck, plus timeoutHint.
        /// </summary>
        bool Assemble()
        {
            var words = parts.Values.SelectMany(w => w).Take(length).ToArray();
            if (words.Length != length || length == 0)
                return false;
            targets = words.Select(w => Abacus.Bcd(w & 0xFFFFFF)).ToArray();
            stepStarts = new long[length + 1];
            stepStarts[0] = (long)start;
            for (var i = 0; i < length; i++)
                stepStarts[i + 1] = stepStarts[i] + timeoutCheck * (((words[i] >> 24) & 0x7F) + 1) + timeoutHint;
            times = new ushort[length];
            return true;
        }

        public TestFlags Flags(long now)
        {
            if (done)
                return TestFlags.GM_STAT_READY;
            return now < (long)start ? TestFlags.GM_STARTING : TestFlags.GM_GAME;
        }

        public void Tick(Abacus abacus)
        {
            var now = abacus.Now;
            if (!done && now >= (long)start)
            {
                var i = Array.FindLastIndex(stepStarts, s => s <= now);
                if (i < length && times[i] == 0 && abacus.Shows(targets[i]))
                {
                    times[i] = (ushort)Math.Clamp(now - stepStarts[i], 1, ushort.MaxValue);
                    Program.Log($"task step {i}: {abacus.Digits} is correct after {times[i]} ms");
                }

                if (i >= length)
                    Finish(now);
            }

            if (done && !Reported && now - lastSent >= ResendMs)
            {
                lastSent = now;
                foreach (var conn in abacus.Conns.Where(c => c.IsMaster))
                    if (!summaryAcked)
                        abacus.Send(conn, DataId.TestClass1Summary, Summary());
                    else
                        for (var offset = 0; offset < length; offset += StatsPerFrame)
                            abacus.Send(conn, DataId.TestClass1Stats, Stats(offset));
            }
        }

        public void Abort(long now)
        {
            if (done)
                return;
            canceled = true;
            Finish(now);
        }

        void Finish(long now)
        {
            done = true;
            lastSent = now - ResendMs;
            Program.Log($"task {Hash} {(canceled ? "canceled" : "finished")}: {times.Count(t => t > 0)} of {length} correct");
        }

        public void Acked(bool summary)
        {
            if (summary && !summaryAcked)
            {
                summaryAcked = true;
                // The stats follow at once.
                lastSent = 0;
            }
            else if (summaryAcked)
                statsAcked = true;
        }

        TestClass1Summary Summary()
        {
            var ok = times.Where(t => t > 0).ToArray();
            // a0..a7 are read by nothing in the app; they carry the correct steps as a bit mask.
            var mask = new uint[8];
            for (var i = 0; i < length && i < 256; i++)
                if (times[i] > 0)
                    mask[i / 32] |= 1u << (i % 32);
            return new TestClass1Summary
            {
                rawOkNum = (ushort)(ok.Length + (canceled ? CanceledMark : 0)),
                okAverageMs = (ushort)(ok.Length > 0 ? ok.Average(t => (int)t) : 0),
                testHash = Hash,
                a0 = mask[0], a1 = mask[1], a2 = mask[2], a3 = mask[3], a4 = mask[4], a5 = mask[5], a6 = mask[6], a7 = mask[7]
            };
        }

        /// <summary>One frame of 48 step times in ms (0 is a step not answered), padded with zeros.</summary>
        TestClass1Stats Stats(int offset)
        {
            var stats = new uint[StatsPerFrame];
            for (var i = 0; i < StatsPerFrame && offset + i < length; i++)
                stats[i] = times[offset + i];
            return new TestClass1Stats { offset = (byte)offset, count = (byte)length, testHash = Hash, stats = stats };
        }

        public string Describe(long now)
        {
            var state = done ? canceled ? "canceled" : "finished" : now < (long)start ? $"starts in {((long)start - now) / 1000.0:0.0} s" : "running";
            return $"{Hash}: {length} steps [{(targets == null ? "?" : string.Join(" ", targets))}], "
                + $"check {timeoutCheck} ms, hint {timeoutHint} ms{(asyncMatchT > 0 ? ", in string" : "")}, {state}"
                + (times == null ? "" : $", correct {times.Count(t => t > 0)}");
        }
    }
}
