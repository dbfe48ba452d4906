// Stands in for the backend's sequence generator: numbers built column by column from the soroban rules of a topic.
namespace Server
{
    static class Sequences
    {
        /// <summary>
        /// The one-digit steps each topic allows, in the order the app checks them (SorobanUtility.allowedExamples):
        /// a topic allows its own steps and those of every topic before it.
        /// </summary>
        static readonly (string topic, string steps)[] Rules =
        {
            ("S1", "0+1 1-1 2-1 3-1 4-1 6-1 7-1 8-1 9-1"), ("S2", "1+1 0+2 2-2 3-2 4-2 7-2 8-2 9-2"),
            ("S3", "2+1 1+2 0+3 3-3 4-3 8-3 9-3"), ("S4", "3+1 2+2 1+3 0+4 4-4 9-4"),
            ("S5", "5+1 6+1 7+1 8+1 5+2 6+2 7+2 5+3 6+3 5+4 0+5 1+5 2+5 3+5 4+5 5-5 6-5 7-5 8-5 9-5"),
            ("S6", "0+6 1+6 2+6 3+6 6-6 7-6 8-6 9-6"), ("S7", "0+7 1+7 2+7 7-7 8-7 9-7"), ("S8", "0+8 1+8 8-8 9-8"), ("S9", "0+9 9-9"),
            ("B4", "1+4 2+4 3+4 4+4 5-4 6-4 7-4 8-4"), ("B3", "2+3 3+3 4+3 5-3 6-3 7-3"), ("B2", "3+2 4+2 5-2 6-2"), ("B1", "4+1 5-1"),
            ("F9", "1+9 2+9 3+9 4+9 6+9 7+9 8+9 9+9 0-9 1-9 2-9 3-9 5-9 6-9 7-9 8-9"), ("F8", "2+8 3+8 4+8 7+8 8+8 9+8 0-8 1-8 2-8 5-8 6-8 7-8"),
            ("F7", "3+7 4+7 8+7 9+7 0-7 1-7 5-7 6-7"), ("F6", "4+6 9+6 0-6 5-6"), ("F5", "5+5 6+5 7+5 8+5 9+5 0-5 1-5 2-5 3-5 4-5"),
            ("F4", "6+4 7+4 8+4 9+4 0-4 1-4 2-4 3-4"), ("F3", "7+3 8+3 9+3 0-3 1-3 2-3"), ("F2", "8+2 9+2 0-2 1-2"), ("F1", "9+1 0-1"),
            ("FB6", "5+6 6+6 7+6 8+6 1-6 2-6 3-6 4-6"), ("FB7", "5+7 6+7 7+7 2-7 3-7 4-7"), ("FB8", "5+8 6+8 3-8 4-8"), ("FB9", "5+9 4-9")
        };

        public static readonly int[] MultTopics = { 2, 3, 4, 5, 6, 7, 8, 9, 11, 12 };

        /// <summary>The app's topic masks skip S1: bit 0 is S2, bit 7 S9, 8-11 B4-B1, 12-20 F9-F1, 21-24 FB6-FB9.</summary>
        public static string TopicFromMask(IList<int> mask)
        {
            var top = 0;
            for (int i = 0; i < mask?.Count; i++)
                if (mask[i] != 0)
                    top = i;
            return Rules[Math.Min(top + 1, Rules.Length - 1)].topic;
        }

        /// <summary>The old API's topic id: the topic's bit in the mask.</summary>
        public static int OldTopicId(string topic) => Math.Max(0, Array.FindIndex(Rules, r => r.topic == topic) - 1);

        public static int MultFromMask(IList<int> mask, int fallback = 3)
        {
            var set = Enumerable.Range(0, Math.Min(mask?.Count ?? 0, MultTopics.Length)).Where(i => mask[i] != 0).Select(i => MultTopics[i]).ToList();
            return set.Count == 0 ? fallback : set[State.Rnd.Next(set.Count)];
        }

        static HashSet<string> Allowed(string topic)
        {
            var index = Array.FindIndex(Rules, r => r.topic.Equals(topic, StringComparison.OrdinalIgnoreCase));
            if (index < 0)
                index = Rules.Length - 1;
            return new HashSet<string>(Rules.Take(index + 1).SelectMany(r => r.steps.Split(' ')));
        }

        /// <summary>
        /// kind: "Ded" adds and subtracts, "Flash" only adds, "FlashMinus" subtracts after the first number.
        /// Every step passes the app's own column check (CheckExample) for the topic.
        /// </summary>
        public static List<int> Generate(string topic, int digits, int count, string kind, int first = 0)
        {
            digits = Math.Clamp(digits, 1, 6);
            count = Math.Clamp(count, 2, 200);
            var allowed = Allowed(topic);
            var list = new List<int>();
            var total = 0;
            if (first > 0)
            {
                list.Add(first);
                total = first;
            }

            while (list.Count < count)
            {
                int sign;
                if (list.Count == 0 || kind == "Flash")
                    sign = 1;
                else if (kind == "FlashMinus")
                    sign = -1;
                else
                    sign = State.Rnd.Next(2) == 0 ? 1 : -1;

                var term = Step(allowed, total, digits, sign, list.Count == 0 && kind == "FlashMinus");
                if (term == 0)
                    term = Step(allowed, total, digits, -sign, false);
                if (term == 0)
                    break;
                list.Add(term);
                total += term;
            }

            return list;
        }

        static int Step(HashSet<string> allowed, int total, int digits, int sign, bool anyDigits)
        {
            for (int attempt = 0; attempt < 40; attempt++)
            {
                var term = 0;
                var pow = 1;
                for (int col = 0; col < digits; col++, pow *= 10)
                {
                    var c = total / pow % 10;
                    var options = Enumerable.Range(1, 9).Where(d => anyDigits || allowed.Contains($"{c}{(sign > 0 ? "+" : "-")}{d}")).ToList();
                    // A column may stay 0, but the top one is kept non-zero when it can be.
                    if (options.Count > 0 && (col == digits - 1 || State.Rnd.Next(5) > 0))
                        term += options[State.Rnd.Next(options.Count)] * pow;
                }

                if (term != 0 && total + sign * term >= 0)
                    return sign * term;
            }

            return 0;
        }

        public static int Random(int digits)
        {
            digits = Math.Clamp(digits, 1, 6);
            var low = (int)Math.Pow(10, digits - 1);
            return State.Rnd.Next(low, low * 10);
        }

        public static string Signed(int n) => n >= 0 ? "+" + n : n.ToString();
    }
}
